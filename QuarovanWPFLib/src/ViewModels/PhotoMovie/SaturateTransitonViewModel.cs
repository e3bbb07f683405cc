/*
 * Exposes a SaturateTransiton model element. Parse accepts only that type and stores it before the
 * base parse, and both target names return the same string. No properties are added beyond the
 * base view model.
 */
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.ViewModels.PhotoMovie {
    public class SaturateTransitonViewModel : TransitionViewModelBase {
    private SaturateTransiton _saturatetransition;

    public SaturateTransitonViewModel(ContextHandlerViewModel handler)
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

      _saturatetransition = elm as SaturateTransiton;
      if (_saturatetransition == null) {
        throw new PhotoMovieException(BasicErrorCode.UnknownElementDetected, "(SaturateTransiton):" + elm.GetType().FullName, this.GetType());
      }

      base.Parse(elm);
    }

    public override string TargetModel {
      get {
        return "SaturateTransiton";
      }
    }

    public override string TargetControl {
      get {
        return "SaturateTransiton";
      }
    }
  }
}
