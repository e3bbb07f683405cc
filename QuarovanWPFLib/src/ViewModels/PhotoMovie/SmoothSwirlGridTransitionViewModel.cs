/*
 * Exposes a SmoothSwirlGridTransition model element. Parse validates and stores it before
 * delegating to the base parse. TwistAmount is read from and written to the model directly, and
 * each set raises a change notification.
 */
using System;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class SmoothSwirlGridTransitionViewModel : TransitionViewModelBase {
    private SmoothSwirlGridTransition _smoothswirlgridtransition;

    public SmoothSwirlGridTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Throws PhotoMovieException for null input, or for another element type named by its full
    /// type name. In the second case the field is reset to null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _smoothswirlgridtransition = elm as SmoothSwirlGridTransition;
      if (_smoothswirlgridtransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(SmoothSwirlGridTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "SmoothSwirlGridTransition";
      }
    }

    public override string TargetControl {
      get {
        return "SmoothSwirlGridTransition";
      }
    }

    [Converter(typeof(DoubleConverter))]
    public double TwistAmount {
      get {
        return _smoothswirlgridtransition.TwistAmount;
      }
      set {
        _smoothswirlgridtransition.TwistAmount = value;
        RaisePropertyChanged("TwistAmount");
      }
    }
  }
}
