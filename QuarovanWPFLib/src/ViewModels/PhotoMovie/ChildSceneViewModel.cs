/*
 * Turns a ChildScene model element into an editable view model whose children come either from the
 * model's own child elements or, when AttachTemplate is set, from a single canvas built out of a
 * named template held by the handler. Parse must run first, because every model-backed property
 * reads and writes the stored ChildScene directly. Variables declared inside child canvases are
 * gathered into reference view models kept in Variables and indexed by name in VariableHash. That
 * list is rebuilt after Parse, whenever the child collection changes and whenever AttachTemplate
 * is set, reusing any reference already held under the same name. RecalcLists writes the child
 * order back into the model, while CalcSize walks up the parent chain and GetViewModel searches
 * down into the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class ChildSceneViewModel : StageHandleViewModelBase
    {
        /// <summary>
        /// The ChildScene model behind every model-backed property here; it stays null until Parse
        /// stores it, so reading such a property earlier throws a NullReferenceException.
        /// </summary>
        private ChildScene _childsceneelement;

        /// <summary>
        /// Child view models of the scene: one template canvas when AttachTemplate is set,
        /// otherwise one entry per model child element.
        /// </summary>
        private ObservableCollection<IBasicViewModel> _childelement;

        /// <summary>
        /// Reference variable view models built by RecreateVariable, in the order the child
        /// canvases report them.
        /// </summary>
        private ICollection<IBasicViewModel> _variables;

        /// <summary>
        /// View model for the model's Poly element, left null when the model has none.
        /// </summary>
        private IBasicViewModel _poly;

        public ChildSceneViewModel(ContextHandlerViewModel handler) : base(handler)
        {
            _childsceneelement = null;
            _childelement = null;
            _variables = null;
            // Starts empty with an initial capacity of 11; Parse and RecreateVariable fill or
            // replace it.
            VariableHash = new Hashtable(11);
        }
        protected override void Parse(DesignBaseElement elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Argument, "elm", GetType());
            }
            // Stored before anything else because AttachTemplate and the other properties read
            // through this field.
            _childsceneelement = elm as ChildScene;
            if (_childsceneelement == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ArgType, "(ChildScene):" + elm.GetType().FullName, GetType());
            }
            // Poly is optional; when present it gets its own view model, but that view model gets
            // no Parent link and is not added to ChildElementItems.
            if (_childsceneelement.Poly != null)
            {
                _poly = CreateViewModel(_childsceneelement.Poly.TargetViewModel);
                _poly.Attach(_childsceneelement.Poly);
            }
            // A null or empty template name means the children are the model's own elements, each
            // wrapped in a view model whose Parent is this scene.
            if (String.IsNullOrEmpty(AttachTemplate))
            {
                var prop = new ObservableCollection<IBasicViewModel>();
                foreach (var childelm in _childsceneelement.ChildElements)
                {
                    var vm = CreateViewModel(childelm.TargetViewModel);
                    vm.Attach(childelm);
                    vm.Parent = this;
                    prop.Add(vm);
                }
                ChildElementItems = prop;
            }
            else
            {
                CreateTemplateData();
            }
            // Subscribed after the collection is assigned, so any later add, remove or move
            // rebuilds the variable list.
            ChildElementItems.CollectionChanged += ChildElementItems_CollectionChanged;
            {
                var newvariables = new List<IBasicViewModel>();
                // Seeds VariableHash from the variables saved in the model, keyed by name, so
                // RecreateVariable can reuse these view models instead of creating new ones;
                // Hashtable.Add throws on a duplicate or null name.
                VariableHash.Clear();
                foreach (var childelm in _childsceneelement.Variables)
                {
                    var vm = CreateViewModel(childelm.TargetViewModel);
                    vm.Attach(childelm);
                    vm.Parent = this;
                    newvariables.Add(vm);
                    VariableHash.Add(childelm.Name, vm);
                }
                Variables = newvariables;
                // RecreateVariable runs last, after the base parse, and replaces both Variables
                // and VariableHash with the set the child canvases actually declare, so saved
                // variables that no canvas reports are dropped.
                base.Parse(elm);
                RecreateVariable();
            }
        }

        /// <summary>
        /// A change to the child collection can add or remove canvases and the variables they
        /// declare, so the variable list is rebuilt in full.
        /// </summary>
        void ChildElementItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RecreateVariable();
        }

        protected override IBasicViewModel CreateViewModel(String viewmodelname)
        {
            return ObjectCreator.CreateViewModel(viewmodelname, Handler);
        }
        void CreateTemplateData()
        {
            // Looks up the template by name through the handler; a missing template throws instead
            // of leaving the scene without children.
            var tc = Handler.GetTemplate(AttachTemplate);
            if (tc == null)
            {
                throw new PhotoMovieException(ErrorCode.Unimplemented, "Template is not Found :" + AttachTemplate, GetType());
            }
            // The template root's Name is set to Canvas on every call, before it is wrapped in a
            // view model.
            tc.Name = "Canvas";
            var vm = CreateViewModel(tc.TargetViewModel);
            var pp = new ObservableCollection<IBasicViewModel>();
            vm.Attach(tc);
            vm.Parent = this;
            pp.Add(vm);
            // The result is a one-item collection that replaces any earlier children.
            ChildElementItems = pp;
        }
        /// <summary>
        /// Builds the dotted path of this scene and hands it to each CanvasViewModel child, which
        /// adds its variables to the collection; other child types are skipped. With ObjectName
        /// scene1, a null or empty prefix gives scene1, the prefix main gives main.scene1, and a
        /// whitespace-only prefix gives .scene1. An empty prefix together with an empty ObjectName
        /// yields a single space.
        /// </summary>
        public void GetVariables(String prefix, ICollection<VariableCollectionTip> collection)
        {
            String refprefix;
            if (string.IsNullOrEmpty(prefix))
            {
                if (string.IsNullOrEmpty(ObjectName))
                {
                    refprefix = " ";
                }
                else
                {
                    refprefix = ObjectName;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(prefix))
                {
                    refprefix = "." + ObjectName;
                }
                else
                {
                    refprefix = prefix + "." + ObjectName;
                }
            }
            foreach (var childele in ChildElementItems)
            {
                var pp = childele as CanvasViewModel;
                if (pp != null)
                {
                    pp.GetVariables(refprefix, collection);
                }
            }
        }
        /// <summary>
        /// Rewrites the model's ChildElements from the view-model collection, so the model follows
        /// the current order and membership. Each child recalculates its own lists before its
        /// attached model is added. In template mode the collection holds only the template canvas,
        /// so that element becomes the model's only child.
        /// </summary>
        public override void RecalcLists()
        {
            base.RecalcLists();
            _childsceneelement.ChildElements.Clear();
            foreach (var childViewModel in ChildElementItems)
            {
                childViewModel.RecalcLists();
                var m = childViewModel.AttachedModel as IBasicModelElement;
                _childsceneelement.ChildElements.Add(m);
            }
        }
        /// <summary>
        /// Asks every CanvasViewModel child for its declared variables, using an empty prefix, then
        /// builds one reference view model per reported variable. An entry already in VariableHash
        /// under the same access name is kept and re-pointed with AttachTarget. Otherwise a new one
        /// is created from the definition's reference view model name, named after the access name
        /// and set up with InitializeByTarget. The hash and the list are both replaced at the end,
        /// so names that are no longer reported disappear.
        /// </summary>
        public void RecreateVariable()
        {
            var canllist = new List<VariableCollectionTip>();
            foreach (var childele in ChildElementItems)
            {
                var pp = childele as CanvasViewModel;
                if (pp != null)
                {
                    pp.GetVariables(string.Empty, canllist);
                }
            }
            var newlist = new Hashtable(11);
            var newvariables = new List<IBasicViewModel>();
            foreach (var var in canllist)
            {
                // Each reported body must be a variable definition; anything else throws
                // InvalidCast.
                var def = var.VariableBody as IDefineVariableViewModel;
                if (def == null)
                {
                    throw new PhotoMovieException(BasicErrorCode.InvalidCast, "Target is not IDefineVariableViewModel" + var.GetType().FullName, GetType());
                }
                IBasicViewModel dest = VariableHash[var.AccessName] as IBasicViewModel;
                if (dest == null)
                {
                    dest = Handler.CreateViewModelObject(def.RefferenceViewModel);
                    dest.ObjectName = var.AccessName;

                    // The created object must support reference variables, because it is
                    // initialized from the definition.
                    var vv = dest as IRefferenceVariableViewModel;
                    if (vv == null)
                    {
                        throw new PhotoMovieException(BasicErrorCode.InvalidCast, "Target is not IRefferenceVariableViewModel" + dest.GetType().FullName, GetType());
                    }
                    vv.InitializeByTarget(def);
                }
                else
                {
                    var vv = dest as IRefferenceVariableViewModel;
                    if (vv == null)
                    {
                        throw new PhotoMovieException(BasicErrorCode.InvalidCast, "Target is not IRefferenceVariableViewModel" + dest.GetType().FullName, GetType());
                    }
                    vv.AttachTarget(def);
                }
                newvariables.Add(dest);
                dest.Parent = this;
                // Two tips with the same access name make Hashtable.Add throw. The previous
                // Variables and VariableHash stay untouched in that case, because they are
                // assigned only after the loop.
                newlist.Add(dest.ObjectName, dest);

            }
            VariableHash = newlist;
            Variables = newvariables;
        }
        /// <summary>
        /// Width and Height act as scale factors on the incoming size, and the parent chain applies
        /// its own factors on top. With Width 0.5 and Height 0.25, an input of 1 by 1 becomes 0.5
        /// by 0.25 before Parent.CalcSize is called; with no parent, that is the result.
        /// </summary>
        public override Size CalcSize(Size sz)
        {
            sz.Width = sz.Width * Width;
            sz.Height = sz.Height * Height;
            if (Parent != null)
            {
                sz = Parent.CalcSize(sz);
            }
            return sz;
        }

        /// <summary>
        /// Like CalcSize(Size), but also honours a fixed aspect ratio measured against the given
        /// canvas size; a scene with no parent just scales by Width and Height.
        /// </summary>
        public override Size CalcSize(Size sz, Size canvassize)
        {
            if (Parent == null)
            {
                sz.Width = sz.Width * Width;
                sz.Height = sz.Height * Height;
                return sz;
            }
            if (SolidAspectMode == SolidAspect.Uniform || SolidAspectMode == SolidAspect.UniformToFill)
            {
                // The scene's own fraction of the canvas is resolved through the parent chain
                // first, so this branch does not call the parent again afterwards.
                var thissize = new Size(Width, Height);
                thissize = Parent.CalcSize(thissize, canvassize);
                Size thiscanvassize = new Size();
                thiscanvassize.Width = thissize.Width * canvassize.Width;
                thiscanvassize.Height = thissize.Height * canvassize.Height;
                Double thiscanvasratio = thiscanvassize.Width / thiscanvassize.Height;
                // Ratio of the wanted aspect to the box's actual aspect in canvas units. With a
                // 1920 by 1080 box and AspectHorz 4, AspectVert 3, this is 1.333 / 1.778 = 0.75. A
                // zero AspectVert or box height gives an infinite or NaN ratio, which passes
                // unchecked into the result.
                Double thisobjectratio = AspectHorz / AspectVert / thiscanvasratio;
                // Uniform shrinks one side so the aspect fits inside the box: a ratio of 0.75
                // narrows the width to 0.75 of the box, giving 1440 by 1080.
                if (SolidAspectMode == SolidAspect.Uniform)
                {
                    if (thisobjectratio < 1)
                    {
                        thissize.Width = thissize.Width * thisobjectratio;
                    }
                    else
                    {
                        thissize.Height = thissize.Height * (1 / thisobjectratio);
                    }
                }
                else
                {
                    // UniformToFill grows one side so the aspect covers the box: the same 0.75
                    // ratio stretches the height by 1 / 0.75, giving 1920 by 1440.
                    if (thisobjectratio > 1)
                    {
                        thissize.Width = thissize.Width * thisobjectratio;
                    }
                    else
                    {
                        thissize.Height = thissize.Height * (1 / thisobjectratio);
                    }
                }
                // The incoming size is scaled by the resolved fraction, which already includes the
                // parent chain.
                sz.Width = sz.Width * thissize.Width;
                sz.Height = sz.Height * thissize.Height;
            }
            else
            {
                // Without a fixed aspect, this behaves like CalcSize(Size) but passes the canvas
                // size along the parent chain.
                sz.Width = sz.Width * Width;
                sz.Height = sz.Height * Height;
                if (Parent != null)
                {
                    sz = Parent.CalcSize(sz, canvassize);
                }
            }
            return sz;
        }
        /// <summary>
        /// Checks this scene through the base lookup first, then searches the children depth first;
        /// the first match wins and null children are skipped.
        /// </summary>
        public override IBasicViewModel GetViewModel(String name)
        {
            IBasicViewModel ret = base.GetViewModel(name);
            if (ret != null)
            {
                return ret;
            }
            foreach (IBasicViewModel childvm in ChildElementItems)
            {
                if (childvm != null)
                {
                    IBasicViewModel dest = childvm.GetViewModel(name);
                    if (dest != null)
                    {
                        return dest;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same search order as GetViewModel(name), with the property name passed down to every
        /// level.
        /// </summary>
        public override IBasicViewModel GetViewModel(String name, String prop)
        {
            IBasicViewModel ret = base.GetViewModel(name, prop);
            if (ret != null)
            {
                return ret;
            }
            foreach (IBasicViewModel childvm in ChildElementItems)
            {
                if (childvm != null)
                {
                    IBasicViewModel dest = childvm.GetViewModel(name, prop);
                    if (dest != null)
                    {
                        return dest;
                    }
                }
            }
            return null;
        }

        #region CommonDesignParameter

        /// <summary>
        /// Fixed names that identify the ChildScene model and its control.
        /// </summary>
        public override string TargetModel
        {
            get { return "ChildScene"; }
        }

        public override string TargetControl
        {
            get { return "ChildSceneControl"; }
        }

        #endregion CommonDesignParameter
        /// <summary>
        /// Only Parse, CreateTemplateData and the AttachTemplate setter replace this collection,
        /// and each replacement first passes the old and new collections to
        /// ResetHanlderForParentMaint.
        /// </summary>
        public ObservableCollection<IBasicViewModel> ChildElementItems
        {
            get { return _childelement; }
            private set
            {
                ResetHanlderForParentMaint(_childelement, value);
                _childelement = value;
                RaisePropertyChanged("ChildElementItems");
            }
        }

        /// <summary>
        /// Maps each reference variable's ObjectName to its view model; RecreateVariable reads it
        /// to reuse existing entries and then swaps in a new table.
        /// </summary>
        public Hashtable VariableHash
        {
            get;
            private set;
        }

        public ICollection<IBasicViewModel> Variables
        {
            get { return _variables; }
            private set
            {
                _variables = value;
                RaisePropertyChanged("Variables");
            }
        }

        #region ChildScene
        /// <summary>
        /// Properties in this region pass straight through to the ChildScene model and raise change
        /// notification on set; they require Parse to have run.
        /// </summary>
        [Converter(typeof(TimeToParamConverter))]
        public AnimationTimeParameter BeginTime
        {
            get
            {
                return _childsceneelement.BeginTime;
            }
            set
            {
                _childsceneelement.BeginTime = value;
                RaisePropertyChanged("BeginTime");
            }
        }
        [Converter(typeof(TimeToParamConverter))]
        public AnimationTimeParameter Duration
        {
            get
            {
                return _childsceneelement.Duration;
            }
            set
            {
                _childsceneelement.Duration = value;
                RaisePropertyChanged("Duration");
            }
        }
        public String AttachTemplate
        {
            get
            {
                return _childsceneelement.AttachTemplate;
            }
            // Setting this rebuilds children from the template, or from the model when null or
            // empty, and then rebuilds the variable list.
            set
            {
                // The model is updated first, because CreateTemplateData reads the template name
                // back through this property.
                _childsceneelement.AttachTemplate = value;
                if (ChildElementItems != null)
                {
                    // The handler moves from the old collection to the new one, so edits to a
                    // discarded collection no longer trigger RecreateVariable.
                    ChildElementItems.CollectionChanged -= ChildElementItems_CollectionChanged;
                }
                if (String.IsNullOrEmpty(value))
                {
                    var prop = new ObservableCollection<IBasicViewModel>();
                    foreach (var childelm in _childsceneelement.ChildElements)
                    {
                        var vm = CreateViewModel(childelm.TargetViewModel);
                        vm.Attach(childelm);
                        vm.Parent = this;
                        prop.Add(vm);
                    }
                    ChildElementItems = prop;
                }
                else
                {
                    CreateTemplateData();
                }
                ChildElementItems.CollectionChanged += ChildElementItems_CollectionChanged;
                // Variables are rebuilt explicitly, because replacing the collection raises no
                // CollectionChanged event.
                RecreateVariable();
                RaisePropertyChanged("AttachTemplate");
            }
        }
        [Converter(typeof(ColorParameterConverter))]
        public DesignColor BgColor
        {
            get
            {
                return _childsceneelement.BgColor;
            }
            set
            {
                _childsceneelement.BgColor = value;
                RaisePropertyChanged("BgColor");
            }
        }
        [Converter(typeof(BoolConverter))]
        public Boolean Clip
        {
            get
            {
                return _childsceneelement.Clip;
            }
            set
            {
                _childsceneelement.Clip = value;
                RaisePropertyChanged("Clip");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public Double AspectHorz
        {
            get
            {
                return _childsceneelement.AspectHorz;
            }
            set
            {
                _childsceneelement.AspectHorz = value;
                RaisePropertyChanged("AspectHorz");
            }
        }
        [Converter(typeof(DoubleConverter))]
        public Double AspectVert
        {
            get
            {
                return _childsceneelement.AspectVert;
            }
            set
            {
                _childsceneelement.AspectVert = value;
                RaisePropertyChanged("AspectVert");
            }
        }
        [Converter(typeof(EnumConverter<SolidAspect>))]
        public SolidAspect SolidAspectMode
        {
            get
            {
                return _childsceneelement.SolidAspectMode;
            }
            set
            {
                _childsceneelement.SolidAspectMode = value;
                RaisePropertyChanged("SolidAspectMode");
            }
        }
        [Converter(typeof(EnumConverter<ObjectAlignHorz>))]
        public ObjectAlignHorz StretchHorzAlign
        {
            get
            {
                return _childsceneelement.StretchHorzAlign;
            }
            set
            {
                _childsceneelement.StretchHorzAlign = value;
                RaisePropertyChanged("StretchHorzAlign");
            }
        }
        [Converter(typeof(EnumConverter<ObjectAlignVert>))]
        public ObjectAlignVert StretchVertAlign
        {
            get
            {
                return _childsceneelement.StretchVertAlign;
            }
            set
            {
                _childsceneelement.StretchVertAlign = value;
                RaisePropertyChanged("StretchVertAlign");
            }
        }

        #region FocusTime
        [Converter(typeof(BoolConverter))]
        public Boolean EnterTimeCordinate
        {
            get
            {
                return _childsceneelement.EnterTimeCordinate;
            }
            set
            {
                _childsceneelement.EnterTimeCordinate = value;
                RaisePropertyChanged("EnterTimeCordinate");
            }
        }
        [Converter(typeof(BoolConverter))]
        public Boolean LeaveTimeCordinate
        {
            get
            {
                return _childsceneelement.LeaveTimeCordinate;
            }
            set
            {
                _childsceneelement.LeaveTimeCordinate = value;
                RaisePropertyChanged("LeaveTimeCordinate");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public Double EnterTimeCordinateRatio
        {
            get
            {
                return _childsceneelement.EnterTimeCordinateRatio;
            }
            set
            {
                _childsceneelement.EnterTimeCordinateRatio = value;
                RaisePropertyChanged("EnterTimeCordinateRatio");
            }
        }
        [Converter(typeof(TimeToLongConverter))]
        public long EnterTimeCordinateTime
        {
            get
            {
                return _childsceneelement.EnterTimeCordinateTime;
            }
            set
            {
                _childsceneelement.EnterTimeCordinateTime = value;
                RaisePropertyChanged("EnterTimeCordinateTime");
            }
        }

        [Converter(typeof(DoubleConverter))]
        public Double LeaveTimeCordinateRatio
        {
            get
            {
                return _childsceneelement.LeaveTimeCordinateRatio;
            }
            set
            {
                _childsceneelement.LeaveTimeCordinateRatio = value;
                RaisePropertyChanged("LeaveTimeCordinateRatio");
            }
        }
        [Converter(typeof(TimeToLongConverter))]
        public long LeaveTimeCordinateTime
        {
            get
            {
                return _childsceneelement.LeaveTimeCordinateTime;
            }
            set
            {
                _childsceneelement.LeaveTimeCordinateTime = value;
                RaisePropertyChanged("LeaveTimeCordinateTime");
            }
        }
        [Converter(typeof(EnumConverter<OutOfTimeOrder>))]
        public OutOfTimeOrder VisibleOutOfTime
        {
            get
            {
                return _childsceneelement.VisibleOutOfTime;
            }
            set
            {
                _childsceneelement.VisibleOutOfTime = value;
                RaisePropertyChanged("VisibleOutOfTime");
            }
        }
        #endregion FocusTime

        [Converter(typeof(BoolConverter))]
        public Boolean ProjectionOrigin
        {
            get
            {
                return _childsceneelement.ProjectionOrigin;
            }
            set
            {
                _childsceneelement.ProjectionOrigin = value;
                RaisePropertyChanged("ProjectionOrigin");
            }
        }
        public IBasicViewModel Poly
        {
            get
            {
                return _poly;
            }
            set
            {
                // Replaces only the view model; the model's Poly element is left unchanged.
                _poly = value;
                RaisePropertyChanged("Poly");
            }
        }

        #endregion

    }
}
