namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// RandomCircleReveal transition; its pattern follows RandomSeed.
	/// </summary>
	public class RandomCircleRevealTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.RandomCircleRevealTransitionEffect.ps"; }
		}
	}
}
