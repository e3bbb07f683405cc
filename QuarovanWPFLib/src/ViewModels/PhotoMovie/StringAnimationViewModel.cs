/*
 * Exposes a string animation's From, To and Converter strings for binding and writes each through
 * to the StringAnimation model with change notification. Parse accepts only StringAnimation
 * elements and throws IllegalParameterType for anything else.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    public class StringAnimationViewModel : AnimationViewModelBase
    {
        public StringAnimationViewModel(ContextHandlerViewModel handler) : base(handler) {}

        private StringAnimation _stringanimation;

        protected override void Parse(AnimationElementBase elm)
        {
            base.Parse(elm);
            _stringanimation = elm as StringAnimation;
            if (_stringanimation == null) {
                throw new PhotoMovieException(BasicErrorCode.IllegalParameterType, "(StringAnimation):" + elm.GetType().FullName, this.GetType());
            }
        }

        public override string TargetModel
        {
            get { return "StringAnimation"; }
        }

        public override string TargetControl
        {
            get { return "StringAnimationAction"; }
        }

        /// <summary>
        /// These properties have no ConverterAttribute, so SetPropValueConvert assigns the incoming
        /// string unchanged.
        /// </summary>
        public string From
        {
            get { return this._stringanimation.From; }
            set { this._stringanimation.From = value; RaisePropertyChanged("From"); }
        }

        public string To
        {
            get { return this._stringanimation.To; }
            set { this._stringanimation.To = value; RaisePropertyChanged("To"); }
        }

        /// <summary>
        /// Stored on the model as a plain string; this view model does nothing else with it.
        /// </summary>
        public string Converter
        {
            get { return this._stringanimation.Converter; }
            set { this._stringanimation.Converter = value; RaisePropertyChanged("Converter"); }
        }
    }
}
