/*
 * Exposes a SwirlGridTransition model element. Parse checks its type and stores it before the base
 * parse, and both target names return the same string. TwistAmount forwards to the model and
 * raises a notification on every set.
 */
using System;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class SwirlGridTransitionViewModel : TransitionViewModelBase {
    private SwirlGridTransition _swirlgridtransition;

    public SwirlGridTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Null or wrongly typed input throws PhotoMovieException. A wrong type replaces any earlier
    /// element with null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _swirlgridtransition = elm as SwirlGridTransition;
      if (_swirlgridtransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(SwirlGridTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "SwirlGridTransition";
      }
    }

    public override string TargetControl {
      get {
        return "SwirlGridTransition";
      }
    }

    [Converter(typeof(DoubleConverter))]
    public double TwistAmount {
      get {
        return _swirlgridtransition.TwistAmount;
      }
      set {
        _swirlgridtransition.TwistAmount = value;
        RaisePropertyChanged("TwistAmount");
      }
    }
  }
}
