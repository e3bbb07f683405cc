/*
 * Plays audio through a CAudioWrapper in either normal mode (Init) or sampling mode
 * (InitSamplingMode); one of the two must be called before any other public method, or those
 * methods throw. AddContext registers each context with the wrapper and keeps it in a list that
 * this class disposes. Play and SetUpSampling rebuild the block list from the wrapper, link each
 * block to the context whose ContextBlock pointer matches, and start a worker thread. That thread
 * waits on the wrapper, mixes the samples of every active block into one buffer and writes it
 * back. Pause, Stop and Dispose end the thread by setting a shared quit event and joining for up
 * to two seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Audio
{
	/// <summary>
	/// 音を再生する。
	/// Dispose時に各配列の解放時に解放時必要な各処理を行うこと。
	/// </summary>
	public class AudioPlay : IDisposable
	{
		#region 定義

		#region フィールド
		CAudioWrapper _audiowrapper;
		List<CAudioContext> _audiocontext;
		List<CAudioContextBlock> _audiocontextblock;
		Thread _samplingthread;
		/// <summary>
		/// Signalled by Pause, Stop or Dispose and polled by ThreadProc, so it is shared between
		/// the caller's thread and the sampling thread.
		/// </summary>
		EventWaitHandle _quitevent;
		/// <summary>
		/// Number of ints in each mix buffer. Zero means the size has not yet been read from the
		/// wrapper.
		/// </summary>
		uint _buffersize = 0;
		#endregion

		#region コンストラクタ
		public AudioPlay()
			: base()
		{
			_audiowrapper = null;
			_audiocontext = new List<CAudioContext>();
			_audiocontextblock = new List<CAudioContextBlock>();
			_samplingthread = null;
			// Because the event is AutoReset, the WaitOne in ThreadProc that sees a Set also
			// clears it.
			_quitevent = new EventWaitHandle(false, EventResetMode.AutoReset);
		}
		#endregion

		#region デストラクタ
		~AudioPlay()
		{
			// Passing false skips the whole managed branch, so nothing is released from the
			// finalizer.
			Dispose(false);
		}
		#endregion

		#region メソッド
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// 管理されているリソースの 解放
				if ((_samplingthread != null) && (_quitevent != null))
				{
					_quitevent.Set();
					// Disposal goes on after at most 2000 ms, whether or not the thread has
					// finished.
					_samplingthread.Join(2000);
				}
				if (_quitevent != null)
				{
					_quitevent.Dispose();
				}
				if (_audiowrapper != null)
				{
					_audiowrapper.Dispose();
					_audiowrapper = null;
				}
				//各配列の解放時に解放時必要な各処理を行うこと。
				foreach (CAudioContext context in _audiocontext)
				{
					context.Dispose();
				}
				foreach (CAudioContextBlock block in _audiocontextblock)
				{
					block.Dispose();
				}
				_audiocontext.Clear();
				_audiocontextblock.Clear();
			}
		}
		/// <summary>
		/// Audio再生用初期化
		/// 
		/// 通常再生用
		/// </summary>
		public void Init()
		{
			if (_audiowrapper != null)
			{
				throw new BasicException(BasicErrorCode.InitPreDefined, "_audiowrapper", GetType());
			}
			_audiowrapper = new CAudioWrapper();
			_audiowrapper.Init(IntPtr.Zero, true);//テスト用 falseで合成処理,xamlへの表示が表示されない
		}
		/// <summary>
		/// Audio再生用初期化
		/// 
		/// サンプリング再生用
		/// </summary>
		/// <param name="samplepersec">1秒あたりのサンプリング量</param>
		public void InitSamplingMode(int samplepersec)
		{
			if (_audiowrapper != null)
			{
				throw new BasicException(BasicErrorCode.InitPreDefined, "_audiowrapper", GetType());
			}
			_audiowrapper = new CAudioWrapper();
			_audiowrapper.InitSamplingMode(samplepersec, true);//テスト用 falseで合成処理,xamlへの表示が表示されない
		}
		/// <summary>
		/// Contextを追加する
		/// </summary>
		/// <param name="fileName">audioのファイル名</param>
		/// <param name="startpos">このコンテクストの開始位置</param>
		/// <param name="begin">再生している位置のある倍音の始点</param>
		/// <param name="duration">倍音の長さ</param> 
		/// <param name="loop">無限ループの有効化</param> 
		/// <returns></returns>
		public CAudioContext AddContext(string fileName, long startpos, long begin, long duration, bool loop)
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			// The context is created outside the try so that the finally block can dispose it if
			// registering or storing it throws.
			CAudioContext ret = new CAudioContext(UriHelper.CreateUri(fileName), startpos, begin, duration, loop);
			try
			{
				//audibuffwrapper.dllへcontextの追加
				_audiowrapper.AddContext(ret);
				//管理用のcontextのリスト追加
				_audiocontext.Add(ret);
				_buffersize = _audiowrapper.GetBufferSize();
				//protected変数へcopy用
				var src = ret;
				// Clearing ret keeps the finally block from disposing a context that was added
				// successfully. The list now owns it, and Dispose or RemoveContext releases it.
				ret = null;
				return src;
			}
			finally
			{
				if (ret != null)
				{
					ret.Dispose();
				}
			}
		}
		/// <summary>
		/// Contextの削除
		/// </summary>
		/// <param name="remove">削除するContext</param>
		public void RemoveContext(CAudioContext remove)
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			if (remove == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "remove", GetType());
			}
			// The order is wrapper, then list, then dispose. List.Remove returns false without
			// error if the context was never stored.
			_audiowrapper.RemoveContext(remove);
			_audiocontext.Remove(remove);
			remove.Dispose();
		}
		/// <summary>
		/// Contextを全て削除
		/// </summary>
		public void RemoveAll()
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			foreach (CAudioContext context in _audiocontext)
			{
				context.Dispose();
			}
			// Existing blocks in _audiocontextblock stay as they are until the next Play or
			// SetUpSampling rebuilds them.
			_audiowrapper.RemoveAll();
			_audiocontext.Clear();
		}
		/// <summary>
		/// Contextblockを取ってくる
		/// </summary>
		public void SetUpSampling()
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			if (_buffersize == 0)
			{
				_buffersize = _audiowrapper.GetBufferSize();
			}
			_audiowrapper.SetupSampling();
			// Only one sampling thread may exist at a time. Pause or Stop clears this field so a
			// new thread can start.
			if (_samplingthread != null)
			{
				throw new BasicException(BasicErrorCode.SamplingThreadAccess, "Alive _samplingthread", GetType());
			}
			// Old blocks are released, then blocks are fetched by index from 0 to count-1.
			foreach (CAudioContextBlock block in _audiocontextblock)
			{
				block.Dispose();
			}
			_audiocontextblock.Clear();
			int _cnt = _audiowrapper.GetContextCount();
			for (int i = 0; i < _cnt; ++i)
			{
				_audiocontextblock.Add(_audiowrapper.GetContextBlock(i));
			}
			// Callbacks must be linked before the thread starts, because ThreadProc calls
			// DoCallBack on every active block.
			SetAnimateHanlder();
			_samplingthread = new Thread(new ThreadStart(ThreadProc));
			_samplingthread.Start();
		}
		/// <summary>
		/// 再生開始
		/// 再生スレッドを開始
		/// </summary>
		public void Play()
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			if (_buffersize == 0)
			{
				_buffersize = _audiowrapper.GetBufferSize();
			}
			int _cnt = _audiowrapper.GetContextCount();
			if (_samplingthread != null)
			{
				throw new BasicException(BasicErrorCode.SamplingThreadAccess, "Alive _samplingthread", GetType());
			}
			foreach (CAudioContextBlock block in _audiocontextblock)
			{
				block.Dispose();
			}
			_audiocontextblock.Clear();
			for (int i = 0; i < _cnt; ++i)
			{
				_audiocontextblock.Add(_audiowrapper.GetContextBlock(i));
			}
			SetAnimateHanlder();
			_samplingthread = new Thread(new ThreadStart(ThreadProc));
			_samplingthread.Start();
			// The thread is started before playback, so it is already waiting when the first
			// sampling event arrives.
			_audiowrapper.Play();
		}
		/// <summary>
		/// 一時停止
		/// </summary>
		/// <param name="time"></param>
		public void Pause(long time)
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			if ((_samplingthread != null) && (_quitevent != null))
			{
				_quitevent.Set();
				if (_samplingthread.Join(2000))
				{
					// The event is reset only if the thread exited within the timeout.
					_quitevent.Reset();
				}
				//Pause内部で二重に呼ばれているため。
				_audiowrapper.WaitEvent(0);
				// Dropping the reference lets a later Play or SetUpSampling start a fresh thread.
				_samplingthread = null;
			}
			_audiowrapper.Pause(time);
		}
		/// <summary>
		/// 停止
		/// </summary>
		public void Stop()
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			// Unlike Pause, Stop halts the wrapper first and ends the thread afterwards.
			_audiowrapper.Stop();
			if ((_samplingthread != null) && (_quitevent != null))
			{
				_quitevent.Set();
				if (_samplingthread.Join(2000))
				{
					_quitevent.Reset();
				}
				//Stop内部で二重に呼ばれているため。
				_audiowrapper.WaitEvent(0);
				_samplingthread = null;
			}
		}
		/// <summary>
		/// 現在再生している時間を取得する
		/// </summary>
		/// <returns></returns>
		public long GetSyncTime()
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			return _audiowrapper.GetSyncTime();
		}
		public CSamplingData Sampling(long duration)
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			return _audiowrapper.Sampling(duration);
		}
		/// <summary>
		/// 再生位置を指定する
		/// </summary>
		/// <param name="time"></param>
		public void SetPlayPosition(long time)
		{
			//サンプリング再生も一旦止めるようにする
			Stop();

			//audio再生位置を変更する
			_audiowrapper.SetPlayPosition(time);
		}
		/// <summary>
		/// サンプリング再生時のスライス数を取ってくる
		/// </summary>
		/// <returns></returns>
		public long GetSampligSliceCoount()
		{
			if (_audiowrapper == null)
			{
				throw new BasicException(BasicErrorCode.NotInitialized, "_audiowrapper", GetType());
			}
			return _audiowrapper.GetTimeSliceCount();
		}
		#endregion

		#region 非公開メソッド
		/// <summary>
		/// Pairs each block with the first context whose ContextBlock equals the block's
		/// AudioContext pointer. A block with no matching context gets no callback.
		/// </summary>
		void SetAnimateHanlder()
		{
			foreach (CAudioContextBlock block in _audiocontextblock)
			{
				IntPtr ptr = block.AudioContext;
				foreach (CAudioContext context in _audiocontext)
				{
					if (ptr == context.ContextBlock)
					{
						block.SetCallBack(context.AnimateCallBack);
						break;
					}
				}
			}
		}
		void ThreadProc()
		{
			try
			{
				// The slice count is read once per thread run and passed unchanged to every
				// OutputSample and DoCallBack call.
				long slicesum = _audiowrapper.GetTimeSliceCount();
				// A zero timeout polls without blocking, so the quit request is checked once per
				// pass, roughly every 50 ms plus the mixing time.
				while (!_quitevent.WaitOne(0, false))
				{
					WaitResult result = _audiowrapper.WaitEvent(50);
					if (result == WaitResult.ERROR)
					{
						// An ERROR result ends the thread, but _samplingthread stays set until
						// Pause or Stop clears it.
						break;
					}
					else if (result == WaitResult.SAMPLINGBUFFER)
					{
						if (_audiowrapper.GetFreeBuffer() == true)
						{
							// Keeps filling buffers while the wrapper reports a free one, then
							// signals once for the whole batch.
							do
							{
								//合成用バッファを作る
								int[] mix = new int[_buffersize];
								//各コンテキストのバッファを作る
								foreach (CAudioContextBlock context in _audiocontextblock)
								{
									// Inactive blocks add nothing. If no block is active, a
									// zero-filled buffer is written.
									if (context.Active == true)
									{
										int[] tmp = new int[_buffersize];
										// The sampling time is read again for each active block.
										long time = _audiowrapper.GetSamplingTime();
										context.OutputSample(tmp, time, slicesum);
										//callback処理
										context.DoCallBack(tmp, time, slicesum);
										//合成
										for (uint i = 0; i < _buffersize; ++i)
										{
											// Plain int addition. For example, samples of 1000 and
											// -300 from two blocks give 700 at that index.
											mix[i] += tmp[i];
										}
									}
								}
								//バッファへ書き込む（ここで合成バッファをremixする)
								_audiowrapper.WriteBuffer(mix);
							} while (_audiowrapper.GetFreeBuffer() == true);
							//更新
							_audiowrapper.SignalSampling();
						}
					}
				}
			}
			catch (CommonException ex)
			{
				// Only CommonException is caught here. Any other exception ends the thread
				// unhandled.
				ex.Report();
			}
		}
		#endregion
		
		#endregion
	}
}
