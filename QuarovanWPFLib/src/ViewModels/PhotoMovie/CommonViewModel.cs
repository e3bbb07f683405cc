/*
 * Base view model that wraps a single BaseElement. Attach checks the object's type and hands it to
 * the virtual Parse, which stores it so that ObjectName, Active and AttachedModel read through it.
 * Cloning copies the model and builds a new view model for the copy through ObjectCreator, and
 * output is delegated to the model. Size queries here ignore their arguments and report a unit
 * size.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{

    public abstract class CommonViewModel : PencilViewModelBase, IBasicViewModel
    {
        /// <summary>
        /// Shared 1 by 1 size returned by every size query in this class.
        /// </summary>
        private static Size _normsize = new Size(1, 1);
        private BaseElement _baseelement;


        protected CommonViewModel(ContextHandlerViewModel handler)
        {
            Handler = handler;
        }

        /// <summary>
        /// A null argument throws Argument and a non-BaseElement throws ArgType before Parse runs.
        /// </summary>
        public void Attach(object elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Argument, "elm", GetType());
            }
            var se1 = elm as BaseElement;
            if (se1 == null)
            {
                throw new PhotoMovieException(BasicErrorCode.ArgType, "(AnimationElementBase):" + elm.GetType().FullName, GetType());
            }
            Parse(se1);
        }


        protected virtual void Parse(BaseElement elm)
        {
            if (elm == null)
            {
                throw new PhotoMovieException(BasicErrorCode.Argument, "elm", GetType());
            }
            _baseelement = elm;
        }

        #region abstract function
        public abstract String TargetControl { get; }

        public abstract String TargetModel { get; }

        /// <summary>
        /// The cloned model picks its own view model type; the result is null if that view model is
        /// not a PencilViewModelBase.
        /// </summary>
        protected override PencilViewModelBase CloneBody()
        {
            var m = _baseelement.Clone();
            IBasicViewModel vm = Quarovan.WPFLib.Common.PhotoMovie.ObjectCreator.CreateViewModel(m.TargetViewModel, Handler);
            vm.Attach(m);
            return vm as PencilViewModelBase;
        }

        public virtual IBasicViewModel GetViewModel(String name)
        {
            if (ObjectName == name)
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Matches only when the name equals ObjectName and ViewModelHelper.GetPropType finds the
        /// property on this view model.
        /// </summary>
        public virtual IBasicViewModel GetViewModel(String name, String prop)
        {
            if (ObjectName == name && ViewModelHelper.GetPropType(this, prop) != null)
            {
                return this;
            }
            return null;
        }


        protected override void OutputBody(IXPathNavigable dest, XmlDocument xmldoc)
        {
            _baseelement.Output(dest, xmldoc);
        }

        public override void RecalcLists()
        {
        }


        public IBasicViewModel Parent
        {
            get;
            set;
        }
        /// <summary>
        /// Both overloads return the unit size whatever is passed in.
        /// </summary>
        public Size CalcSize(Size sz)
        {
            return _normsize;
        }

        public Size CalcSize(Size sz, Size canvassize) { return _normsize; }

        public Size MyLogicalSize { get { return _normsize; } }
        #endregion abstract function

        protected ContextHandlerViewModel Handler
        {
            get;
            set;
        }

        public override object AttachedModel { get { return _baseelement; } }
        /// <summary>
        /// Reads and writes the model's Name; like Active, it throws until Attach has stored a
        /// model.
        /// </summary>
        public string ObjectName
        {
            get { return _baseelement.Name; }
            set { _baseelement.Name = value; }
        }

        [Converter(typeof(BoolConverter))]
        public Boolean Active
        {
            get { return _baseelement.Active; }
            set
            {
                _baseelement.Active = value;
                RaisePropertyChanged("Active");
            }
        }
    }
}
