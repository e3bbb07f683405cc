namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// RadialWiggle transition; its pattern follows RandomSeed.
	/// </summary>
	public class RadialWiggleTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.RadialWiggleTransitionEffect.ps"; }
		}
	}
}
