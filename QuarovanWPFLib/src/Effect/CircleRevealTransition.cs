/*
 * Circle reveal transition with one extra scalar, FuzzyAmount, a double dependency property
 * defaulting to 1. SetupShader loads the embedded shader and resolves g_fuzzyAmount before
 * TransitionBase resolves the shared technique and inputs. Render pushes FuzzyAmount on each call
 * before the base draw, and DataBinding binds it ahead of the timing properties.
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
	public class CircleRevealTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		//----------------------
		// 援兵継観 FuzzyAmount
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for FuzzyAmount
		/// </summary>
		public static readonly DependencyProperty FuzzyAmountProperty =
				DependencyProperty.Register("FuzzyAmount", typeof(double), typeof(CircleRevealTransition),
				new PropertyMetadata((double)1));

		public double FuzzyAmount
		{
			get { return (double)GetValue(FuzzyAmountProperty); }
			set { SetValue(FuzzyAmountProperty, value); }
		}

		//----------------------	
		// 句更 _fuzzyamount
		//----------------------

		CD3D10EffectScalarVar _fuzzyamount;

		public CircleRevealTransition()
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
					"WPFLibCS.PixelShader.CircleRevealTransitionEffect.ps",
					EffectBody
				);

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			_fuzzyamount = EffectBody.GetScalarValueVar("g_fuzzyAmount");
			// The name here is mixed-case, g_fuzzyAmount, while the line-reveal shader is asked
			// for g_fuzzyamount, so each string follows its own shader's spelling. A failed lookup
			// throws instead of leaving the handle null.
			if (_fuzzyamount == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_fuzzyAmount", GetType());

			// 斤葎
			base.SetupShader();
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, FuzzyAmountProperty, source);

			// The base bindings for BeginTime and Duration follow.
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
			_fuzzyamount.Set(FuzzyAmount);

			// 資源Ｗ
			base.Render(old, implict, dest, poly, alphablend);
		}
#endregion
	}
}
