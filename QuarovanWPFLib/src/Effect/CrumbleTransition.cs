namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// Crumble transition; its pattern follows RandomSeed.
	/// </summary>
	public class CrumbleTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.CrumbleTransitionEffect.ps"; }
		}
	}
}
