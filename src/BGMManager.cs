using UnityEngine;

/// <summary>
/// 背景音乐管理类，从 Splash 场景起跨场景保留
/// </summary>
public class BGMManager : MonoBehaviour
{
    public static BGMManager instance;
    public AudioSource bgm;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 背景音乐静音或取消静音
    /// </summary>
    /// <param name="isMuted">是否静音</param>
    public void Mute(bool isMuted)
    {
        bgm.mute = isMuted;
    }
}
