/*
 * Applies a one-pass colour overlay shader to a texture. SetupShader loads the MonoOverlay effect
 * resource and caches handles to its filter-colour and blend-level variables. DataBinding connects
 * the three dependency properties to a source. Render writes the current property values into
 * those handles, picks a technique index from OverlayMode, and draws into a destination texture.
 * SetupShader must run before Render, because Render writes through the handles it caches.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// MonoOverlayPixelShaderクラス
	/// </summary>
	public class MonoOverlayPixelShader : PixelShaderBase
	{
		/// <summary>
		/// Handle to the shader's g_filterColor vector. SetupShader fills it, and each Render
		/// writes the colour as four doubles.
		/// </summary>
		private CD3D10EffectVectorVar _filtercolor;
		private CD3D10EffectScalarVar _blendlevel;

		/// <summary>
		/// 初期化
		/// </summary>
		public MonoOverlayPixelShader()
		{
		}

		/// <summary>
		/// シェーダロード
		/// </summary>
		protected override void SetupShader()
		{
			// The resource is attached to EffectBody before the variable handles are looked up,
			// because the lookups read from the loaded effect.
			AttachResource("WPFLibCS.PixelShader.MonoOverlay.ps", EffectBody);
			_filtercolor = EffectBody.GetVectorValueVar("g_filterColor");
			_blendlevel = EffectBody.GetScalarValueVar("g_blendlevel");
			base.SetupShader();
		}

		/// <summary>
		/// データ接続
		/// </summary>
		/// <param name="source">接続先</param>
		protected override void DataBinding(object source)
		{
			BasicChildControlBase.DoBind(this, BlendLevelProperty, source);
			BasicChildControlBase.DoBind(this, FilterColorProperty, source);
			BasicChildControlBase.DoBind(this, OverlayModeProperty, source);
			base.DataBinding(source);
		}

		/// <summary>
		/// レンダー
		/// </summary>
		/// <param name="src">描画元テクスチャ</param>
		/// <param name="dest">描画先テクスチャ</param>
		/// <param name="rcSrc">描画元四角形</param>
		/// <param name="poly">座標</param>
		/// <param name="szInter">中間解像度</param>
		/// <param name="cansrcdispose">描画元テクスチャの破棄しても良いか</param>
		/// <param name="szDest">新規に生成する場合の解像度</param>
		/// <returns>描画先テクスチャ</returns>
		protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			// newtex is non-null only while the new texture has not yet been handed to the caller.
			// If anything throws before the return, the finally block disposes it.
			DesignTexture newtex = null;

			try
			{
				SrcTexture.Set(src);

				// Both values come through GetAnimateValue, so the value at render time is sent.
				// The colour goes in R, G, B, A order.
				_blendlevel.Set(BlendLevel);
				_filtercolor.Set(new double[] { FilterColor.Red, FilterColor.Green, FilterColor.Blue, FilterColor.Alpha });

				uint technique;
				// The Japanese and English name of each mode map to the same index: Blend 0,
				// Overlay 1, Screen 2, Mul 3. Any other value falls back to 0, the Blend
				// technique.
				switch (OverlayMode)
				{
					case PixelShaderOverlayMode.ブレンド:
					case PixelShaderOverlayMode.Blend:
						technique = 0;
						break;
					case PixelShaderOverlayMode.オーバーレイ:
					case PixelShaderOverlayMode.Overlay:
						technique = 1;
						break;
					case PixelShaderOverlayMode.スクリーン:
					case PixelShaderOverlayMode.Screen:
						technique = 2;
						break;
					case PixelShaderOverlayMode.乗算:
					case PixelShaderOverlayMode.Mul:
						technique = 3;
						break;
					default:
						technique = 0;
						break;
				}

				newtex = CreateDestTexture(dest, szDest);
				CD3D10Wrapper.DoHLSLRender(Technique, technique, newtex, rcSrc, poly, RenderAlpha);

				// Clearing newtex before returning gives the texture to the caller and keeps the
				// finally block from disposing the result.
				DesignTexture retobj = newtex;
				newtex = null;
				return retobj;
			}
			finally
			{
				if (newtex != null)
					newtex.Dispose();
			}
		}

		#region ブレンド率
		/// <summary>
		/// ブレンド率
		/// </summary>
		public double BlendLevel
		{
			// Returns the animated value rather than the base value. The default is 0.5.
			get { return (double)GetAnimateValue(BlendLevelProperty); }
			set { SetValue(BlendLevelProperty, value); }
		}
		/// <summary>
		/// ブレンド率情報
		/// </summary>
		public static readonly DependencyProperty BlendLevelProperty = DependencyProperty.Register("BlendLevel", typeof(double), typeof(MonoOverlayPixelShader), new PropertyMetadata(0.5d));
		#endregion
		#region カラー
		/// <summary>
		/// カラー
		/// </summary>
		public DesignColor FilterColor
		{
			// The default colour has green at 1.2, above the other components. It is sent to the
			// shader as it stands.
			get { return (DesignColor)GetAnimateValue(FilterColorProperty); }
			set { SetValue(FilterColorProperty, value); }
		}
		/// <summary>
		/// カラー情報
		/// </summary>
		public static readonly DependencyProperty FilterColorProperty = DependencyProperty.Register("FilterColor", typeof(DesignColor), typeof(MonoOverlayPixelShader), new PropertyMetadata(new DesignColor(){Red = 1, Green = 1.2, Blue = 1, Alpha = 1}));
		#endregion
		#region　オーバーレイモード
		/// <summary>
		/// オーバーレイモード
		/// </summary>
		public PixelShaderOverlayMode OverlayMode
		{
			// Read with GetValue, not GetAnimateValue. The default is Blend.
			get { return (PixelShaderOverlayMode)GetValue(OverlayModeProperty); }
			set { SetValue(OverlayModeProperty, value); }
		}
		/// <summary>
		/// オーバーレイモード情報
		/// </summary>
		public static readonly DependencyProperty OverlayModeProperty = DependencyProperty.Register("OverlayMode", typeof(PixelShaderOverlayMode), typeof(MonoOverlayPixelShader), new PropertyMetadata(PixelShaderOverlayMode.Blend));
		#endregion
	}
}
