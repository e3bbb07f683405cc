/*
 * Exposes a RotateCrumbleTransition model element to the view. Parse checks the element's type and
 * stores it before the base parse runs. TargetModel and TargetControl both return the transition's
 * name. RandomSeed reads and writes the model directly and raises a change notification on every
 * set.
 */
using System;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class RotateCrumbleTransitionViewModel : TransitionViewModelBase {
    private RotateCrumbleTransition _rotatecrumbletransition;

    public RotateCrumbleTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// A null element or an element of another type throws PhotoMovieException. A wrong type also
    /// overwrites the stored field with null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _rotatecrumbletransition = elm as RotateCrumbleTransition;
      if (_rotatecrumbletransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(RotateCrumbleTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "RotateCrumbleTransition";
      }
    }

    public override string TargetControl {
      get {
        return "RotateCrumbleTransition";
      }
    }

    [Converter(typeof(DoubleConverter))]
    public double RandomSeed {
      get {
        return _rotatecrumbletransition.RandomSeed;
      }
      set {
        _rotatecrumbletransition.RandomSeed = value;
        RaisePropertyChanged("RandomSeed");
      }
    }
  }
}
