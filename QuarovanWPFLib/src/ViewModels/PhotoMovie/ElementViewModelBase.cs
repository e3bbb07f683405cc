/*
 * Wraps a DesignBaseElement model as a view model: Attach parses the model into view-model lists
 * of animations, effects and matrices, each in a user set and a style set, plus external frame
 * sources. For each kind, the active list is the user list when it is non-empty and the style list
 * otherwise; edits to the user lists re-run that choice. Most scalar properties read and write the
 * model directly and raise change notifications. RecalcLists copies the user lists back into the
 * model, which is what cloning and output read. Until Attach has run, the model is null, so the
 * element properties, RecalcLists, CloneBody and OutputBody cannot be used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public abstract class ElementViewModelBase : PencilViewModelBase, IBasicViewModel
    {
        /// <summary>
        /// The wrapped model, set once by Parse. Every property in the ELEMENTDEFINE region reads
        /// or writes it directly, and so do CloneBody, OutputBody, RecalcLists and AttachStyle.
        /// </summary>
        private DesignBaseElement _baseelement = null;
        /// <summary>
        /// Each of these fields references either the user list or the style list instance of its
        /// kind, never a copy. Changes made through an Active* list therefore land in whichever
        /// list is currently selected.
        /// </summary>
        ObservableCollection<PencilViewModelBase> _activeanimations;
        ObservableCollection<PencilViewModelBase> _activeeffects;
        ObservableCollection<PencilViewModelBase> _activematrixs;
        /// <summary>
        /// Unlike the other element properties, the render matrix lives only in the view model. It
        /// is never written to the model, so output and cloning do not carry it.
        /// </summary>
        private DesignMatrix4x4 _rendermatrix;

        public IBasicViewModel Parent { get; set; }
        /// <summary>
        /// Asks the parent to map this element's Width/Height into a size through the parent's
        /// CalcSize. An element with no parent reports the shared 1×1 size, whatever its own Width
        /// and Height are.
        /// </summary>
        public Size MyLogicalSize
        {
            get
            {
                if (Parent != null)
                {
                    Size size = new System.Windows.Size(Width, Height);
                    size = Parent.CalcSize(size);

                    return size;
                }
                else
                {
                    return _normsize;
                }
            }
        }
        private static Size _normsize = new Size(1.0, 1.0);

        /// <summary>
        /// Same lookup as MyLogicalSize, but the canvas size is passed through to the parent's
        /// two-argument CalcSize. With no parent it again returns 1×1 and ignores canvassize.
        /// </summary>
        public Size GetLogicalSize(Size canvassize)
        {
            if (Parent != null)
            {
                Size size = new System.Windows.Size(Width, Height);
                size = Parent.CalcSize(size, canvassize);

                return size;
            }

            return _normsize;
        }

        /// <summary>
        /// Children call these on their Parent from MyLogicalSize and GetLogicalSize, so each
        /// subclass decides how a child's Width/Height is mapped into its own space.
        /// </summary>
        public abstract Size CalcSize(Size sz);
        public abstract Size CalcSize(Size sz, Size canvassize);

        public abstract String TargetControl
        {
            get;
        }
        public abstract String TargetModel
        {
            get;
        }



        /// <summary>
        /// Starts every list empty so nothing is null before Attach. Parse later replaces these
        /// instances, and it subscribes change handlers only on the replacements. The Active*
        /// fields stay null until AttachLists runs.
        /// </summary>
        protected ElementViewModelBase(ContextHandlerViewModel handler)
        {
            Handler = handler;
            Animations = new ObservableCollection<PencilViewModelBase>();
            Effects = new ObservableCollection<PencilViewModelBase>();
            Matrixs = new ObservableCollection<PencilViewModelBase>();
            this.StyleAnimations = new ObservableCollection<PencilViewModelBase>();
            this.StyleEffects = new ObservableCollection<PencilViewModelBase>();
            this.StyleMatrixs = new ObservableCollection<PencilViewModelBase>();
            this.ExtFrameSources = new ObservableCollection<IBasicViewModel>();
        }
        /// <summary>
        /// The "as" cast turns any argument that is not a DesignBaseElement into null, which Parse
        /// rejects. CommonException failures propagate unchanged; any other exception is wrapped as
        /// FailedToAttachModelData with this type.
        /// </summary>
        public void Attach(object elm)
        {
            try
            {
                DesignBaseElement baseelm = elm as DesignBaseElement;
                Parse(baseelm);
                AttachLists();
            }
            catch (CommonException)
            {
                throw;
            }
            catch (Exception theException)
            {
                throw new PhotoMovieException(ErrorCode.FailedToAttachModelData, GetType(), theException);
            }
        }
        /// <summary>
        /// Builds one view model per model element from its TargetViewModel name and attaches the
        /// element to it. Every result must be an AnimationViewModelBase. The first mismatch throws
        /// ClassMissmatch naming the actual type, and the partly built list is dropped. An empty
        /// input yields an empty list.
        /// </summary>
        protected ObservableCollection<PencilViewModelBase> CreateAnimationList(ICollection<IBasicModelElement> list)
        {
            ObservableCollection<PencilViewModelBase> newlist = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement element in list)
            {
                IBasicViewModel viewmodel = CreateViewModel(element.TargetViewModel);
                AnimationViewModelBase pview = viewmodel as AnimationViewModelBase;
                if (pview != null)
                {
                    pview.Attach(element);
                    newlist.Add(pview);
                }
                else
                {
                    throw new PhotoMovieException(BasicErrorCode.ClassMissmatch, "(AnimationViewModelBase):" + viewmodel.GetType().FullName, GetType());
                }
            }
            return newlist;
        }

        /// <summary>
        /// Same construction as the animation list, except every created view model must be an
        /// EffectViewModelBase.
        /// </summary>
        protected ObservableCollection<PencilViewModelBase> CreateEffectList(ICollection<IBasicModelElement> list)
        {
            ObservableCollection<PencilViewModelBase> newlist = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement element in list)
            {
                IBasicViewModel viewmodel = CreateViewModel(element.TargetViewModel);
                EffectViewModelBase pview = viewmodel as EffectViewModelBase;
                if (pview != null)
                {
                    pview.Attach(element);
                    newlist.Add(pview);
                }
                else
                {
                    throw new PhotoMovieException(BasicErrorCode.ClassMissmatch, "(EffectViewModelBase):" + viewmodel.GetType().FullName, GetType());
                }
            }
            return newlist;
        }
        /// <summary>
        /// Matrix entries must be ResourceViewModelBase instances. Any other view model type raises
        /// ClassMissmatch with that type's full name.
        /// </summary>
        protected ObservableCollection<PencilViewModelBase> CreateMatrixList(ICollection<IBasicModelElement> list)
        {
            ObservableCollection<PencilViewModelBase> newlist = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement element in list)
            {
                IBasicViewModel viewmodel = CreateViewModel(element.TargetViewModel);
                ResourceViewModelBase pview = viewmodel as ResourceViewModelBase;
                if (pview != null)
                {
                    pview.Attach(element);
                    newlist.Add(pview);
                }
                else
                {
                    throw new PhotoMovieException(BasicErrorCode.ClassMissmatch, "(ResourceViewModelBase):" + viewmodel.GetType().FullName, GetType());
                }
            }
            return newlist;
        }
        /// <summary>
        /// General form of the list builders above: it accepts any PencilViewModelBase and attaches
        /// through the IBasicViewModel interface.
        /// </summary>
        protected ObservableCollection<PencilViewModelBase> CreateViewModelList(ICollection<IBasicModelElement> list)
        {
            ObservableCollection<PencilViewModelBase> newlist = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement element in list)
            {
                IBasicViewModel viewmodel = CreateViewModel(element.TargetViewModel);
                PencilViewModelBase pview = viewmodel as PencilViewModelBase;
                if (pview != null)
                {
                    viewmodel.Attach(element);
                    newlist.Add(pview);
                }
                else
                {
                    throw new PhotoMovieException(BasicErrorCode.ClassMissmatch, "(PencilViewModelBase):" + viewmodel.GetType().FullName, GetType());
                }
            }

            return newlist;
        }
        /// <summary>
        /// Unlike the other builders, this one does no type check. Any created view model is
        /// attached and kept, because the list is typed as IBasicViewModel.
        /// </summary>
        protected ObservableCollection<IBasicViewModel> CreateExtFrameSourceList(ICollection<IBasicModelElement> list)
        {
            ObservableCollection<IBasicViewModel> newlist = new ObservableCollection<IBasicViewModel>();
            foreach (IBasicModelElement element in list)
            {
                IBasicViewModel viewmodel = CreateViewModel(element.TargetViewModel);
                viewmodel.Attach(element);
                newlist.Add(viewmodel);
            }

            return newlist;
        }
        /// <summary>
        /// Stores the model, then builds all seven view-model lists from it. Subclasses that
        /// override this must call it first, since the properties depend on _baseelement.
        /// </summary>
        protected virtual void Parse(DesignBaseElement elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ParameterIsNothing, "elm", GetType());
            }
            _baseelement = elm;
            Animations = CreateAnimationList(elm.Animations);
            Effects = CreateEffectList(elm.Effects);
            Matrixs = CreateMatrixList(elm.Matrixs);

            StyleAnimations = CreateAnimationList(elm.StyleAnimations);
            StyleEffects = CreateEffectList(elm.StyleEffects);
            StyleMatrixs = CreateMatrixList(elm.StyleMatrixs);

            ExtFrameSources = CreateExtFrameSourceList(elm.ExtFrameSources);

            // Only the user lists are watched. Example: with Animations empty and StyleAnimations
            // holding two items, ActiveAnimations is the style list. Adding one animation fires
            // this handler, and AttachLists switches ActiveAnimations to Animations; removing it
            // switches back.
            Animations.CollectionChanged += UserListCollectionChanged;
            Effects.CollectionChanged += UserListCollectionChanged;
            Matrixs.CollectionChanged += UserListCollectionChanged;
        }
        protected void UserListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AttachLists();
        }
        /// <summary>
        /// The factory hook used by every list builder during Parse and AttachStyle. The default
        /// resolves the name through ObjectCreator with this element's Handler.
        /// </summary>
        protected virtual IBasicViewModel CreateViewModel(String viewmodelname)
        {
            return ObjectCreator.CreateViewModel(viewmodelname, Handler);
        }
        /// <summary>
        /// Walks the list in order and asks each entry to search itself and its own children. The
        /// first non-null hit wins. Entries that do not implement IBasicViewModel are skipped.
        /// </summary>
        protected IBasicViewModel GetViewModel(IList<PencilViewModelBase> list, String name)
        {
            foreach (PencilViewModelBase view in list)
            {
                IBasicViewModel basicview = view as IBasicViewModel;
                if (basicview != null)
                {
                    IBasicViewModel ret = basicview.GetViewModel(name);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same ordered search as the name-only overload, but it forwards prop so child view models
        /// can take it into account.
        /// </summary>
        protected IBasicViewModel GetViewModel(IList<PencilViewModelBase> list, String name, String prop)
        {
            foreach (PencilViewModelBase view in list)
            {
                IBasicViewModel basicview = view as IBasicViewModel;
                if (basicview != null)
                {
                    IBasicViewModel ret = basicview.GetViewModel(name, prop);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Search order is this element by ObjectName, then Animations, Effects and Matrixs. The
        /// style lists and ExtFrameSources are not searched. If an animation and an effect share
        /// the name "x", the animation is returned. Returns null when nothing matches.
        /// </summary>
        public virtual IBasicViewModel GetViewModel(String name)
        {
            if (this.ObjectName == name)
            {
                return this;
            }
            IBasicViewModel ret = GetViewModel(Animations, name);
            if (ret != null)
            {
                return ret;
            }
            ret = GetViewModel(Effects, name);
            if (ret != null)
            {
                return ret;
            }
            ret = GetViewModel(Matrixs, name);
            if (ret != null)
            {
                return ret;
            }
            return null;
        }
        /// <summary>
        /// At this level a name match alone returns this element; prop is only passed down to the
        /// child lists.
        /// </summary>
        public virtual IBasicViewModel GetViewModel(String name, String prop)
        {
            if (this.ObjectName == name)
            {
                return this;
            }
            IBasicViewModel ret = GetViewModel(Animations, name, prop);
            if (ret != null)
            {
                return ret;
            }
            ret = GetViewModel(Effects, name, prop);
            if (ret != null)
            {
                return ret;
            }
            ret = GetViewModel(Matrixs, name, prop);
            if (ret != null)
            {
                return ret;
            }
            return null;

        }
        /// <summary>
        /// Clones the model, not the view model. The new view model is built from the clone's
        /// TargetViewModel and attached, so all of its lists are rebuilt from the cloned model.
        /// User-list edits appear only if RecalcLists has copied them into the model; RenderMatrix
        /// and Parent are not carried over.
        /// </summary>
        protected override PencilViewModelBase CloneBody()
        {
            IBasicModelElement elm = this._baseelement.Clone();
            IBasicViewModel newone = ObjectCreator.CreateViewModel(elm.TargetViewModel, this.Handler);
            newone.Attach(elm);
            return newone as PencilViewModelBase;
        }
        /// <summary>
        /// Serializes the model alone. Like cloning, it sees user-list edits only after RecalcLists
        /// has pushed them into the model.
        /// </summary>
        protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc)
        {
            _baseelement.Output(dest, xmldoc);
        }
        /// <summary>
        /// Rebuilds the model's user lists from the view-model lists, clearing each one first so
        /// that order and removals match. Each child recalculates before its model is added, so
        /// nested lists are current too. The style lists are never written back.
        /// </summary>
        public override void RecalcLists()
        {
            _baseelement.Animations.Clear();
            foreach (PencilViewModelBase view in Animations)
            {
                view.RecalcLists();
                IBasicModelElement i = view.AttachedModel as IBasicModelElement;
                _baseelement.Animations.Add(i);
            }

            _baseelement.Effects.Clear();
            foreach (PencilViewModelBase view in Effects)
            {
                view.RecalcLists();
                IBasicModelElement i = view.AttachedModel as IBasicModelElement;
                _baseelement.Effects.Add(i);
            }

            _baseelement.Matrixs.Clear();
            foreach (PencilViewModelBase view in Matrixs)
            {
                view.RecalcLists();
                IBasicModelElement i = view.AttachedModel as IBasicModelElement;
                _baseelement.Matrixs.Add(i);
            }
        }
        /// <summary>
        /// Moves the parent-maintenance handler from one collection to another, and either side may
        /// be null. Passing the old and new collection when a child list is swapped keeps exactly
        /// one subscription per list.
        /// </summary>
        protected void ResetHanlderForParentMaint(INotifyCollectionChanged remove, INotifyCollectionChanged add)
        {
            if (remove != null)
            {
                remove.CollectionChanged -= CollectionChangedForParentMaint;
            }
            if (add != null)
            {
                add.CollectionChanged += CollectionChangedForParentMaint;
            }
        }
        /// <summary>
        /// Keeps each child's Parent pointing at this element. Add and Replace set Parent on new
        /// items, while Remove and Replace clear it on old ones. A Reset event carries no item
        /// lists, so every item still in the sender is re-parented instead. Move changes nothing.
        /// </summary>
        void CollectionChangedForParentMaint(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (Object addobj in args.NewItems)
                {
                    IBasicViewModel view = addobj as IBasicViewModel;
                    if (view != null)
                    {
                        view.Parent = this;
                    }
                }
            }
            if (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (Object removeobj in args.OldItems)
                {
                    IBasicViewModel view = removeobj as IBasicViewModel;
                    if (view != null)
                    {
                        view.Parent = null;
                    }
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                System.Collections.IList il = sender as System.Collections.IList;
                if (il != null)
                {
                    foreach (Object obj in il)
                    {
                        IBasicViewModel view = obj as IBasicViewModel;
                        if (view != null)
                        {
                            view.Parent = this;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For each kind, the user list wins when it has at least one item; otherwise the style
        /// list is used. The Active* setters notify only when the chosen instance actually changes.
        /// </summary>
        virtual protected void AttachLists()
        {
            this.ActiveAnimations = Animations.Count != 0 ? Animations : StyleAnimations;
            this.ActiveEffects = Effects.Count != 0 ? Effects : StyleEffects;
            this.ActiveMatrixs = Matrixs.Count != 0 ? Matrixs : StyleMatrixs;
        }
        /// <summary>
        /// Saves the current user lists into the model before changing the style name, so that the
        /// name change and the rebuilt style lists do not lose pending edits.
        /// </summary>
        public void AttachStyle(String name)
        {
            this.RecalcLists();
            this._baseelement.PencilStyle = name;
            AttachStyle();
        }
        /// <summary>
        /// Rebuilds the style view-model lists from the model and re-selects the active lists. The
        /// new style lists get no CollectionChanged handler, matching Parse. The empty property
        /// name tells bindings that every property may have changed.
        /// </summary>
        virtual protected void AttachStyle()
        {
            this.StyleAnimations = CreateAnimationList(this._baseelement.StyleAnimations);
            this.StyleEffects = CreateEffectList(this._baseelement.StyleEffects);
            this.StyleMatrixs = CreateMatrixList(this._baseelement.StyleMatrixs);
            this.AttachLists();
            this.RaisePropertyChanged(String.Empty);
        }
        public string GetStyle()
        {
            return this._baseelement.PencilStyle;
        }

        /// <summary>
        /// Passed to ObjectCreator for every child view model created by CreateViewModel and
        /// CloneBody.
        /// </summary>
        public ContextHandlerViewModel Handler { get; private set; }
        public override object AttachedModel
        {
            get
            {
                return this._baseelement;
            }
        }
        /// <summary>
        /// The style lists are private, so bindings reach them only through the Active* properties
        /// when the matching user list is empty.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> StyleAnimations { get; set; }
        private ObservableCollection<PencilViewModelBase> StyleEffects { get; set; }
        private ObservableCollection<PencilViewModelBase> StyleMatrixs { get; set; }
        public ObservableCollection<PencilViewModelBase> Animations { get; private set; }
        public ObservableCollection<PencilViewModelBase> Effects { get; private set; }
        public ObservableCollection<PencilViewModelBase> Matrixs { get; private set; }

        /// <summary>
        /// The setter compares references, so re-selecting the same list instance raises no
        /// notification.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> ActiveAnimations
        {
            get
            {
                return this._activeanimations;
            }
            private set
            {
                if (this._activeanimations == value)
                {
                    return;
                }
                this._activeanimations = value;
                RaisePropertyChanged("ActiveAnimations");
            }
        }
        public ObservableCollection<PencilViewModelBase> ActiveEffects
        {
            get
            {
                return this._activeeffects;
            }
            private set
            {
                if (this._activeeffects == value)
                {
                    return;
                }
                this._activeeffects = value;
                RaisePropertyChanged("ActiveEffects");
            }
        }
        public ObservableCollection<PencilViewModelBase> ActiveMatrixs
        {
            get
            {
                return this._activematrixs;
            }
            private set
            {
                if (this._activematrixs == value)
                {
                    return;
                }
                this._activematrixs = value;
                RaisePropertyChanged("ActiveMatrixs");
            }
        }
        public ObservableCollection<IBasicViewModel> ExtFrameSources { get; private set; }



        #region ELEMENTDEFINE

        /// <summary>
        /// Each property in this region passes the value straight through to the model and then
        /// raises its own name. No validation or range check is applied here.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public Double TopPos
        {
            get
            {
                return this._baseelement.Top;
            }
            set
            {
                this._baseelement.Top = value;
                RaisePropertyChanged("TopPos");
            }
        }





        [Converter(typeof(DoubleConverter))]
        public Double LeftPos
        {
            get
            {
                return this._baseelement.Left;
            }
            set
            {
                this._baseelement.Left = value;
                RaisePropertyChanged("LeftPos");
            }
        }





        /// <summary>
        /// Width and Height are the inputs that MyLogicalSize and GetLogicalSize hand to the
        /// parent's CalcSize.
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public Double Width
        {
            get
            {
                return this._baseelement.Width;
            }
            set
            {
                this._baseelement.Width = value;
                RaisePropertyChanged("Width");
            }
        }





        [Converter(typeof(DoubleConverter))]
        public Double Height
        {
            get
            {
                return this._baseelement.Height;
            }
            set
            {
                this._baseelement.Height = value;
                RaisePropertyChanged("Height");
            }
        }





        [Converter(typeof(BoolConverter))]
        public Boolean Cached
        {
            get
            {
                return this._baseelement.Cached;
            }
            set
            {
                this._baseelement.Cached = value;
                RaisePropertyChanged("Cached");
            }
        }
        /// <summary>
        /// The setter raises no change notification, unlike the neighbouring properties. This name
        /// is what GetViewModel matches on.
        /// </summary>
        public String ObjectName
        {
            get
            {
                return this._baseelement.Name;
            }
            set
            {
                this._baseelement.Name = value;
            }
        }
        [Converter(typeof(BoolConverter))]
        public Boolean Active
        {
            get
            {
                return this._baseelement.Active;
            }
            set
            {
                this._baseelement.Active = value;
                RaisePropertyChanged("Active");
            }
        }
        /// <summary>
        /// Stored only in the view model; see the _rendermatrix field.
        /// </summary>
        public DesignMatrix4x4 RenderMatrix
        {
            get
            {
                return this._rendermatrix;
            }
            set
            {
                this._rendermatrix = value;
                RaisePropertyChanged("RenderMatrix");
            }
        }

        /// <summary>
        /// The three loop settings are stored independently; none of them is checked against the
        /// others here.
        /// </summary>
        [Converter(typeof(AnimationLoopTypeConverter))]
        public AnimationLoopType AnimationLoop
        {
            get
            {
                return this._baseelement.AnimationLoop;
            }
            set
            {
                this._baseelement.AnimationLoop = value;
                RaisePropertyChanged("AnimationLoop");
            }
        }
        [Converter(typeof(IntConverter))]
        public Int32 AnimationLoopCount
        {
            get
            {
                return this._baseelement.AnimationLoopCount;
            }
            set
            {
                this._baseelement.AnimationLoopCount = value;
                RaisePropertyChanged("AnimationLoopCount");
            }
        }
        [Converter(typeof(LongConverter))]
        public Int64 AnimationLoopTime
        {
            get
            {
                return this._baseelement.AnimationLoopTime;
            }
            set
            {
                this._baseelement.AnimationLoopTime = value;
                RaisePropertyChanged("AnimationLoopTime");
            }
        }
        [Converter(typeof(EnumConverter<Visibility>))]
        public Visibility Visibility
        {
            get
            {
                return this._baseelement.Visibility;
            }
            set
            {
                this._baseelement.Visibility = value;
                RaisePropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Carries no Converter attribute, unlike the other element properties; the value is stored
        /// in the model as given.
        /// </summary>
        public string FrameSource
        {
            get
            {
                return this._baseelement.FrameSource;
            }
            set
            {
                this._baseelement.FrameSource = value;
                RaisePropertyChanged("FrameSource");
            }
        }


        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point RenderTransformOrigin
        {
            get
            {
                return this._baseelement.RenderTransformOrigin;
            }
            set
            {
                this._baseelement.RenderTransformOrigin = value;
                RaisePropertyChanged("RenderTransformOrigin");
            }
        }
        #endregion
    }
}
