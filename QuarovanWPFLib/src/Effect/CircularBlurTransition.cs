namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// Circular blur transition; no extra parameters.
	/// </summary>
	public class CircularBlurTransition : TransitionBase
	{
		protected override void SetupShader()
		{
			AttachResource(
					"WPFLibCS.PixelShader.CircularBlurTransitionEffect.ps",
					EffectBody
				);

			base.SetupShader();
		}
	}
}
