// 广告 SDK 的替身：不是 TGSDK，这里没有广告网络，什么广告也不放。
// PreloadAd 之后算作载入了一条广告，ShowAd 用掉它，广告在下一帧关闭并调用 AdCloseCallback。
using System;
using UnityEngine;

namespace Together
{
    public static class TGSDK
    {
        static bool loaded;

        public static Action<string> AdCloseCallback;

        /// <summary>
        /// The app ID is ignored and the body is empty, so no SDK is set up.
        /// </summary>
        public static void Initialize(string appId)
        {
        }

        public static void PreloadAd()
        {
            loaded = true;
        }

        public static bool CouldShowAd(string sceneId) => loaded;

        public static void ShowAd(string sceneId)
        {
            loaded = false;
            new GameObject("TGSDK").AddComponent<AdView>();
        }
    }

    /// <summary>
    /// 正在“播放”的广告：下一帧就关闭
    /// </summary>
    class AdView : MonoBehaviour
    {
        void Update()
        {
            Destroy(gameObject);
            TGSDK.AdCloseCallback?.Invoke("");
        }
    }
}
