namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// Blood transition; its pattern follows RandomSeed.
	/// </summary>
	public class BloodTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.BloodTransitionEffect.ps"; }
		}
	}
}
