/*
 * Wraps a ContextHandlerViewModel that holds a movie project. It exposes the handler's settings as
 * notifying properties and keeps three wrapper lists (scenes, text scenes and audio elements) in
 * step with the handler's own lists. Open or OpenResource builds and loads a handler, then Attach
 * subscribes to it and rebuilds the wrapper lists from the handler's contents. From then on, each
 * Create, Delete, Move and Sort call edits a wrapper list and the matching handler list together,
 * so position i means the same item in both. Handler property changes and end-of-preview or
 * end-of-output notices are re-raised with this object as sender, and Dispose unhooks and disposes
 * the handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;


namespace Quarovan.WPFLib.AppHandler
{
    /// <summary>
    /// MovieMakerのContextのCS表
    /// 基本的に、内部表現となっているContextHandlerViewModelへのラップ
    /// </summary>
    public class ContextRoot : NotificationObject, IDisposable
    {
        /// <summary>
        /// Static, so one value is shared by all instances; the CreateScene overloads without a
        /// type argument and AttachScene pass it on to CreateSceneElement.
        /// </summary>
        static Type _scenetype = typeof(SceneElement);

        public static Type SceneType
        {
            get { return _scenetype; }
            set { _scenetype = value; }
        }

        /// <summary>
        /// プレビュー終了時に呼ばれるイベント
        /// </summary>
        public EventHandler OnEndPreview;

        /// <summary>
        /// ファイル出力終了時に呼ばれるイベント
        /// </summary>
        public EventHandler OnEndOutput;

        /// <summary>
        /// プレゼンテーション内部表現のviemodel
        /// </summary>
        ContextHandlerViewModel _handler;

        /// <summary>
        /// シーンを取得する
        /// </summary>
        public ObservableCollection<SceneElement> Scenes
        {
            get { return _scenes; }
            // Private setter: only SortScene replaces the whole collection, and the notification
            // lets bindings switch to the new instance instead of watching the old one.
            private set { _scenes = value; RaisePropertyChanged("Scenes"); }
        }

        /// <summary>
        /// シーンコレクション。シーンの個数、順番はhandler.ChildElementItemの内容と完全に同期されている
        /// </summary>
        ObservableCollection<SceneElement> _scenes;

        /// <summary>
        /// テキストシーンを取得
        /// </summary>
        public ObservableCollection<SceneElement> TextScenes
        {
            get { return _textscenes; }
            // Replacing the list does not touch Handler.RenderTextElements, so the two differ
            // until SortTextScene rebuilds the handler list from TextScenes.
            set { _textscenes = value; RaisePropertyChanged("TextScenes"); }
        }

        /// <summary>
        /// テキストシーンコレクション
        /// </summary>
        ObservableCollection<SceneElement> _textscenes;

        /// <summary>
        /// オーディオ要素情報のコレクションを取得する
        /// </summary>
        public ObservableCollection<AudioElement> Audios
        {
            get { return _audios; }
            // Replacing the list does not change Handler.AudioElements; the two are kept parallel
            // only by CreateAudio, DeleteAudio and AttachAudio.
            set { _audios = value; RaisePropertyChanged("Audios"); }
        }

        /// <summary>
        /// オーディオ要素情報のコレクション
        /// </summary>
        ObservableCollection<AudioElement> _audios;

        /// <summary>
        /// ハンドラを取得する
        /// </summary>
        public ContextHandlerViewModel Handler
        {
            get { return _handler; }
            // Attach sets this before subscribing to the handler, and Dispose sets it to null
            // after unsubscribing; either way a Handler change is raised.
            private set { _handler = value; RaisePropertyChanged("Handler"); }
        }

        /// <summary>
        /// 再生状態を取得する
        /// </summary>
        public PlayStatus MyStatus
        {
            // This and every pass-through property below read Handler directly, so they throw
            // NullReferenceException on an instance made with the public constructor and never
            // attached, or after Dispose.
            get { return Handler.MyStatus; }
            // Private: within this class, only PreRender sets it.
            private set { Handler.MyStatus = value; RaisePropertyChanged("MyStatus"); }
        }

        /// <summary>
        /// 再生時間を取得する
        /// </summary>
        public long Duration
        {
            get { return Handler.Duration; }
            set { Handler.Duration = value; RaisePropertyChanged("Duration"); }
        }

        /// <summary>
        /// 現在の描画時刻を設定する。setはUI経由(離散値でパフォーマンスは良くない)
        /// </summary>
        public long UITriggerTime
        {
            get { return Handler.UITriggerTime; }
            // Writes the handler's UITriggerTime, which is a separate property from the
            // TriggerTime that SetTime and GetSnap use.
            set { Handler.UITriggerTime = value; RaisePropertyChanged("UITriggerTime"); }
        }

        /// <summary>
        /// キャンバス幅を取得する
        /// </summary>
        public double CanvasWidth
        {
            get { return Handler.CanvasWidth; }
            set { Handler.CanvasWidth = value; RaisePropertyChanged("CanvasWidth"); }
        }

        /// <summary>
        /// キャンバス高さを取得する
        /// </summary>
        public double CanvasHeight
        {
            get { return Handler.CanvasHeight; }
            set { Handler.CanvasHeight = value; RaisePropertyChanged("CanvasHeight"); }
        }

        /// <summary>
        /// 背景色を取得/設定する
        /// </summary>
        public DesignColor BgColor
        {
            get { return Handler.BgColor; }
            set { Handler.BgColor = value; RaisePropertyChanged("BgColor"); }
        }

        /// <summary>
        /// フレームレート優先か否か
        /// </summary>
        public bool FramePriority
        {
            get { return Handler.FramePriority; }
            set { Handler.FramePriority = value; RaisePropertyChanged("FramePriority"); }
        }

        /// <summary>
        /// ピクセルアスペクト比を取得する
        /// </summary>
        public double RenderAspect
        {
            get { return Handler.RenderAspect; }
        }

        /// <summary>
        /// レンダリング状態かを取得する。
        /// </summary>
        public bool IsRendering
        {
            // Read-only pass-through; listeners hear of a change only if the handler raises it,
            // through Handler_PropertyChanged.
            get { return Handler.IsRendering; }
        }

        /// <summary>
        /// 出力処理かを取得する
        /// </summary>
        public bool IsRenderingWait
        {
            get { return Handler.IsRenderingWait; }
        }

        /// <summary>
        /// 出力ファイル名を取得する
        /// </summary>
        public string OutputFileName
        {
            get { return Handler.OutputFileName; }
            set { Handler.OutputFileName = value; RaisePropertyChanged("OutputFileName"); }
        }

        /// <summary>
        /// ビデオフォーマットを取得する
        /// </summary>
        public MovieFormat OutputMovieFormat
        {
            // Goes through GetMovieFormat and SetMovieFormat because the handler stores a
            // WPFLibCore.MovieFormat, while this property uses this library's own MovieFormat
            // enum.
            get { return GetMovieFormat(); }
            set { SetMovieFormat(value); RaisePropertyChanged("OutputMovieFormat"); }
        }

        /// <summary>
        /// オーディオサンプリングレートを取得する
        /// </summary>
        public int OutputAudioSamples
        {
            get { return Handler.OutputAudioSamples; }
            set { Handler.OutputAudioSamples = value; RaisePropertyChanged("OutputAudioSamples"); }
        }

        /// <summary>
        /// オーディオビットレートを取得する
        /// </summary>
        public int OutputAudioBitrate
        {
            get { return Handler.OutputAudioBitrate; }
            set { Handler.OutputAudioBitrate = value; RaisePropertyChanged("OutputAudioBitrate"); }
        }

        /// <summary>
        /// ビットレートを取得する
        /// </summary>
        public long OutputBitrate
        {
            get { return Handler.OutputBitrate; }
            set { Handler.OutputBitrate = value; RaisePropertyChanged("OutputBitrate"); }
        }

        /// <summary>
        /// フレームレートを取得する
        /// </summary>
        public long OutputFramerate
        {
            get { return Handler.OutputFramerate; }
            set { Handler.OutputFramerate = value; RaisePropertyChanged("OutputFramerate"); }
        }

        /// <summary>
        /// 画質についてのパーセント
        /// </summary>
        public double OutputQualityRate
        {
            get { return Handler.OutputQualityRate; }
            set { Handler.OutputQualityRate = value; RaisePropertyChanged("OutputQualityRate"); }
        }

        /// <summary>
        /// エンコードモジュール利用拡張パラメータを取得する
        /// </summary>
        public Dictionary<string, EncodeExtendParamValue> ExtendValue
        {
            // Returns the handler's own dictionary object, so callers adding or changing entries
            // edit handler state directly and no notification is raised.
            get { return Handler.ExtendValue; }
        }

        /// <summary>
        /// 出力ロールを取得する
        /// </summary>
        public Quarovan.WPFLibCore.SinkRollImage OutputRoll
        {
            get { return Handler.OutputRoll; }
            set { Handler.OutputRoll = value; RaisePropertyChanged("OutputRoll"); }
        }

        /// <summary>
        /// 頭切り時刻を取得する
        /// </summary>
        public long LimitHead
        {
            get { return Handler.LimitHead; }
            set { Handler.LimitHead = value; RaisePropertyChanged("LimitHead"); }
        }

        /// <summary>
        /// 尻切り時刻を取得する
        /// </summary>
        public long LimitTail
        {
            get { return Handler.LimitTail; }
            set { Handler.LimitTail = value; RaisePropertyChanged("LimitTail"); }
        }

        /// <summary>
        /// IsImmidiate時の更新を更新する
        /// </summary>
        public bool UpdateEnable
        {
            get { return Handler.UpdateEnable; }
            set { Handler.UpdateEnable = value; RaisePropertyChanged("UpdateEnable"); }
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public ContextRoot()
        {
            // All three wrapper lists exist from construction, but Handler stays null until Attach
            // runs; Open and OpenResource are the paths here that attach one.
            Scenes = new ObservableCollection<SceneElement>();
            TextScenes = new ObservableCollection<SceneElement>();
            Audios = new ObservableCollection<AudioElement>();
        }

        #region Dispose処理
        /// <summary>
        /// Finalizer path: Dispose(false) does no work, because all cleanup sits in the disposing
        /// branch.
        /// </summary>
        ~ContextRoot()
        {
            Dispose(false);
        }

        public void Dispose() 
        { 
            Dispose(true);
            // finalizerを動かさない
            GC.SuppressFinalize(this);
        } 
        /// <summary>
        /// Managed cleanup runs only when called from Dispose(); a derived override that skips the
        /// base call leaves the handler subscribed and undisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing)
            {
                // Free other state (managed objects).
                CollectionHelper.Disposing(Scenes);
                // Because Handler is null after the first call, a second Dispose skips this block.
                if (Handler != null)
                {
                    // Handlers are detached before Handler.Dispose, so nothing the handler raises
                    // while disposing reaches this object.
                    Handler.PropertyChanged -= Handler_PropertyChanged;
                    Handler.OnEndPreview -= DoEndPreview;
                    Handler.OnEndOutput -= DoEndOutput;
                    Handler.Dispose();
                    // Setting null raises a Handler change, so bound listeners see that the
                    // context is detached.
                    Handler = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// オープンする
        /// </summary>
        /// <param name="file">開くファイルのパス</param>
        /// <returns></returns>
        public static ContextRoot Open(string file)
        {
            // The file is loaded into the handler first, so Attach finds its scene, text and audio
            // lists already filled; if AttachFile throws, no ContextRoot is created.
            ContextHandlerViewModel handler = new ContextHandlerViewModel();
            handler.AttachFile(file);
            ContextRoot context = new ContextRoot();
            context.Attach(handler);
            return context;
        }

        /// <summary>
        /// リソースからオープンする
        /// </summary>
        /// <param name="resource">リソース名</param>
        /// <returns></returns>
        public static ContextRoot OpenResource(string resource)
        {
            // Same sequence as Open, but the handler loads from a named resource.
            ContextHandlerViewModel handler = new ContextHandlerViewModel();
            handler.AttachResource(resource);
            ContextRoot context = new ContextRoot();
            context.Attach(handler);
            return context;
        }

        /// <summary>
        /// ハンドラをアタッチする
        /// </summary>
        protected void Attach(ContextHandlerViewModel handler)
        {
            // Handler has to be set before the Attach calls below, which read its
            // ChildElementItems, RenderTextElements and AudioElements.
            Handler = handler;
            // This subscription is how the pass-through properties notify when the handler changes
            // a value on its own.
            Handler.PropertyChanged += Handler_PropertyChanged;
            Handler.OnEndPreview += DoEndPreview;
            Handler.OnEndOutput += DoEndOutput;
            // コレクションの同期
            AttachScene();
            AttachTextScene();
            AttachAudio();
        }
        
        /// <summary>
        /// ハンドラの値が変わった時のハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Handler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The name is passed on unchanged, so it matches a property of this class only where
            // both use the same name, as the pass-through properties do.
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// 出力を行う
        /// </summary>
        /// <param name="filename">出力ファイル</param>
        public void Output(string filename)
        {
            // The end of output arrives through Handler.OnEndOutput, which DoEndOutput re-raises
            // as this object's OnEndOutput.
            Handler.Output(filename);
        }

        /// <summary>
        /// 指定解像度でのスナップをとる
        /// 現在と全く同じハンドラを使うのは危険なためハンドラを複製して描画。
        /// </summary>
        /// <param name="dx">Snap横幅</param>
        /// <param name="dy">Snap高さ</param>
        /// <returns></returns>
        public BitmapSource GetSnap(int dx, int dy)
        {
            // Renders a still at dx by dy pixels on a clone of the handler, so the live handler's
            // canvas size is left as it is.
            BasicConsoleCanvas view = new BasicConsoleCanvas();
            ContextHandlerViewModel handler = Handler.Clone() as ContextHandlerViewModel;
            BitmapSource bmp = null;
            try
            {
                view.Initialize(handler);
                handler.CanvasWidth = dx;
                handler.CanvasHeight = dy;
                // Copying the live time makes the snapshot show the frame at the live handler's
                // current time, at the new size.
                handler.TriggerTime = Handler.TriggerTime;
                view.StandBySnap();
                view.DoSnap();
                bmp = view.BitmapSource;
            }
            finally
            {
                // The view and the cloned handler are disposed whether or not a step throws; if
                // one throws, the exception propagates and no bitmap is returned.
                view.Dispose();
                handler.Dispose();
            }
            return bmp;
        }

        #region Animation/Transition/Pattern
        /// <summary>
        /// アニメーションオブジェクトの生成
        /// </summary>
        /// <param name="type">生成したいアニメーションのタイプ</param>
        /// <returns></returns>
        public AnimationElement CreateAnimation(Type type)
        {
            // Only type.Name, the simple name, goes to the handler, so types with the same name in
            // different namespaces make the same request. Returns null when the result is not an
            // AnimationViewModelBase.
            AnimationViewModelBase vm = Handler.CreateViewModelObject(type.Name) as AnimationViewModelBase;
            if (vm == null)
            {
                return null;
            }
            // The new element is returned without being added to any list here.
            AnimationElement element = new AnimationElement();
            element.Attach(vm, this);
            return element;
        }

        /// <summary>
        /// トランジションオブジェクトの生成
        /// </summary>
        /// <param name="key">トランジションのキーワード</param>
        /// <returns></returns>
        public TransitionElement CreateTransition(string key)
        {
            // There is no null check: whatever CreateStockObject returns, null included, is handed
            // to TransitionElement.Create.
            return TransitionElement.Create(CreateStockObject(key), this);
        }

        /// <summary>
        /// トランジションパックの生成
        /// </summary>
        /// <param name="key">トランジションパックキー</param>
        /// <returns></returns>
        public TransitionPackElement CreateTransitionPack(string key)
        {
            return TransitionPackElement.Create(CreateStockObject(key), this);
        }

        /// <summary>
        /// 指定されたキーで生成を行う
        /// </summary>
        /// <param name="name">名前</param>
        /// <returns></returns>
        public IBasicViewModel CreateStockObject(string name)
        {
            return Handler.CreateStockObject(name);
        }
        #endregion

        /// <summary>
        /// テンプレートよりキャンバスを生成する
        /// </summary>
        /// <param name="name">型の名前</param>
        /// <returns>成功時、生成された要素、失敗時null</returns>
        public CanvasElement CreateCanvasFromTemplate(string name)
        {
            // Returns null when the template yields nothing or something other than a
            // CanvasViewModel; as with CreateAnimation, the element is not added to any list.
            CanvasViewModel vm = Handler.CreateCanvasFromTemplate(name) as CanvasViewModel;
            if (vm == null)
            {
                return null;
            }
            CanvasElement element = new CanvasElement();
            element.Attach(vm, this);
            return element;
        }

        /// <summary>
        /// プレビューを開始する
        /// </summary>
        public void Play()
        {
            Handler.DoPlay();
        }

        /// <summary>
        /// プレビューを停止する
        /// </summary>
        public void Stop()
        {
            Handler.DoStop();
        }

        /// <summary>
        /// プレレンダリングを行う
        /// </summary>
        public void PreRender()
        {
            // Goes through the private MyStatus setter, which writes Handler.MyStatus and raises
            // MyStatus.
            MyStatus = PlayStatus.PreRender;
        }

        /// <summary>
        /// 時刻を設定する
        /// </summary>
        /// <param name="time"></param>
        public void SetTime(long time)
        {
            // Sets TriggerTime, not UITriggerTime, and raises nothing itself; listeners hear of it
            // only if the handler notifies.
            Handler.TriggerTime = time;
        }

        #region Scene処理
        /// <summary>
        /// シーンの型を生成する
        /// </summary>
        /// <param name="scenetype"></param>
        /// <returns></returns>
        SceneElement CreateSceneElement(Type scenetype)
        {
            return new SceneElement();
        }

        /// <summary>
        /// SceneをScene位置に格納する
        /// </summary>
        /// <param name="scene"></param>
        void AddScene(SceneElement scene)
        {
            // Keeps Scenes ordered by BeginTime: the new scene goes before the first scene that
            // starts strictly later, so scenes with equal start times keep insertion order.
            // Example: with begin times 0, 1000, 3000, a new scene at 1000 stops at index 2 and
            // gives 0, 1000, 1000, 3000.
            for (int i = 0; i < Scenes.Count; ++i)
            {
                if (Scenes[i].BeginTime > scene.BeginTime)
                {
                    Scenes.Insert(i, scene);
                    // The same index is used in ChildElementItems so that the two lists stay
                    // parallel.
                    Handler.ChildElementItems.Insert(i, scene.SceneHandler);
                    return;
                }
            }
            // Reached when no scene starts later, including on an empty list; the scene is
            // appended to both lists.
            Scenes.Add(scene);
            Handler.ChildElementItems.Add(scene.SceneHandler);
        }

        /// <summary>
        /// シーンを作成し追加する
        /// </summary>
        /// <param name="begintime">シーン開始時間</param>
        /// <param name="duration">シーン継続時間</param>
        /// <returns>生成されたシーン</returns>
        public SceneElement CreateScene(long begintime, long duration)
        {
            return CreateScene(SceneType, begintime, duration);
        }

        /// <summary>
        /// シーンを作成し追加する
        /// </summary>
        /// <param name="scenetype">シーン型</param>
        /// <param name="begintime">シーン開始時間</param>
        /// <param name="duration">シーン継続時間</param>
        /// <returns>生成されたシーン</returns>
        public SceneElement CreateScene(Type scenetype, long begintime, long duration)
        {
            // The result is used without a null check, so the handler must be able to build a
            // SceneViewModel from this type name.
            SceneViewModel scenevm = Handler.CreateViewModelObject(typeof(SceneViewModel).Name) as SceneViewModel;
            scenevm.BeginTime = begintime;
            scenevm.Duration = duration;
            // The element is attached before AddScene, which reads its BeginTime and SceneHandler.
            SceneElement scene = CreateSceneElement(scenetype);
            scene.Attach(scenevm, this);

            AddScene(scene);
            return scene;
        }

        /// <summary>
        /// 規定のシーンを作成し追加する
        /// </summary>
        /// <param name="stockobject">規定のシーン名</param>
        /// <param name="begintime">シーン開始時間</param>
        /// <param name="duration">シーン継続時間</param>
        /// <returns>生成されたシーン</returns>
        public SceneElement CreateScene(string stockobject, long begintime, long duration)
        {
            return CreateScene(SceneType, stockobject, begintime, duration);
        }

        /// <summary>
        /// 規定のシーンを作成し追加する
        /// </summary>
        /// <param name="scenetype">シーン型</param>
        /// <param name="stockobject">規定のシーン名</param>
        /// <param name="begintime">シーン開始時間</param>
        /// <param name="duration">シーン継続時間</param>
        /// <returns>生成されたシーン</returns>
        public SceneElement CreateScene(Type scenetype, string stockobject, long begintime, long duration)
        {
            // Unlike the type-based overload, a missing or non-scene stock object is caught here
            // and reported with BasicException before either list is touched.
            SceneViewModel scenevm = Handler.CreateStockObject(stockobject) as SceneViewModel;
            if (scenevm == null)
            {
                throw new BasicException(BasicErrorCode.NotExistSceneinStockObject, "Not Exist Scene in StockObject : " + stockobject, GetType());
            }
            scenevm.BeginTime = begintime;
            scenevm.Duration = duration;
            SceneElement scene = CreateSceneElement(scenetype);
            scene.Attach(scenevm, this);

            AddScene(scene);
            return scene;
        }

        /// <summary>
        /// 指定されたシーンを削除する
        /// </summary>
        /// <param name="scene">削除するシーン</param>
        public void DeleteScene(SceneElement scene)
        {
            // Scenes.Remove does not throw for a scene it does not hold; the handler side is
            // matched through scene.SceneHandler.
            Scenes.Remove(scene);
            Handler.ChildElementItems.Remove(scene.SceneHandler);
        }

        /// <summary>
        /// 指定されたシーンを移動する
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="newpos"></param>
        public void MoveScene(SceneElement scene, int newpos)
        {
            // The scene must be in Scenes, because otherwise IndexOf gives -1 and Move throws.
            // newpos is applied to both lists, and moving can break BeginTime order until
            // SortScene runs.
            int orgpos = Scenes.IndexOf(scene);
            Scenes.Move(orgpos, newpos);
            Handler.ChildElementItems.Move(orgpos, newpos);
        }

        /// <summary>
        /// シーンをソートする
        /// </summary>
        public void SortScene()
        {
            // Sorts a copy with SceneComparer and builds a new collection, so one Scenes change is
            // raised instead of one change per move. Array.Sort is not stable, so scenes the
            // comparer treats as equal may swap places.
            SceneElement[] args = new SceneElement[Scenes.Count];
            Scenes.CopyTo(args, 0);
            Array.Sort(args, new SceneComparer());
            // Anything still holding the old collection or handling its CollectionChanged sees no
            // further updates.
            Scenes = new ObservableCollection<SceneElement>(args);

            // データ構造が変わったため再構成
            RecreateScene();
        }

        /// <summary>
        /// Scenesの内容でハンドラのシーンを再構成する
        /// </summary>
        void RecreateScene()
        {
            // Collects each scene's SceneHandler in Scenes order and hands the whole array to
            // Handler.ReplaceScenes, so the handler receives the scenes in sorted wrapper order.
            PencilViewModelBase[] vms = new PencilViewModelBase[Scenes.Count];
            for (int i = 0; i < Scenes.Count; i++)
            {
                vms[i] = Scenes[i].SceneHandler;
            }

            Handler.ReplaceScenes(vms);
        }

        /// <summary>
        /// Handlerと同期する
        /// </summary>
        void AttachScene()
        {
            CollectionHelper.Disposing(Scenes);
            // Only children that are SceneViewModel get a wrapper; others are skipped, so they are
            // also absent from the array that SortScene then passes to ReplaceScenes.
            foreach (var vm in Handler.ChildElementItems)
            {
                SceneViewModel scenevm = vm as SceneViewModel;
                if (scenevm != null)
                {
                    SceneElement element = CreateSceneElement(SceneType);
                    element.Attach(scenevm, this);
                    Scenes.Add(element);
                }
            }
            // 同期のため色々と怠けるので、ソートさせてしまう
            SortScene();
        }
        #endregion

        #region TextScene処理
        /// <summary>
        /// テキストシーンを生成し、追加する
        /// </summary>
        /// <param name="begintime">開始時刻</param>
        /// <param name="duration">継続時間</param>
        /// <returns>テキストシーン</returns>
        public TextSceneElement CreateTextScene(long begintime, long duration)
        {
            // Text scenes use their own pair of lists, TextScenes and Handler.RenderTextElements,
            // with the same rule as AddScene: insert before the first item that starts strictly
            // later, otherwise append.
            SceneViewModel scenevm = Handler.CreateViewModelObject(typeof(SceneViewModel).Name) as SceneViewModel;
            scenevm.BeginTime = begintime;
            scenevm.Duration = duration;
            TextSceneElement scene = new TextSceneElement();
            scene.Attach(scenevm, this);

            for (int i = 0; i < TextScenes.Count; i++)
            {
                if (TextScenes[i].BeginTime > begintime)
                {
                    TextScenes.Insert(i, scene);
                    // The view model goes to the same index in RenderTextElements, so the two
                    // lists stay parallel.
                    Handler.RenderTextElements.Insert(i, scenevm);
                    return scene;
                }
            }

            TextScenes.Add(scene);
            Handler.RenderTextElements.Add(scenevm);
            return scene;
        }

        /// <summary>
        /// ストックオブジェクトを利用してシーンを生成する
        /// </summary>
        /// <param name="stockobject">キーワード</param>
        /// <param name="begintime">開始時刻</param>
        /// <param name="duration">継続時間</param>
        /// <returns>生成されたテキストシーン</returns>
        public TextSceneElement CreateTextScene(string stockobject, long begintime, long duration)
        {
            // Same flow as the type-based overload, but a stock name that yields no SceneViewModel
            // throws BasicException before either list changes.
            SceneViewModel scenevm = Handler.CreateStockObject(stockobject) as SceneViewModel;
            if (scenevm == null)
            {
                throw new BasicException(BasicErrorCode.NotExistSceneinStockObject, "Not Exist Scene in StockObject : " + stockobject, GetType());
            }
            scenevm.BeginTime = begintime;
            scenevm.Duration = duration;
            TextSceneElement scene = new TextSceneElement();
            scene.Attach(scenevm, this);

            for (int i = 0; i < TextScenes.Count; i++)
            {
                if (TextScenes[i].BeginTime > begintime)
                {
                    TextScenes.Insert(i, scene);
                    Handler.RenderTextElements.Insert(i, scenevm);
                    return scene;
                }
            }

            TextScenes.Add(scene);
            Handler.RenderTextElements.Add(scenevm);
            return scene;
        }

        /// <summary>
        /// テキストシーンを削除する
        /// </summary>
        /// <param name="scene">テキストシーン</param>
        public void DeleteTextScene(SceneElement scene)
        {
            TextScenes.Remove(scene);
            Handler.RenderTextElements.Remove(scene.SceneHandler);
        }

        /// <summary>
        /// テキストシーンを移動する
        /// </summary>
        /// <param name="scene">対象シーン</param>
        /// <param name="newpos">新しい位置</param>
        public void MoveTextScene(SceneElement scene, int newpos)
        {
            // As with MoveScene, the scene must be present or Move throws on index -1; BeginTime
            // order is not kept.
            int orgpos = TextScenes.IndexOf(scene);
            TextScenes.Move(orgpos, newpos);
            Handler.RenderTextElements.Move(orgpos, newpos);
        }

        /// <summary>
        /// テキストシーンをソートする
        /// </summary>
        public void SortTextScene()
        {
            // Mirrors SortScene, including the new collection instance and the unstable
            // Array.Sort, but rebuilds the handler side through RecreateTextScene.
            SceneElement[] args = new SceneElement[TextScenes.Count];
            TextScenes.CopyTo(args, 0);
            Array.Sort(args, new SceneComparer());
            TextScenes = new ObservableCollection<SceneElement>(args);

            // データ構造が変わったので再構成
            RecreateTextScene();
        }

        /// <summary>
        /// TextScenesの内容でRenderTextElementsを再構成する
        /// </summary>
        void RecreateTextScene()
        {
            // Clears RenderTextElements and refills it from TextScenes in order, rather than
            // calling a replace method on the handler as RecreateScene does.
            Handler.RenderTextElements.Clear();
            foreach (var scene in TextScenes)
            {
                Handler.RenderTextElements.Add(scene.SceneHandler);
            }
        }

        /// <summary>
        /// handlerと同期する
        /// </summary>
        void AttachTextScene()
        {
            CollectionHelper.Disposing(TextScenes);
            // Non-scene entries are skipped here, and because SortTextScene then refills
            // RenderTextElements from TextScenes alone, they are dropped from the handler list.
            foreach (PencilViewModelBase vm in Handler.RenderTextElements)
            {
                SceneViewModel scenevm = vm as SceneViewModel;
                if (scenevm != null)
                {
                    TextSceneElement element = new TextSceneElement();
                    element.Attach(scenevm, this);
                    TextScenes.Add(element);
                }
            }
            SortTextScene();
        }
        #endregion

        #region Audio関連
        /// <summary>
        /// オーディオ要素を作成する
        /// </summary>
        /// <param name="begintime">要素が開始する時刻</param>
        /// <param name="duration">要素の継続時間</param>
        /// <returns>生成されたオーディオ要素</returns>
        public AudioElement CreateAudio(long begintime, long duration)
        {
            // The handler is asked by type name; the protected overload uses the result without a
            // null check.
            AudioViewModel vm = Handler.CreateViewModelObject(typeof(AudioViewModel).Name) as AudioViewModel;
            return CreateAudio(vm, begintime, duration);
        }

        /// <summary>
        /// ストックオブジェクトからオーディオ要素を作成する
        /// </summary>
        /// <param name="stockobject">名前付きで基本オーディオ要素を定義する</param>
        /// <param name="begintime">要素が開始する時刻</param>
        /// <param name="duration">要素の継続時間</param>
        /// <returns>生成されたオーディオ要素</returns>
        public AudioElement CreateAudio(string stockobject, long begintime, long duration)
        {
            // The stock name must yield an AudioViewModel, because there is no BasicException
            // check here as in the stock-based scene creators and the protected overload
            // dereferences the result at once.
            AudioViewModel vm = Handler.CreateStockObject(stockobject) as AudioViewModel;
            return CreateAudio(vm, begintime, duration);
        }

        /// <summary>
        /// 内部表現からオーディオ要素を作成する
        /// </summary>
        /// <param name="audiovm">コアオーディオ情報</param>
        /// <param name="begintime">要素が開始する時刻</param>
        /// <param name="duration">要素の継続時間</param>
        /// <returns>生成されたオーディオ要素</returns>
        protected AudioElement CreateAudio(AudioViewModel audiovm, long begintime, long duration)
        {
            // Audio elements are appended rather than ordered by BeginTime, so Audios and
            // Handler.AudioElements stay parallel by both growing at the end.
            audiovm.BeginTime = begintime;
            audiovm.Duration = duration;
            AudioElement element = new AudioElement();
            element.Attach(audiovm, this);

            Audios.Add(element);
            Handler.AudioElements.Add(audiovm);
            return element;
        }

        /// <summary>
        /// 指定されたオーディオ要素を削除する
        /// </summary>
        /// <param name="audio">オーディオ要素</param>
        public void DeleteAudio(AudioElement audio)
        {
            // Undoes CreateAudio by removing the element from Audios and its AudioHandler from the
            // handler list.
            Audios.Remove(audio);
            Handler.AudioElements.Remove(audio.AudioHandler);
        }

        /// <summary>
        /// handlerと同期する
        /// </summary>
        void AttachAudio()
        {
            CollectionHelper.Disposing(Audios);
            // Wraps each AudioViewModel in the handler's order; unlike with scenes, no sort
            // follows and the handler list is left as it is.
            foreach (PencilViewModelBase vm in Handler.AudioElements)
            {
                AudioViewModel audio = vm as AudioViewModel;
                if (audio != null)
                {
                    AudioElement element = new AudioElement();
                    element.Attach(audio, this);
                    Audios.Add(element);
                }
            }
        }
        #endregion

        /// <summary>
        /// 変換ヘルパー
        /// </summary>
        private MovieFormat GetMovieFormat()
        {
            // Maps the handler's format to this library's enum. WMV3, and any value without a
            // case, reads back as VideoWMV3, so a core value other than WMV3, H264 or AVI is
            // reported as VideoWMV3 while the handler keeps the other value.
            switch (Handler.OutputMovieFormat)
            {
                case Quarovan.WPFLibCore.MovieFormat.WMV3:
                    return MovieFormat.VideoWMV3;
                case Quarovan.WPFLibCore.MovieFormat.H264:
                    return MovieFormat.VideoH264;
                case Quarovan.WPFLibCore.MovieFormat.AVI:
                    return MovieFormat.VideoAVI;
                default:
                    return MovieFormat.VideoWMV3;
            }
        }

        /// <summary>
        /// 変換ヘルパー
        /// </summary>
        private void SetMovieFormat(MovieFormat val)
        {
            // Reverse mapping: any MovieFormat other than VideoAVI and VideoH264 is stored as
            // WMV3, so setting an unlisted value and reading it back gives VideoWMV3.
            switch (val)
            {
                case MovieFormat.VideoAVI:
                    Handler.OutputMovieFormat = Quarovan.WPFLibCore.MovieFormat.AVI;
                    break;
                case MovieFormat.VideoH264:
                    Handler.OutputMovieFormat = Quarovan.WPFLibCore.MovieFormat.H264;
                    break;
                case MovieFormat.VideoWMV3:
                default:
                    Handler.OutputMovieFormat = Quarovan.WPFLibCore.MovieFormat.WMV3;
                    break;
            }
        }

        /// <summary>
        /// プレビュー終了時に呼ばれる関数
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        void DoEndPreview(Object obj, EventArgs args)
        {
            // Re-raises the handler's end-of-preview notice with this object as sender and empty
            // arguments, so subscribers never see the handler or its arguments; the null check
            // skips the call when nothing is assigned.
            if (OnEndPreview != null)
            {
                OnEndPreview(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// ファイル出力終了時に呼ばれる関数
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        void DoEndOutput(Object obj, EventArgs args)
        {
            // Same re-raising as DoEndPreview, for the end of the file output that Output starts.
            if (OnEndOutput != null)
            {
                OnEndOutput(this, EventArgs.Empty);
            }
        }
    }
}
