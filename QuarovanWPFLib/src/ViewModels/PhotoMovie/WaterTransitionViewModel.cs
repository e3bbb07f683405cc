/*
 * Exposes a WaterTransition model element. Parse validates and keeps it before the base parse, and
 * the target names return its name. RandomSeed reads and writes the model, raising a change
 * notification on each set.
 */
using System;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class WaterTransitionViewModel : TransitionViewModelBase {
    private WaterTransition _watertransition;

    public WaterTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Null input or another element type throws PhotoMovieException. A wrong type overwrites the
    /// field with null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _watertransition = elm as WaterTransition;
      if (_watertransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(WaterTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "WaterTransition";
      }
    }

    public override string TargetControl {
      get {
        return "WaterTransition";
      }
    }

    [Converter(typeof(DoubleConverter))]
    public double RandomSeed {
      get {
        return _watertransition.RandomSeed;
      }
      set {
        _watertransition.RandomSeed = value;
        RaisePropertyChanged("RandomSeed");
      }
    }
  }
}
