/*
 * Exposes a SlideInTransition model element. Parse validates and stores it before the base parse,
 * the two target names identify it, and SlideAmount passes a point straight through to the model.
 * Each set raises a change notification.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using PointConverter = Quarovan.WPFLib.Common.PointConverter;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie {

	public class SlideInTransitionViewModel : TransitionViewModelBase {
    private SlideInTransition _slideintransition;

    public SlideInTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Rejects null and any element that is not a SlideInTransition with PhotoMovieException. A
    /// rejected type leaves the field null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _slideintransition = elm as SlideInTransition;
      if (_slideintransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(SlideInTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "SlideInTransition";
      }
    }

    public override string TargetControl {
      get {
        return "SlideInTransition";
      }
    }

    [Converter(typeof(PointConverter))]
    public Point SlideAmount {
      get {
        return _slideintransition.SlideAmount;
      }
      set {
        _slideintransition.SlideAmount = value;
        RaisePropertyChanged("SlideAmount");
      }
    }
  }
}
