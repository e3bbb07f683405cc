using System.Windows;

using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// Transition whose pattern is drawn from RandomSeed (Blood, CloudReveal, Crumble, Disolve,
	/// DropFade, RadialWiggle, RandomCircleReveal, RotateCrumble, Water). The derived class names
	/// its shader through ShaderName.
	/// </summary>
	public abstract class RandomSeedTransitionBase : TransitionBase
	{
		/// <summary>
		/// DependencyProperty as the backing store for RandomSeed.
		/// </summary>
		public static readonly DependencyProperty RandomSeedProperty =
				DependencyProperty.Register("RandomSeed", typeof(double), typeof(RandomSeedTransitionBase),
				new PropertyMetadata((double)0));

		/// <summary>
		/// Seed sent to g_randomseed; the same seed gives the same pattern.
		/// </summary>
		public double RandomSeed
		{
			get { return (double)GetValue(RandomSeedProperty); }
			set { SetValue(RandomSeedProperty, value); }
		}

		CD3D10EffectScalarVar _randomseed;

		#region WPFLib3 側から参照

		protected override void SetupShader()
		{
			AttachResource(ShaderName, EffectBody);

			_randomseed = EffectBody.GetScalarValueVar("g_randomseed");
			// Required shader variable; setup fails if absent.
			if (_randomseed == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_randomseed", GetType());

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{
			BasicChildControlBase.DoBind(this, RandomSeedProperty, source);

			base.DataBinding(source);
		}
		#endregion

		#region 描画
		protected override void Render(
				DesignTexture old,
				DesignTexture implict,
				DesignTexture dest,
				CD3DSquarePoly poly,
				bool alphablend
			)
		{
			_randomseed.Set(RandomSeed);

			base.Render(old, implict, dest, poly, alphablend);
		}
		#endregion
	}
}
