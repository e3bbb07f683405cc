namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// Disolve transition; its pattern follows RandomSeed.
	/// </summary>
	public class DisolveTransition : RandomSeedTransitionBase
	{
		protected override string ShaderName
		{
			get { return "WPFLibCS.PixelShader.DisolveTransitionEffect.ps"; }
		}
	}
}
