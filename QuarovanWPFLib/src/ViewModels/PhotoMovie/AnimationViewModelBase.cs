/*
 * Wraps an animation model element in a bindable view model whose properties read and write
 * straight through to the model and raise change notification. Attach checks the argument and
 * calls the virtual Parse, which stores the element and builds a view model for its easing
 * function. Every model-backed member needs that to have run first. Clone copies the model and
 * builds a fresh view model for the copy, Output lets the model write itself, and name lookups
 * search this element and then its easing function.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Practices.Prism.ViewModel;

using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public abstract class AnimationViewModelBase : PencilViewModelBase, IBasicViewModel
    {
        private AnimationElementBase _baseelement;

        /// <summary>
        /// A single fixed 1x1 size, returned by all three size members whatever their arguments.
        /// </summary>
        private static Size _normsize = new Size(1, 1);

        private IEasingFunctionViewModel _easingfunction;

        /// <summary>
        /// The handler is kept so that view models created for the easing function and for clones
        /// receive it too.
        /// </summary>
        protected AnimationViewModelBase(ContextHandlerViewModel handler) : base() {
            Handler = handler;
        }

        public void Attach(Object elm)
        {
            if (elm == null) {
                throw new PhotoMovieException(BasicErrorCode.NullParameter, "elm", this.GetType());
            }
            AnimationElementBase anielm = elm as AnimationElementBase;
            if (anielm == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(AnimationElementBase):" + elm.GetType().FullName, this.GetType());
            }
            Parse(anielm);
        }

        /// <summary>
        /// Subclasses override this, call it first, then cast elm to their own model type. The
        /// easing view model is created from the easing function's TargetViewModel name and kept
        /// only if it implements IEasingFunctionViewModel.
        /// </summary>
        protected virtual void Parse(AnimationElementBase elm)
        {
            if (elm == null) {
                throw new PhotoMovieException(BasicErrorCode.NullParameter, "elm", this.GetType());
            }
            _baseelement = elm;

            if (_baseelement.EasingFunction != null) {
                IBasicViewModel tmp = ObjectCreator.CreateViewModel(_baseelement.EasingFunction.TargetViewModel, Handler);
                tmp.Attach(_baseelement.EasingFunction);
                _easingfunction = tmp as IEasingFunctionViewModel;
            }
        }

        /// <summary>
        /// Clones the model rather than this view model. The copy's TargetViewModel picks the view
        /// model type, which is attached to the copy; the result is null if that type is not a
        /// PencilViewModelBase.
        /// </summary>
        protected override PencilViewModelBase CloneBody()
        {
            IBasicModelElement cloned = _baseelement.Clone();
            IBasicViewModel ret = ObjectCreator.CreateViewModel(cloned.TargetViewModel, Handler);
            ret.Attach(cloned);
            return ret as PencilViewModelBase;
        }

        /// <summary>
        /// Matches this element's Name first, then hands the search to the easing function view
        /// model, if there is one.
        /// </summary>
        public virtual IBasicViewModel GetViewModel(string name)
        {
            if (this.ObjectName == name) {
                return this;
            }
            IBasicViewModel easing = this.EasingFunction as IBasicViewModel;
            if (easing != null) {
                return easing.GetViewModel(name);
            }
            return null;
        }

        /// <summary>
        /// Works like GetViewModel(name) but returns a match only if it has a public property
        /// called prop; a name match without that property gives null.
        /// </summary>
        public virtual IBasicViewModel GetViewModel(string name, string prop)
        {
            if (this.ObjectName == name) {
                if (ViewModelHelper.GetPropType(this, prop) == null) {
                    return null;
                }
                return this;
            }
            IBasicViewModel model = GetViewModel(name);
            if (model != null) {
                if (ViewModelHelper.GetPropType(model, prop) == null)
                {
                    return null;
                }
            }
            return model;
        }

        protected override void OutputBody(IXPathNavigable dest, System.Xml.XmlDocument xmldoc)
        {
            this._baseelement.Output(dest, xmldoc);
        }

        /// <summary>
        /// The base has nothing to recalculate, so Clone and Output go straight on to CloneBody and
        /// OutputBody.
        /// </summary>
        public override void RecalcLists()
        {
        }

        public IBasicViewModel Parent
        {
            get; set;
        }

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

        protected ContextHandlerViewModel Handler
        {
            get;
            set;
        }

        public override object AttachedModel
        {
            get { return _baseelement; }
        }

        /// <summary>
        /// Reads and writes the attached element's Name, so Attach must have run first. Unlike the
        /// other setters here, it raises no change notification.
        /// </summary>
        public string ObjectName
        {
            get { return this._baseelement.Name; }
            set { this._baseelement.Name = value; }
        }

        /// <summary>
        /// The Converter attributes let SetPropValueConvert and SetPropHashs assign these
        /// properties from strings; TargetName has none, so it takes the string unchanged.
        /// </summary>
        [Converter(typeof(BoolConverter))]
        public bool Active
        {
            get { return this._baseelement.Active; }
            set { this._baseelement.Active = value; RaisePropertyChanged("Active"); }
        }
        
        public string TargetName
        {
            get { return _baseelement.TargetName; }
            set { _baseelement.TargetName = value; RaisePropertyChanged("TargetName"); }
        }

        [Converter(typeof(TimeToParamConverter))]
        public AnimationTimeParameter BeginTime
        {
            get { return this._baseelement.BeginTime; }
            set { this._baseelement.BeginTime = value; RaisePropertyChanged("BeginTime"); }
        }

        [Converter(typeof(TimeToParamConverter))]
        public AnimationTimeParameter Duration
        {
            get { return this._baseelement.Duration; }
            set { this._baseelement.Duration = value; RaisePropertyChanged("Duration"); }
        }

        [Converter(typeof(TimeToParamConverter))]
        public AnimationTimeParameter EndTime
        {
            get { return this._baseelement.EndTime; }
            set { this._baseelement.EndTime = value; RaisePropertyChanged("EndTime"); }
        }

        /// <summary>
        /// Setting a PencilViewModelBase also points the model's EasingFunction attribute at that
        /// view model's AttachedModel. Setting null undefines the attribute. Any other value
        /// changes only this field and leaves the model as it was.
        /// </summary>
        public IEasingFunctionViewModel EasingFunction
        {
            get { return this._easingfunction; }
            set {
                this._easingfunction = value;
                PencilViewModelBase easingvm = value as PencilViewModelBase;
                IAttribute easingattr = this._baseelement.PickAttribute("EasingFunction");
                if (easingvm != null) {
                    easingattr.TargetObject = easingvm.AttachedModel;
                } else if (value == null) {
                    easingattr.Undefine();
                }
                RaisePropertyChanged("EasingFunction");
            }
        }

        public abstract string TargetControl
        {
            get;
        }

        public abstract string TargetModel
        {
            get;
        }
    }
}
