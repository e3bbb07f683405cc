namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// RotateCrumble transition; its pattern follows RandomSeed.
	/// </summary>
	public class RotateCrumbleTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.RotateCrumbleTransitionEffect.ps"; }
		}
	}
}
