/*
 * Static front for one shared ImageStockerImpl. Each public method fetches that instance lazily
 * and forwards the call with the same key, so callers never hold the stocker itself. Textures come
 * out through GetTexture or GetTextureRealSize, and go back through Release or ReleaseRealSize,
 * which StockedTexture calls when it is disposed.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common.PhotoMovie
{
    /// <summary>
    /// 基本的なテクスチャをストックしておくためのクラスで
    /// レンダリングごとにファイルから読んだりするのを減らす
    /// </summary>
    public static class ImageStocker
    {
        private static ImageStockerImpl _singleton = null;
        private static object __singletonlock = new object();
        /// <summary>
        /// Both creation and the read happen under __singletonlock, so concurrent first calls still
        /// produce a single instance.
        /// </summary>
        private static ImageStockerImpl GetImageStocker()
        {
            lock(__singletonlock){
                if(_singleton == null){
                    _singleton = new ImageStockerImpl();
                }
                return _singleton;
            }
        }

        public static StockedTexture GetTexture(string key)
        {
            return (GetImageStocker().GetTexture(key));
        }

        /// <summary>
        /// Forwards to the same GetTexture call as GetTexture, so the two behave alike.
        /// </summary>
        public static StockedTexture TryGetTexture(string key)
        {
            return (GetImageStocker().GetTexture(key));
        }

        public static StockedTexture GetTextureRealSize(string key)
        {
            return (GetImageStocker().GetTextureRealSize(key));
        }

        public static void Release(string key)
        {
            GetImageStocker().Release(key);
        }

        public static void ReleaseRealSize(string key)
        {
            GetImageStocker().ReleaseRealSize(key);
        }

        public static void GC()
        {
            GetImageStocker().GC();
        }

        public static void ForceGC()
        {
            GetImageStocker().ForceGC();
        }

        public static void ForceRelease()
        {
            GetImageStocker().ForceRelease();
        }
        /// <summary>
        /// Public settings with defaults true, 640 and 480. The accessors store and return values
        /// without any checks.
        /// </summary>
        public  static bool CacheLimited = true;

        private static double _limitwidth = 640;
        private static double _limitheight = 480;
        public static double LimitWidth
        {
            get { return _limitwidth; }
            set { _limitwidth = value; }
        }
        public static double LimitHeight
        {
            get { return _limitheight; }
            set { _limitheight = value; }
        }
    }
}
