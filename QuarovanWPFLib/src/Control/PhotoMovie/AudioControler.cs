/*
 * Drives the timing of a photo movie's audio and pictures. Each DoTrigger call, normally made from
 * the WPF rendering event after TriggerSelf, moves TriggerTime forward from the audio player's
 * sync time, from a clock, or from a wall-clock frame throttle. In PreRender mode it steps frame
 * by frame instead and feeds sampled audio into a sink writer. Most state lives in dependency
 * properties that Initialize binds to a view model. Changes to MyStatus run a small state machine
 * (Preview, Stop, PreRender, StopPreRender), and changes to AudioElements rebuild the AudioContext
 * list and its player contexts. A status stored in reservechangestatus is applied on the next
 * DoTrigger, which lets a status-change handler schedule a later Stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Audio;
using Quarovan.WPFLibCore;
using Quarovan.WPFLibCore.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
	/// <summary>
	/// Audioトリガー管理
	/// </summary>
	public class AudioControler :  DependencyObject , IDisposable
	{	
		#region Private Members
		/// <summary>
		/// Status to apply on the next DoTrigger call in place of a normal tick; Initial means
		/// nothing is pending. Storing it here instead of setting MyStatus moves the change out of
		/// the MyStatusChanged call that is running now.
		/// </summary>
		private PlayStatus reservechangestatus;
		/// <summary>
		/// Wall-clock time in milliseconds before which FramePriority mode skips drawing; 0 means
		/// no schedule has been set yet.
		/// </summary>
		private long _framenextdraw;
		/// <summary>
		/// Index of the last frame placed during PreRender; frame n sits at n * 1000000000 /
		/// OutputFramerate ticks.
		/// </summary>
		private long _myframe;
		/// <summary>
		/// Frame time up to which audio has been pulled into the sink writer; it grows by
		/// _audioskip for each sampled block.
		/// </summary>
		private long _nextaudioout;
		/// <summary>
		/// Step added to _nextaudioout for each block, taken from the sampling player's slice count
		/// when PreRender is set up.
		/// </summary>
		private long _audioskip;
		/// <summary>
		/// True between PreRender setup and its first tick, which restarts output at time 0.
		/// </summary>
		private bool _firstprerender;
		/// <summary>
		/// Writer built by DoPreRender(prev) and held here until the first render tick publishes it
		/// through SinkWriter.
		/// </summary>
		private CSinkWriterWrapper _stocksinkwriter;
		private const int _audiocontexthashsize = 11;
		/// <summary>
		/// Maps each element's HashKey to its AudioContext, so RemoveContext can find the context
		/// of a removed view model.
		/// </summary>
		private Hashtable _audiocontexthash;
		/// <summary>
		/// Deadline in DateTime ticks after which a pending UI seek is applied; 0 means no seek is
		/// pending.
		/// </summary>
		private long _prevUITriggerTime;
		/// <summary>
		/// Optional canvas that FramePriority mode asks whether it is ready for the next frame;
		/// when it is null, that check is skipped.
		/// </summary>
		private ContextCanvas _contextcanvas;
		/// <summary>
		/// Boundary in ticks that the trigger time must pass before TriggerTime changes again. It
		/// is recomputed on each tick and reset to 0 in FramePriority mode.
		/// </summary>
		private long _nextburstposition;
		#endregion
		#region Class Members
		/// <summary>
		/// Frames per second used by the FramePriority throttle and its slot rounding; one value is
		/// shared by all instances.
		/// </summary>
		static private long _framepriorityrate = 15;
		static public long FramePriorityRate
		{
			get { return _framepriorityrate;}
			set { _framepriorityrate = value;}
		}
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// Leaves AudioPlay null, so Initialize must run before any binding or element change that
		/// needs the player.
		/// </summary>
		public AudioControler()
		{
			MyClock = new CClockHandler();
			_audiocontexthash = new Hashtable(_audiocontexthashsize);
			AudioContexts = new List<AudioContext>();
			reservechangestatus = PlayStatus.Initial;
			_contextcanvas = null;
			FramePriority = false;
		}
		/// <summary>
		/// Same setup as the parameterless constructor, but keeps the canvas for the FramePriority
		/// frame-readiness check.
		/// </summary>
		public AudioControler(ContextCanvas canvas)
		{
			MyClock = new CClockHandler();
			_audiocontexthash = new Hashtable(_audiocontexthashsize);
			AudioContexts = new List<AudioContext>();
			reservechangestatus = PlayStatus.Initial;
			_contextcanvas = canvas;
			FramePriority = false;
	    }
		/// <summary>
		/// Dispose(false) releases nothing, so only an explicit Dispose frees the players and
		/// detaches the event handlers.
		/// </summary>
		~AudioControler()
		{
		    Dispose(false);
		}

		public void Dispose()
		{
		    Dispose(true);
		    GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		    if (disposing)
		    {
        // CompositionTarget.Rendering is a static event. While the handler stays attached, it
        // keeps this instance reachable and keeps calling DoTrigger.
        CompositionTarget.Rendering -= CompositionTarget_Rendering;

		        if (AudioElements != null)
		        {
		            AudioElements.CollectionChanged -= AudioElements_CollectionChanged;
		        }

		        if (AudioPlay != null)
		        {
		            AudioPlay.Dispose();
		            AudioPlay = null;
		        }

		        if (SamplingPlay != null)
		        {
		            SamplingPlay.Dispose();
		            SamplingPlay = null;
		        }

		        if (MyClock != null)
		        {
		            MyClock.Dispose();
		            MyClock = null;
		        }

		        if (AudioContexts != null)
		        {
		            foreach (AudioContext ct in AudioContexts)
		            {
		                ct.Dispose();
		            }
		            AudioContexts.Clear();
		        }

		        if (_audiocontexthash != null)
		        {
		            _audiocontexthash.Clear();
		            _audiocontexthash = null;
		        }

		        // Detaching here stops the view model's UI trigger event from calling back into a
		        // disposed instance.
		        if (DataContext != null)
		        {
		            DataContext.UITriggerEvent -= OnChangedTriggerTimeByUI;
		            DataContext = null;
		        }
		    }
		}
		#endregion
		#region Public Method
		public void Initialize(object source)
		{
			// AudioPlay is created before binding because binding AudioElements runs
			// OnChangedAudioElements, and its AddContext throws when AudioPlay is null.
			AudioPlay = new AudioPlay();
			AudioPlay.Init();
			DataBinding(source);
		}

		protected void DataBinding(object source)
		{
			// MyStatus, TriggerTime and SinkWriter use the two-way helper, so changes made here
			// reach the source; the other properties use DoBind.
			BasicChildControlBase.DoBindTwoWay(this,MyStatusProperty, source);
			BasicChildControlBase.DoBindTwoWay(this,TriggerTimeProperty, source);
			BasicChildControlBase.DoBind(this,DurationProperty, source);
			BasicChildControlBase.DoBind(this,AudioElementsProperty, source);
			BasicChildControlBase.DoBindTwoWay(this,SinkWriterProperty,source);

			BasicChildControlBase.DoBind(this,CanvasWidthProperty, source);
			BasicChildControlBase.DoBind(this,CanvasHeightProperty, source);
			BasicChildControlBase.DoBind(this,OutputFileNameProperty, source);
			BasicChildControlBase.DoBind(this,OutputMovieFormatProperty, source);
			BasicChildControlBase.DoBind(this,OutputAudioSamplesProperty, source);
			BasicChildControlBase.DoBind(this,OutputAudioBitrateProperty, source);

			BasicChildControlBase.DoBind(this,OutputBitrateProperty, source);
			BasicChildControlBase.DoBind(this,OutputFramerateProperty, source);
			BasicChildControlBase.DoBind(this,OutputQualityRateProperty, source);

			BasicChildControlBase.DoBind(this,UITriggerTimeProperty, source);

			BasicChildControlBase.DoBind(this,ExtendValueProperty,source);
			BasicChildControlBase.DoBind(this,FramePriorityProperty,source);

			BasicChildControlBase.DoBind(this,OutputRollProperty, source);
			BasicChildControlBase.DoBind(this,LimitTailProperty, source);
			BasicChildControlBase.DoBind(this,HeadBlankProperty, source);
			BasicChildControlBase.DoBind(this,TailBlankProperty, source);
			BasicChildControlBase.DoBind(this,UpdateEnableProperty,source);
			BasicChildControlBase.DoBind(this,PreviewRateProperty,source);

			// Only a ContextHandlerViewModel source supplies UI seek events and receives the
			// end-of-preview and end-of-output calls. Any other source leaves DataContext null,
			// and those steps are skipped.
			DataContext = source as ContextHandlerViewModel;
			if (DataContext != null)
			{
				DataContext.UITriggerEvent += OnChangedTriggerTimeByUI;
			}
		}

		private void OnChangedTriggerTimeByUI(object sender, EventArgs args)
		{
			TriggerTimeChangedByUI();
		}

		/// <summary>
		/// Stops playback, then seeks at once or arms a delayed seek. UITriggerBindingGap always
		/// returns one second of ticks, so the seek is always delayed. Each new UI event pushes the
		/// deadline another second out, and CheckUITrigger applies UITriggerTime once the deadline
		/// passes.
		/// </summary>
		protected virtual void TriggerTimeChangedByUI()
		{
			MyStatus = PlayStatus.Stop;
			if (UITriggerBindingGap != 0)
			{
				_prevUITriggerTime = DateTime.Now.Ticks + UITriggerBindingGap;
			}else{
				TriggerTime = UITriggerTime;
				SetPlayPosition();
			}
			
		}

		private void CheckUITrigger()
		{
			// Runs on each non-PreRender tick. Clearing the deadline before seeking makes a
			// pending seek fire only once.
			if (_prevUITriggerTime != 0 )
			{
				if(_prevUITriggerTime<=DateTime.Now.Ticks)
				{
					_prevUITriggerTime = 0;
					TriggerTime = UITriggerTime;
					SetPlayPosition();
				}
			}
		}

		protected void SetPlayPosition()
		{
			// Seeks both the audio player and the clock, so whichever one drives DoTrigger resumes
			// from TriggerTime.
			if(AudioPlay!=null)AudioPlay.SetPlayPosition(TriggerTime);
			if(MyClock!=null)MyClock.AdjustTimeAndTrigger(TriggerTime);
		}

		/// <summary>オーディオタイミングを自身でトリガーする</summary>
		public void TriggerSelf()
		{
		    // Call this once. Each call subscribes the handler again, which makes DoTrigger run
		    // once per subscription per frame, and Dispose removes only one subscription.
		    CompositionTarget.Rendering += CompositionTarget_Rendering;
		}

		/// <summary>自身でトリガーさせた場合に来るOSレンダリングイベント</summary>
		private void CompositionTarget_Rendering(object sender, EventArgs e)
		{
		    // Runs once per WPF render pass.
		    DoTrigger();
		}
		#endregion
		#region Protected/Public Property
		protected ContextHandlerViewModel DataContext{get;private set;}

		protected CClockHandler MyClock{get;set;}
		protected AudioPlay AudioPlay{get;set;}
		/// <summary>
		/// Player that pulls audio samples for the writer during PreRender; it is null outside a
		/// render.
		/// </summary>
		protected AudioPlay SamplingPlay{get;set;}
		protected List<AudioContext> AudioContexts{get;set;}

		protected void UpdateEnableChanged()
		{
		    // Acts only while previewing. Enabling restarts audio from freshly cached animation
		    // parameters and resyncs the clock to TriggerTime; disabling pauses audio at
		    // TriggerTime. In FramePriority mode the audio player is left alone in both cases.
		    if (MyStatus != PlayStatus.Preview)
		    {
		        return;
		    }
		    if (UpdateEnable)
		    {
		        if (!FramePriority)
		        {
		            // With no audio contexts there is nothing to play, and the clock alone carries
		            // time.
		            if (AudioContexts.Count != 0)
		            {
		                foreach (AudioContext ct in AudioContexts)
		                {
		                    ct.CacheAnimateParam();
		                }
		                AudioPlay.Play();
		            }
		        }
		        MyClock.AdjustTime(TriggerTime);
		    }else{
		        if (!FramePriority)
		        {
		            if (AudioPlay != null)
		            {
		                AudioPlay.Pause(TriggerTime);
		            }
		        }
		    }
		}

		public PlayStatus MyStatus
		{
			get { return (PlayStatus)GetValue(MyStatusProperty); }
			set { SetValue(MyStatusProperty, value); }
		}

		public long TriggerTime
		{
			get { return (long)GetValue(TriggerTimeProperty); }
			set { SetValue(TriggerTimeProperty, value); }
		}
		public long UITriggerTime
		{
			get { return (long)GetValue(UITriggerTimeProperty); }
			set { SetValue(UITriggerTimeProperty, value);}
		}
		/// <summary>
		/// Always 10000000 ticks (one second), so every UI seek goes through the delayed path.
		/// </summary>
		public long UITriggerBindingGap{get{return TimeSpan.TicksPerSecond;}}
	
		public long Duration
		{
			get { return (long)GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}

		public ObservableCollection<PencilViewModelBase> AudioElements
		{
			get { return (ObservableCollection<PencilViewModelBase>)GetValue(AudioElementsProperty); }
			set { SetValue(AudioElementsProperty, value); }
		}

		public CSinkWriterWrapper SinkWriter
		{
			get { return (CSinkWriterWrapper)GetValue(SinkWriterProperty); }
			set { SetValue(SinkWriterProperty, value); }
		}

		public double CanvasWidth
		{
			get { return (double)GetValue(CanvasWidthProperty); }
			set { SetValue(CanvasWidthProperty, value); }
		}

		public double CanvasHeight
		{
			get { return (double)GetValue(CanvasHeightProperty); }
			set { SetValue(CanvasHeightProperty, value); }
		}
		
		public string OutputFileName
		{
			get { return (string)GetValue(OutputFileNameProperty); }
			set { SetValue(OutputFileNameProperty, value); }
		}

		public MovieFormat OutputMovieFormat
		{
			get { return (MovieFormat)GetValue(OutputMovieFormatProperty); }
			set { SetValue(OutputMovieFormatProperty, value); }
		}

		public int OutputAudioSamples
		{
			get { return (int)GetValue(OutputAudioSamplesProperty); }
			set { SetValue(OutputAudioSamplesProperty, value); }
		}

		public int OutputAudioBitrate
		{
			get { return (int)GetValue(OutputAudioBitrateProperty); }
			set { SetValue(OutputAudioBitrateProperty, value); }
		}

		public long OutputBitrate
		{
			get { return (long)GetValue(OutputBitrateProperty); }
			set { SetValue(OutputBitrateProperty, value); }
		}
		
		public long OutputFramerate
		{
			get { return (long)GetValue(OutputFramerateProperty); }
			set { SetValue(OutputFramerateProperty, value); }
		}
	
		public double OutputQualityRate
		{
			get { return (double)GetValue(OutputQualityRateProperty); }
			set { SetValue(OutputQualityRateProperty, value); }
		}

		public System.Collections.Generic.Dictionary<string,EncodeExtendParamValue> ExtendValue
		{
			get { return (Dictionary<string,EncodeExtendParamValue>)GetValue(ExtendValueProperty); }
			set { SetValue(ExtendValueProperty, value); }
		}

		public bool FramePriority
		{
			get { return (bool)GetValue(FramePriorityProperty); }
			set { SetValue(FramePriorityProperty, value); }
		}

		public SinkRollImage OutputRoll
		{
			get { return (SinkRollImage)GetValue(OutputRollProperty); }
			set { SetValue(OutputRollProperty, value); }
		}

		public long LimitTail
		{
			get { return (long)GetValue(LimitTailProperty); }
			set { SetValue(LimitTailProperty, value); }
		}

		public long HeadBlank
		{
			get { return (long)GetValue(HeadBlankProperty); }
			set { SetValue(HeadBlankProperty, value); }
		}

		public long TailBlank
		{
			get { return (long)GetValue(TailBlankProperty); }
			set { SetValue(TailBlankProperty, value); }
		}

		public bool UpdateEnable
		{
			get { return (bool)GetValue(UpdateEnableProperty); }
			set { SetValue(UpdateEnableProperty, value); }
		}
		public long PreviewRate
		{
			get { return (long)GetValue(PreviewRateProperty); }
			set { SetValue(PreviewRateProperty, value); }
		}
		#endregion
		#region Trigger
		public virtual void DoTrigger()
		{
		    // Applying a reserved status ends the tick, so work for the new state starts on the
		    // next call.
		    if (reservechangestatus != PlayStatus.Initial)
		    {
		        MyStatus = reservechangestatus;
		        reservechangestatus = PlayStatus.Initial;
		        return;
		    }

		    // PreRender steps one output frame per tick. Other states take the new time from one
		    // of three sources: the FramePriority throttle, the clock when there is no audio, or
		    // the audio player's sync time. That time is then checked against LimitTail and
		    // Duration before it is written to TriggerTime.
		    if (MyStatus == PlayStatus.PreRender)
		    {
		        DoPreRender();
		    }else{
		        CheckUITrigger();
		        long triggertime = 0;
		        if (FramePriority)
		        {
		            // Wall-clock milliseconds, the same unit as _framenextdraw.
		            long nowtime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
		            if (nowtime < _framenextdraw)
		            {
		                return;
		            }
		            if (_framenextdraw != 0)
		            {
		                // Moves the schedule to a later 1/FramePriorityRate-second boundary. With
		                // rate 15 at 1000 ms: (15000 + 1999) / 1000 = 16, and 16 * 1000 / 15 =
		                // 1066. From 1010 ms it gives 17 * 1000 / 15 = 1133. A schedule that has
		                // fallen behind is pulled up to now.
		                _framenextdraw = (_framenextdraw * FramePriorityRate + (2000 - 1)) / 1000 * 1000 / FramePriorityRate;
		                if (_framenextdraw < nowtime)
		                {
		                    _framenextdraw = nowtime;
		                }
		            }
		            else
		            {
		                // First schedule, computed from the current time with the same rounding.
		                _framenextdraw = (nowtime * FramePriorityRate + (2000 - 1)) / 1000 * 1000 / FramePriorityRate;
		            }

		            // The schedule is advanced even when not previewing, but it is then reset to
		            // 0, so the next preview builds a fresh schedule.
		            if (MyStatus != PlayStatus.Preview)
		            {
		                _framenextdraw = 0;
		                return;
		            }
		            if (!UpdateEnable)
		            {
		                return;
		            }
		            long updatetime = TriggerTime;
		            // Steps one frame slot ahead of the current time, rounding to the nearest
		            // slot: slot = floor(t * rate / 10000000 + 1.5). With rate 15 and t = 0 this
		            // gives 10000000 / 15 = 666666 ticks; with t = 666666 it gives slot 2, which
		            // is 1333333.
		            triggertime = (updatetime * FramePriorityRate + (1500 * 10000)) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond / FramePriorityRate;
		            if (_contextcanvas != null)
		            {
		                // If the canvas is not ready for that frame, the tick is skipped and
		                // TriggerTime stays where it is.
		                if (!_contextcanvas.StandByNextFrame(triggertime))
		                {
		                    return;
		                }
		            }
		            // Cleared so the slot check below always passes for a positive frame time.
		            _nextburstposition = 0;
		        }else{
		            if (AudioContexts.Count == 0)
		            {
		                if (MyStatus != PlayStatus.Preview)
		                {
		                    return;
		                }
		                if (!UpdateEnable)
		                {
		                    return;
		                }
		                // Without audio contexts, the clock is advanced and read directly.
		                MyClock.DoTrigger();
		                triggertime = MyClock.GetNowTime();
		            }else{
		                if (MyStatus != PlayStatus.Preview)
		                {
		                    return;
		                }
		                if (!UpdateEnable)
		                {
		                    return;
		                }
		                // With audio, time follows the player, so the pictures track the sound.
		                triggertime = AudioPlay.GetSyncTime();
		            }
		        }

		        // A negative LimitTail turns the limit off, and the default long.MaxValue never
		        // reaches it. Both end branches clamp TriggerTime, stop, and tell the view model
		        // the preview has ended.
		        if (LimitTail >= 0 &&
		            triggertime > LimitTail)
		        {
		            TriggerTime = LimitTail;
		            MyStatus = PlayStatus.Stop;
		            if (DataContext != null)
		            {
		                DataContext.DoEndPreview();
		            }
		            return;
		        }else if (triggertime > Duration)
		        {
		            TriggerTime = Duration;
		            MyStatus = PlayStatus.Stop;
		            if (DataContext != null)
		            {
		                DataContext.DoEndPreview();
		            }
		            return;
		        } else if(triggertime>_nextburstposition)
		        {
		            if(FramePriority)
		            {
		                TriggerTime = triggertime;
		            }else{
		                // Floors the time to a 1/PreviewRate slot. With PreviewRate 30 and 5200000
		                // ticks: 5200000 * 30 / 10000000 = 15, and 15 * 10000000 / 30 = 5000000.
		                TriggerTime = triggertime * PreviewRate / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond/PreviewRate;
		            }
		        }
		        // Ceiling of the same slot: (5200000 * 30 + 9999999) / 10000000 = 16, so the next
		        // boundary is 5333333, and smaller advances until then leave TriggerTime
		        // unchanged.
		        _nextburstposition = (triggertime * PreviewRate + (TimeSpan.TicksPerSecond - 1)) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond / PreviewRate;
		    }
		}
		#endregion
		#region Change MyStatus
	    private void MyStatusChanged(object prev)
		{
            // Runs on every MyStatus change with the old value. A CommonException reserves Stop,
            // so the next DoTrigger leaves the failed state, and is then rethrown to whoever set
            // MyStatus.
            PlayStatus prevstatus = (PlayStatus)prev;
            try
            {
                switch (MyStatus)
                {
                    case PlayStatus.PreRender:
                        DoPreRender(prevstatus);
                        break;
                    case PlayStatus.Preview:
                        DoPlay(prevstatus);
                        break;
                    case PlayStatus.Stop:
                        DoStop(prevstatus);
                        break;
                    case PlayStatus.StopPreRender:
                        DoPreRenderStop(prevstatus);
                        break;
                    case PlayStatus.Initial:
                        break;
                    // Any status outside the listed cases is reported as an error.
                    default:
                        throw new PhotoMovieException(
                            BasicErrorCode.UnknownValue,
                            "MyStatus",
                            GetType());
                }
            }catch(CommonException){
                reservechangestatus = PlayStatus.Stop;
                throw;
            }
        }

		private void DoPlay(
			PlayStatus prev
		    )
		{
		    // Going from PreRender straight to Preview is refused. Output is closed, the sampling
		    // player is dropped, AudioPlay is rebuilt, Stop is reserved and an exception is
		    // thrown.
		    if (prev == PlayStatus.PreRender)
		    {
		        reservechangestatus = PlayStatus.Stop;
		        if (SinkWriter != null)
		        {
		            SinkWriter.EndWrite();
		            SinkWriter.Dispose();
		            SinkWriter = null;
		        }
		        if (SamplingPlay != null)
		        {
		            SamplingPlay.Dispose();
		            SamplingPlay = null;
		        }
		        ReCreateAudioPlayer(TriggerTime);

		        throw new PhotoMovieException(
		            BasicErrorCode.InternalError,
		            "Do Playing From PreRender",
		            GetType());
		    }
		    // A pending delayed UI seek is applied now instead of at its deadline, so playback
		    // starts from the position last picked in the UI.
		    if (_prevUITriggerTime != 0)
		    {
		        _prevUITriggerTime = 0;
		        TriggerTime = UITriggerTime;

		        if (AudioPlay != null)
		        {
		            AudioPlay.SetPlayPosition(TriggerTime);
		        }
		        if (MyClock != null)
		        {
		            MyClock.AdjustTimeAndTrigger(TriggerTime);
		        }
		    }

		    // With updates disabled the state is Preview, but nothing plays until
		    // UpdateEnableChanged restarts it.
		    if (!UpdateEnable)
		    {
		        return;
		    }
		
		    if (!FramePriority)
		    {
		        if (AudioContexts.Count != 0)
		        {
		            foreach (AudioContext ct in AudioContexts)
		            {
		                ct.CacheAnimateParam();
		            }
		            AudioPlay.Play();
		        }
		    }

		    // The clock is resynced only when resuming from Stop; coming from any other state
		    // keeps its current time.
		    if (prev == PlayStatus.Stop)
		    {
		        MyClock.AdjustTime(TriggerTime);
		    }
		}

		private void DoStop(
			PlayStatus prev
		    )
		{
		    // After a render, a set writer is finished with EndWrite and both render objects are
		    // released. AudioPlay is rebuilt because ReCreateSamplingPlayer had pointed every
		    // context's attachment at the sampling player.
		    if (prev == PlayStatus.PreRender)
		    {
		        if (SinkWriter != null)
		        {
		            SinkWriter.EndWrite();
		            SinkWriter.Dispose();
		            SinkWriter = null;

		            if (SamplingPlay != null)
		            {
		                SamplingPlay.Dispose();
		                SamplingPlay = null;
		            }

		            ReCreateAudioPlayer(TriggerTime);
		        }
		    }

		    // Audio is paused at TriggerTime unless FramePriority is set.
		    if (!FramePriority)
		    {
		        if (AudioPlay != null)
		        {
		            AudioPlay.Pause(TriggerTime);
		        }
		    }
		}

		private void DoPreRenderStop(
			PlayStatus prev)
		{
		    // Aborts a render. Unlike DoStop it calls ForceClose instead of EndWrite, then
		    // releases the sampling player and rebuilds AudioPlay.
		    if (prev == PlayStatus.PreRender)
		    {
		        if (SinkWriter != null)
		        {
		            SinkWriter.ForceClose();
		            SinkWriter.Dispose();
		            SinkWriter = null;
		        }

		        if (SamplingPlay != null)
		        {
		            SamplingPlay.Dispose();
		            SamplingPlay = null;
		        }

		        ReCreateAudioPlayer(TriggerTime);
		    }
		    // Stop is reserved in every case, so the next tick leaves StopPreRender.
		    reservechangestatus = PlayStatus.Stop;
		}

		private void SetExtendData(CSinkWriterWrapper create)
		{
		    // A null dictionary adds nothing. Entries with a null name or value, or a type not
		    // listed below, are skipped; the others go to the writer according to their type.
		    if (ExtendValue == null)
		    {
		        return;
		    }
		    foreach (KeyValuePair<string, EncodeExtendParamValue> pair in ExtendValue)
		    {
		        string name = pair.Key;
		        EncodeExtendParamValue param = pair.Value;
		        if (name != null && param != null)
		        {
		            switch (param.Type)
		            {
		                case SinkExtendParamType.Int:
		                    create.SetValue(name, param.ValueInt);
		                    break;
		                case SinkExtendParamType.Float:
		                    create.SetValue(name, param.ValueFloat);
		                    break;
		                case SinkExtendParamType.String:
		                case SinkExtendParamType.Image:
		                case SinkExtendParamType.RawData:
		                case SinkExtendParamType.H264ExtendParam:
		                    // These four types all pass their value as ValueString.
		                    create.SetValue(name, param.ValueString );
		                    break;
		            }
		        }
		    }
		}

		private void DoPreRender(PlayStatus prev)
		{
			// A writer that is still set, or a PreRender-to-PreRender change, means a render is
			// already open. It is closed, Stop is reserved and an error is raised.
			if(SinkWriter!=null || prev==PlayStatus.PreRender)
			{
				reservechangestatus = PlayStatus.Stop;
				if(SinkWriter!=null)
				{
					SinkWriter.EndWrite();
					SinkWriter.Dispose();
					SinkWriter = null;
				}
				if(SamplingPlay!=null)
				{
					SamplingPlay.Dispose();
					SamplingPlay = null;
				}
				ReCreateAudioPlayer(TriggerTime);

			    throw new Common.PhotoMovie.PhotoMovieException(
			        BasicErrorCode.InternalError,
			        "DoPreRender From PreRender",
			        GetType());
	
			}
			// With no positive duration or no output name there is nothing to render. The reserved
			// Stop is applied on the next tick, before any frame is written.
			if(Duration <= 0){
				reservechangestatus = PlayStatus.Stop;
				return;
			}

			if(String.IsNullOrEmpty(OutputFileName)){
				reservechangestatus = PlayStatus.Stop;
				return;
			}
			CSinkWriterWrapper create =null;
			AudioPlay audio = null;
			// The writer and player belong to these locals until the end of the try. The finally
			// disposes whichever is still held, so a failure partway leaves no half-built writer
			// or player, and AudioPlay is rebuilt.
			try{
				create = new CSinkWriterWrapper();
				audio = new AudioPlay();

				create.Init(OutputFileName,OutputMovieFormat,(int)CanvasWidth,(int)CanvasHeight,OutputRoll);

				SetExtendData(create);

				create.SetMovieOutputRate(
					(uint)OutputBitrate,
					OutputQualityRate,
					(uint)OutputFramerate,
					100);

				create.SetMovieInputRate(
					(uint)OutputFramerate,
					100);


				// Any sampling player left over is released before the new one takes its place.
				if(SamplingPlay != null)
				{
					SamplingPlay.Dispose();
					SamplingPlay = null;
				}
			
				WaveFormat format = new WaveFormat();

				CAudioEncodeCollection collection = create.GetAudioEncodeCollection();
				// Input audio is fixed at 2 channels of 16-bit samples at OutputAudioSamples per
				// second. For 48000 samples: BlockAlignment = 2 * 16 / 8 = 4 bytes and
				// AvgBytePerSec = 48000 * 2 * 16 / 8 = 192000.
				format.Channels = 2;
				format.SamplesPerSec = (uint)OutputAudioSamples;
				format.BitsPerSample = 16;
				format.BlockAlignment = (ushort)((format.Channels * format.BitsPerSample) / 8);
				format.AvgBytePerSec = (uint)((OutputAudioSamples * format.Channels * format.BitsPerSample)/8);

				// Picks an exact encoder match on channels, rate, bits and bitrate first, then the
				// nearest one; if neither exists, the render fails. A null collection skips output
				// selection, and only the input format is set.
				int paramindex =0;
				if(collection!=null)
				{
					paramindex = AudioEncodeParamPicker.GetParamPickMatch(
						collection,
						2,
						OutputAudioSamples,
						16,
						OutputAudioBitrate);
					if(paramindex<0)
					{
						paramindex = AudioEncodeParamPicker.GetParamPickNearest(
							collection,
							2,
							OutputAudioSamples,
							16,
							OutputAudioBitrate);
						if(paramindex<0)
						{
							throw new Common.PhotoMovie.PhotoMovieException(
								BasicErrorCode.UnknownValue,
								"Not Support Target Audio OutputType",
								GetType());
						}
					}
					create.SetAudioOutputData(collection,(uint)paramindex);
				}
				create.SetAudioInputData(format);

				// The sampling player runs at the same sample rate as the writer's audio input.
				audio.InitSamplingMode((int)format.SamplesPerSec);

				// Moves each context's attachment and animation callback onto the sampling player
				// for the length of the render.
				ReCreateSamplingPlayer(audio);

				audio.SetPlayPosition(0);
				audio.SetUpSampling();
				
				create.BeginWrite();
				// Ownership passes to the fields; nulling the locals keeps the finally from
				// disposing them.
				_stocksinkwriter = create;
				SamplingPlay = audio;
			
				create = null;
				audio = null;
				ImageStocker.ForceRelease();
			}finally{
				if(create!=null)create.Dispose();
				if(audio!=null){audio.Dispose();ReCreateAudioPlayer(TriggerTime);}
			}

			// Animation parameters are cached once, before the first frame.
			foreach(AudioContext ct in AudioContexts)
			{
				ct.CacheAnimateParam();
			}

			_audioskip = SamplingPlay.GetSampligSliceCoount();
			_nextaudioout = 0;
			_firstprerender = true;
		}

		private void DoPreRender()
		{
			// The first tick only resets time to 0 and publishes the writer. Later ticks either
			// end the render at Duration or advance one frame and write its audio.
			if(_firstprerender)
			{
				TriggerTime = 0;
				_myframe = 0; // for use short loop
				// Publishing here updates the two-way bound SinkWriter, so the source sees the
				// writer from the first frame onward.
				SinkWriter = _stocksinkwriter;
				_firstprerender = false;
			}else{
				// If the writer is cleared from outside during a render, the render stops and an
				// error is raised.
				if(SinkWriter == null)
				{
					MyStatus = PlayStatus.Stop;
					ReCreateAudioPlayer(TriggerTime);
			        throw new PhotoMovieException(
			            BasicErrorCode.NullData,
			            "SinkWriter",
			            GetType());
				}
		
				if (TriggerTime >= Duration) {
		            // Setting Stop runs DoStop at once with the old status PreRender, and DoStop
		            // finishes a set writer there. The null checks below release whatever it left
		            // set.
		            MyStatus = PlayStatus.Stop;
					if (SinkWriter != null) {
						SinkWriter.EndWrite ();
						SinkWriter.Dispose ();
						SinkWriter = null;
					}

					if (SamplingPlay != null) {
						SamplingPlay.Dispose ();
						SamplingPlay = null;
					}

					ReCreateAudioPlayer (TriggerTime);
					if (DataContext != null) {
					    DataContext.DoEndOutput();
					}
					return;
				}
			
				_myframe ++;
				// Frame time in ticks. With the default OutputFramerate of 3000, frame 1 is at
				// 1000000000 / 3000 = 333333 and frame 3 at 1000000. The last frame is clamped to
				// Duration, so the next tick ends the render.
				long next = _myframe * 1000 * 1000 *1000 / OutputFramerate;
				if(next>Duration)
				{
					next = Duration;
				}
			
				// MyStatus is PreRender here, so the TriggerTime change callback does not seek the
				// players.
				TriggerTime = next;

				// Pulls audio until it has caught up with this frame; each block moves
				// _nextaudioout on by _audioskip. A null block means no more audio, so the
				// position is moved on once and the loop ends.
				while(next>=_nextaudioout)
				{
					if(SamplingPlay == null)break;
					try{
						CSamplingData data =  SamplingPlay.Sampling(Duration);
						if(data!=null)
						{
							SinkWriter.OutputAudioSample(data);
							data.Dispose();
							_nextaudioout += _audioskip;
						}else{
							_nextaudioout += _audioskip;
							break;
						}
					}catch(CommonException ex){
						// On failure the render is aborted. DoPreRenderStop nulls SamplingPlay, so
						// the next pass breaks out, and Stop is reserved for the next tick.
						DoPreRenderStop(MyStatus);
						ex.Report();
					}
				}

			}
		}
		#endregion
		#region Handling AudioContext
		private void ReCreateSamplingPlayer(AudioPlay player)
		{
			// Adds one sampling context per AudioContext and points each AudioContext's
			// attachment, animation callback and controller at it. With no contexts the player is
			// left as it is.
			if(player==null)
			{
				throw new Common.PhotoMovie.PhotoMovieException(
					BasicErrorCode.NullData,
					"player",
					GetType());
			}
			if(AudioContexts.Count == 0)
			{
				return;
			}
			player.RemoveAll();
			foreach(AudioContext ct in AudioContexts)
			{
				CAudioContext context = player.AddContext(
					ct.SourceFullPath,
					ct.BeginPosition,
					ct.BeginTime,
					ct.Duration,
					ct.Loop);
				context.AnimateCallBack = ct.DoAnimate;
				ct.PlayControler = this;
				ct.AttachContext = context;
			}
		}

		private void ReCreateAudioPlayer(long triggertime)
		{
			// Stops AudioPlay and rebuilds its contexts from AudioContexts, reattaching each one
			// and restoring its active flag. With no contexts it only writes triggertime back to
			// TriggerTime.
			if(AudioPlay == null)
			{
			    throw new PhotoMovieException(
			        BasicErrorCode.NullData,
			        "_audioplay",
			        GetType());
			}
			AudioPlay.Stop();
			AudioPlay.RemoveAll();
			if(AudioContexts.Count == 0)
			{
				TriggerTime = triggertime;
				return;
			}
			foreach(AudioContext ct in AudioContexts)
			{
				CAudioContext context = AudioPlay.AddContext(
					ct.SourceFullPath,
					ct.BeginPosition,
					ct.BeginTime,
					ct.Duration,
					ct.Loop);
				context.AnimateCallBack = ct.DoAnimate;
				context.SetActive(ct.Active);
				ct.AttachContext = context;
				ct.PlayControler = this;
			}
		}
		#endregion
		#region Helper
		/// <summary>
		/// Empty hook that subclasses may override.
		/// </summary>
		public virtual void StandBy(StandByControlParam param)
		{
		}
		public void ResourceCheck(List<string> checklist)
		{
			// Passes the list to each non-null context in turn.
			foreach(AudioContext ct in AudioContexts)
			{
				if(ct!=null)ct.ResourceCheck(checklist);
			}
		}
		#endregion
		#region CollectionChanged
		private void ReCreateContext()
		{
			// Full rebuild: disposes every context, empties the key map, creates contexts for all
			// elements, then rebuilds AudioPlay from them at position 0.
			if(AudioElements == null)
			{
				throw new Common.PhotoMovie.PhotoMovieException(
					BasicErrorCode.NullData,
					"AudioElements",
					GetType());
			}
			_audiocontexthash.Clear();
			foreach(AudioContext ct in AudioContexts)
			{
				ct.Dispose();
			}
			AudioContexts.Clear();
			AddContext(AudioElements);

			ReCreateAudioPlayer(0);
		}

		private void AddContext(IList adds)
		{
			// Stops AudioPlay, then creates an AudioContext with a player context for each view
			// model and records it in both the list and the key map. A CommonException for one
			// element is reported, and the loop moves on.
			if(AudioPlay == null)
			{
			    throw new PhotoMovieException(
			        BasicErrorCode.NullData,
			        "_audioplay",
			        GetType());
			}
			if(adds == null)
			{
			    throw new PhotoMovieException(
			        BasicErrorCode.NullData,
			        "adds",
			        GetType());
			}
			AudioPlay.Stop();
			foreach (object add in adds)
			{
			    if (add == null)
			    {
			        return;
			    }
			    try
			    {
			        IBasicViewModel addelement = add as IBasicViewModel;
			        if (addelement != null)
			        {
			            AudioContext ct = new AudioContext();
			            ct.Initialize(addelement);
			            CAudioContext context = AudioPlay.AddContext(
			                ct.SourceFullPath,
			                ct.BeginPosition,
			                ct.BeginTime, ct.Duration,
			                ct.Loop);
			            ct.AttachContext = context;
			            context.AnimateCallBack = ct.DoAnimate;
			            context.SetActive(ct.Active);

			            AudioContexts.Add(ct);
			            // Each element needs a distinct HashKey: Hashtable.Add throws
			            // ArgumentException for a key already present, and the catch below handles
			            // only CommonException.
			            _audiocontexthash.Add(addelement.HashKey, ct);
			        }
			        else
			        {
			            throw new PhotoMovieException(
			                BasicErrorCode.InvalidCast,
			                "Target Object is not IBasicViewModel :" + add.GetType().FullName,
			                GetType());
			        }
			    }
			    catch (CommonException ex)
			    {
			        ex.Report();
			    }
			}
		}

		private void RemoveContext(IList removes)
		{
			// Looks up each removed view model's context by HashKey, takes it out of the list and
			// the player, disposes it and drops the key. A key with no AudioContext is reported,
			// and the loop moves on.
			if(AudioPlay == null)
			{
			    throw new PhotoMovieException(
			        BasicErrorCode.NullData,
			        "_audioplay",
			        GetType());
			}
			if(removes == null)
			{
			    throw new PhotoMovieException(
			        BasicErrorCode.NullData,
			        "adds",
			        GetType());
			}
			AudioPlay.Stop();
			foreach (object remove in removes)
			{
			    try
			    {
			        IBasicViewModel removeelement = remove as IBasicViewModel;
			        if (removeelement != null)
			        {
			            AudioContext ct = _audiocontexthash[removeelement.HashKey] as AudioContext;
			            if (ct != null)
			            {
			                AudioContexts.Remove(ct);
			                AudioPlay.RemoveContext(ct.AttachContext);
			                ct.Dispose();
			            }
			            else
			            {
			                throw new PhotoMovieException(
			                    BasicErrorCode.InvalidCast,
			                    "Target Object is not AudioContext :" + (_audiocontexthash[removeelement.HashKey] == null ? "null" : _audiocontexthash[removeelement.HashKey].GetType().FullName),
			                    GetType());
			            }
			            _audiocontexthash.Remove(removeelement.HashKey);
			        }
			        else
			        {
			            throw new PhotoMovieException(
			                BasicErrorCode.InvalidCast,
			                "List Element is not IBasicViewModel :" + remove.GetType().FullName,
			                GetType());
			        }
			    }
			    catch (CommonException ex)
			    {
			        ex.Report();
			    }
			}
		}
		#endregion
		#region GetControl

		public object GetControl(string name)
		{
			// Returns the first non-null result in list order, or null when no context knows the
			// name or the list is empty.
			foreach(AudioContext ct in AudioContexts)
			{
				object content = ct.GetControl(name);
				if(content!=null )
				{
					return content;
				}
			}
			return null;
		}
		#endregion
		#region DependencyData
		/// <summary>
		/// Changing it runs MyStatusChanged with the old value.
		/// </summary>
		public static readonly DependencyProperty MyStatusProperty =
			DependencyProperty.Register(
				"MyStatus",
				typeof(PlayStatus),
				typeof(AudioControler),
				new PropertyMetadata(PlayStatus.Initial, OnChangedMyStatus));

		/// <summary>
		/// Its change callback seeks the players only while stopped; during Preview and PreRender,
		/// TriggerTime follows the players instead.
		/// </summary>
		public static readonly DependencyProperty TriggerTimeProperty =
			DependencyProperty.Register(
				"TriggerTime",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)0, OnChangeTriggerTime));

		public static readonly DependencyProperty UITriggerTimeProperty =
			DependencyProperty.Register(
				"UITriggerTime",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)0));

		public static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register(
				"Duration",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)0));

		/// <summary>
		/// Replacing the collection moves the change handler to the new collection and rebuilds
		/// every context.
		/// </summary>
		public static readonly DependencyProperty AudioElementsProperty =
			DependencyProperty.Register(
				"AudioElements",
				typeof(ObservableCollection<PencilViewModelBase>),
				typeof(AudioControler),
				new PropertyMetadata(new ObservableCollection<PencilViewModelBase>(),OnChangedAudioElements));

        public static readonly DependencyProperty SinkWriterProperty =
            DependencyProperty.Register(
                "SinkWriter",
                typeof(CSinkWriterWrapper),
                typeof(AudioControler),
                new PropertyMetadata(null));
		
		public static readonly DependencyProperty CanvasWidthProperty =
			DependencyProperty.Register(
				"CanvasWidth",
				typeof(double),
				typeof(AudioControler),
				new PropertyMetadata((double)480));

		public static readonly DependencyProperty CanvasHeightProperty =
			DependencyProperty.Register(
				"CanvasHeight",
				typeof(double),
				typeof(AudioControler),
				new PropertyMetadata((double)360));

		public static readonly DependencyProperty OutputFileNameProperty =
			DependencyProperty.Register(
				"OutputFileName",
				typeof(string),
				typeof(AudioControler),
				new PropertyMetadata(""));

		public static readonly DependencyProperty OutputMovieFormatProperty =
			DependencyProperty.Register(
				"OutputMovieFormat",
				typeof(MovieFormat),
				typeof(AudioControler),
				new PropertyMetadata(default(MovieFormat)));

		public static readonly DependencyProperty OutputAudioSamplesProperty =
			DependencyProperty.Register(
				"OutputAudioSamples",
				typeof(int),
				typeof(AudioControler),
				new PropertyMetadata(AudioEncodeParamPicker.Sample44K));

		public static readonly DependencyProperty OutputAudioBitrateProperty =
			DependencyProperty.Register(
				"OutputAudioBitrate",
				typeof(int),
				typeof(AudioControler),
				new PropertyMetadata(0));

		public static readonly DependencyProperty OutputBitrateProperty =
			DependencyProperty.Register(
				"OutputBitrate",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)26214400));

		/// <summary>
		/// Divisor for frame times in DoPreRender(), and passed to the writer's output and input
		/// rate setup.
		/// </summary>
		public static readonly DependencyProperty OutputFramerateProperty =
			DependencyProperty.Register(
				"OutputFramerate",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)3000));

		public static readonly DependencyProperty OutputQualityRateProperty =
			DependencyProperty.Register(
				"OutputQualityRate",
				typeof(double),
				typeof(AudioControler),
				new PropertyMetadata((double)1));

		public static readonly DependencyProperty ExtendValueProperty =
			DependencyProperty.Register(
				"ExtendValue",
				typeof(Dictionary<string,EncodeExtendParamValue>),
				typeof(AudioControler),
				new PropertyMetadata(new Dictionary<string,EncodeExtendParamValue>()));
		
		public static readonly DependencyProperty FramePriorityProperty =
			DependencyProperty.Register(
				"FramePriority",
				typeof(bool),
				typeof(AudioControler),
				new FrameworkPropertyMetadata(false));
		
		public static readonly DependencyProperty OutputRollProperty =
			DependencyProperty.Register(
				"OutputRoll",
				typeof(SinkRollImage),
				typeof(AudioControler),
				new PropertyMetadata(SinkRollImage.None));


		/// <summary>
		/// The default long.MaxValue never ends a preview early, and a negative value disables the
		/// limit.
		/// </summary>
		public static readonly DependencyProperty LimitTailProperty =
			DependencyProperty.Register(
				"LimitTail",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata(long.MaxValue));

		public static readonly DependencyProperty HeadBlankProperty =
			DependencyProperty.Register(
				"HeadBlank",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)0));

		public static readonly DependencyProperty TailBlankProperty =
			DependencyProperty.Register(
				"TailBlank",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)0));

		public static readonly DependencyProperty UpdateEnableProperty =
			DependencyProperty.Register(
				"UpdateEnable",
				typeof(bool),
				typeof(AudioControler),
				new FrameworkPropertyMetadata(true, OnUpdateEnableChanged));

		/// <summary>
		/// Number of slots per second that preview TriggerTime values snap to when FramePriority is
		/// off.
		/// </summary>
		public static readonly DependencyProperty PreviewRateProperty =
			DependencyProperty.Register(
				"PreviewRate",
				typeof(long),
				typeof(AudioControler),
				new PropertyMetadata((long)30));

		private static void OnChangedMyStatus(
			DependencyObject depend,
			DependencyPropertyChangedEventArgs args
            )
		{
			AudioControler target  = depend as AudioControler;
			if(target==null)
			{
				return;
			}
			target.MyStatusChanged(args.OldValue);
		}
		private static void OnChangeTriggerTime(
			DependencyObject depend,
			DependencyPropertyChangedEventArgs args
            )
		{
			AudioControler target  = depend as AudioControler;
			if(target==null)
			{
				return;
			}
			// Seeking only while stopped keeps DoTrigger's updates from seeking the same player
			// they were read from.
			if (target.MyStatus != PlayStatus.Stop)
			{
				return;
			}
			target.SetPlayPosition();
		}

		private static void OnChangedAudioElements(
			DependencyObject depend,
			DependencyPropertyChangedEventArgs args
            )
		{
		    // Moves the CollectionChanged handler from the old collection to the new one, then
		    // rebuilds. A CommonException is reported, not thrown.
		    try
		    {
		        AudioControler target = depend as AudioControler;
		        if (target == null)
		        {
		            return;
		        }
		        if (args.OldValue != null)
		        {
		            ObservableCollection<PencilViewModelBase> old = args.OldValue as ObservableCollection<PencilViewModelBase>;
		            if (old != null)
		            {
		                old.CollectionChanged -= target.AudioElements_CollectionChanged;
		            }
		        }
		        target.AudioElements.CollectionChanged += target.AudioElements_CollectionChanged;
		        target.ReCreateContext();
		    }catch(CommonException ex){
		        ex.Report();
		    }
		}

	    private void AudioElements_CollectionChanged(
	        object sender,
	        NotifyCollectionChangedEventArgs args)
		{
		    try
		    {
		        // Reset rebuilds everything. Replace runs AddContext for the new items, then
		        // RemoveContext for the old ones; Move changes nothing.
		        if (args.Action == NotifyCollectionChangedAction.Reset)
		        {
		            ReCreateContext();
		            return;
		        }
		        if (args.Action == NotifyCollectionChangedAction.Add ||
		            args.Action == NotifyCollectionChangedAction.Replace)
		        {
		            AddContext(args.NewItems);
		        }
		        if (args.Action == NotifyCollectionChangedAction.Remove ||
		            args.Action == NotifyCollectionChangedAction.Replace)
		        {
		            RemoveContext(args.OldItems);
		        }
		    }catch (CommonException ex){
		        ex.Report();
		    }
		}
		private static void OnUpdateEnableChanged(
			DependencyObject d,
			DependencyPropertyChangedEventArgs e
            )
		{
			AudioControler target  = d as AudioControler;
			if(target==null)
			{
				return;
			}
			// Forwards each UpdateEnable change to UpdateEnableChanged.
			target.UpdateEnableChanged();
		}
        #endregion

	}
}
