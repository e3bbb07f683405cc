/*
 * Swirl transition with a single scalar shader parameter, TwistAmount, defaulting to 16.
 * SetupShader loads the embedded SwirlTransitionEffect shader and resolves g_twistamount, then
 * lets TransitionBase resolve the technique and inputs. DataBinding binds TwistAmount before the
 * timing properties, and Render writes it to the shader on every call before drawing.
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
	public class SwirlTransition : TransitionBase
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
				DependencyProperty.Register("TwistAmount", typeof(double), typeof(SwirlTransition),
				new PropertyMetadata((double)16));

		public double TwistAmount
		{
			get { return (double)GetValue(TwistAmountProperty); }
			set { SetValue(TwistAmountProperty, value); }
		}

		//----------------------	
		// 句更 _twistamount
		//----------------------

		CD3D10EffectScalarVar _twistamount;

		public SwirlTransition()
		{
		}

		#region WPFLib3 側から参照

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
					"WPFLibCS.PixelShader.SwirlTransitionEffect.ps",
					EffectBody
				);

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			_twistamount = EffectBody.GetScalarValueVar("g_twistamount");
			// A shader without g_twistamount makes setup fail with a PhotoMovieException naming
			// the variable, so Render never runs with an unresolved handle after a successful
			// setup.
			if (_twistamount == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_twistamount", GetType());

			// 斤葎
			base.SetupShader();
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, TwistAmountProperty, source);

			// The timing bindings follow. The value bound here reaches the shader on the next
			// Render.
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


			// 資源Ｗ
			base.Render(old, implict, dest, poly, alphablend);
		}
#endregion
	}
}
