/*
 * Caches decoded image textures by key in two separate dictionaries: one whose textures may be
 * shrunk to fit the ImageStocker size limits, and one kept at full size. GetTexture and
 * GetTextureRealSize look up or load an entry under the shared MyLock, return a new StockedTexture
 * attached to the cached texture, and add a reference; Release and ReleaseRealSize remove one. GC
 * drops entries that have no references and were not fetched since the previous GC pass, then
 * resets each fetch count. ForceGC ignores the fetch counts, and ForceRelease and Dispose drop
 * every entry. Keys starting with '*' load from a system resource; other keys go through
 * UriHelper.CreateUri.
 */
using System;
using System.Collections.Generic;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common.PhotoMovie
{
    /// <summary>
    /// 画像テクスチャを管理するクラス
    /// </summary>
    class ImageStockTip : IDisposable
    {
        /// <summary>
        /// Passes false, so a finalizer run does nothing and the texture is only freed by an
        /// explicit Dispose.
        /// </summary>
        ~ImageStockTip()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release, Dispose and then null, so a second Dispose call finds MyTexture null and does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            /// デストラクタ、Disposeの両方から呼ばれる可能性があるのでそのチェック
            if (disposing)
            {
                if (MyTexture != null)
                {
                    MyTexture.Release();
                    MyTexture.Dispose();
                    MyTexture = null;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImageStockTip(String key, DesignTexture texture, String format, System.Windows.Size originalsize)
        {
            Key = key;
            // A new entry starts unreferenced; the stocker calls AddRef right after it hands out
            // the first StockedTexture.
            RefCount = 0;
            AttachCount = 0;

            MyFormat = format;
            MyTexture = texture;
            OriginalSize = originalsize;
        }

        /// <summary>
        /// 参照カウントをインクリメント
        /// </summary>
        public int AddRef()
        {
            // AttachCount counts fetches since the last Rotation and Release never lowers it, so
            // GC can still see recent use after the caller has released.
            RefCount++;
            AttachCount++;
            return RefCount;
        }

        /// <summary>
        /// 参照カウントをデクリメント
        /// </summary>
        public int Release()
        {
            // There is no lower bound, so an extra Release can make the count negative; GC's "<=
            // 0" test still treats that as unreferenced.
            RefCount--;
            return RefCount;
        }

        /// <summary>
        /// 世代の交代
        /// </summary>
        public void Rotation()
        {
            // Called by every GC and ForceGC pass for each entry, which starts a new generation of
            // fetch counting.
            AttachCount = 0;
        }

        public String Key { get; private set; }
        public int RefCount { get; private set; }
        public int AttachCount { get; private set; }
        /// <summary>
        /// Becomes null once the entry is disposed.
        /// </summary>
        public DesignTexture MyTexture { get; private set; }
        public String MyFormat { get; private set; }

        public System.Windows.Size OriginalSize { get; private set; }
    }

    /// <summary>
    /// 一枚写真の管理用クラス
    /// </summary>
    class ImageStockerImpl : IDisposable
    {
        /// <summary>
        /// Both dictionaries are guarded by the single MyLock object.
        /// </summary>
        public ImageStockerImpl()
        {
            MyLock = new object();
            MyHash = new Dictionary<String, ImageStockTip>(53);
            MyRealSizeHash = new Dictionary<String, ImageStockTip>(53);
        }

        /// <summary>
        /// Dispose(false) does nothing, so finalization frees no textures.
        /// </summary>
        ~ImageStockerImpl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Fully qualified because this class declares its own GC method, which would otherwise
            // hide System.GC.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every entry in both dictionaries regardless of reference counts; StockedTexture
        /// objects already handed out are not tracked here.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Both the reducible and the real-size entries are disposed here.
                foreach (KeyValuePair<String, ImageStockTip> p in MyHash)
                {
                    p.Value.Dispose();
                }
                MyHash.Clear();
                foreach (KeyValuePair<String, ImageStockTip> p in MyRealSizeHash)
                {
                    p.Value.Dispose();
                }
                MyRealSizeHash.Clear();
            }
        }


        /// <summary>
        /// テクスチャを取得する
        /// </summary>
        public StockedTexture GetTexture(String key)
        {
            // The lock covers lookup, load and insert, so concurrent requests for one key load the
            // file once and share one entry.
            lock (MyLock)
            {
                /// テクスチャが登録されているかどうかチェック
                ImageStockTip outtip = null;
                if (!MyHash.TryGetValue(key, out outtip))
                {
                    System.Windows.Size OriginalSize;

                    String format;
                    // Passing true lets OpenTexture shrink the image when
                    // ImageStocker.CacheLimited is set.
                    var tx = OpenTexture(key, out format, out OriginalSize, true);
                    if (tx == null)
                    {
                        // A failed load caches nothing, so a later call for the same key tries to
                        // load again.
                        return null;
                    }

                    outtip = new ImageStockTip(key, tx, format, OriginalSize);
                    MyHash.Add(key, outtip);
                }
                // Each call builds a new wrapper, but all wrappers for a key are attached to the
                // same cached texture.
                var t = new StockedTexture(key, StockType.CanReduce);
                t.Attach(outtip.MyTexture.TextureType, outtip.MyTexture.Texture);
                t.OriginalSize = outtip.OriginalSize;
                t.SourceFormat = outtip.MyFormat;

                // Counted only after the wrapper is built; each returned StockedTexture should be
                // matched by one Release(key).
                outtip.AddRef();

                return t;
            }
        }

        /// <summary>
        /// テクスチャを取得する(RealSize)
        /// </summary>
        public StockedTexture GetTextureRealSize(String key)
        {
            // Uses MyRealSizeHash, so the same key can be cached twice, once reduced and once at
            // full size.
            lock (MyLock)
            {
                /// テクスチャが登録されているかどうかチェック
                ImageStockTip outtip = null;
                if (!MyRealSizeHash.TryGetValue(key, out outtip))
                {
                    System.Windows.Size OriginalSize;
                    String format;
                    // false means the texture is never reduced, whatever the limits are.
                    var tx = OpenTexture(key, out format, out OriginalSize, false);
                    if (tx == null)
                    {
                        return null;
                    }

                    outtip = new ImageStockTip(key, tx, format, OriginalSize);
                    MyRealSizeHash.Add(key, outtip);
                }
                var t = new StockedTexture(key, StockType.RealSize);
                t.Attach(outtip.MyTexture.TextureType, outtip.MyTexture.Texture);
                t.OriginalSize = outtip.OriginalSize;
                t.SourceFormat = outtip.MyFormat;

                outtip.AddRef();

                return t;
            }
        }

        /// <summary>
        /// 解放する
        /// </summary>
        public void Release(String key)
        {
            lock (MyLock)
            {
                /// テクスチャが登録されているかどうかチェック
                ImageStockTip outtip = null;
                // An unknown key is ignored, and a known one is only decremented: disposal waits
                // for a GC pass.
                if (MyHash.TryGetValue(key, out outtip))
                {
                    if (outtip != null)
                    {
                        outtip.Release();
                    }
                }
            }
        }

        /// <summary>
        /// 解放する(RealSize)
        /// </summary>
        public void ReleaseRealSize(String key)
        {
            lock (MyLock)
            {
                /// テクスチャが登録されているかどうかチェック
                ImageStockTip outtip = null;
                // Only the real-size dictionary is searched, so the caller must use the release
                // method that matches the getter it called.
                if (MyRealSizeHash.TryGetValue(key, out outtip))
                {
                    if (outtip != null)
                    {
                        outtip.Release();
                    }
                }
            }
        }

        public void GC()
        {
            GCBody();
        }

        public void ForceGC()
        {
            ForceGCBody();
        }

        public void ForceRelease()
        {
            ForceReleaseBody();
        }

        /// <summary>
        /// Two-generation sweep. Example: fetch (RefCount 1, AttachCount 1), release (0, 1); the
        /// first GC keeps the entry because AttachCount is 1 and resets it to 0; the second GC
        /// removes it unless it was fetched again in between. Keys are collected first because a
        /// Dictionary cannot be changed while it is being enumerated.
        /// </summary>
        protected virtual void GCBody()
        {
            lock (MyLock)
            {
                {
                    /// 参照カウントがゼロの写真を探す
                    var keylist = new List<String>();
                    foreach (KeyValuePair<String, ImageStockTip> p in MyHash)
                    {
                        if (p.Value.RefCount <= 0 && p.Value.AttachCount == 0)
                        {
                            keylist.Add(p.Key);
                        }
                        // Runs for every entry, including ones about to be removed, so fetch
                        // counting restarts for the survivors.
                        p.Value.Rotation();
                    }
                    /// 上で見つけたものを削除する
                    foreach (String s in keylist)
                    {
                        var t = MyHash[s];
                        // Removed from the dictionary before disposing, so the key no longer maps
                        // to a texture that has been freed.
                        MyHash.Remove(s);
                        t.Dispose();
                    }
                    keylist.Clear();
                }
            }

            // Taken again for the real-size pass, so other threads can get in between the two
            // passes.
            lock (MyLock)
            {
                {
                    /// 参照カウントがゼロの写真を探す
                    var keylist = new List<String>();
                    foreach (KeyValuePair<String, ImageStockTip> p in MyRealSizeHash)
                    {
                        if (p.Value.RefCount <= 0 && p.Value.AttachCount == 0)
                        {
                            keylist.Add(p.Key);
                        }
                        p.Value.Rotation();
                    }
                    /// 上で見つけたものを削除する
                    foreach (String s in keylist)
                    {
                        var t = MyRealSizeHash[s];
                        MyRealSizeHash.Remove(s);
                        t.Dispose();
                    }
                    keylist.Clear();
                }
            }
        }

        /// <summary>
        /// Same as GCBody but without the AttachCount test, so an entry released after a single
        /// fetch is removed on the first pass.
        /// </summary>
        protected virtual void ForceGCBody()
        {
            lock (MyLock)
            {
                {
                    /// 参照カウントがゼロの写真を探す
                    var keylist = new List<String>();
                    foreach (KeyValuePair<String, ImageStockTip> p in MyHash)
                    {
                        if (p.Value.RefCount <= 0)
                        {
                            keylist.Add(p.Key);
                        }
                        p.Value.Rotation();
                    }
                    /// 上で見つけたものを削除する
                    foreach (String s in keylist)
                    {
                        var t = MyHash[s];
                        MyHash.Remove(s);
                        t.Dispose();
                    }
                    keylist.Clear();
                }
            }

            lock (MyLock)
            {
                {
                    /// 参照カウントがゼロの写真を探す
                    var keylist = new List<String>();
                    foreach (KeyValuePair<String, ImageStockTip> p in MyRealSizeHash)
                    {
                        if (p.Value.RefCount <= 0)
                        {
                            keylist.Add(p.Key);
                        }
                        p.Value.Rotation();
                    }
                    /// 上で見つけたものを削除する
                    foreach (String s in keylist)
                    {
                        var t = MyRealSizeHash[s];
                        MyRealSizeHash.Remove(s);
                        t.Dispose();
                    }
                    keylist.Clear();
                }
            }
        }

        /// <summary>
        /// Disposes every entry in both dictionaries even if RefCount is above zero.
        /// </summary>
        protected virtual void ForceReleaseBody()
        {
            lock (MyLock)
            {
                foreach (KeyValuePair<String, ImageStockTip> p in MyHash)
                {
                    p.Value.Dispose();
                }
                MyHash.Clear();
                foreach (KeyValuePair<String, ImageStockTip> p in MyRealSizeHash)
                {
                    p.Value.Dispose();
                }
                MyRealSizeHash.Clear();
            }
        }

        /// <summary>
        /// Reads the named system resource into memory and decodes it. It returns null if the
        /// resource is missing or the bytes cannot be attached as an image, leaving format empty
        /// and size 0x0 in that case.
        /// </summary>
        protected DesignTexture CreateTextureByResource(String name, out String format, out System.Windows.Size originalsize, bool canreduce)
        {
            Byte[] FileBytes = null;
            format = String.Empty;
            originalsize = new System.Windows.Size(0, 0);

            var s = ObjectCreator.GetSystemResource(name);
            if (s != null)
            {
                FileBytes = new Byte[s.Length];
                // Reads the whole stream with a single call sized from its Length.
                s.Read(FileBytes, 0, (int)s.Length);
            }
            else
            {
                return null;
            }

            var handle = new CD2DVideoHandle();

            /// テクスチャ生成
            DesignTexture tx = null;
            try
            {
                if (!handle.CacheTryAttachImage(FileBytes))
                {
                    return null;
                }

                // Example reduction with limits of 1920x1080 and a 3840x1620 image: multiw = 2,
                // multih = 1.5; multiw is larger, so w = 1920 and h = (int)(1620 / 2) = 810,
                // keeping the aspect ratio with the result truncated to whole pixels.
                double limitw = ImageStocker.LimitWidth;
                double limith = ImageStocker.LimitHeight;
                System.Windows.Size orgsize = handle.GetSize();
                originalsize = orgsize;
                double multiw = orgsize.Width / limitw;
                double multih = orgsize.Height / limith;
                // Reduction happens only if at least one side exceeds its limit, the caller allows
                // it, and caching is limited; otherwise the full-size texture is made.
                if (Math.Max(multiw, multih) > 1 && canreduce && ImageStocker.CacheLimited)
                {
                    int w, h;
                    /// 規定サイズを越えている場合は規定内に収まるように縮小
                    if (multiw > multih)
                    {
                        w = (int)(limitw);
                        h = (int)(orgsize.Height / multiw);
                    }
                    else
                    {
                        h = (int)(limith);
                        w = (int)(orgsize.Width / multih);
                    }
                    tx = CD2DVideoHandle.AttachReduce(FileBytes, w, h);
                }
                else
                {
                    tx = CD2DVideoHandle.AttachTex(FileBytes);
                }
                format = handle.GetVideoFormat();
            }
            finally
            {
                // Runs on every path, including the early null return, so the decode handle is
                // always disposed.
                handle.Dispose();
            }

            return tx;
        }

        /// <summary>
        /// Returns a fresh DesignTexture attached to the loaded texture's type and handle, or null
        /// if nothing could be loaded. The outer finally disposes the intermediate tx on every path
        /// where it was set.
        /// </summary>
        protected DesignTexture OpenTexture(String filename, out String format, out System.Windows.Size originalsize, bool canreduce)
        {
            DesignTexture tx = null;
            try
            {
                format = String.Empty;
                originalsize = new System.Windows.Size(0, 0);

                // An empty filename makes this index throw IndexOutOfRangeException; nothing
                // catches it, so it leaves GetTexture after the lock is released.
                if (filename[0] == '*')
                {
                    var name = filename.Substring(1);

                    tx = CreateTextureByResource(name, out format, out originalsize, canreduce);
                    if (tx == null)
                    {
                        return null;
                    }
                }
                else
                {
                    /// フィルターのプラグインを使って読みこむための準備
                    var handle = new CD2DVideoHandle();

                    try
                    {
                        var uri = UriHelper.CreateUri(filename);
                        handle.CacheAttach(uri);

                        /// 画像じゃなかったり宣言違いのファイルは受け入れない
                        if (!handle.IsImage)
                        {
                            return null;
                        }

                        /// テクスチャ生成
                        double limitw = ImageStocker.LimitWidth;
                        double limith = ImageStocker.LimitHeight;
                        System.Windows.Size orgsize = handle.GetSize();
                        originalsize = orgsize;
                        double multiw = orgsize.Width / limitw;
                        double multih = orgsize.Height / limith;
                        // Same reduction rule and arithmetic as CreateTextureByResource, but
                        // reading from the URI instead of a byte array.
                        if (Math.Max(multiw, multih) > 1 && canreduce && ImageStocker.CacheLimited)
                        {
                            int w, h;
                            /// 規定サイズを越えている場合は規定内に収まるように縮小
                            if (multiw > multih)
                            {
                                w = (int)(limitw);
                                h = (int)(orgsize.Height / multiw);
                            }
                            else
                            {
                                h = (int)(limith);
                                w = (int)(orgsize.Width / multih);
                            }
                            tx = CD2DVideoHandle.AttachReduce(uri, w, h);
                        }
                        else
                        {
                            tx = CD2DVideoHandle.AttachTex(uri);
                        }
                        // A failed texture creation returns null before the format is read, so
                        // format stays empty.
                        if (tx == null)
                        {
                            return null;
                        }
                        format = handle.GetVideoFormat();
                    }
                    finally
                    {
                        handle.Dispose();
                    }
                }

                // tx can only be non-null here, since every failure path above has already
                // returned.
                var mytx = new DesignTexture();
                mytx.Attach(tx.TextureType, tx.Texture);
                return mytx;
            }
            finally
            {
                if (tx != null)
                {
                    tx.Dispose();
                }
            }
        }

        /// <summary>
        /// Protected so that overrides of GCBody, ForceGCBody and ForceReleaseBody can lock the
        /// same object.
        /// </summary>
        protected Object MyLock { get; private set; }
        /// <summary>
        /// Holds the textures that may be reduced; MyRealSizeHash holds the full-size ones. Entries
        /// are keyed by the same string passed to the getters.
        /// </summary>
        private Dictionary<String, ImageStockTip> MyHash { get; set; }
        private Dictionary<String, ImageStockTip> MyRealSizeHash { get; set; }
    }
}
