/*
 * Wraps a ContextHandler model in a bindable view model. AttachFile or AttachResource loads a new
 * handler, and AttachHandler turns its scene, render-text, audio and layer lists into collections
 * of child view models, then moves to Stop and recomputes Duration and transitions. Edits are made
 * on those child collections, and RecalcLists copies their attached models back into the handler
 * before Output or OutputBody writes it. MyStatus is a small preview and pre-render state machine
 * that raises StandByRequest interactions on each change. TriggerTime is the playback position,
 * clamped to the limits and to Duration, and the remaining properties hold output and rendering
 * settings that notify the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLibCore;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// Implements IDisposable only to release SinkWriter; the handler and the child collections are
    /// replaced on attach, not disposed.
    /// </summary>
    public class ContextHandlerViewModel : PencilViewModelBase,IDisposable
    {
        /// <summary>
        /// Public delegate fields raised by DoEndPreview and DoEndOutput with this view model as
        /// sender; a null field means no listener is attached.
        /// </summary>
        public EventHandler OnEndPreview;
        public EventHandler OnEndOutput;

        /// <summary>
        /// Stays null until AttachHandler runs, so RecalcLists, Output, CloneBody, AddPrevLayer and
        /// AddPostLayer must be called only after AttachFile or AttachResource; BgColor alone
        /// checks for null.
        /// </summary>
        private ContextHandler _contexthandler;
        private ObservableCollection<PencilViewModelBase> _childelement;
        private ObservableCollection<PencilViewModelBase> _rendertextelement;
        private ObservableCollection<PencilViewModelBase> _audioelements;
        /// <summary>
        /// One collection per layer, in the same order as the handler's layer lists, because
        /// CreateLayer fills the array in enumeration order.
        /// </summary>
        private ObservableCollection<PencilViewModelBase>[] _prevlayerelements;
        private ObservableCollection<PencilViewModelBase>[] _postlayerelements;

        private PlayStatus _mystatus;

        private ICollection<TransitionData> _transitions;

        /// <summary>
        /// _triggerTime is the clamped playback position, while _uiTriggerTime is the position the
        /// view shows or requests; TriggerTime copies into it, and DoPlay copies it back through
        /// the clamping setter.
        /// </summary>
        private long _duration;
        private long _triggerTime;
        public EventHandler UITriggerEvent;
        private long _uiTriggerTime;

        private double _canvaswidth;
        private double _canvasheight;

        private CSinkWriterWrapper _sinkwriter;

        private string _outputfilename;
        private MovieFormat _outputmovieformat;
        private int _outputaudiosamples;
        private long _outputbitrate;
        private long _outputframerate;
        private int _outputaudiobitrate;
        private double _outputqualityrate;
        private Dictionary<string, EncodeExtendParamValue> _extendvalue;

        private double _renderaspect;

        private bool _framepriority;
        private bool _isrendering;
        private bool _isrenderingwait;
        private bool _isprerenderonly;
        private SinkRollImage _outputroll;

        private long _headblank;
        private long _tailblank;

        /// <summary>
        /// A negative limit means no limit, because TriggerTime clamps only against limits that are
        /// zero or more.
        /// </summary>
        private long _limithead = -1;
        private long _limittail = -1;

        private long _previewrate = 30;

        private bool _updateenable = true;

        private List<string> _checklist = new List<string>();

        [CLSCompliant(false)]
        public InteractionRequest<Confirmation> StandByRequest { get; } = new InteractionRequest<Confirmation>();

        [CLSCompliant(false)]
        public InteractionRequest<Confirmation> CalculationRequest { get; } = new InteractionRequest<Confirmation>();

        [CLSCompliant(false)]
        public InteractionRequest<Confirmation> ResourceCheckRequest { get; } = new InteractionRequest<Confirmation>();

        /// <summary>
        /// Starts with empty collections, zero layers and a 480 by 360 canvas, and stays in Initial
        /// until a handler is attached, so TriggerTime ignores writes until then.
        /// </summary>
        public ContextHandlerViewModel()
            : base()
        {
            this._contexthandler = null;
            this._sinkwriter = null;

            // Goes through the property setter, but Initial raises no StandBy request, since only
            // Preview, PreRender, Stop and StopPreRender do.
            this.MyStatus = PlayStatus.Initial;
            this._childelement = new ObservableCollection<PencilViewModelBase>();
            this._rendertextelement = new ObservableCollection<PencilViewModelBase>();
            this._audioelements = new ObservableCollection<PencilViewModelBase>();
            this._prevlayerelements = new ObservableCollection<PencilViewModelBase>[0];
            this._postlayerelements = new ObservableCollection<PencilViewModelBase>[0];
            this._transitions = new List<TransitionData>();

            this._canvaswidth = 480;
            this._canvasheight = 360;
            this._triggerTime = 0;

            this._outputqualityrate = 1.0;
            this._extendvalue = new Dictionary<string, EncodeExtendParamValue>();

            this._framepriority = false;
            this._isprerenderonly = false;
            this._outputroll = SinkRollImage.NONE;
        }

        /// <summary>
        /// Fallback returned by BgColor while no handler is attached: full colour channels with
        /// zero alpha, held statically for all instances.
        /// </summary>
        static DesignColor _bgcolor = new DesignColor() { Alpha = 0, Red = 1.0, Green = 1.0, Blue = 1.0 };

        #region IDisposable の実装
        // IDisposable.Disposeの実装
        public void Dispose()
        {
            // Runs the managed cleanup, then suppresses finalization so Dispose(false) does not
            // run later for an object that is already cleaned up.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ContextHandlerViewModel()
        {
            // The finalizer passes false, which skips the SinkWriter branch, so no managed object
            // is touched during finalization.
            Dispose(false);
        }

        // virtual宣言なのはDispose()を継承先でオーバーライド時して欲しい為
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // disposingがtrueのときは、
                // finalizerではなく、Disposeによって呼び出されている。
                // マネージオブジェクトの操作可能。
                if (this.SinkWriter != null)
                {
                    // Clearing through the property raises PropertyChanged for SinkWriter, and a
                    // second Dispose call finds null and does nothing.
                    this.SinkWriter.Dispose();
                    this.SinkWriter = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Switches only between Stop and Preview; in Initial, PreRender or StopPreRender it does
        /// nothing.
        /// </summary>
        public void DoStatusToggle()
        {
            if (this.MyStatus == PlayStatus.Stop)
            {
                this.DoPlay();
            }
            else if (this.MyStatus == PlayStatus.Preview)
            {
                this.DoStop();
            }
        }

        /// <summary>
        /// Ignored unless stopped. The position is copied while still in Stop, because the
        /// TriggerTime setter drops writes only in Initial; the setter clamps UITriggerTime to the
        /// limits and Duration and writes the result back, and the change to Preview then raises
        /// StandByPreview.
        /// </summary>
        public void DoPlay()
        {
            if (this.MyStatus == PlayStatus.Stop)
            {
                this.TriggerTime = this.UITriggerTime;
                this.MyStatus = PlayStatus.Preview;
            }
        }

        /// <summary>
        /// Ends either preview or pre-rendering; the MyStatus setter then raises StandByStop after
        /// Preview or FinalizePreRender after PreRender.
        /// </summary>
        public void DoStop()
        {
            if (this.MyStatus == PlayStatus.Preview || this.MyStatus == PlayStatus.PreRender)
            {
                this.MyStatus = PlayStatus.Stop;
            }
        }

        /// <summary>
        /// Records fileName with PathSupport after the handler has loaded the file and before view
        /// models are built from it.
        /// </summary>
        public void AttachFile(string fileName)
        {
            var clipboardcontext = new ContextHandler();
            clipboardcontext.AttachFile(fileName, true);
            PathSupport.SetCurrentPath(fileName);
            this.AttachHandler(clipboardcontext);
        }


        public void AttachResource(string resourcename)
        {
            var cliboardcontext = new ContextHandler();
            cliboardcontext.AttachResource(resourcename);
            this.AttachHandler(cliboardcontext);
        }

        /// <summary>
        /// Replaces the whole document. The status goes to Initial first, so TriggerTime writes are
        /// ignored while the collections are rebuilt. The final move to Stop raises StandByStop
        /// because the previous status is Initial. The empty-name PropertyChanged tells WPF
        /// bindings that every property changed, which refreshes values read through the handler,
        /// such as BgColor.
        /// </summary>
        protected void AttachHandler(ContextHandler handler)
        {
            // Leaving Preview or PreRender this way raises no StandBy request, because Initial is
            // not one of the statuses the setter reacts to.
            this.MyStatus = PlayStatus.Initial;
            this._contexthandler = handler;
            this.ChildElementItems = this.CreateScene(this._contexthandler.SceneElements);
            this.RenderTextElements = this.CreateScene(this._contexthandler.RenderTextElements);
            this.PrevLayerElements = this.CreateLayer(this._contexthandler.PrevLayerElements);
            this.PostLayerElements = this.CreateLayer(this._contexthandler.PostLayerElements);

            var aud = new ObservableCollection<PencilViewModelBase>();
            // Audio entries are wrapped here instead of through CreateScene, which accepts only
            // Scene elements; each entry only has to yield a PencilViewModelBase.
            foreach(var audio in this._contexthandler.AudioElements)
            {
                var target = ObjectCreator.CreateViewModel(audio.TargetViewModel, this);
                var smv = target as PencilViewModelBase;
                if (smv != null)
                {
                    target.Attach(audio);
                    aud.Add(smv);
                }
                else
                {
                    // Aborts the attach midway: the scene, render-text and layer collections
                    // assigned above stay in place, AudioElements keeps its old value and the
                    // status stays Initial.
                    throw new PhotoMovieException(BasicErrorCode.FailedCast, "(ViewModelBase):" + target.GetType().FullName, this.GetType());
                }
            }
            this.AudioElements = aud;


            // Stop is set before RecalcDuration so the new scenes define Duration; a TriggerTime
            // left from an earlier document is not re-clamped here.
            this.MyStatus = PlayStatus.Stop;
            this.RecalcDuration();

            this.RaisePropertyChanged(string.Empty);
        }

        /// <summary>
        /// Keeps element order, so indices match the handler's list. The first element that is not
        /// a Scene throws ObjectIsNotScene and the partly built collection is discarded. An empty
        /// list yields an empty collection.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> CreateScene(ICollection<IDesignElement> baselist)
        {
            var aa = new ObservableCollection<PencilViewModelBase>();
            foreach (IDesignElement des in baselist)
            {
                var vscene = des as Scene;
                if (vscene != null)
                {
                    var target = ObjectCreator.CreateViewModel(des.TargetViewModel, this);
                    var smv = target as PencilViewModelBase;
                    if (smv != null)
                    {
                        target.Attach(vscene);
                        aa.Add(smv);
                    }
                    else
                    {
                        throw new PhotoMovieException(BasicErrorCode.FailedCast, "(ViewModelBase):" + target.GetType().FullName, this.GetType());
                    }
                }
                else
                {
                    throw new PhotoMovieException(BasicErrorCode.ObjectIsNotScene, "(Scene):" + des.GetType().FullName, this.GetType());
                }
            }
            return aa;
        }
        /// <summary>
        /// The array length equals the number of layer lists, and an empty layer list yields an
        /// empty collection at its index, not null.
        /// </summary>
        private ObservableCollection<PencilViewModelBase>[] CreateLayer(ICollection<List<IDesignElement>> baselist)
        {
            var ret = new ObservableCollection<PencilViewModelBase>[baselist.Count];
            int i = 0;
            foreach (var desdes in baselist)
            {
                ret[i] = this.CreateScene(desdes);
                i++;
            }
            return ret;
        }

        /// <summary>
        /// Asks each item in turn to resolve the name and returns the first non-null answer, so
        /// when names are duplicated the earlier item wins. An item that is not an IBasicViewModel
        /// throws instead of being skipped.
        /// </summary>
        private IBasicViewModel GetViewModel(string name, ICollection<PencilViewModelBase> collection)
        {
            foreach (var psvm in collection)
            {
                IBasicViewModel ibvm = psvm as IBasicViewModel;
                if (ibvm == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.ObjectIsNotScene, "ChildElementItems", this.GetType());
                }
                IBasicViewModel ret = ibvm.GetViewModel(name);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match search as the name-only overload, with prop passed on to each item's
        /// lookup.
        /// </summary>
        private IBasicViewModel GetViewModel(string name, string prop, ICollection<PencilViewModelBase> collection)
        {
            foreach (var psvm in collection)
            {
                IBasicViewModel ibvm = psvm as IBasicViewModel;
                if (ibvm == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.ObjectIsNotScene, "ChildElementItems", this.GetType());
                }
                IBasicViewModel ret = ibvm.GetViewModel(name, prop);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches scenes, then render text, then audio, and returns the first hit. Layers are not
        /// searched, so an element that exists only in PrevLayerElements or PostLayerElements gives
        /// null.
        /// </summary>
        public IBasicViewModel GetViewModel(string name)
        {
            IBasicViewModel ret;
            ret = this.GetViewModel(name, this.ChildElementItems);
            if (ret != null)
            {
                return ret;
            }
            ret = this.GetViewModel(name, this.RenderTextElements);
            if (ret != null)
            {
                return ret;
            }
            ret = this.GetViewModel(name, this.AudioElements);
            if (ret != null)
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Same search order as GetViewModel(name): scenes, render text, audio, with no layer
        /// search.
        /// </summary>
        public IBasicViewModel GetViewModel(string name, string prop)
        {
            IBasicViewModel ret;
            ret = this.GetViewModel(name, prop, this.ChildElementItems);
            if (ret != null)
            {
                return ret;
            }
            ret = this.GetViewModel(name, prop, this.RenderTextElements);
            if (ret != null)
            {
                return ret;
            }
            ret = this.GetViewModel(name, prop, this.AudioElements);
            if (ret != null)
            {
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Creates the view model by name, then first tries a design element for its TargetModel.
        /// If that gives null, it falls back to a plain model element. A CommonException from the
        /// fallback is swallowed, so both failures end in the same FailedToCreateObject exception
        /// carrying the requested name.
        /// </summary>
        public IBasicViewModel CreateViewModelObject(string name)
        {
            IBasicViewModel ret = ObjectCreator.CreateViewModel(name, this);
            IDesignElement ide = ObjectCreator.TryCreateDesignElement(ret.TargetModel);
            if (ide != null)
            {
                ret.Attach(ide);
                return ret;
            }
            try
            {
                IBasicModelElement template = ObjectCreator.CreateElement(ret.TargetModel);
                ret.Attach(template);
                return ret;
            }
            catch (CommonException)
            {
            }
            throw new PhotoMovieException(ErrorCode.FailedToCreateObject, name, this.GetType());
        }

        /// <summary>
        /// Returns null when no stock object of that name exists; otherwise the view model type
        /// comes from the stock model's TargetViewModel.
        /// </summary>
        public IBasicViewModel CreateStockObject(string name)
        {
            IBasicModelElement sa = ObjectCreator.GetStockObject(name, this._contexthandler);
            if (sa == null)
            {
                return null;
            }

            IBasicViewModel vm = ObjectCreator.CreateViewModel(sa.TargetViewModel, this);
            vm.Attach(sa);
            return vm;
        }

        /// <summary>
        /// Creates an EffectResource by its type name, points its Target at name, and wraps it in
        /// the view model type that the resource reports.
        /// </summary>
        public IBasicViewModel CreateEffectResource(string name)
        {
            EffectResource sa = ObjectCreator.CreateElement(typeof(EffectResource).Name) as EffectResource;
            sa.Target = name;

            IBasicViewModel vm = ObjectCreator.CreateViewModel(sa.TargetViewModel, this);
            vm.Attach(sa);
            return vm;
        }

        /// <summary>
        /// Same steps as CreateEffectResource, for a MatrixResource.
        /// </summary>
        public IBasicViewModel CreateMatrixResource(string name)
        {
            MatrixResource sa = ObjectCreator.CreateElement(typeof(MatrixResource).Name) as MatrixResource;
            sa.Target = name;

            IBasicViewModel vm = ObjectCreator.CreateViewModel(sa.TargetViewModel, this);
            vm.Attach(sa);
            return vm;
        }

        /// <summary>
        /// Delegates to the static lookup on ContextHandler, passing the attached handler.
        /// </summary>
        public Resource GetResource(string name)
        {
            return ContextHandler.GetResource(name, this._contexthandler);
        }

        public DesignCanvas GetTemplate(string name)
        {
            return ObjectCreator.GetTemplate(name, this._contexthandler);
        }

        /// <summary>
        /// Returns null when GetTemplate finds nothing under that name.
        /// </summary>
        public IBasicViewModel CreateCanvasFromTemplate(string name)
        {
            DesignCanvas sa = this.GetTemplate(name);
            if (sa == null)
            {
                return null;
            }

            // The template canvas object returned by GetTemplate is renamed to Canvas before the
            // view model is attached to it.
            sa.Name = "Canvas";
            IBasicViewModel vm = ObjectCreator.CreateViewModel(sa.TargetViewModel, this);
            vm.Attach(sa);
            return vm;
        }

        /// <summary>
        /// Duration becomes the latest scene end (BeginTime + Duration), not the sum of durations:
        /// scenes at begin 0 with duration 5 and at begin 3 with duration 7 end at 5 and 10, so
        /// Duration is 10. Items that are not SceneViewModel are skipped, and an empty list gives
        /// 0. A scene adds its Transition, or else its TransitionPattern, or nothing when both are
        /// null.
        /// </summary>
        public void RecalcDuration()
        {
            var lst = new List<TransitionData>();

            long prevTime = 0;
            foreach (var submodel in this.ChildElementItems)
            {
                var scene = submodel as SceneViewModel;
                if (scene != null)
                {
                    var tune = scene.BeginTime + scene.Duration;
                    if (tune > prevTime)
                    {
                        prevTime = tune;
                    }
                    if (scene.Transition != null)
                    {
                        lst.Add(new TransitionData() { Canvas = scene, Transition = scene.Transition });
                    }
                    else if (scene.TransitionPattern != null)
                    {
                        lst.Add(new TransitionData() { Canvas = scene, Transition = scene.TransitionPattern });
                    }
                }
            }

            // Duration follows the latest scene end on every call.
            if (this.Duration != prevTime)
            {
                this.Duration = prevTime;
            }
            // A new list is assigned on every call, so Transitions raises PropertyChanged even
            // when its contents did not change.
            this.Transitions = lst;
        }

        /// <summary>
        /// Clones the handler as it stands, without calling RecalcLists, so the copy reflects the
        /// handler's lists as last synchronized. The new view model starts from constructor
        /// defaults for output settings, limits and TriggerTime, and ends in Stop.
        /// </summary>
        protected override PencilViewModelBase CloneBody()
        {
            var sa = this._contexthandler.Clone();
            var nme = new ContextHandlerViewModel();
            nme.AttachHandler(sa);
            return nme;
        }

        /// <summary>
        /// Syncs the child view models into the handler first, so the written file reflects the
        /// current collections.
        /// </summary>
        public void Output(string filename)
        {
            this.RecalcLists();
            this._contexthandler.Output(filename);
        }
        /// <summary>
        /// Same sync as Output, then writes the handler into dest within the given XmlDocument.
        /// </summary>
        protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc)
        {
            this.RecalcLists();
            this._contexthandler.Output(dest, xmldoc);
        }

        /// <summary>
        /// Rebuilds each handler list from scratch, in collection order. Each child recalculates
        /// its own lists before its model is read, so nested models are current when they are
        /// added.
        /// </summary>
        public override void RecalcLists()
        {
            this._contexthandler.SceneElements.Clear();
            foreach (var submodel in ChildElementItems)
            {
                submodel.RecalcLists();
                var sx = submodel.AttachedModel as IDesignElement;
                this._contexthandler.SceneElements.Add(sx);
            }

            this._contexthandler.RenderTextElements.Clear();
            foreach (var submodel in RenderTextElements)
            {
                submodel.RecalcLists();
                var sx = submodel.AttachedModel as IDesignElement;
                this._contexthandler.RenderTextElements.Add(sx);
            }

            this._contexthandler.AudioElements.Clear();
            foreach (var submodel in this.AudioElements)
            {
                submodel.RecalcLists();
                var sx = submodel.AttachedModel as Model.PhotoMovie.Audio;
                this._contexthandler.AudioElements.Add(sx);
            }

            // Every layer gets a new inner List, so references held to the handler's earlier layer
            // lists stop being part of it.
            this._contexthandler.PrevLayerElements.Clear();
            foreach (var scenes in this.PrevLayerElements)
            {
                var vx = new List<IDesignElement>();
                foreach (var submodel in scenes)
                {
                    submodel.RecalcLists();
                    var sx = submodel.AttachedModel as IDesignElement;
                    vx.Add(sx);
                }
                this._contexthandler.PrevLayerElements.Add(vx);
            }

            this._contexthandler.PostLayerElements.Clear();
            foreach (var scenes in this.PostLayerElements)
            {
                var vx = new List<IDesignElement>();
                foreach (var submodel in scenes)
                {
                    submodel.RecalcLists();
                    var sx = submodel.AttachedModel as IDesignElement;
                    vx.Add(sx);
                }
                this._contexthandler.PostLayerElements.Add(vx);
            }
        }

        /// <summary>
        /// A single leading slash marks a variable reference: "/title" gives "title". The escaped
        /// form "//title" gives null, as do null, strings shorter than two characters and strings
        /// not starting with a slash.
        /// </summary>
        public static string GetRefferenceVarName(string value)
        {
            if (value == null || value.Length < 2)
            {
                return null;
            }
            if (value[0] != @"/"[0])
            {
                return null;
            }
            if (value[1] == @"/"[0])
            {
                return null;
            }
            return value.Substring(1);
        }

        /// <summary>
        /// Companion to GetRefferenceVarName that yields the literal text: "//title" drops one
        /// slash to give "/title". Every other input, including "/title", a short string and null,
        /// comes back unchanged.
        /// </summary>
        public static string GetRefferAreaValue(string value)
        {
            if (value == null || value.Length < 2)
            {
                return value;
            }
            if (value[0] != @"/"[0])
            {
                return value;
            }
            if (value[1] == @"/"[0])
            {
                return value.Substring(1);
            }
            return value;
        }

        /// <summary>
        /// Only the view-model collection is replaced. The handler keeps its old scenes until
        /// RecalcLists, and Duration and Transitions are not recomputed here, so callers that need
        /// them call RecalcDuration.
        /// </summary>
        public void ReplaceScenes(PencilViewModelBase[] target)
        {
            var col = new ObservableCollection<PencilViewModelBase>(target);
            this.ChildElementItems = col;
        }

        /// <summary>
        /// RecalcLists runs first so edits made in the current layer view models reach the handler.
        /// CreateLayer then rebuilds new view models for every layer from the handler, and without
        /// that sync those edits would be lost. The new empty layer lands at the end of the array.
        /// </summary>
        public void AddPrevLayer()
        {
            this.RecalcLists();
            var col = new List<IDesignElement>();
            this._contexthandler.PrevLayerElements.Add(col);
            this.PrevLayerElements = this.CreateLayer(this._contexthandler.PrevLayerElements);
        }

        /// <summary>
        /// Same steps as AddPrevLayer for the layers held in PostLayerElements.
        /// </summary>
        public void AddPostLayer()
        {
            this.RecalcLists();
            var col = new List<IDesignElement>();
            this._contexthandler.PostLayerElements.Add(col);
            this.PostLayerElements = this.CreateLayer(this._contexthandler.PostLayerElements);
        }

        /// <summary>
        /// Notifies subscribers with empty arguments and does nothing when none are attached;
        /// MyStatus is not changed here.
        /// </summary>
        public void DoEndPreview()
        {
            if (this.OnEndPreview != null)
            {
                this.OnEndPreview(this, EventArgs.Empty);
            }
        }

        public void DoEndOutput()
        {
            if (this.OnEndOutput != null)
            {
                this.OnEndOutput(this, EventArgs.Empty);
            }
        }

        #region OnProperty

        /// <summary>
        /// Replacing the collection raises PropertyChanged so bindings pick up the new instance,
        /// while edits inside it raise only the collection's own CollectionChanged.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> ChildElementItems
        {
            get
            {
                return this._childelement;
            }
            private set
            {
                this._childelement = value;
                this.RaisePropertyChanged("ChildElementItems");
            }
        }

        public ObservableCollection<PencilViewModelBase> RenderTextElements
        {
            get
            {
                return this._rendertextelement;
            }
            private set
            {
                this._rendertextelement = value;
                this.RaisePropertyChanged("RenderTextElements");
            }
        }

        public ObservableCollection<PencilViewModelBase> AudioElements
        {
            get
            {
                return this._audioelements;
            }
            private set
            {
                this._audioelements = value;
                this.RaisePropertyChanged("AudioElements");
            }
        }
        /// <summary>
        /// Replacing an array element does not raise a notification; only assigning a new array
        /// through the private setter does.
        /// </summary>
        public ObservableCollection<PencilViewModelBase>[] PrevLayerElements
        {
            get
            {
                return this._prevlayerelements;
            }
            private set
            {
                this._prevlayerelements = value;
                this.RaisePropertyChanged("PrevLayerElements");
            }
        }

        public ObservableCollection<PencilViewModelBase>[] PostLayerElements
        {
            get
            {
                return this._postlayerelements;
            }
            private set
            {
                this._postlayerelements = value;
                this.RaisePropertyChanged("PostLayerElements");
            }
        }

        public override object AttachedModel
        {
            get
            {
                return this._contexthandler;
            }
        }

        /// <summary>
        /// Setting the current value does nothing. Preview and PreRender raise their StandBy
        /// request before the field changes, and the Stop or StopPreRender requests are raised
        /// after it, so handlers of those requests see the new status.
        /// </summary>
        public PlayStatus MyStatus
        {
            get { return this._mystatus; }
            set
            {
                if (this._mystatus == value)
                {
                    return;
                }
                var prevstatus = this._mystatus;

                if (value == PlayStatus.Preview)
                {
                    this.RaiseRequest(this.StandByRequest, StandByControlParam.StandByPreview);
                }
                else if (value == PlayStatus.PreRender)
                {
                    // This reset runs while the old status is still current; if that status is
                    // Initial, the TriggerTime setter ignores the write and the position is not
                    // reset.
                    this.TriggerTime = 0;
                    this.RaiseRequest(this.StandByRequest, StandByControlParam.StandByPreRender);
                }

                this._mystatus = value;
                this.RaisePropertyChanged("MyStatus");

                // Stop after Preview or Initial raises StandByStop, and Stop after PreRender
                // raises FinalizePreRender; Stop after StopPreRender raises nothing.
                if (this._mystatus == PlayStatus.Stop)
                {
                    if (prevstatus == PlayStatus.Preview || prevstatus == PlayStatus.Initial)
                    {
                        this.RaiseRequest(this.StandByRequest, StandByControlParam.StandByStop);
                    }
                    else if (prevstatus == PlayStatus.PreRender)
                    {
                        this.RaiseRequest(this.StandByRequest, StandByControlParam.FinalizePreRender);
                    }
                }
                else
                {
                    if (this._mystatus == PlayStatus.StopPreRender)
                    {
                        if (prevstatus == PlayStatus.PreRender)
                        {
                            this.RaiseRequest(this.StandByRequest, StandByControlParam.FinalizePreRender);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaced as a whole by RecalcDuration, with one entry per scene that has a transition.
        /// </summary>
        public ICollection<TransitionData> Transitions
        {
            get { return this._transitions; }
            private set { this._transitions = value; this.RaisePropertyChanged("Transitions"); }
        }

        /// <summary>
        /// Always raises PropertyChanged, because RecalcDuration already skips equal values.
        /// Shrinking Duration does not move the current TriggerTime until it is next written.
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public long Duration
        {
            get
            {
                return this._duration;
            }
            set
            {
                this._duration = value;
                this.RaisePropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Ignored in Initial. Otherwise the value is clamped to LimitHead, then to LimitTail, then
        /// to Duration, so Duration wins over the limits. With LimitHead 100, LimitTail 500 and
        /// Duration 300, a write of 50 becomes 100 and a write of 800 becomes 500 and then 300.
        /// Without a LimitHead there is no lower bound.
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public long TriggerTime
        {
            get
            {
                return this._triggerTime;
            }
            set
            {
                if (this.MyStatus == PlayStatus.Initial)
                {
                    return;
                }
                if (this.LimitHead >= 0 && value < this.LimitHead)
                {
                    value = this.LimitHead;
                }
                if (this.LimitTail >= 0 && value > this.LimitTail)
                {
                    value = this.LimitTail;
                }
                if (value > this.Duration)
                {
                    value = this.Duration;
                }

                // The equality check runs after clamping, so an out-of-range write that clamps to
                // the current position raises nothing and leaves _uiTriggerTime as it was.
                if (this._triggerTime == value)
                {
                    return;
                }
                // Writes the field directly, not the UITriggerTime setter, so UITriggerEvent is
                // not raised when playback moves the position; TriggerTimeChanged is raised as a
                // property name for listeners that react to any move.
                this._uiTriggerTime = value;
                this._triggerTime = value;
                this.RaisePropertyChanged("UITriggerTime");
                this.RaisePropertyChanged("TriggerTime");
                this.RaisePropertyChanged("TriggerTimeString");
                this.RaisePropertyChanged("TriggerTimeChanged");
            }
        }
        /// <summary>
        /// Accepts any value regardless of status or limits, and is clamped only when DoPlay copies
        /// it into TriggerTime. On a change it raises UITriggerEvent before PropertyChanged.
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public long UITriggerTime
        {
            set
            {
                if (this._uiTriggerTime == value)
                {
                    return;
                }
                this._uiTriggerTime = value;
                if (this.UITriggerEvent != null)
                {
                    this.UITriggerEvent(this, EventArgs.Empty);
                }
                this.RaisePropertyChanged("UITriggerTime");
            }
            get
            {
                return this._uiTriggerTime;
            }
        }

        /// <summary>
        /// Formats ticks as minutes, seconds and milliseconds: 7543210000 ticks is 754321 ms, so m1
        /// is 754 and m2 is 321, giving "12:34.321". Minutes are not wrapped into hours, so long
        /// positions show more than two minute digits.
        /// </summary>
        public string TriggerTimeString
        {
            get
            {
                long m512 = this._triggerTime / TimeSpan.TicksPerMillisecond;
                long m1 = m512 / 1000;
                long m2 = m512 % 1000;
                return string.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}.{2:D3}", m1 / 60, m1 % 60, m2);
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double CanvasWidth
        {
            get
            {
                return this._canvaswidth;
            }
            set
            {
                this._canvaswidth = value;
                this.RaisePropertyChanged("CanvasWidth");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public double CanvasHeight
        {
            get
            {
                return this._canvasheight;
            }
            set
            {
                this._canvasheight = value;
                this.RaisePropertyChanged("CanvasHeight");
            }
        }

        // 出力エンジン
        public CSinkWriterWrapper SinkWriter
        {
            get
            {
                return this._sinkwriter;
            }
            // Assigning a new writer leaves the previous one undisposed; only Dispose(true)
            // disposes the writer currently held.
            set
            {
                this._sinkwriter = value;
                this.RaisePropertyChanged("SinkWriter");
            }
        }

        // 出力設定系

        public string OutputFileName
        {
            get
            {
                return this._outputfilename;
            }
            set
            {
                this._outputfilename = value;
                this.RaisePropertyChanged("OutputFileName");
            }
        }

        [Converter(typeof(MovieFormatConverter))]
        public MovieFormat OutputMovieFormat
        {
            get
            {
                return this._outputmovieformat;
            }
            set
            {
                this._outputmovieformat = value;
                this.RaisePropertyChanged("OutputMovieFormat");
            }
        }

        [Converter(typeof(IntConverter))]
        public int OutputAudioSamples
        {
            get
            {
                return this._outputaudiosamples;
            }
            set
            {
                this._outputaudiosamples = value;
                this.RaisePropertyChanged("OutputAudioSamples");
            }
        }

        [Converter(typeof(LongConverter))]
        public long OutputBitrate
        {
            get
            {
                return this._outputbitrate;
            }
            set
            {
                this._outputbitrate = value;
                this.RaisePropertyChanged("OutputBitrate");
            }
        }

        [Converter(typeof(LongConverter))]
        public long OutputFramerate
        {
            get
            {
                return this._outputframerate;
            }
            set
            {
                this._outputframerate = value;
                this.RaisePropertyChanged("OutputFramerate");
            }
        }

        [Converter(typeof(IntConverter))]
        public int OutputAudioBitrate
        {
            get
            {
                return this._outputaudiobitrate;
            }
            set
            {
                this._outputaudiobitrate = value;
                this.RaisePropertyChanged("OutputAudioBitrate");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public double OutputQualityRate
        {
            get
            {
                return this._outputqualityrate;
            }
            set
            {
                this._outputqualityrate = value;
                this.RaisePropertyChanged("OutputQualityRate");
            }
        }

        /// <summary>
        /// Reads and writes through the handler, so the colour is stored with the document. Without
        /// a handler the getter returns the static fallback, and the setter drops the value without
        /// raising PropertyChanged.
        /// </summary>
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor BgColor
        {
            get
            {
                if (this._contexthandler != null)
                {
                    return this._contexthandler.BgColor;
                }
                return _bgcolor;
            }
            set
            {
                if (this._contexthandler == null)
                {
                    return;
                }
                this._contexthandler.BgColor = value;
                this.RaisePropertyChanged("BgColor");
            }
        }

        /// <summary>
        /// Returned by reference, so entries added to the dictionary raise nothing; only assigning
        /// a new dictionary notifies.
        /// </summary>
        public Dictionary<string, EncodeExtendParamValue> ExtendValue
        {
            get
            {
                return this._extendvalue;
            }
            set
            {
                this._extendvalue = value;
                this.RaisePropertyChanged("ExtendValue");
            }
        }

        /// <summary>
        /// Exact double comparison: only a value that differs in any bit raises PropertyChanged.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double RenderAspect
        {
            get
            {
                return this._renderaspect;
            }
            set
            {
                if (this._renderaspect == value)
                {
                    return;
                }
                this._renderaspect = value;
                this.RaisePropertyChanged("RenderAspect");
            }
        }

        /// <summary>
        /// Writes are dropped without notice while in PreRender, StopPreRender or Preview, so the
        /// value changes only in the other statuses.
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool FramePriority
        {
            get
            {
                return this._framepriority;
            }
            set
            {
                if (this.MyStatus == PlayStatus.PreRender || this.MyStatus == PlayStatus.StopPreRender || this.MyStatus == PlayStatus.Preview)
                {
                    return;
                }
                if (this._framepriority == value)
                {
                    return;
                }

                this._framepriority = value;
                this.RaisePropertyChanged("FramePriority");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool IsRendering
        {
            get
            {
                return this._isrendering;
            }
            set
            {
                this._isrendering = value;
                this.RaisePropertyChanged("IsRendering");
            }
        }

        /// <summary>
        /// Raises only on a real change, unlike IsRendering, which notifies on every assignment.
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool IsRenderingWait
        {
            get
            {
                return this._isrenderingwait;
            }
            set
            {
                if (this._isrenderingwait == value)
                {
                    return;
                }
                this._isrenderingwait = value;
                this.RaisePropertyChanged("IsRenderingWait");
            }
        }

        [Converter(typeof(BoolConverter))]
        public bool IsPrerenderOnly
        {
            get
            {
                return this._isprerenderonly;
            }
            set
            {
                this._isprerenderonly = value;
                this.RaisePropertyChanged("IsPrerenderOnly");
            }
        }

        public SinkRollImage OutputRoll
        {
            get
            {
                return this._outputroll;
            }
            set
            {
                this._outputroll = value;
                this.RaisePropertyChanged("OutputRoll");
            }
        }

        /// <summary>
        /// Changing a limit does not re-clamp the current TriggerTime; the new limit takes effect
        /// on the next write.
        /// </summary>
        public long LimitHead
        {
            get
            {
                return this._limithead;
            }
            set
            {
                this._limithead = value;
                this.RaisePropertyChanged("LimitHead");
            }
        }

        public long LimitTail
        {
            get
            {
                return this._limittail;
            }
            set
            {
                this._limittail = value;
                this.RaisePropertyChanged("LimitTail");
            }
        }

        public long HeadBlank
        {
            get
            {
                return this._headblank;
            }
            set
            {
                this._headblank = value;
                this.RaisePropertyChanged("HeadBlank");
            }
        }

        public long TailBlank
        {
            get
            {
                return this._tailblank;
            }
            set
            {
                this._tailblank = value;
                this.RaisePropertyChanged("TailBlank");
            }
        }

        [Converter(typeof(LongConverter))]
        public long PreviewRate
        {
            get
            {
                return this._previewrate;
            }
            set
            {
                this._previewrate = value;
                this.RaisePropertyChanged("PreviewRate");
            }
        }

        public bool UpdateEnable
        {
            get
            {
                return this._updateenable;
            }
            set
            {
                this._updateenable = value;
                this.RaisePropertyChanged("UpdateEnable");
            }
        }

        /// <summary>
        /// Returned by reference, so items added to the list raise nothing; only assigning a new
        /// list notifies.
        /// </summary>
        public List<string> CheckList
        {
            get
            {
                return this._checklist;
            }
            set
            {
                this._checklist = value;
                this.RaisePropertyChanged("CheckList");
            }
        }
        #endregion
    }
}
