// Stand-in for the native engine's Media Foundation sink writer, audio player and clock: the
// writer keeps the settings given to it and writes no file; the audio player plays nothing but
// keeps its contexts and a play position that runs with real time, as does the clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Quarovan.WPFLibCore
{
    /// <summary>
    /// Called for each sampled buffer of an audio context (samples, sampling time, slice count).
    /// </summary>
    public delegate void AudioAnimateCallBack(int[] buffer, long time, long slicesum);

    #region CSinkWriterWrapper
    public class CSinkWriterWrapper : IDisposable
    {
        public string FileName { get; private set; }
        public MovieFormat Format { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public SinkRollImage Roll { get; private set; }
        public uint Bitrate { get; private set; }
        public double Quality { get; private set; }
        public uint OutputFramerate { get; private set; }
        public int OutputFramerateBase { get; private set; }
        public uint InputFramerate { get; private set; }
        public int InputFramerateBase { get; private set; }
        public uint AudioOutputIndex { get; private set; }
        public WaveFormat AudioInput { get; private set; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Init(string filename, MovieFormat format, int width, int height, SinkRollImage roll)
        {
            FileName = filename;
            Format = format;
            Width = width;
            Height = height;
            Roll = roll;
        }

        public void SetMovieOutputRate(uint bitrate, double quality, uint framerate, int framerateBase)
        {
            Bitrate = bitrate;
            Quality = quality;
            OutputFramerate = framerate;
            OutputFramerateBase = framerateBase;
        }

        public void SetMovieInputRate(uint framerate, int framerateBase)
        {
            InputFramerate = framerate;
            InputFramerateBase = framerateBase;
        }

        /// <summary>
        /// No audio encoder is available.
        /// </summary>
        public CAudioEncodeCollection GetAudioEncodeCollection()
        {
            return null;
        }

        public void SetAudioOutputData(CAudioEncodeCollection collection, uint index)
        {
            AudioOutputIndex = index;
        }

        public void SetAudioInputData(WaveFormat format)
        {
            AudioInput = format;
        }

        public void SetValue(string name, long value) { Values[name] = value; }
        public void SetValue(string name, double value) { Values[name] = value; }
        public void SetValue(string name, string value) { Values[name] = value; }

        public void BeginWrite() { }
        public void OutputTexture(DesignTexture texture, long time) { }
        public void OutputAudioSample(CSamplingData data) { }
        public void EndWrite() { }
        public void ForceClose() { }
        public void Dispose() { }
    }
    #endregion

    #region CAudioContext
    public class CAudioContext : IDisposable
    {
        private readonly IntPtr m_block;

        /// <summary>
        /// A file that does not exist is refused as the engine refuses it; any other file is taken.
        /// </summary>
        public CAudioContext(Uri source, long startpos, long begin, long duration, bool loop)
        {
            if (!source.IsAbsoluteUri || !File.Exists(source.LocalPath))
                throw new CoreResourceException(CoreErrorCode.RESOURCE_ERROR, 0, source.OriginalString, CoreErrorCode.RESOURCE_ERROR.ToString(), GetType().FullName, 0);
            m_block = NativeHandles.Add(null);
            Source = source;
            Duration = duration;
        }

        public Uri Source { get; }
        private long Duration { get; }
        public bool Active { get; private set; } = true;
        public AudioAnimateCallBack AnimateCallBack { get; set; }

        /// <summary>
        /// Native context pointer, matched against CAudioContextBlock.AudioContext.
        /// </summary>
        public IntPtr ContextBlock
        {
            get { return m_block; }
        }

        public void SetActive(bool active)
        {
            Active = active;
        }

        /// <summary>
        /// The file is not decoded: the length given is returned.
        /// </summary>
        public long GetDuration()
        {
            return Duration;
        }

        public void Dispose()
        {
            NativeHandles.Release(m_block);
        }
    }
    #endregion

    #region CAudioContextBlock
    public class CAudioContextBlock : IDisposable
    {
        private AudioAnimateCallBack m_callback;

        internal CAudioContextBlock(CAudioContext context)
        {
            AudioContext = context.ContextBlock;
            Active = context.Active;
        }

        public IntPtr AudioContext { get; }
        public bool Active { get; }

        public void SetCallBack(AudioAnimateCallBack callback)
        {
            m_callback = callback;
        }

        /// <summary>
        /// Leaves the buffer silent.
        /// </summary>
        public void OutputSample(int[] buffer, long time, long slicesum) { }

        public void DoCallBack(int[] buffer, long time, long slicesum)
        {
            if (m_callback != null)
            {
                m_callback(buffer, time, slicesum);
            }
        }

        public void Dispose()
        {
            m_callback = null;
        }
    }
    #endregion

    #region CAudioWrapper
    /// <summary>
    /// No sound device is opened: WaitEvent only waits, and the play position runs with real time
    /// while playing.
    /// </summary>
    public class CAudioWrapper : IDisposable
    {
        private readonly List<CAudioContext> m_contexts = new List<CAudioContext>();
        private readonly PhotoMovie.CClockHandler m_clock = new PhotoMovie.CClockHandler();
        private long m_position;
        private bool m_playing;

        public void Init(IntPtr hwnd, bool mix) { }
        public void InitSamplingMode(int samplepersec, bool mix) { }

        public void AddContext(CAudioContext context) { m_contexts.Add(context); }
        public void RemoveContext(CAudioContext context) { m_contexts.Remove(context); }
        public void RemoveAll() { m_contexts.Clear(); }
        public int GetContextCount() { return m_contexts.Count; }

        public CAudioContextBlock GetContextBlock(int index)
        {
            return new CAudioContextBlock(m_contexts[index]);
        }

        public uint GetBufferSize() { return 0; }
        public void SetupSampling() { }
        public long GetTimeSliceCount() { return 0; }
        public long GetSamplingTime() { return GetSyncTime(); }
        public bool GetFreeBuffer() { return false; }
        public void WriteBuffer(int[] buffer) { }
        public void SignalSampling() { }

        public CSamplingData Sampling(long duration)
        {
            return new CSamplingData();
        }

        public WaitResult WaitEvent(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            return WaitResult.TIMEOUT;
        }

        public void Play()
        {
            m_clock.AdjustTime(m_position);
            m_playing = true;
        }

        public void Pause(long time)
        {
            m_playing = false;
            m_position = time;
        }

        public void Stop()
        {
            m_position = GetSyncTime();
            m_playing = false;
        }

        public void SetPlayPosition(long time)
        {
            m_position = time;
            m_clock.AdjustTime(time);
        }

        public long GetSyncTime()
        {
            if (!m_playing)
            {
                return m_position;
            }
            m_clock.DoTrigger();
            return m_clock.GetNowTime();
        }

        public void Dispose()
        {
            m_contexts.Clear();
            m_clock.Dispose();
        }
    }
    #endregion
}

namespace Quarovan.WPFLibCore.PhotoMovie
{
    #region CClockHandler
    /// <summary>
    /// Times are in 100 ns units. DoTrigger samples the clock, GetNowTime returns the sample.
    /// </summary>
    public class CClockHandler : IDisposable
    {
        private readonly Stopwatch m_watch = Stopwatch.StartNew();
        private long m_base;
        private long m_now;

        public void AdjustTime(long time)
        {
            m_base = time;
            m_watch.Restart();
        }

        public void DoTrigger()
        {
            m_now = m_base + m_watch.Elapsed.Ticks;
        }

        public void AdjustTimeAndTrigger(long time)
        {
            AdjustTime(time);
            DoTrigger();
        }

        public long GetNowTime()
        {
            return m_now;
        }

        public void Dispose()
        {
            m_watch.Stop();
        }
    }
    #endregion
}
