// 引擎替身：不是 Unity 引擎，只有 src/ 与控制台启动程序调用到的界面组件与事件。
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        readonly List<Action<T>> calls = new List<Action<T>>();

        public void AddListener(Action<T> call)
        {
            calls.Add(call);
        }

        public void Invoke(T arg)
        {
            foreach (Action<T> call in calls.ToList())
            {
                call(arg);
            }
        }
    }

    public class UnityEvent : UnityEvent<object>
    {
        public void AddListener(Action call)
        {
            AddListener(arg => call());
        }

        public void Invoke()
        {
            Invoke(null);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
        public Color color;
    }

    public class Image : Component
    {
        public Color color;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();

        internal override Component Copy()
        {
            Button copy = (Button)base.Copy();
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class ToggleGroup : Component
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class Toggle : Component
    {
        bool on;
        ToggleGroup inGroup;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get => inGroup;
            set
            {
                inGroup = value;
                value.toggles.Add(this);
            }
        }

        /// <summary>
        /// 改变时触发 onValueChanged；组里的开关只能由另一个打开而关上
        /// </summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (value != on && (value || inGroup == null))
                {
                    Set(value);
                }
            }
        }

        void Set(bool value)
        {
            on = value;
            if (value && inGroup != null)
            {
                foreach (Toggle other in inGroup.toggles.Where(t => t != this && t.on).ToList())
                {
                    other.Set(false);
                }
            }
            onValueChanged.Invoke(value);
        }
    }

    public class Slider : Component
    {
        /// <summary>
        /// These are plain fields. Unity's Slider clamps value to its range and fires
        /// onValueChanged, which this stub does not do.
        /// </summary>
        public float value, maxValue;
    }

    /// <summary>
    /// This arranges nothing; in Unity this component lays out its children in a grid.
    /// </summary>
    public class GridLayoutGroup : Component
    {
        public Vector2 cellSize;
    }
}
