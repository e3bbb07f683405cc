namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// DropFade transition; its pattern follows RandomSeed.
	/// </summary>
	public class DropFadeTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.DropFadeTransitionEffect.ps"; }
		}
	}
}
