/*
 * Opens a video or image source described by a VideoCacheTaskViewModel and returns the frame for a
 * requested time as a DesignTexture. DataBinding stores the view model, subscribes to its changes
 * and opens the source, and every later UpdateTrigger change closes and reopens it. The bytes come
 * from the embedded resource named by BinaryKey if one is set, otherwise from Binary; with
 * neither, the Source URI is used. Each render disposes the previously kept frame before fetching
 * the next one. The last requested time is remembered so that DoRenderHint can fetch the same
 * frame again for pre-render.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
    /// <summary>
    /// 映像・画像ソースを開いて、時刻のフレームを取り出します
    /// VideoCacheTaskViewModelのソース(Source/Binary/BinaryKey)が変わると、その場で開き直します。
    /// </summary>
    public class VideoCacheTask : IDisposable
    {
        /// <summary>
        /// Set by DataBinding. Open reads it without a null check, so DataBinding has to be called
        /// before anything can be opened.
        /// </summary>
        private VideoCacheTaskViewModel _viewmodel;
        /// <summary>
        /// Null while no source is set or after Close or a failed Open; the getters then return
        /// zero or empty values, and DoRender returns null.
        /// </summary>
        private CD2DVideoHandle _handle;
        /// <summary>
        /// 最後に取り出したフレーム(ReleaseKeepTextureか次の取り出しまで保持)
        /// </summary>
        private DesignTexture _keeptexture;
        /// <summary>
        /// Time from the last DoRender or StandBy; DoRenderHint renders again at this time.
        /// </summary>
        private long _lasttime;

        /// <summary>
        /// 処理は呼び出し元のスレッドで同期して行うので、dispatcherとownerは保持しません
        /// </summary>
        public VideoCacheTask(Dispatcher dispatcher, ChildControlBase owner)
        {
        }

        /// <summary>
        /// プリレンダー専用(常に書き出し用のフレームを取り出す)
        /// </summary>
        public static bool IsPreRenderOnly { get; set; }

        /// <summary>
        /// Subscribes before opening, so later UpdateTrigger changes reopen the source. Open may
        /// throw PhotoMovieException from here when the resource is missing or the bytes cannot be
        /// attached.
        /// </summary>
        public void DataBinding(VideoCacheTaskViewModel viewmodel)
        {
            _viewmodel = viewmodel;
            _viewmodel.PropertyChanged += ViewModelPropertyChanged;
            Open();
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only UpdateTrigger reopens. Changing Source, Binary or BinaryKey alone has no effect
            // until this property is raised.
            if (e.PropertyName == "UpdateTrigger")
            {
                Open();
            }
        }

        /// <summary>
        /// ソースを開き直します。BinaryKeyは"*リソース名"の埋め込みリソースです
        /// </summary>
        private void Open()
        {
            // Closing first also disposes the kept frame, so if the reopen fails or there is no
            // source, _handle stays null and every getter returns its default.
            Close();
            byte[] binary = _viewmodel.Binary;
            string key = _viewmodel.BinaryKey;
            if (!string.IsNullOrEmpty(key))
            {
                // Substring(1) drops the first character of the key before the lookup. The
                // resource bytes then replace any Binary value.
                using (Stream stream = ObjectCreator.GetSystemResource(key.Substring(1)))
                {
                    if (stream == null)
                    {
                        throw new PhotoMovieException(BasicErrorCode.ResourceFileNotFound, key, GetType());
                    }
                    // The buffer is sized from the stream length.
                    binary = new byte[stream.Length];
                    stream.Read(binary, 0, binary.Length);
                }
            }
            // With neither bytes nor a Source path there is nothing to open, and the task stays
            // closed.
            if (binary == null && string.IsNullOrEmpty(_viewmodel.Source))
            {
                return;
            }
            CD2DVideoHandle handle = new CD2DVideoHandle();
            if (binary != null)
            {
                // Bytes win over Source. On failure the new handle is disposed before throwing, so
                // no half-opened handle is left behind.
                if (!handle.CacheTryAttachImage(binary))
                {
                    handle.Dispose();
                    throw new PhotoMovieException(BasicErrorCode.VideoSourceWrong, "Failed to Open Binary " + key, GetType());
                }
            }
            else
            {
                // Reached only when Source is non-empty; the path is turned into a URI first.
                handle.CacheAttach(UriHelper.CreateUri(_viewmodel.Source));
            }
            // Assigned only after a successful attach, so _handle never refers to a handle that
            // failed to open.
            _handle = handle;
        }

        private void Close()
        {
            ReleaseKeepTexture();
            if (_handle != null)
            {
                _handle.Dispose();
                _handle = null;
            }
        }

        #region Source
        public Size GetSourceSize()
        {
            return _handle == null ? new Size(0, 0) : _handle.GetSize();
        }

        /// <summary>
        /// No trimming is done, so the original size is the same as the source size.
        /// </summary>
        public Size GetOriginalSize()
        {
            return GetSourceSize();
        }

        public long GetDuration()
        {
            return _handle == null ? 0 : _handle.GetDuration();
        }

        public double GetFramerate()
        {
            return _handle == null ? 0 : _handle.GetFramerate();
        }

        public string GetVideoFormat()
        {
            return _handle == null ? string.Empty : _handle.GetVideoFormat();
        }

        /// <summary>
        /// トリミングはしないので、オフセットは常に0
        /// </summary>
        public Point GetCurrentOffset()
        {
            return new Point(0, 0);
        }

        public bool IsCurrentTrimming()
        {
            return false;
        }
        #endregion

        #region Render
        public DesignTexture DoRender(long time)
        {
            return DoRender(time, false, false);
        }

        public DesignTexture DoRender(long time, bool preview, bool prerender)
        {
            return DoRender(time, preview, prerender, false);
        }

        /// <summary>
        /// ソース時刻time(BeginPositionからの時刻)のフレーム。ループ指定なら長さで折り返します。
        /// 再生中でなければシーク、プリレンダー中は書き出し用に取り出します。
        /// </summary>
        /// <param name="stock">ストック素材用(フレームはどちらも同じ)</param>
        public DesignTexture DoRender(long time, bool preview, bool prerender, bool stock)
        {
            if (_handle == null)
            {
                return null;
            }
            ReleaseKeepTexture();
            _lasttime = time;
            // Source position: BeginPosition plus the requested time. length is the playable part
            // after BeginPosition.
            long position = _viewmodel.BeginPosition + time;
            long length = GetDuration() - _viewmodel.BeginPosition;
            // The length > 0 check avoids a modulo by zero. Example: with duration 10000,
            // BeginPosition 2000, time 9000 and IsLoop set, length is 8000 and the position is
            // 2000 + 9000 % 8000 = 3000.
            if (_viewmodel.IsLoop && length > 0)
            {
                position = _viewmodel.BeginPosition + time % length;
            }
            // The second argument is true only outside both preview and pre-render. The third is
            // true during pre-render or whenever IsPreRenderOnly is set. The returned texture
            // stays owned by this task and is disposed by the next render, StandBy,
            // ReleaseResource, Close or Dispose.
            _keeptexture = _handle.RenderingVideoTexture(position, !(preview || prerender), prerender || IsPreRenderOnly);
            return _keeptexture;
        }

        /// <summary>
        /// プリレンダー用に、最後に取り出した時刻のフレームを書き出し用で取り出します
        /// </summary>
        public DesignTexture DoRenderHint(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, bool rotate)
        {
            return DoRenderHint(rendertarget, matrix, new Rect(0, 0, 1, 1), rotate);
        }

        public DesignTexture DoRenderHint(CD2DRenderTarget rendertarget, DesignMatrix4x4 matrix, Rect area, bool rotate)
        {
            // rendertarget, matrix, area and rotate are ignored. This renders _lasttime again as a
            // pre-render frame, replacing the kept texture.
            return DoRender(_lasttime, false, true);
        }

        public void ReleaseKeepTexture()
        {
            if (_keeptexture != null)
            {
                _keeptexture.Dispose();
                _keeptexture = null;
            }
        }
        #endregion

        #region StandBy
        /// <summary>
        /// Drops the kept frame and records time for a later DoRenderHint; no frame is fetched
        /// ahead.
        /// </summary>
        public void StandBy(StandByControlParam param, long time)
        {
            ReleaseKeepTexture();
            _lasttime = time;
        }

        /// <summary>
        /// フレームはその場で取り出すので、先読みはしません
        /// </summary>
        public void StandByRunningPreview(long time)
        {
        }

        public void ReleaseResource(StandByControlParam param)
        {
            ReleaseKeepTexture();
        }

        /// <summary>
        /// フレームはその場で取り出すので、常に準備済み
        /// </summary>
        public bool StandByNextFrame(long time)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Unsubscribes before closing, so a later UpdateTrigger cannot reopen a disposed task.
        /// </summary>
        public void Dispose()
        {
            if (_viewmodel != null)
            {
                _viewmodel.PropertyChanged -= ViewModelPropertyChanged;
            }
            Close();
        }
    }
}
