namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// Water transition; its pattern follows RandomSeed.
	/// </summary>
	public class WaterTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.WaterTransitionEffect.ps"; }
		}
	}
}
