/*
 * Exposes a ShrinkTransition model element. Parse accepts only that type and keeps a typed
 * reference before the base parse runs. TargetModel and TargetControl return the same name, and no
 * further properties are added.
 */
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class ShrinkTransitionViewModel : TransitionViewModelBase {
    private ShrinkTransition _shrinktransition;

    public ShrinkTransitionViewModel(ContextHandlerViewModel handler)
      : base(handler) {
    }

    /// <summary>
    /// Null input or a different element type throws PhotoMovieException. In the type case the
    /// field is reset to null.
    /// </summary>
    protected override void Parse(PixelShaderEffectElement elm) {
      if (elm == null) {
        throw new PhotoMovieException(BasicErrorCode.ArgumentIsNull, "elm", this.GetType());
      }

      _shrinktransition = elm as ShrinkTransition;
      if (_shrinktransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(ShrinkTransition):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "ShrinkTransition";
      }
    }

    public override string TargetControl {
      get {
        return "ShrinkTransition";
      }
    }
  }
}
