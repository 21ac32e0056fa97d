// 引擎替身：不是 Unity 引擎，只是让 src/ 的脚本能在控制台里跑的简易替代品，
// 只有 src/ 与控制台启动程序调用到的成员。物体、组件、协程与一帧一帧的循环在这里。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Unity also accepts components and runs Awake on the copy at once. Here only a GameObject
        /// can be cloned, and the copy's Awake waits for the next frame.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)(Object)(original as GameObject).Clone();
        }

        /// <summary>
        /// Position and rotation are ignored, unlike Unity, which places the copy there.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original);
        }

        /// <summary>
        /// Unity can also destroy a single component this way; here anything but a GameObject fails
        /// the cast.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.dead.Add((GameObject)obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Engine.kept.Add((GameObject)target);
        }
    }

    public class GameObject : Object
    {
        public readonly Transform transform;
        internal bool active = true;
        readonly List<Component> components = new List<Component>();

        /// <summary>
        /// Every object gets a RectTransform here, where Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new RectTransform());
            Engine.roots.Add(transform);
        }

        /// <summary>
        /// 自身与所有父物体都激活时为真
        /// </summary>
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal IEnumerable<T> GetComponents<T>() where T : Component
        {
            return components.OfType<T>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return Add(new T());
        }

        T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// 连同子物体与组件（及其字段值）复制一份
        /// </summary>
        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name);
            copy.active = active;
            foreach (Component component in components.Skip(1))
            {
                copy.Add(component.Copy());
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Clone().transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal List<Transform> siblings => parent == null ? Engine.roots : parent.children;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// This matches only the exact name of a direct child; Unity also accepts slash-separated
        /// paths to deeper descendants.
        /// </summary>
        public Transform Find(string name)
        {
            return children.FirstOrDefault(child => child.gameObject.name == name);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            siblings.Remove(this);
            this.parent = parent;
            siblings.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public static void print(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// This returns void, where Unity returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(new Engine.Routine { owner = this, body = routine });
        }
    }

    /// <summary>
    /// 引擎替身的帧循环，由控制台启动程序驱动
    /// </summary>
    public static class Engine
    {
        public static readonly List<Transform> roots = new List<Transform>();
        public static int scene;
        internal static int? nextScene;
        internal static readonly List<GameObject> dead = new List<GameObject>(), kept = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static double time;
        static int frame;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double until;
            public int frame;
        }

        internal static object Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            return info?.Invoke(behaviour, null);
        }

        internal static void Resume(Routine routine)
        {
            routines.Remove(routine);
            if (routine.body.MoveNext())
            {
                routine.until = time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0);
                routine.frame = frame;
                routines.Add(routine);
            }
        }

        /// <summary>
        /// 场景中所有激活的物体，按层级先父后子
        /// </summary>
        public static IEnumerable<GameObject> Live(List<Transform> level = null)
        {
            foreach (Transform t in (level ?? roots).ToList().Where(t => t.gameObject.active))
            {
                yield return t.gameObject;
                foreach (GameObject child in Live(t.children))
                {
                    yield return child;
                }
            }
        }

        static bool InScene(GameObject obj)
        {
            Transform top = obj.transform;
            while (top.parent != null)
            {
                top = top.parent;
            }
            return roots.Contains(top);
        }

        /// <summary>
        /// 跑一帧；这一帧末载入了新场景时返回真
        /// </summary>
        public static bool Frame(float seconds)
        {
            frame++;
            Time.deltaTime = seconds * Time.timeScale;
            time += Time.deltaTime;
            List<MonoBehaviour> behaviours = Live().SelectMany(obj => obj.GetComponents<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine)
                {
                    b.StartCoroutine(routine);
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                Call(b, "Update");
            }
            foreach (Routine routine in routines.ToList())
            {
                if (!InScene(routine.owner.gameObject))
                {
                    routines.Remove(routine);
                }
                // 留出浮点误差，等满的那一帧就接着跑
                else if (routine.frame < frame && routine.until <= time + 1e-4)
                {
                    Resume(routine);
                }
            }
            foreach (GameObject obj in dead)
            {
                obj.transform.siblings.Remove(obj.transform);
            }
            dead.Clear();
            Input.down = KeyCode.None;
            if (nextScene == null)
            {
                return false;
            }
            scene = nextScene.Value;
            nextScene = null;
            roots.RemoveAll(t => !kept.Contains(t.gameObject));
            SceneManager.scenes[scene].build();
            return true;
        }

        /// <summary>
        /// 清空一切，好像程序刚启动
        /// </summary>
        public static void Reset()
        {
            roots.Clear();
            kept.Clear();
            dead.Clear();
            routines.Clear();
            nextScene = null;
            time = 0;
            Time.timeScale = 1;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// 按 build index 排列的场景：名字与搭建场景的方法，由启动程序给出
        /// </summary>
        public static readonly List<(string name, Action build)> scenes = new List<(string name, Action build)>();

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.nextScene = sceneBuildIndex;
        }

        /// <summary>
        /// An unknown name gives index -1, which fails when the frame tries to build it; Unity
        /// reports an error instead.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            LoadScene(scenes.FindIndex(s => s.name == sceneName));
        }
    }
}
