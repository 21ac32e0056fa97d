// 引擎替身：不是 Unity 引擎，只有 src/ 与控制台启动程序调用到的值类型、存档、输入、时间与声音。
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// This struct has no x, y or z fields, unlike Unity's Vector3.
    /// </summary>
    public struct Vector3
    {
    }

    public struct Quaternion
    {
        public static Quaternion identity;
    }

    /// <summary>
    /// Only RGB is stored; Unity's Color also has an alpha channel.
    /// </summary>
    public struct Color
    {
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color green => new Color(0, 1, 0);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// 整数：不含 max
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);

        /// <summary>
        /// 浮点数：含 max
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * random.Next(16777217) / 16777216f;

        public static float value => Range(0f, 1f);
    }

    /// <summary>
    /// 本次运行内存中的存档
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static int GetInt(string key) => prefs.GetValueOrDefault(key) as int? ?? 0;
        public static string GetString(string key) => prefs.GetValueOrDefault(key) as string ?? "";

        public static void SetInt(string key, int value)
        {
            prefs[key] = value;
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
        }

        public static void DeleteAll()
        {
            prefs.Clear();
        }
    }

    public enum KeyCode
    {
        None, P, R
    }

    public static class Input
    {
        /// <summary>
        /// 启动程序按下的键，只保持一帧
        /// </summary>
        public static KeyCode down;

        /// <summary>
        /// GetKey is true only in the frame a key is sent, whereas Unity's GetKey stays true for as
        /// long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => key == down;
        public static bool GetKeyDown(KeyCode key) => key == down;
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed value; Unity reports the actual screen height.
        /// </summary>
        public static int height => 2560;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// 扬声器：播放时打印一行，静音时不打印
    /// </summary>
    public class AudioSource : Component
    {
        public bool mute;

        public void Play()
        {
            if (!mute)
            {
                Console.WriteLine("♪ " + gameObject.name);
            }
        }
    }
}
