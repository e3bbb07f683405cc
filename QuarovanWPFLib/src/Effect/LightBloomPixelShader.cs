/*
 * Applies a light-bloom glare to a texture by running two blur passes through the LightBloom
 * effect, with the shader's threshold and modulation taken from Level and Force. Render binds the
 * source and parameters, loads the seven weights from CalcWeight into the Gaussian variable, and
 * picks a path from a scale derived from the source height. On large images it shrinks the source,
 * runs Step1 and Step2 at the smaller size, and draws the result into the destination with
 * ExpandReducePixelShader. Otherwise it runs Step1 into an szInter-sized texture and Step2
 * straight into the destination.
 */
using System;
using System.Linq;
using System.Windows;

using Quarovan.WPFLibCore;

using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// ライトが滲んでいるようなグレアをかける処理を行うシェーダクラスです。
	/// </summary>
	public class LightBloomPixelShader : BlurPixelShader
	{

		/// <summary>
		/// <see cref="Level"/> の依存関係プロパティです。
		/// </summary>
		public static readonly DependencyProperty LevelProperty =
			DependencyProperty.Register("Level", typeof(double), typeof(LightBloomPixelShader),
			new PropertyMetadata(0.80));

		/// <summary>
		/// <see cref="Force"/> の依存関係プロパティです。
		/// </summary>
		public static readonly DependencyProperty ForceProperty =
			DependencyProperty.Register("Force", typeof(double), typeof(LightBloomPixelShader),
			new PropertyMetadata(1.0));

		/// <summary>
		/// Render points this at the source for the whole call, and the outer finally sets it back
		/// to null.
		/// </summary>
		CD3D10EffectResourceVar _basetexture;
		/// <summary>
		/// Level is fed to the shader variable g_threshold, and Force to g_modulate.
		/// </summary>
		CD3D10EffectScalarVar _level;
		CD3D10EffectScalarVar _force;

		/// <summary>
		/// <see cref="LightBloomPixelShader"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		public LightBloomPixelShader()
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
			_level = EffectBody.GetScalarValueVar("g_threshold");
			_force = EffectBody.GetScalarValueVar("g_modulate");
		}

		/// <summary>
		/// バインドのオーバーライドメソッドです。
		/// </summary>
		/// <param name="source">バインドするオブジェクト。</param>
		protected override void DataBinding(object source)
		{
			// Level and Force are bound to the source before the base class binds its own
			// properties.
			Control.BasicChildControlBase.DoBind(this, LevelProperty, source);
			Control.BasicChildControlBase.DoBind(this, ForceProperty, source);

			base.DataBinding(source);
		}

		/// <summary>
		/// ガウス曲線の値を、実数で表現される値の 2 乗した値の逆数によって求めます。
		/// </summary>
		/// <returns>求めた値を格納した配列。</returns>
		protected override double[] CalcWeight()
		{
			// Fills seven weights with 1/n² for n = 1 to 7: 1, 0.25, 0.111…, 0.0625, 0.04,
			// 0.0277…, 0.0204.
			double[] weight = new double[7];
			double i = 1.0;

			for (int j = 0; j < weight.Length; j++)
			{
				weight[j] = 1.0f / (i * i);
				i += 1.0;
			}

			return weight;
		}

		/// <summary>
		/// <paramref name="src"/> が持つ画像をレベルと強度を元に段階的にボカして、
		/// <paramref name="dest"/> が持つ画像に、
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
				// Parameters are set before the null check, so the outer finally still clears
				// _basetexture when src is null and the exception is thrown.
				_basetexture.Set(src);
				_level.Set(Level);
				_force.Set(Force);

				DesignTexture dt2 = null;
				try
				{
					if (src == null)
					{
						throw new Common.PhotoMovie.PhotoMovieException(
							BasicErrorCode.InvalidAplParameter, "src", GetType());
					}

					// drawPoly is normalized, and rc covers the whole texture in unit coordinates;
					// together they read an intermediate texture in full.
					CD3DSquarePoly	drawPoly = new CD3DSquarePoly();
					Rect rc = new Rect(0, 0, 1, 1);

					drawPoly.Normalize();

					Size sz = src.GetSize();
					double[] weight = CalcWeight();
					Gaussian.Set(weight);

					// For example, a source 4200 high with Scale 1 gives 3.0. A height of 2800
					// gives exactly 2.0, which fails the > 2.0 test and takes the full-size path.
					double scale = sz.Height * Scale / 1400.0;

					// For example, a 5600×4200 source with ReduceSize 1400 gives 4.0.
					double reducesize = Math.Max(sz.Height, sz.Width) / ReduceSize;
					// The reduced path runs only when scale exceeds 2, one side exceeds ReduceSize
					// and CheckReduce agrees. Every other case falls through to the full-size path
					// below.
					if (scale > 2.0)
					{
						if (sz.Height > ReduceSize || sz.Width > ReduceSize)
						{
							if (CheckReduce(scale, reducesize, sz))
							{
								ExpandReducePixelShader reduceShader = null;

								// dstData2 is the outermost using block, so it is still alive when
								// reduceShader draws it into dt2 after the inner textures are
								// gone.
								using (var dstData2 = new DesignTexture())
								{
									using (var texture = new DesignTexture())
									{
										using (var dstData = new DesignTexture())
										{
											reduceShader =
												ExpandReducePixelShader.Create();

											// If scale is larger, the longer side becomes
											// ReduceSize and the aspect ratio is kept: 6000×3000
											// with ReduceSize 1000 gives 1000×500. Otherwise both
											// sides are divided by scale/2; in the 5600×4200
											// example, scale 3 is below 4, so the texture is
											// 3733×2800.
											if (scale > reducesize)
											{
												// ReduceSize に指定したサイズ以下にする
												if (sz.Width > sz.Height)
												{
													dstData.CreateFloatingTexture(
														D3DTextureType.DesignTex,
														(int)ReduceSize, (int)(ReduceSize * sz.Height / sz.Width));
												}
												else
												{
													dstData.CreateFloatingTexture(
														D3DTextureType.DesignTex,
														(int)(ReduceSize * sz.Width / sz.Height), (int)ReduceSize);
												}
											}
											else
											{
												// scale / 2 で縮小
												dstData.CreateFloatingTexture(
													D3DTextureType.DesignTex,
													(int)(sz.Width / (scale / 2.0)), (int)(sz.Height / (scale / 2.0))
													);
											}

											Size sz2 = dstData.GetSize();

											reduceShader.RenderReduce(src, dstData, drawPoly, false);

											// src is released only after it has been reduced into
											// dstData.
											if (cansrcdispose)
											{
												src.Release();
											}

											SrcTexture.Set(dstData);

											// The texel steps come from the reduced size: a
											// reduced height of 2800 gives ResY = 1/2800.
											ResX.Set(1.0 / sz2.Width);
											ResY.Set(1.0 / sz2.Height);

											// Scale is recomputed from the reduced height so that
											// the blur radius matches the smaller texture.
											scale = sz2.Height * Scale / 1400.0;

											ShaderScale.Set(scale * ScaleVert);

											texture.CreateFloatingTexture(
												D3DTextureType.DesignTex, (int)sz2.Width, (int)sz2.Height);

											CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step1,
												texture, rcSrc, drawPoly, false);

											SrcTexture.Set(texture);
										}

										// Step2 reads the Step1 output and writes it at szInter,
										// still using the scale of the reduced texture.
										dstData2.CreateFloatingTexture(
												D3DTextureType.DesignTex,
												(int)szInter.Width, (int)szInter.Height);

										ShaderScale.Set(scale * ScaleVert);

										CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step2,
											dstData2, rc, drawPoly, false);
									}

									dt2 = CreateDestTexture(dest, szDest);

									reduceShader.Render(dstData2, dt2, szDest, poly, RenderAlpha);
									// dt2 is cleared before returning so that the finally block
									// does not dispose the texture handed to the caller.
									DesignTexture ret = dt2;
									dt2 = null;

									return ret;
								}
							}
						}
					}
					using (var texture = new DesignTexture())
					{
						SrcTexture.Set(src);

						// On the full-size path, Step1 samples src with texel steps taken from the
						// source size and writes into an szInter-sized texture.
						ResX.Set(1.0 / sz.Width);
						ResY.Set(1.0 / sz.Height);

						ShaderScale.Set(scale * ScaleVert);

						texture.CreateFloatingTexture(
							D3DTextureType.DesignTex, (int)szInter.Width, (int)szInter.Height);
						CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step1,
							texture, rcSrc, drawPoly, false);

						SrcTexture.Set(texture);

						ResX.Set(1.0 / szInter.Width);
						ResY.Set(1.0 / szInter.Height);

						// Before Step2, both the texel steps and the scale are switched to the
						// szInter texture that Step1 produced.
						scale = szInter.Height * Scale / 1400.0;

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
					// dt2 is still set here only if something failed after it was created. It is
					// disposed so that a half-made result is not leaked.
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
				// SetupShader in the base class presumably loads the effect through this resource
				// name.
				return "WPFLibCS.PixelShader.LightBloom.ps";
			}
		}

		/// <summary>
		/// 明るさを取得または設定します。
		/// </summary>
		public double Level
		{
			get
			{
				// Returns the animated value of Level; the default is 0.80.
				return (double)GetAnimateValue(LevelProperty);
			}
			set
			{
				SetValue(LevelProperty, value);
			}
		}

		/// <summary>
		/// 強度を取得または設定します。
		/// </summary>
		public double Force
		{
			get
			{
				// Returns the animated value of Force; the default is 1.0.
				return (double)GetAnimateValue(ForceProperty);
			}
			set
			{
				SetValue(ForceProperty, value);
			}
		}
	}
}
