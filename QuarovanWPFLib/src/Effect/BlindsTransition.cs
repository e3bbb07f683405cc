/*
 * Blinds transition whose shader takes one extra scalar, Slice, a double dependency property
 * defaulting to 5. SetupShader loads the embedded shader into EffectBody and resolves g_slice
 * before the base lookups. DataBinding binds Slice ahead of the timing properties, and Render
 * writes Slice to the shader before TransitionBase binds the inputs and draws.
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
	public class BlindsTransition : TransitionBase
	{
		//-----------------------------------------
		// 些 娠殻猟周
		//-----------------------------------------

		//----------------------
		// 援兵継観 Slice
		//----------------------

		/// <summary>
		/// DependencyProperty as the backing store for Slice.
		/// </summary>
		public static readonly DependencyProperty SliceProperty =
				DependencyProperty.Register("Slice", typeof(double), typeof(BlindsTransition),
				new PropertyMetadata((double)5));

		public double Slice
		{
			get { return (double)GetValue(SliceProperty); }
			set { SetValue(SliceProperty, value); }
		}

		//----------------------	
		// 句更 _slice
		//----------------------

		CD3D10EffectScalarVar _slice;


		public BlindsTransition()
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
					"WPFLibCS.PixelShader.BlindsTransitionEffect.ps",
					EffectBody
				);

			//----------
			//
			// S0 G竃床術嗤定
			//
			//----------

			_slice = EffectBody.GetScalarValueVar("g_slice");
			// A missing g_slice stops setup with a PhotoMovieException naming the variable, so
			// once setup has succeeded Render can use _slice without a null check.
			if (_slice == null)
				throw new PhotoMovieException(BasicErrorCode.Texture_Login, "SetupShader()/g_slice", GetType());

			// 斤葎
			base.SetupShader();
		}

		// 俊窃涙峙
		protected override void DataBinding(object source)
		{
			//	俊窃序參涙
			BasicChildControlBase.DoBind(this, SliceProperty, source);

			// The base call then binds BeginTime and Duration after Slice.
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
			_slice.Set(Slice);

			// 資源Ｗ
			base.Render(old, implict, dest, poly, alphablend);
		}
#endregion
	}
}
