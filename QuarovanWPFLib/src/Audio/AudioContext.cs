/*
 * Holds one audio element bound to a view model and scales its sample buffers by an animated
 * volume on the audio thread. Before playback, CacheAnimateParam runs on the UI thread, samples
 * BaseVolume every 100 ms into an array and records BeginTime with it. DoAnimate later reads only
 * that array and that time, so it never touches a DependencyObject. The array reference is
 * replaced as a whole, so a callback sees either the old cache or the new one. A change of the
 * animation list is passed on to AnimationHandle.Recreate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Audio
{
    /// <summary>
    /// 音声要素1つ分(AudioViewModelのコントロール)
    /// 再生位置とアニメーションした音量(BaseVolume)を、音声スレッドのコールバック(DoAnimate)でバッファに掛けます。
    /// </summary>
    public class AudioContext : BasicChildControlBase
    {
        /// <summary>
        /// 音量をキャッシュする間隔(100ミリ秒)
        /// </summary>
        private const long CacheStep = 100 * TimeSpan.TicksPerMillisecond;
        /// <summary>
        /// 音声スレッドはDependencyObjectを読めないので、音量はここに写してから使う
        /// </summary>
        private double[] _volumecache;
        /// <summary>
        /// Timeline start that index 0 of the cache refers to. It is copied from BeginTime together
        /// with the cache, so DoAnimate can map playback time to entries without reading BeginTime.
        /// </summary>
        private long _cachebegintime;

        public void Initialize(object model)
        {
            DataContext = model;
        }

        /// <summary>
        /// AudioAnimations is the only property here bound with an explicit source path,
        /// Animations; ObjectNameProperty and ActiveProperty are declared by the base class.
        /// </summary>
        protected override void DataBinding()
        {
            DoBind(ObjectNameProperty);
            DoBind(ActiveProperty);
            DoBind(SourceProperty);
            DoBind(BeginPositionProperty);
            DoBind(BeginTimeProperty);
            DoBind(DurationProperty);
            DoBind(LoopProperty);
            DoBind(BaseVolumeProperty);
            DoBind(AudioAnimationsProperty, "Animations");
        }

        #region Property
        public AudioControler PlayControler { get; set; }

        public CAudioContext AttachContext { get; set; }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Resolved through PathSupport.GetFullPath on every read; nothing is cached.
        /// </summary>
        public string SourceFullPath
        {
            get { return PathSupport.GetFullPath(Source); }
        }

        public long BeginPosition
        {
            get { return (long)GetValue(BeginPositionProperty); }
            set { SetValue(BeginPositionProperty, value); }
        }

        public long BeginTime
        {
            get { return (long)GetValue(BeginTimeProperty); }
            set { SetValue(BeginTimeProperty, value); }
        }

        public override long Duration
        {
            get { return (long)GetValue(DurationProperty); }
            protected set { SetValue(DurationProperty, value); }
        }

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        public double BaseVolume
        {
            get { return (double)GetValue(BaseVolumeProperty); }
            set { SetValue(BaseVolumeProperty, value); }
        }

        public ObservableCollection<IBasicViewModel> AudioAnimations
        {
            get { return (ObservableCollection<IBasicViewModel>)GetValue(AudioAnimationsProperty); }
            set { SetValue(AudioAnimationsProperty, value); }
        }
        #endregion

        #region Animation
        /// <summary>
        /// 再生前(UIスレッド)に、音量のアニメーションをCacheStepごとに求めておきます
        /// </summary>
        public void CacheAnimateParam()
        {
            // One entry per 100 ms of Duration plus two, so the end of the element and a last
            // partial step are still covered. For a Duration of 2.5 s (25,000,000 ticks) that is
            // 25 + 2 = 27 entries, for offsets 0 to 2.6 s. A zero or negative Duration still gives
            // two entries.
            double[] cache = new double[Math.Max(0, Duration / CacheStep) + 2];
            for (int i = 0; i < cache.Length; i++)
            {
                // Entry i holds what GetAnimateValue returns for BaseVolume at offset i *
                // CacheStep from the element's start, so entry 12 is the value at 1.2 s.
                cache[i] = (double)GetAnimateValue(BaseVolumeProperty, i * CacheStep);
            }
            _cachebegintime = BeginTime;
            // Assigned last, as a complete new array, so a DoAnimate call running meanwhile keeps
            // using the array it already read and never sees a half-filled one.
            _volumecache = cache;
        }

        /// <summary>
        /// 音声スレッドからのコールバック。timeは再生位置で、その時刻の音量をバッファに掛けます
        /// </summary>
        public void DoAnimate(int[] buffer, long time, long slicesum)
        {
            // Read once into a local, so the null check, the bounds and the lookup all use the
            // same array even if CacheAnimateParam replaces it during this call.
            double[] cache = _volumecache;
            if (cache == null)
            {
                // Without a cache the samples pass through unscaled.
                return;
            }
            // The offset from the element's start is counted in whole 100 ms steps and clamped to
            // the array. With a begin of 10 s and a time of 11.25 s the offset is 12,500,000
            // ticks, which gives index 12. Times before the start use entry 0, and times past the
            // end reuse the last entry.
            long index = Math.Max(0, Math.Min(cache.Length - 1, (time - _cachebegintime) / CacheStep));
            // One volume is applied to the whole buffer, so the volume changes at most once per
            // callback and in 100 ms steps.
            double volume = cache[index];
            for (int i = 0; i < buffer.Length; i++)
            {
                // The int cast truncates the product toward zero; with BaseVolume's default of 1.0
                // each sample keeps its value.
                buffer[i] = (int)(buffer[i] * volume);
            }
        }

        private static void OnChangedAudioAnimations(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            AudioContext context = depend as AudioContext;
            try
            {
                // The handle is rebuilt from the new list; a value that is not an IList arrives as
                // null.
                context.AnimationHandle.Recreate(args.NewValue as IList);
            }
            catch (CommonException ex)
            {
                // Only CommonException is reported and swallowed here; any other exception
                // propagates out of the property-change callback.
                ex.Report();
            }
        }
        #endregion

        public void ResourceCheck(List<string> checklist)
        {
            // An empty Source means no audio and is never checked. Only a Source that is set and
            // that AudioValidator rejects is reported.
            if (!string.IsNullOrEmpty(Source) && !AudioValidator.IsValid(Source))
            {
                // Each message starts with the runtime type name and ObjectName, for example
                // "[AudioContext bgm] ...", and is appended to the caller's list, so the problems
                // of many elements collect in one place.
                checklist.Add("[" + GetType().Name + " " + ObjectName + "] " + MakeErrorMessage.CreateResourceCheckError(Source, ValidationError.TargetNotExist));
            }
        }

        #region DependencyProperty
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(AudioContext), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty BeginPositionProperty =
            DependencyProperty.Register("BeginPosition", typeof(long), typeof(AudioContext), new PropertyMetadata(0L));

        public static readonly DependencyProperty BeginTimeProperty =
            DependencyProperty.Register("BeginTime", typeof(long), typeof(AudioContext), new PropertyMetadata(0L));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(long), typeof(AudioContext), new PropertyMetadata(0L));

        public static readonly DependencyProperty LoopProperty =
            DependencyProperty.Register("Loop", typeof(bool), typeof(AudioContext), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to 1.0, so an element with no bound volume leaves its samples unchanged.
        /// </summary>
        public static readonly DependencyProperty BaseVolumeProperty =
            DependencyProperty.Register("BaseVolume", typeof(double), typeof(AudioContext), new PropertyMetadata(1.0));

        /// <summary>
        /// Only replacing the whole collection triggers OnChangedAudioAnimations; adding or
        /// removing items in the same ObservableCollection does not.
        /// </summary>
        public static readonly DependencyProperty AudioAnimationsProperty =
            DependencyProperty.Register("AudioAnimations", typeof(ObservableCollection<IBasicViewModel>), typeof(AudioContext),
                new PropertyMetadata(null, OnChangedAudioAnimations));
        #endregion
    }
}
