/*
 * Swirl-style transition with two shader parameters, TwistAmount and Frequency, both double
 * dependency properties defaulting to 4. SetupShader loads its embedded pixel-shader resource into
 * the inherited EffectBody and resolves g_twistAmount and g_frequency. Only after that does it let
 * TransitionBase resolve the technique, the two texture inputs and progress. DataBinding binds
 * both properties before the base timing bindings, and Render copies their current values into the
 * shader on each call before the base draw.
 */
using System.Windows;

using System.Xml.Schema;
using System.Xml.Serialization;

using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	public class BandedSwirlTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		//----------------------
		// 援兵継観 TwistAmount
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for TwistAmount.
		/// </summary>
		public static readonly DependencyProperty TwistAmountProperty =
				DependencyProperty.Register("TwistAmount", typeof(double), typeof(BandedSwirlTransition),
				new PropertyMetadata((double)4));

		public double TwistAmount
		{
			get { return (double)GetValue(TwistAmountProperty); }
			set { SetValue(TwistAmountProperty, value); }
		}

		//----------------------
		// 援兵継観 Frequency
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for Frequency.
		/// </summary>
		public static readonly DependencyProperty FrequencyProperty =
				DependencyProperty.Register("Frequency", typeof(double), typeof(BandedSwirlTransition),
				new PropertyMetadata((double)4));

		public double Frequency
		{
			get { return (double)GetValue(FrequencyProperty); }
			set { SetValue(FrequencyProperty, value); }
		}

		//----------------------	
		// 句更 _twistamount
		//----------------------

		CD3D10EffectScalarVar _twistamount;

		//----------------------	
		// 句更 _frequency
		//----------------------

		CD3D10EffectScalarVar _frequency;

		public BandedSwirlTransition()
		{
		}

		# region WPFLib3 側から呼ばれる

		// 軸粁竃Ｗ侭
		protected override void SetupShader()
		{
			// 軸粁竃Ｗ肇　弊墾乣豚床鯱二加

			//----------
			//
			// 弊墾乣豚床鯱
			//
			//----------

			AttachResource(
					"WPFLibCS.PixelShader.BandedSwirlTransitionEffect.ps",
					EffectBody
				);

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			_twistamount = EffectBody.GetScalarValueVar("g_twistAmount");
			// If the shader has no such variable, setup fails with a PhotoMovieException that
			// names it, rather than leaving a null handle for Render to hit.
			if (_twistamount == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_twistAmount", GetType());

			// The lookup uses the exact string: the twist variable here is spelled g_twistAmount,
			// while the swirl and swirl-grid shaders are asked for g_twistamount.
			_frequency = EffectBody.GetScalarValueVar("g_frequency");
			if (_frequency == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_frequency", GetType());

			// 斤葎
			base.SetupShader();
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, TwistAmountProperty, source);
			BasicChildControlBase.DoBind(this, FrequencyProperty, source);

			base.DataBinding(source);
		}
		#endregion

		# region 亟資源Ｗ
		// 茅幹弊墾
		protected override void Render(
				DesignTexture old,
				DesignTexture implict,
				DesignTexture dest,
				CD3DSquarePoly poly,
				bool alphablend
			)
		{
			// G竃床術弦強
			_twistamount.Set(TwistAmount);
			// Both handles are assigned only in SetupShader, so Render relies on setup having run.
			// Values are pushed on every call, so a property change takes effect on the next draw.
			_frequency.Set(Frequency);


			// 資源Ｗ
			base.Render(old, implict, dest, poly, alphablend);
						
		}

#endregion
	}
}
