/*
 * View models that let photo-movie animation and key-frame model elements be edited through
 * properties. Each Parse runs the base parse first and then casts the element to its concrete
 * model type, throwing TYPE_MISMATCH if the cast fails. Property setters write straight into that
 * model and raise a change notification. KeyFrameAnimationViewModel builds child key-frame view
 * models from its model and turns them into a list of generated segment animations. That list is
 * rebuilt whenever the KeyFrames collection changes or any child raises a property change through
 * its Parent link. A stairs resource named by the model replaces the key frames as the source of
 * segments.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using M = Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// Edits the From and To values of a BoolAnimation model. Both properties read the model stored
    /// by Parse, so they can only be used after Parse has run.
    /// </summary>
    public class BoolAnimationViewModel : AnimationViewModelBase
    {
        /// <summary>
        /// Stays null until Parse succeeds.
        /// </summary>
        private M.BoolAnimation _boolanimation = null;
        public BoolAnimationViewModel(ContextHandlerViewModel handler) : base(handler) { }
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);

            _boolanimation = elm as M.BoolAnimation;
            if (_boolanimation == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(BoolAnimation):" + elm.GetType().FullName, this.GetType()); }
        }
        /// <summary>
        /// The model and control type names this view model is paired with.
        /// </summary>
        public override string TargetModel { get { return "BoolAnimation"; } }
        public override string TargetControl { get { return "BoolAnimationAction"; } }

        [Converter(typeof(BoolConverter))]
        public bool From
        {
            get { return _boolanimation.From; }
            set
            {
                _boolanimation.From = value;
                RaisePropertyChanged("From");
            }
        }
        [Converter(typeof(BoolConverter))]
        public bool To
        {
            get { return _boolanimation.To; }
            set
            {
                _boolanimation.To = value;
                RaisePropertyChanged("To");
            }
        }
    }

    /// <summary>
    /// The same pattern as the bool animation, but the From and To values are WPF Visibility
    /// values.
    /// </summary>
    public class VisibilityAnimationViewModel : AnimationViewModelBase
    {
        private M.VisibilityAnimation _visibilityanimation = null;
        public VisibilityAnimationViewModel(ContextHandlerViewModel handler) : base(handler) { }
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);

            _visibilityanimation = elm as M.VisibilityAnimation;
            if (_visibilityanimation == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(VisibilityAnimation):" + elm.GetType().FullName, this.GetType()); }
        }
        public override string TargetModel { get { return "VisibilityAnimation"; } }
        public override string TargetControl { get { return "VisibilityAnimationAction"; } }

        [Converter(typeof(EnumConverter<Visibility>))]
        public Visibility From
        {
            get { return _visibilityanimation.From; }
            set
            {
                _visibilityanimation.From = value;
                RaisePropertyChanged("From");
            }
        }
        [Converter(typeof(EnumConverter<Visibility>))]
        public Visibility To
        {
            get { return _visibilityanimation.To; }
            set
            {
                _visibilityanimation.To = value;
                RaisePropertyChanged("To");
            }
        }
    }

    /// <summary>
    /// The same pattern for an animation whose From and To values are arrays of doubles. It is also
    /// the segment type MakeStaires creates for DoubleArray stairs data.
    /// </summary>
    public class DoubleArrayAnimationViewModel : AnimationViewModelBase
    {
        private M.DoubleArrayAnimation _doublearrayanimation =  null; 
        public DoubleArrayAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {}
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);

            _doublearrayanimation = elm as M.DoubleArrayAnimation;
            if (_doublearrayanimation == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(DoubleAnimation):" + elm.GetType().FullName, this.GetType()); }
        }
        public override string TargetModel { get { return "DoubleArrayAnimation"; } }
        public override string TargetControl { get { return "DoubleArrayAnimationAction"; } }
        [Converter(typeof(DoubleArrayConverter))]
        public double[] From
        {
            get { return _doublearrayanimation.From; }
            set
            {
                _doublearrayanimation.From = value;
                RaisePropertyChanged("From");
            }
        }
        [Converter(typeof(DoubleArrayConverter))]
        public double[] To
        {
            get { return _doublearrayanimation.To; }
            set
            {
                _doublearrayanimation.To = value;
                RaisePropertyChanged("To");
            }
        }
    }


    /// <summary>
    /// Besides From and To colours, it keeps a WPF KeySpline next to the model's SplineParameter.
    /// Parse builds the KeySpline from the model's PT1 and PT2, and the Spline setter writes the
    /// control points back, so the two stay in step only through that setter.
    /// </summary>
    public class SplineColorAnimationViewModel : AnimationViewModelBase
    {
        private M.SplineColorAnimation _splinecolor = null;
        /// <summary>
        /// Cached spline built in Parse. Edits reach the model only through Spline's setter.
        /// </summary>
        private KeySpline _keyspline = null;
        public SplineColorAnimationViewModel(ContextHandlerViewModel handler) : base(handler) { }
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);

            _splinecolor = (elm as M.SplineColorAnimation);
            if (_splinecolor == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(SplineColorAnimation):" + elm.GetType().FullName, this.GetType()); }
            SplineParameter sp = _splinecolor.Spline;
            // PT1 and PT2 become KeySpline's first and second control points. The setter reads
            // them back in the same order.
            this._keyspline = new KeySpline(sp.PT1,sp.PT2);
        }
        public override string TargetModel { get { return "SplineColorAnimation"; } }
        public override string TargetControl { get { return "SplineColorAnimationAction"; } }
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor From
        {
            get { return _splinecolor.From; }
            set
            {
                _splinecolor.From = value;
                RaisePropertyChanged("From");
            }
        }
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor To
        {
            get { return _splinecolor.To; }
            set
            {
                _splinecolor.To = value;
                RaisePropertyChanged("To");
            }
        }

        [Converter(typeof(Quarovan.WPFLib.Common.KeySplineConverter))]
        public KeySpline Spline
        {
            get { return this._keyspline; }
            set
            {
                this._keyspline = value;
                // A null spline throws PART_PARAMETER_MISSING before the model's spline is
                // replaced or any change is raised.
                if (this._keyspline == null) { throw new PhotoMovieException(BasicErrorCode.PART_PARAMETER_MISSING, "_keyspline", this.GetType()); }
                this._splinecolor.Spline = new SplineParameter(this._keyspline.ControlPoint1, this._keyspline.ControlPoint2);
                RaisePropertyChanged("Spline");
            }
        }
    }

    /// <summary>
    /// Extends the plain double animation with Power and EasingMode. base.Parse runs
    /// DoubleAnimationViewModel's parse first, and the element must then also be a
    /// PowerDoubleAnimation.
    /// </summary>
    public class PowerDoubleAnimationViewModel : DoubleAnimationViewModel
    {
        private M.PowerDoubleAnimation _powerdoubleanimation = null;
        public PowerDoubleAnimationViewModel(ContextHandlerViewModel handler) : base(handler) { }
        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);

            _powerdoubleanimation = elm as M.PowerDoubleAnimation;
            if (_powerdoubleanimation == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(PowerDoubleAnimation):" + elm.GetType().FullName,this.GetType()); } 
        }

        public override string TargetModel { get { return "PowerDoubleAnimation"; } }
        public override string TargetControl { get { return "PowerDoubleAnimationAction"; } }

        [Converter(typeof(DoubleConverter))]
        public double Power
        {
            get { return _powerdoubleanimation.Power; }
            set
            {
                _powerdoubleanimation.Power = value;
                RaisePropertyChanged("Power");
            }
        }
        [Converter(typeof(EasingModeConverter))]
        public EasingMode EasingMode
        {
            get { return _powerdoubleanimation.EasingMode; }
            set
            {
                _powerdoubleanimation.EasingMode = value;
                RaisePropertyChanged("EasingMode");
            }
        }

    }


    /// <summary>
    /// Owns an ordered set of key-frame view models and exposes, through ViewModels, the animations
    /// generated from them. Each adjacent pair of key frames becomes one segment. When the model
    /// names a stairs source, stepped segments are built from that resource instead.
    /// </summary>
    public class KeyFrameAnimationViewModel : AnimationViewModelBase
    {
        private M.KeyFrameAnimation _keyfarmeanimation = null;
        /// <summary>
        /// Generated segments, cleared and refilled in place by RecreateAnimationList. The instance
        /// is never replaced, so anything bound to ViewModels sees the Clear and Add notifications.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> _viewmodels = new ObservableCollection<PencilViewModelBase>();
        /// <summary>
        /// Child key-frame view models. Assign it only through KeyFrames, which moves the
        /// CollectionChanged handler to the new collection.
        /// </summary>
        private ObservableCollection<PencilViewModelBase> _keyframes = null;

        public KeyFrameAnimationViewModel(ContextHandlerViewModel handler) : base(handler) 
        {
            // Going through the setter hooks the change handler and leaves KeyFrames non-null.
            // RecreateAnimationList runs here while the model is still null, and it returns at
            // once because the count is 0.
            this.KeyFrames = new ObservableCollection<PencilViewModelBase>();
        }

        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);

            this._keyfarmeanimation = elm as M.KeyFrameAnimation;
            if (this._keyfarmeanimation == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(KeyFrameAnimation):" + elm.GetType().FullName, this.GetType()); } 

            // Children are collected in a temporary list and assigned once, so the segments are
            // rebuilt a single time rather than once per child.
            ObservableCollection<PencilViewModelBase> tmp = new ObservableCollection<PencilViewModelBase>();
            foreach (IBasicModelElement child in this._keyfarmeanimation.KeyFrames)
            {
                // A child whose view model is not a KeyFrameViewModelBase is skipped without
                // error.
                KeyFrameViewModelBase childviewmodel = ObjectCreator.CreateViewModel(child.TargetViewModel,this.Handler) as KeyFrameViewModelBase;
                if (childviewmodel != null)
                {
                    // Attach runs the child's Parse, which raises no property change, so setting
                    // Parent afterwards causes no early rebuild.
                    childviewmodel.Attach(child);
                    // Parent lets the child's RaisePropertyChanged call KeyFrameUpdated here.
                    childviewmodel.Parent = this;
                    tmp.Add(childviewmodel);
                }
            }
            this.KeyFrames =tmp;
        }

        /// <summary>
        /// Clones the model and attaches it to a new view model created from the clone's
        /// TargetViewModel, so the copy is bound to the cloned model and not to this one.
        /// </summary>
        protected override PencilViewModelBase CloneBody()
        {
            IBasicModelElement m = _keyfarmeanimation.Clone();
            IBasicViewModel vm = ObjectCreator.CreateViewModel(m.TargetViewModel,this.Handler);
            vm.Attach(m);
            return vm as PencilViewModelBase;
        }

        /// <summary>
        /// Searches the base first, then each key frame in collection order, and returns the first
        /// match. It returns null if nothing matches.
        /// </summary>
        public override IBasicViewModel GetViewModel(string name)
        {
            IBasicViewModel ret = base.GetViewModel(name);
            if (ret != null) { return ret; }

            foreach (PencilViewModelBase child in this.KeyFrames)
            {
                IBasicViewModel ivm = child as IBasicViewModel;
                if (ivm != null)
                {
                    ret = ivm.GetViewModel(name);
                    if (ret != null) { return ret; }
                }
            }
            return null;
        }
        /// <summary>
        /// The same search order, but each candidate must also expose the property prop.
        /// </summary>
        public override IBasicViewModel GetViewModel(string name, string prop)
        {
            IBasicViewModel ret = base.GetViewModel(name,prop);
            if (ret != null) { return ret; }

            foreach (PencilViewModelBase child in this.KeyFrames)
            {
                IBasicViewModel ivm = child as IBasicViewModel;
                if (ivm != null)
                {
                    ret = ivm.GetViewModel(name,prop);
                    if (ret != null) { return ret; }
                }
            }
            return null;
        }

        /// <summary>
        /// Called by child key frames on every property change.
        /// </summary>
        public void KeyFrameUpdated()
        {
            RecreateAnimationList();
        }

        private void KeyFrameCollectionChanged(object sender,System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RecreateAnimationList();
        }
        /// <summary>
        /// Maps the stairs data type to a segment view model: Double, Point or DoubleArray. Any
        /// other type, or a null result from the handler, throws INVALID_PARAMETER.
        /// </summary>
        private AnimationViewModelBase CreateStairesTarget(StairsResource resource)
        {
            AnimationViewModelBase ret = null;
            if (resource.DataType == AnimationDataType.Double)
            {
                ret = Handler.CreateViewModelObject("DoubleAnimationViewModel") as AnimationViewModelBase;
            }
            else if (resource.DataType == AnimationDataType.Point)
            {
                ret = Handler.CreateViewModelObject("PointAnimationViewModel") as AnimationViewModelBase;
            }
            else if(resource.DataType == AnimationDataType.DoubleArray)
            {
                ret = Handler.CreateViewModelObject("DoubleArrayAnimationViewModel") as AnimationViewModelBase;
            }
            else
            {
                throw new PhotoMovieException(BasicErrorCode.INVALID_PARAMETER,"Can't Handling DataType (" + resource.DataType.ToString() + ")",this.GetType());
            }
            if (ret == null) { throw new PhotoMovieException(BasicErrorCode.INVALID_PARAMETER, "Failed to Create AnimationObject (" + resource.DataType.ToString() + ")", this.GetType()); }

            return ret;
        }

        /// <summary>
        /// Loads the stairs resource named by StairsSource and makes one segment per step between
        /// consecutive data values. With FrameRate 10, BeginTime 0 and Data [a, b, c], the result
        /// is a to b over ticks 0 to 1,000,000, then b to c over ticks 1,000,000 to 2,000,000.
        /// </summary>
        private void MakeStaires()
        {

            StairsResource ret = new StairsResource();
            IXPathNavigable ixn = ObjectCreator.GetStockObject(this._keyfarmeanimation.StairsSource);

            // An unknown resource name throws RESOURCES_NOT_FOUND.
            if (ixn == null) { throw new PhotoMovieException(BasicErrorCode.RESOURCES_NOT_FOUND, "KeyFrames StairesResource (" + this._keyfarmeanimation.StairsSource + ")", this.GetType()); }

            ret.Analyse(ixn);
            // Empty data produces no segments. The list was already cleared by the caller.
            if (ret.Data.Length == 0) { return; }

            // Holds the end time of the previous segment in ticks, which becomes the next
            // segment's begin time.
            long dur = ret.BeginTime;
            object befvalue = ret.Data[0];

            // A non-zero BeginTime adds a segment from 0 to BeginTime that holds Data[0], with
            // From equal to To.
            if (ret.BeginTime != 0)
            {
                AnimationViewModelBase aminit = CreateStairesTarget(ret);
                aminit.BeginTime = new AnimationTimeParameter(0);
                aminit.Duration = new AnimationTimeParameter(dur);
                aminit.TargetName = this.TargetName;
                aminit.SetPropValue("From", befvalue);
                aminit.SetPropValue("To", befvalue);
                this._viewmodels.Add(aminit);
            }

            for (int i = 1; i < ret.Data.Length; i++)
            {

                AnimationTimeParameter begintime = null;
                AnimationTimeParameter duration = null;

                object current = ret.Data[i];
                // Step i ends i/FrameRate seconds after BeginTime, converted to ticks and
                // truncated. Because it is computed from the index and not summed, rounding does
                // not build up; with FrameRate 3, step 1 ends at 3,333,333 ticks.
                long curtime = (long)(((double)i / ret.FrameRate) * TimeSpan.TicksPerSecond) + ret.BeginTime;


                begintime = new AnimationTimeParameter(dur);
                duration = new AnimationTimeParameter(curtime - dur);

                AnimationViewModelBase am = CreateStairesTarget(ret);
                am.BeginTime = begintime;
                am.Duration = duration;
                am.TargetName = this.TargetName;
                am.SetPropValue("From",befvalue);
                am.SetPropValue("To", current);

                befvalue = current;
                dur = curtime;
                this._viewmodels.Add(am);
            }
        }

        /// <summary>
        /// Rebuilds the segments from scratch. A stairs source takes precedence over key frames;
        /// otherwise N key frames give N-1 segments.
        /// </summary>
        private void RecreateAnimationList()
        {
            this._viewmodels.Clear();
            // The null-conditional is needed because the constructor calls this before Parse has
            // stored the model.
            if (!string.IsNullOrEmpty(this._keyfarmeanimation?.StairsSource))
            {
                this.MakeStaires();
                return;
            }
            // With zero or one key frame there is no pair to interpolate, so the list stays empty.
            if (this.KeyFrames.Count < 2) { return; }
            KeyFrameViewModelBase befkey = this.KeyFrames[0] as KeyFrameViewModelBase;
            KeyFrameViewModelBase curkey = null;
            for (int i = 1; i < this.KeyFrames.Count; i++)
            {
                curkey = this.KeyFrames[i] as KeyFrameViewModelBase;
                if ((befkey == null) || (curkey == null)) { throw new PhotoMovieException(BasicErrorCode.ILLEGAL_OPERATION,"Illegal Object Stored KeyFrames",this.GetType()); }

                AnimationTimeParameter bt = befkey.KeyTime;
                AnimationTimeParameter ct = curkey.KeyTime;

                // Neighbouring key frames must have the same concrete type, compared by type name,
                // and must both use rates or both use time values. Otherwise the rebuild throws
                // INVALID_PARAMETER.
                if (befkey.GetType().Name != curkey.GetType().Name) { throw new PhotoMovieException(BasicErrorCode.INVALID_PARAMETER, "Exist Different KeyFrame Type", this.GetType()); }
                if(bt.IsTimeRate != ct.IsTimeRate) { throw new PhotoMovieException(BasicErrorCode.INVALID_PARAMETER, "Exist TimeAttribute is Value and Ratio", this.GetType()); }

                // The segment type comes from the earlier key frame. For example,
                // DoubleKeyFrameViewModel yields SplineDoubleAnimationViewModel.
                IBasicViewModel animvm = Handler.CreateViewModelObject(befkey.TargetAnimation);

                AnimationViewModelBase anim = animvm as AnimationViewModelBase;
                if (anim == null) { throw new PhotoMovieException(BasicErrorCode.CAST_FAILED, "(AnimationViewModelBase):" + animvm.GetType().FullName, this.GetType()); }

                AnimationTimeParameter tbegin = null;
                AnimationTimeParameter tdur = null;

                // The segment begins at the earlier key time and lasts until the later one. For
                // example, rates 0.2 and 0.5 give begin 0.2 and duration 0.3, and values 10 and 30
                // give begin 10 and duration 20.
                if (bt.IsTimeRate)
                {
                    tbegin = new AnimationTimeParameter(bt.TimeRate);
                    tdur = new AnimationTimeParameter(ct.TimeRate - bt.TimeRate);
                }
                else
                {
                    tbegin = new AnimationTimeParameter(bt.TimeValue);
                    tdur = new AnimationTimeParameter(ct.TimeValue - bt.TimeValue);
                }

                anim.BeginTime = tbegin;
                anim.Duration = tdur;
                anim.TargetName = this.TargetName;
                // From comes from the earlier frame and To from the later one. Easing and spline
                // are taken from the later frame, so the first frame's easing and spline never
                // shape a segment.
                anim.SetPropValue("From",befkey.Value);
                anim.SetPropValue("To", curkey.Value);
                anim.SetPropValue("EasingFunction", curkey.EasingFunction);
                anim.SetPropValue("Spline",curkey.Spline);
                this._viewmodels.Add(anim);
        
                // The later frame becomes the start of the next segment, so the segments chain
                // without gaps.
                befkey = curkey;
                
            }


        }
        /// <summary>
        /// Returns the generated segments, not the key frames.
        /// </summary>
        public override ObservableCollection<PencilViewModelBase> ViewModels
        {
            get { return this._viewmodels; }
        }
        public override string TargetControl { get { return "KeyFrameAnimation"; } }
        public override string TargetModel { get { return "KeyFrameAnimation"; } }

        /// <summary>
        /// Any Add, Remove or Replace on the current collection, or assigning a new collection,
        /// rebuilds the segments.
        /// </summary>
        public ObservableCollection<PencilViewModelBase> KeyFrames
        {
            get { return this._keyframes; }
            set
            {
                if (this._keyframes != null) { this._keyframes.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.KeyFrameCollectionChanged); }
                this._keyframes = value;
                if (this._keyframes != null) { this._keyframes.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.KeyFrameCollectionChanged); }
                RecreateAnimationList();
                RaisePropertyChanged("KeyFrames");
            }
        }



    }

    /// <summary>
    /// Base for key-frame view models. Attach checks that the element is a KeyFrameBase and parses
    /// it, caching a WPF KeySpline and an easing-function view model. Every property change is also
    /// forwarded to the parent KeyFrameAnimationViewModel so its segments are rebuilt. All sizing
    /// members return a fixed 1x1 size.
    /// </summary>
    public abstract class KeyFrameViewModelBase : PencilViewModelBase, IBasicViewModel
    {
        private M.KeyFrameBase _keyfarme;
        /// <summary>
        /// Built from the model in Parse and kept in step by Spline's setter.
        /// </summary>
        private KeySpline _keyspline = null;
        /// <summary>
        /// View model for the model's easing function. It is null when the model has none.
        /// </summary>
        private IEasingFunctionViewModel _easingfunction = null;

        public abstract object Value { get; set; }
        public abstract string TargetControl { get; }
        public abstract string TargetModel { get; }
        public abstract string TargetAnimation { get; }

        /// <summary>
        /// A single shared 1x1 size returned by every sizing member, whatever the arguments.
        /// </summary>
        private static Size _normsize = new Size(1, 1);

        protected KeyFrameViewModelBase(ContextHandlerViewModel handler)
        {
            this.Handler = handler;
        }

        /// <summary>
        /// A null element throws PART_PARAMETER_MISSING. An element that is not a KeyFrameBase
        /// throws TYPE_MISMATCH.
        /// </summary>
        public void Attach(object elm)
        {
            if (elm == null) { throw new PhotoMovieException(BasicErrorCode.PART_PARAMETER_MISSING, "elm", this.GetType()); }
            KeyFrameBase it = elm as KeyFrameBase;
            if (it == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(KeyFrameBase):" + elm.GetType().FullName, this.GetType()); }
            this.Parse(it);
        }
        protected virtual void Parse(KeyFrameBase elm)
        {
            if (elm == null) { throw new PhotoMovieException(BasicErrorCode.PART_PARAMETER_MISSING, "elm", this.GetType()); }
            this._keyfarme = elm;

            SplineParameter sp = this._keyfarme.Spline;
            this._keyspline = new KeySpline(sp.PT1,sp.PT2);

            // An easing view model is created only when the model defines an easing function. If
            // the created view model is not an IEasingFunctionViewModel, the cast leaves the field
            // null.
            if (this._keyfarme.EasingFunction != null)
            {
                IBasicViewModel vm = ObjectCreator.CreateViewModel(this._keyfarme.EasingFunction.TargetViewModel,this.Handler);
                vm.Attach(this._keyfarme.EasingFunction);
                this._easingfunction = vm as IEasingFunctionViewModel;
            }
        }

        /// <summary>
        /// Matches this key frame by name first, then asks the easing-function view model. It
        /// returns null when neither matches.
        /// </summary>
        public IBasicViewModel GetViewModel(string name)
        {
            if (this.ObjectName == name) { return this; }
            return (this.EasingFunction as IBasicViewModel)?.GetViewModel(name);
        }
        /// <summary>
        /// When the name matches this key frame, the result is this only if it has property prop,
        /// and the easing function is not searched. Otherwise a match found through the easing
        /// function must also have prop.
        /// </summary>
        public IBasicViewModel GetViewModel(string name, string prop)
        {
            if (this.ObjectName == name)
            {
                return (ViewModelHelper.GetPropType(this,prop) == null) ? (null):(this);
            }
            IBasicViewModel ret = GetViewModel(name);
            return  ((ret == null) || (ViewModelHelper.GetPropType(ret,prop) == null)) ? (null):(ret);
        }

        /// <summary>
        /// Same cloning scheme as the animation view models: clone the model, then attach it to a
        /// view model created from the clone's TargetViewModel.
        /// </summary>
        protected override PencilViewModelBase CloneBody()
        {
            IBasicModelElement m = _keyfarme.Clone();
            IBasicViewModel vm = ObjectCreator.CreateViewModel(m.TargetViewModel,this.Handler);
            vm.Attach(m);
            return vm as PencilViewModelBase;
        }

        /// <summary>
        /// Serialization is left entirely to the model.
        /// </summary>
        protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc)
        {
            this._keyfarme.Output(dest,xmldoc);
        }
        public override void RecalcLists()
        {

        }

        /// <summary>
        /// Every property change, including Value and KeyTime, also rebuilds the parent's segments.
        /// Without a parent KeyFrameAnimationViewModel, only the base notification is raised.
        /// </summary>
        protected override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
            KeyFrameAnimationViewModel kfavm = Parent as KeyFrameAnimationViewModel;
            if (kfavm != null) { kfavm.KeyFrameUpdated(); }
        }

        /// <summary>
        /// Passed to ObjectCreator when child and clone view models are created.
        /// </summary>
        protected ContextHandlerViewModel Handler {set;get;}
        public override object AttachedModel { get { return this._keyfarme; } }

        /// <summary>
        /// The model's Name, which GetViewModel matches against.
        /// </summary>
        public string ObjectName 
        {
            get { return this._keyfarme.Name; }
            set
            {
                this._keyfarme.Name = value;
                RaisePropertyChanged("ObjectName");
            }
        }
        [Converter(typeof(BoolConverter))]
        public bool Active
        {
            get { return this._keyfarme.Active; }
            set
            {
                this._keyfarme.Active = value;
                RaisePropertyChanged("Active");
            }
        }

        /// <summary>
        /// The model is updated before the parent rebuilds. A key time whose rate-or-value kind
        /// differs from its neighbours therefore stays stored, and the setter throws during the
        /// rebuild.
        /// </summary>
        [Converter(typeof(TimeToParamConverter))]
        public AnimationTimeParameter KeyTime
        {
            get { return this._keyfarme.KeyTime; }
            set
            {
                this._keyfarme.KeyTime = value;
                RaisePropertyChanged("KeyTime");
            }
        }
        [Converter(typeof(Quarovan.WPFLib.Common.KeySplineConverter))]
        public KeySpline Spline
        {
            get { return this._keyspline; }
            set
            {
                // As with the spline colour animation, null throws PART_PARAMETER_MISSING before
                // the model's spline is replaced.
                this._keyspline = value;
                if (this._keyspline == null) { throw new PhotoMovieException(BasicErrorCode.PART_PARAMETER_MISSING, "_keyspline", this.GetType()); }
                this._keyfarme.Spline = new SplineParameter(this._keyspline.ControlPoint1, this._keyspline.ControlPoint2);
                RaisePropertyChanged("Spline");
            }
        }

        public IEasingFunctionViewModel EasingFunction
        {
            get { return this._easingfunction; }
            // A PencilViewModelBase value points the model's EasingFunction attribute at that view
            // model's model, and null undefines the attribute. Any other non-null value changes
            // only the cached view model and leaves the model attribute as it was.
            set
            {
                this._easingfunction = value;
                PencilViewModelBase easingvm = value as PencilViewModelBase;
                IAttribute easingattr = this._keyfarme.PickAttribute("EasingFunction");
                if (easingvm != null) {
                    easingattr.TargetObject = easingvm.AttachedModel;
                } else if (value == null) {
                    easingattr.Undefine();
                }
                RaisePropertyChanged("EasingFunction");
            }
        }
        /// <summary>
        /// Set by KeyFrameAnimationViewModel.Parse. RaisePropertyChanged reads it to trigger a
        /// rebuild.
        /// </summary>
        public IBasicViewModel Parent {set;get;}

        public Size CalcSize(Size sz)
        {
            return _normsize;
        }

        public Size CalcSize(Size sz, Size canvassize)
        {
            return _normsize;
        }

        public Size MyLogicalSize
        {
            get { return _normsize; }
        }

    }


    /// <summary>
    /// Key frame holding a double. Its segments are SplineDoubleAnimationViewModel instances.
    /// </summary>
    public class DoubleKeyFrameViewModel : KeyFrameViewModelBase
    {
        private M.DoubleKeyFrame _doublekeyframe = null;

        public DoubleKeyFrameViewModel(ContextHandlerViewModel handler) : base(handler) { }

        protected override void Parse(KeyFrameBase elm)
        {
            base.Parse(elm);
            this._doublekeyframe = elm as M.DoubleKeyFrame;
            if (this._doublekeyframe == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(DoubleKeyFrame):" + elm.GetType().FullName, this.GetType()); } 
        }

        public override string TargetControl { get { return "DoubleKeyFrame"; } }
        public override string TargetModel { get { return "DoubleKeyFrame"; } }
        public override string TargetAnimation { get { return "SplineDoubleAnimationViewModel"; } }

        [Converter(typeof(DoubleConverter))]
        public override object Value
        {
            get { return this._doublekeyframe.Value; }
            set
            {
                // A value that is not a boxed double is ignored with no change and no
                // notification. For example, a boxed int 5 fails the check.
                if (value is double)
                {
                    this._doublekeyframe.Value = (double)value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }

    /// <summary>
    /// Key frame holding a WPF Point. Its segments are SplinePointAnimationViewModel instances.
    /// </summary>
    public class PointKeyFrameViewModel : KeyFrameViewModelBase
    {
        private M.PointKeyFrame _pointkeyframe = null;

        public PointKeyFrameViewModel(ContextHandlerViewModel handler) : base(handler) { }

        protected override void Parse(KeyFrameBase elm)
        {
            base.Parse(elm);
            this._pointkeyframe = elm as M.PointKeyFrame;
            if (this._pointkeyframe == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(PointKeyFrame)" + elm.GetType().FullName, this.GetType()); } 
        }
        public override string TargetControl { get { return "PointKeyFrame"; } }
        public override string TargetModel { get { return "PointKeyFrame"; } }
        public override string TargetAnimation { get { return "SplinePointAnimationViewModel"; } }

        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public override object Value
        {
            get { return this._pointkeyframe.Value; }
            set
            {
                // A value that is not a Point is ignored silently.
                if (value is Point)
                {
                    this._pointkeyframe.Value = (Point)value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }

    /// <summary>
    /// Key frame holding a DesignColor. Its segments are SplineColorAnimationViewModel instances.
    /// </summary>
    public class ColorKeyFrameViewModel : KeyFrameViewModelBase
    {
        private M.ColorKeyFrame _colorkeyframe = null;

        public ColorKeyFrameViewModel(ContextHandlerViewModel handler) : base(handler) { }

        protected override void Parse(KeyFrameBase elm)
        {
            base.Parse(elm);
            this._colorkeyframe = elm as M.ColorKeyFrame;
            if (this._colorkeyframe == null) { throw new PhotoMovieException(BasicErrorCode.TYPE_MISMATCH, "(ColorKeyFrame)" + elm.GetType().FullName,this.GetType()); }
        }
        public override string TargetControl { get { return "ColorKeyFrame"; } }
        public override string TargetModel { get { return "ColorKeyFrame"; } }
        public override string TargetAnimation { get { return "SplineColorAnimationViewModel"; } }

        [Converter(typeof(ColorParameterConverter))]
        public override object Value
        {
            get { return this._colorkeyframe.Value; }
            set
            {
                // A value that is not a DesignColor is ignored silently.
                if (value is DesignColor)
                {
                    this._colorkeyframe.Value = (DesignColor)value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
    }
}
