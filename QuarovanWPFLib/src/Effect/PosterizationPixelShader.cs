/*
 * Posterizes an image in three technique passes over a Direct3D 10 effect from Posterization.ps.
 * Pass 0 smooths the source repeatedly into temporary textures. Pass 1 writes the smoothed result
 * into a floating render target the size of the source. Pass 2 draws the final image from that
 * smoothed texture, with the original source bound as g_basetexture. Level and the three edge
 * settings are plain scalars, while res_x and res_y carry the size of one source texel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using Microsoft.Practices.Prism.Interactivity;

using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// ポスタリゼーション効果を提供するピクセルシェーダー
	/// </summary>
	public class PosterizationPixelShader : PixelShaderBase
	{
		/// <summary>
		/// With AverageCount 1 no pass-0 iterations run, so smoothing is pass 1 alone. Each extra
		/// count adds one pass-0 render.
		/// </summary>
		public static readonly DependencyProperty AverageCountProperty =
			DependencyProperty.Register("AverageCount",
			typeof(Int32), typeof(PosterizationPixelShader),
			new PropertyMetadata(1));
		public static readonly DependencyProperty LevelProperty =
			DependencyProperty.Register("Level",
			typeof(Int32), typeof(PosterizationPixelShader),
			new PropertyMetadata(8));
		public static readonly DependencyProperty EdgeAmountProperty =
			DependencyProperty.Register("EdgeAmount",
			typeof(Double), typeof(PosterizationPixelShader),
			new PropertyMetadata(8.0));
		public static readonly DependencyProperty EdgeWidthProperty =
			DependencyProperty.Register("EdgeWidth",
			typeof(Double), typeof(PosterizationPixelShader),
			new PropertyMetadata(1.0));
		public static readonly DependencyProperty EdgeForceProperty =
			DependencyProperty.Register("EdgeForce",
			typeof(Double), typeof(PosterizationPixelShader),
			new PropertyMetadata(0.4));

		/// <summary>
		/// 平滑化の回数を取得/設定します。
		/// </summary>
		public Int32 AverageCount
		{
			// Unlike the other properties here, AverageCount is read with GetValue rather than
			// GetAnimateValue.
			get { return (Int32)GetValue(AverageCountProperty); }
			set { SetValue(AverageCountProperty, value); }
		}
		public Int32 Level
		{
			get { return (Int32)GetAnimateValue(LevelProperty); }
			set { SetValue(LevelProperty, value); }
		}
		public Double EdgeAmount
		{
			get { return (Double)GetAnimateValue(EdgeAmountProperty); }
			set { SetValue(EdgeAmountProperty, value); }
		}
		public Double EdgeWidth
		{
			get { return (Double)GetAnimateValue(EdgeWidthProperty); }
			set { SetValue(EdgeWidthProperty, value); }
		}
		public Double EdgeForce
		{
			get { return (Double)GetAnimateValue(EdgeForceProperty); }
			set { SetValue(EdgeForceProperty, value); }
		}

		public override Boolean IsNeedOriginalSize
		{
			get { return true; }
		}


		CD3D10EffectScalarVar _res_x;
		CD3D10EffectScalarVar _res_y;
		CD3D10EffectScalarVar _level;
		/// <summary>
		/// This handle holds the unsmoothed source during pass 2 and is reset to null afterwards,
		/// whether or not the draw succeeded.
		/// </summary>
		CD3D10EffectResourceVar _basetexture;
		CD3D10EffectScalarVar _edgeamount;
		CD3D10EffectScalarVar _edgewidth;
		CD3D10EffectScalarVar _edgeforce;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PosterizationPixelShader()
		{
		}

		/// <summary>
		/// カスタムピクセルシェーダーを作成します。
		/// </summary>
		protected override void SetupShader()
		{
			EffectBase.AttachResource("WPFLibCS.PixelShader.Posterization.ps", EffectBody);

			_res_x = EffectBody.GetScalarValueVar("res_x");
			_res_y = EffectBody.GetScalarValueVar("res_y");
			_level = EffectBody.GetScalarValueVar("g_level");
			_basetexture = EffectBody.GetResourceVar("g_basetexture");
			_edgeamount = EffectBody.GetScalarValueVar("g_amount");
			_edgewidth = EffectBody.GetScalarValueVar("g_width");
			_edgeforce = EffectBody.GetScalarValueVar("g_edgeforce");

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{

			DoBind(this, AverageCountProperty, source);
			DoBind(this, LevelProperty, source);
			DoBind(this, EdgeAmountProperty, source);
			DoBind(this, EdgeWidthProperty, source);
			DoBind(this, EdgeForceProperty, source);

			base.DataBinding(source);
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest,Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture dt = null;
			DesignTexture dt2 = null;

			try
			{
				Size szSrc = src.GetSize();
				// The intermediate passes draw over the full unit rectangle with a normalized
				// quad. Only the final pass uses rcSrc and poly.
				CD3DSquarePoly p = new CD3DSquarePoly();
				Rect rc = new Rect(0, 0, 1, 1);
				p.Normalize();

				// 平均化用とエッジ作成用のバッファを確保
				DesignTexture dtavg = new DesignTexture();
				DesignTexture buf = new DesignTexture();

				_level.Set(Level);
				// These values are the texel size. For a 640x480 source, res_x is 1/640 =
				// 0.0015625 and res_y is 1/480, about 0.00208.
				_res_x.Set(1.0 / szSrc.Width);
				_res_y.Set(1.0 / szSrc.Height);
				_edgeamount.Set(EdgeAmount);
				_edgewidth.Set(EdgeWidth);
				_edgeforce.Set(EdgeForce);

				try
				{
					try
					{
						dtavg.CreateFloatingTexture(D3DTextureType.RenderTarget, (Int32)szSrc.Width, (Int32)szSrc.Height);

						// 平滑化シェーダーで画像を平滑化
						SrcTexture.Set(src);

						// Example: AverageCount 3 renders pass 0 twice, and each time buf feeds
						// the previous output back in as the source.
						for (Int32 i = 1; i < AverageCount; i++)
						{
							DesignTexture dtxx = new DesignTexture();
							try
							{
								dtxx.CreateFloatingTexture(D3DTextureType.RenderTarget, (Int32)szSrc.Width, (Int32)szSrc.Height);
								CD3D10Wrapper.DoHLSLRender(this.Technique, (UInt32)0, dtxx, rc, p, false);

								// 画像を渡し直して平滑化をかけ続ける
								buf.Attach(dtxx.TextureType, dtxx.Texture);
								SrcTexture.Set(buf);
							}
							finally
							{
								dtxx.Dispose();
							}
						}

						// 平滑化結果をdtavgへ出力
						CD3D10Wrapper.DoHLSLRender(this.Technique, (UInt32)1, dtavg, rc, p, false);
					}
					finally
					{
						buf.Dispose();
					}

					// 平滑化結果をSrcTextureに割り当てる
					SrcTexture.Set(dtavg);

					// 下地にの画像を割り当てる
					_basetexture.Set(src);

					// レンダリング先用のテクスチャを作成し描画を実行
					dt2 = CreateDestTexture(dest, szDest);

					// Pass 2 is the only pass that uses rcSrc, poly and RenderAlpha, and it writes
					// into the texture returned to the caller.
					CD3D10Wrapper.DoHLSLRender(this.Technique, 2, dt2, rcSrc, poly, RenderAlpha);

					// dt2 moves to dt and is cleared, so the outer finally disposes the
					// destination only if something failed before this point.
					dt = dt2;
					dt2 = null;
				}
				finally
				{
					// 下地に割り当てた画像を解除
					_basetexture.Set(null);

					// dtavg is disposed here whether pass 2 succeeded or threw.
					dtavg.Dispose();
				}

				return dt;
			}
			finally
			{
				if (dt2 != null)
				{
					dt2.Dispose();
				}
			}
		}

	}
}
