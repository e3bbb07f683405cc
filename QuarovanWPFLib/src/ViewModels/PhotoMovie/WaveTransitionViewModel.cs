/*
 * Exposes a WaveTransition model element. Parse accepts only that type and stores it before the
 * base parse, and both target names return the same string. It adds no properties of its own.
 */
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class WaveTransitionViewModel : TransitionViewModelBase {
    private WaveTransition _wavetransition;

    public WaveTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Throws PhotoMovieException for null input, or for a wrong type with that type's full name in
    /// the message.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _wavetransition = elm as WaveTransition;
      if (_wavetransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(WaveTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "WaveTransition";
      }
    }

    public override string TargetControl {
      get {
        return "WaveTransition";
      }
    }
  }
}
