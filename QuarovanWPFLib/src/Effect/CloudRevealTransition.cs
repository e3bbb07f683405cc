namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// CloudReveal transition; its pattern follows RandomSeed.
	/// </summary>
	public class CloudRevealTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.CloudRevealTransitionEffect.ps"; }
		}
	}
}
