/*
 * Produces a soft-focus look: a two-pass blur from the SoftFocus effect, combined with the source
 * through g_basetexture and weighted by BlendLevel. Render decides whether to shrink the image by
 * comparing a scale, derived from the source height, against the intermediate size szInter. On the
 * reduced path it copies the rcSrc region into an szInter texture, shrinks it, runs Step1 at the
 * small size, and writes Step2 straight into the destination. Otherwise Step1 writes at szInter
 * and Step2 writes into the destination.
 */
using System;
using System.Linq;
using System.Windows;

using Quarovan.WPFLibCore;

using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// ソフトフォーカス処理を行うシェーダクラスです。
	/// </summary>
	public class SoftFocusPixelShader : BlurPixelShader
	{
		/// <summary>
		/// <see cref="BlendLevel"/> の依存関係プロパティです。
		/// </summary>
		public static readonly DependencyProperty BlendLevelProperty =
			DependencyProperty.Register("BlendLevel", typeof(double), typeof(SoftFocusPixelShader),
			new PropertyMetadata(1.0));

		/// <summary>
		/// Render points _basetexture at the source for the whole call and clears it in the outer
		/// finally. _blendlevel carries BlendLevel to g_blendlevel.
		/// </summary>
		CD3D10EffectResourceVar _basetexture;
		CD3D10EffectScalarVar _blendlevel;

		/// <summary>
		/// <see cref="SoftFocusPixelShader"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		public SoftFocusPixelShader()
		{
		}

		/// <summary>
		/// シェーダ初期化時のオーバーライド メソッドです。
		/// </summary>
		protected override void SetupShader()
		{
			// Base setup runs before the lookups below, which read their variables from
			// EffectBody.
			base.SetupShader();

			_basetexture = EffectBody.GetResourceVar("g_basetexture");
			_blendlevel = EffectBody.GetScalarValueVar("g_blendlevel");
		}

		/// <summary>
		/// バインドのオーバーライドメソッドです。
		/// </summary>
		/// <param name="source">バインドするオブジェクト。</param>
		protected override void DataBinding(object source)
		{
			Control.BasicChildControlBase.DoBind(this, BlendLevelProperty, source);

			base.DataBinding(source);
		}

		/// <summary>
		/// <paramref name="src"/> が持つ画像を明るさの値に応じて変更し、
		/// 段階的にボカして、<paramref name="dest"/> が持つ画像に、
		/// 画像の横の長さと同じ長さか、画像の縦の長さと同じ長さ、
		/// のうち、長いほうと同じ大きさを持つ <see cref="DesignTexture"/> で
		/// 縮小して適用後、拡大して元の大きさに戻す縮小拡大処理を行うか行わないかで
		/// ガウス曲線の値を変更してシェーダ処理を行います。
		/// </summary>
		/// <param name="src">処理の対象となるテクスチャです。</param>
		/// <param name="dest">処理の対象となるテクスチャを格納するテクスチャです。</param>
		/// <param name="rcSrc">テクスチャのソースを格納する矩形です。</param>
		/// <param name="poly">テクスチャのソースを格納するポリゴンです。</param>
		/// <param name="szInter">処理の途中で使われるサイズです。</param>
		/// <param name="cansrcdispose">テクスチャの解放を許可するかどうかです。</param>
		/// <param name="szDest">
		/// <paramref name="dest"/> が指す <see cref="DesignTexture"/> が、
		/// <see langword="null"/> の場合に、生成する <see cref="DesignTexture"/> のサイズです。
		/// </param>
		/// <returns>処理済みの <see cref="DesignTexture"/> を返します。</returns>
		protected override DesignTexture Render(DesignTexture src,
			DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			try
			{
				_basetexture.Set(src);
				_blendlevel.Set(BlendLevel);

				DesignTexture dt2 = null;
				try
				{
					// The parameters are set before this check, so when src is null the outer
					// finally still clears _basetexture.
					if (src == null)
					{
						throw new Common.PhotoMovie.PhotoMovieException(
							BasicErrorCode.InvalidAplParameter, "src", GetType());
					}

					CD3DSquarePoly	drawPoly = new CD3DSquarePoly();
					Rect rc = new Rect(0, 0, 1, 1);

					drawPoly.Normalize();

					Size sz = src.GetSize();
					double[] weight = CalcWeight();
					Gaussian.Set(weight);

					// Unlike light bloom, ScaleVert is already folded in here. For example, height
					// 4200, Scale 1 and ScaleVert 1 give 3.0.
					double scale = sz.Height * Scale * ScaleVert / 1400.0;

					// The reduction test uses szInter, not the source size. With szInter 3000×2000
					// and ReduceSize 1000, reducesize is 3.
					double reducesize = Math.Max(szInter.Width, szInter.Height) / ReduceSize;
					if (scale > 2.0)
					{
						if (szInter.Width > ReduceSize || szInter.Height > ReduceSize)
						{
							if (CheckReduce(scale, reducesize, szInter))
							{
								using (var dstData = new DesignTexture())
								{
									using (var texture = new DesignTexture())
									{
										ExpandReducePixelShader reduceShader =
											ExpandReducePixelShader.Create();
										// In the example, scale 4 exceeds 3, so the texture
										// becomes 1000×666. Scale 2.4 would instead divide by 1.2,
										// giving 2500×1666.
										if (scale > reducesize)
										{
											// ReduceSize に指定したサイズ以下にする
											if (szInter.Width > szInter.Height)
											{
												dstData.CreateFloatingTexture(
													D3DTextureType.DesignTex,
													(int)ReduceSize, (int)(ReduceSize * szInter.Height / szInter.Width));
											}
											else
											{
												dstData.CreateFloatingTexture(
													D3DTextureType.DesignTex,
													(int)(ReduceSize * szInter.Width / szInter.Height), (int)ReduceSize);
											}
										}
										else
										{
											// scale / 2 で縮小
											dstData.CreateFloatingTexture(
												D3DTextureType.DesignTex,
												(int)(szInter.Width / (scale / 2.0)), (int)(szInter.Height / (scale / 2.0))
												);
										}
										Size sz2 = dstData.GetSize();
										TextureBltPixelShader blt = TextureBltPixelShader.Create();

										texture.CreateFloatingTexture(
											D3DTextureType.DesignTex,
											(int)szInter.Width, (int)szInter.Height);
										// Only the rcSrc region of src is copied, at szInter, so
										// later passes on this path use the unit rectangle.
										blt.TextureCopy(src, texture, rcSrc, drawPoly);

										reduceShader.RenderReduce(texture, dstData, drawPoly, false);
										// src is released only after it has been copied and
										// reduced.
										if (cansrcdispose)
										{
											src.Release();
										}

										SrcTexture.Set(dstData);

										ResX.Set(1.0 / sz2.Width);
										ResY.Set(1.0 / sz2.Height);

										// Dividing by rcSrc.Height adjusts for a cropped source.
										// For example, a reduced height of 700, Scale 1 and an
										// rcSrc height of 0.5 give 1.0.
										scale = sz2.Height * Scale / 1400.0 / rcSrc.Height;

										ShaderScale.Set(scale * ScaleVert);

										// The intermediate texture is recreated at the reduced
										// size to receive Step1.
										texture.CreateFloatingTexture(
											D3DTextureType.DesignTex,
											(int)sz2.Width, (int)sz2.Height);

										CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step1,
											texture, rc, drawPoly, false);

										SrcTexture.Set(texture);
										ShaderScale.Set(scale * ScaleVert);

										// In the reduced path the final pass draws with the unit
										// rectangle, poly and RenderAlpha, as the full-size path does.
										dt2 = CreateDestTexture(dest, szDest);

										CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step2,
											dt2, rc, poly, RenderAlpha);
									}

									DesignTexture ret = dt2;
									// dt2 is cleared before returning so that the finally block
									// does not dispose the texture handed to the caller.
									dt2 = null;

									return ret;
								}
							}
						}
					}
					using (var texture = new DesignTexture())
					{
						SrcTexture.Set(src);

						ResX.Set(1.0 / sz.Width);
						ResY.Set(1.0 / sz.Height);

						// scale already includes ScaleVert here, so it is set without multiplying
						// again.
						ShaderScale.Set(scale);

						texture.CreateFloatingTexture(
							D3DTextureType.DesignTex, (int)szInter.Width, (int)szInter.Height);
						CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step1,
							texture, rcSrc, drawPoly, false);

						SrcTexture.Set(texture);

						ResX.Set(1.0 / szInter.Width);
						ResY.Set(1.0 / szInter.Height);

						// Step2's scale is recomputed from szInter without ScaleVert, which is
						// then applied once on the next line.
						scale = szInter.Height * Scale / 1400.0 / rcSrc.Height;

						ShaderScale.Set(scale * ScaleVert);
						dt2 = CreateDestTexture(dest, szDest);

						CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step2,
							dt2, rc, poly, RenderAlpha);
					}

					DesignTexture ret1 = dt2;
					dt2 = null;

					return ret1;
				}
				finally
				{
					// dt2 is disposed only when something failed after it was created.
					if (dt2 != null)
					{
						dt2.Dispose();
					}
				}
			}
			finally
			{
				_basetexture.Set(null);
			}
		}

		/// <summary>
		/// シェーダ名を取得します。
		/// </summary>
		protected override string ShaderName
		{
			get
			{
				return "WPFLibCS.PixelShader.SoftFocus.ps";
			}
		}

		/// <summary>
		/// 明るさの値を取得または設定します。
		/// </summary>
		public double BlendLevel
		{
			get
			{
				// Returns the animated BlendLevel; the default is 1.0.
				return (double)GetAnimateValue(BlendLevelProperty);
			}
			set
			{
				SetValue(BlendLevelProperty, value);
			}
		}
	}
}
