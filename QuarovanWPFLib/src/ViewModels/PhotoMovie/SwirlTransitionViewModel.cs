/*
 * Exposes a SwirlTransition model element. Parse accepts only that type and stores it ahead of the
 * base parse. TwistAmount reads and writes the model, notifying on each set.
 */
using System;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class SwirlTransitionViewModel : TransitionViewModelBase {
    private SwirlTransition _swirltransition;

    public SwirlTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Throws PhotoMovieException for null input or an unexpected type. The unexpected type also
    /// leaves the field null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _swirltransition = elm as SwirlTransition;
      if (_swirltransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(SwirlTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "SwirlTransition";
      }
    }

    public override string TargetControl {
      get {
        return "SwirlTransition";
      }
    }

    [Converter(typeof(DoubleConverter))]
    public double TwistAmount {
      get {
        return _swirltransition.TwistAmount;
      }
      set {
        _swirltransition.TwistAmount = value;
        RaisePropertyChanged("TwistAmount");
      }
    }
  }
}
