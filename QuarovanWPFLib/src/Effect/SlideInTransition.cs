/*
 * Slide-in transition with one vector parameter, SlideAmount, a Point dependency property
 * defaulting to (1, 0). SetupShader loads the embedded shader and resolves g_slideamount before
 * the base lookups. Render sends SlideAmount as a two-element double array {X, Y}, so the default
 * arrives as {1, 0}, and then the base binds inputs and progress and draws. DataBinding binds
 * SlideAmount ahead of the timing properties.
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
	public class SlideInTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		//----------------------
		// 援兵継観 SlideAmount
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for SlideAmount.
		/// </summary>
		public static readonly DependencyProperty SlideAmountProperty =
				DependencyProperty.Register("SlideAmount", typeof(Point), typeof(SlideInTransition),
				new PropertyMetadata(new Point(1, 0)));

		/// <summary>
		/// SlideAmount
		/// </summary>
		public Point SlideAmount
		{
			// The stored Point is unboxed on each read, and Render reads it twice, once for X and
			// once for Y.
			get { return (Point)GetValue(SlideAmountProperty); }
			set { SetValue(SlideAmountProperty, value); }
		}


		//----------------------	
		// 句更 _slideamount
		//----------------------

		CD3D10EffectVectorVar _slideamount;

		public SlideInTransition()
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
					"WPFLibCS.PixelShader.SlideInTransitionEffect.ps",
					EffectBody
				);

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			_slideamount = EffectBody.GetVectorValueVar("g_slideamount");
			// A vector handle is requested here rather than a scalar one. If the shader has no
			// g_slideamount, setup throws a PhotoMovieException naming it.
			if (_slideamount == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_slideamount", GetType());

			// 斤葎
			base.SetupShader();
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, SlideAmountProperty, source);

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
			_slideamount.Set(new double[2] { SlideAmount.X, SlideAmount.Y });


			// 資源Ｗ
			base.Render(old, implict, dest, poly, alphablend);
		}
#endregion
	}
}
