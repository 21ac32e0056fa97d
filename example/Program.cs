// 控制台启动程序：代替引擎载入场景、一帧一帧地跑，接收点击、输入、按键与等待的命令并打印屏幕。
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 控制台启动程序：一行一条命令，跑帧后打印屏幕
/// </summary>
public static class Program
{
    /// <summary>
    /// Each frame advances game time by 1/30 s, and wait uses the same rate, so wait 0.5 runs 15
    /// frames.
    /// </summary>
    const int FramesPerSecond = 30;

    static void Main()
    {
        Boot();
        string line;
        // ReadLine gives null at the end of input, which ends the loop.
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
        }
    }

    /// <summary>
    /// 像程序刚启动时一样：清空引擎与存档，载入场景 0
    /// </summary>
    public static void Boot()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Scenes.Register();
        SceneManager.LoadScene(0);
        // LoadScene only records the index, so this frame builds scene 0 at its end; Frames then
        // runs one more frame so that scene's Awake and Start run.
        Frames(1);
        Print();
    }

    /// <summary>
    /// 执行一条命令：click NAME、block N、type NAME [TEXT]、key K、wait S
    /// </summary>
    public static void Run(string line)
    {
        // The line splits into at most three parts, so in type NAME TEXT the text keeps its
        // spaces. An empty line matches no case and is reported.
        string[] words = line.Trim().Split(' ', 3);
        string name = words.Length > 1 ? words[1] : "";
        int frames = 1;
        bool done = false;
        switch (words[0])
        {
            case "click":
                Button button = Find<Button>(name);
                // If a Button and a Toggle share that name, the Button wins.
                Toggle toggle = Find<Toggle>(name);
                if (done = button != null)
                {
                    button.onClick.Invoke();
                }
                else if (done = toggle != null)
                {
                    // This goes through the isOn setter, so a tab that is already on inside a
                    // group stays on, yet the command still counts as done.
                    toggle.isOn = !toggle.isOn;
                }
                break;
            case "block":
                Transform grid = Find<GridLayoutGroup>("GridHolder")?.gameObject.transform;
                // The range check keeps GetChild in bounds: with 9 blocks, block 8 is the last
                // that works and block 9 fails.
                done = int.TryParse(name, out int index) && grid != null && index >= 0 && index < grid.childCount;
                if (done)
                {
                    grid.GetChild(index).GetComponent<Button>().onClick.Invoke();
                }
                break;
            case "type":
                Text text = Find<Text>(name);
                if (done = text != null)
                {
                    text.text = words.Length > 2 ? words[2] : "";
                }
                break;
            case "key":
                // If parsing fails, Input.down becomes None. A parsed key is cleared again at the
                // end of the next frame.
                done = Enum.TryParse(name, true, out Input.down);
                break;
            case "wait":
                done = float.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds);
                // A number that fails to parse, or that rounds to 0 frames, still runs 1 frame;
                // wait 2 runs 60.
                frames = Math.Max(1, (int)Math.Round(seconds * FramesPerSecond));
                break;
        }
        if (!done)
        {
            Console.WriteLine("无法执行：" + line);
        }
        Frames(frames);
        Print();
    }

    /// <summary>
    /// 跑若干帧；最后一帧载入了新场景时再跑一帧，让它开始
    /// </summary>
    static void Frames(int count)
    {
        bool loaded = false;
        for (int i = 0; i < count || loaded; i++)
        {
            loaded = Engine.Frame(1f / FramesPerSecond);
        }
    }

    /// <summary>
    /// 场景中第一个叫这个名字、带 T 组件的激活物体的 T 组件
    /// </summary>
    public static T Find<T>(string name) where T : Component
    {
        return Engine.Live().Where(obj => obj.name == name).Select(obj => obj.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    static void Print()
    {
        Console.WriteLine("== " + SceneManager.scenes[Engine.scene].name + " ==");
        foreach (Transform root in Engine.roots.ToList())
        {
            Print(root);
        }
    }

    /// <summary>
    /// 打印一个激活的物体：文字、开关、滑条、按钮；色块按网格一行一行；只有文字子物体的物体（排行榜的一行）打成一行
    /// </summary>
    static void Print(Transform t)
    {
        GameObject obj = t.gameObject;
        if (!obj.activeInHierarchy)
        {
            return;
        }
        Transform[] children = t.Cast<Transform>().ToArray();
        if (obj.GetComponent<GridLayoutGroup>() != null)
        {
            // Blocks print as a square: 9 children give side 3, so indices 2, 5 and 8 end a line.
            // Each channel becomes two hex digits, so green prints as #00FF00.
            int side = (int)Math.Round(Math.Sqrt(children.Length));
            for (int i = 0; i < children.Length; i++)
            {
                Color c = children[i].GetComponent<Image>().color;
                Console.Write(i + ":#" + string.Concat(new[] { c.r, c.g, c.b }.Select(v => ((int)Math.Round(v * 255)).ToString("X2"))) + (i % side == side - 1 ? "\n" : " "));
            }
            return;
        }
        Text text = obj.GetComponent<Text>();
        Toggle toggle = obj.GetComponent<Toggle>();
        Slider slider = obj.GetComponent<Slider>();
        string shown = text != null ? text.text
            : toggle != null ? (toggle.isOn ? "[x] " : "[ ] ") + obj.name
            : slider != null ? obj.name + " " + slider.value.ToString("0.0", CultureInfo.InvariantCulture) + "/" + slider.maxValue
            : obj.GetComponent<Button>() != null ? "[" + obj.name + "]" : null;
        // An object with nothing of its own to show, whose children are all childless Text
        // objects, prints as one line joined by two spaces, like a rank row of three labels.
        if (shown == null && children.Length > 0 && children.All(c => c.childCount == 0 && c.GetComponent<Text>() != null))
        {
            shown = string.Join("  ", children.Select(c => c.GetComponent<Text>().text));
            // Cleared so that those labels are not printed again, one per line, below.
            children = new Transform[0];
        }
        if (!string.IsNullOrEmpty(shown))
        {
            Console.WriteLine(shown);
        }
        foreach (Transform child in children)
        {
            Print(child);
        }
    }
}
