/*
 * Renders a tilt-shift effect: the image is blurred outside a focus band or ellipse, and
 * saturation and blur strength are set as shader uniforms. SetupShader loads the shader named by
 * the overridable ShaderName and caches fourteen uniform handles. Render fills the handles from
 * the dependency properties and picks a blur and follow-up technique pair from FocusType and
 * BlurType. It then takes one of two paths. When the blur ratio at the intermediate size exceeds 2
 * and a side exceeds 1024, it blurs a chain of textures, each a quarter the size per side of the
 * last, and folds each level's result into an accumulated texture. Otherwise it runs one blur pass
 * at the intermediate size and one pass into the destination.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control;

namespace Quarovan.WPFLib.Effect
{
	public class TiltShiftPixelShader : PixelShaderBase
	{
		private CD3D10EffectScalarVar _res_x;
		private CD3D10EffectScalarVar _res_y;
		private CD3D10EffectScalarVar _scale;
		private CD3D10EffectScalarVar _centerposition;
		private CD3D10EffectScalarVar _focusarea;
		private CD3D10EffectScalarVar _gradarea;
		private CD3D10EffectScalarVar _cos;
		private CD3D10EffectScalarVar _sin;
		private CD3D10EffectScalarVar _saturation;
		private CD3D10EffectScalarVar _horzposition;
		private CD3D10EffectScalarVar _circleratio;
		private CD3D10EffectScalarVar _clipsize;
		private CD3D10EffectScalarVar _minscale;
		private CD3D10EffectScalarVar _maxscale;

		/// <summary>
		/// ReduceMinimam is the smallest quarter-size side that still allows another level.
		/// ReduceSize is the side length above which the multi-level path is used and another level
		/// may follow.
		/// </summary>
		protected static readonly double ReduceMinimam = 4;
		protected static readonly double ReduceSize = 1024;

		public TiltShiftPixelShader()
		{
		}

		protected override void SetupShader()
		{
			// The uniform handles below are looked up by these names in whatever shader ShaderName
			// returns.
			AttachResource(ShaderName, EffectBody);
			
			_res_x = EffectBody.GetScalarValueVar("res_x");
			_res_y = EffectBody.GetScalarValueVar("res_y");

			_scale = EffectBody.GetScalarValueVar("g_Factor");
			_centerposition = EffectBody.GetScalarValueVar("g_CenterPosition");
			_focusarea = EffectBody.GetScalarValueVar("g_FocusArea");
			_gradarea = EffectBody.GetScalarValueVar("g_GradArea");
			_cos = EffectBody.GetScalarValueVar("g_cos");
			_sin = EffectBody.GetScalarValueVar("g_sin");
			_saturation = EffectBody.GetScalarValueVar("g_Saturation");
			_horzposition = EffectBody.GetScalarValueVar("g_HorzPosition");
			_circleratio = EffectBody.GetScalarValueVar("g_CircleRatio");
			_clipsize = EffectBody.GetScalarValueVar("g_ClipSize");
			_minscale = EffectBody.GetScalarValueVar("g_minscale");
			_maxscale = EffectBody.GetScalarValueVar("g_maxscale");

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{
			BasicChildControlBase.DoBind(this, ScaleProperty, source);
			BasicChildControlBase.DoBind(this, CenterPositionProperty, source);
			BasicChildControlBase.DoBind(this, FocusAreaProperty, source);
			BasicChildControlBase.DoBind(this, GradAreaProperty, source);
			BasicChildControlBase.DoBind(this, DegreeProperty, source);
			BasicChildControlBase.DoBind(this, SaturationProperty, source);
			BasicChildControlBase.DoBind(this, HorzPositionProperty, source);
			BasicChildControlBase.DoBind(this, FocusTypeProperty, source);
			BasicChildControlBase.DoBind(this, BlurTypeProperty, source);
			BasicChildControlBase.DoBind(this, CircleRatioProperty, source);
			BasicChildControlBase.DoBind(this, ClipSizeProperty, source);

			base.DataBinding(source);
		}

		/// <summary>
		/// Virtual, so a subclass can name a different shader resource. SetupShader reads this
		/// value before caching the handles.
		/// </summary>
		protected virtual string ShaderName
		{
			get { return "WPFLibCS.PixelShader.TiltShift.ps"; }
		}

		/// <summary>
		/// True when a further quarter-size level would have both sides above ReduceMinimam. For
		/// example, 1600×1200 gives 400 and 300, so the result is true. 20×12 gives 5 and 3, so the
		/// result is false.
		/// </summary>
		private bool CheckReduce(Size sz)
		{
			if ((sz.Width / 4) > ReduceMinimam && (sz.Height / 4) > ReduceMinimam)
				return true;

			return false;
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture newdest = null;

			try
			{
				if (src == null)
					throw new PhotoMovieException(BasicErrorCode.定義外, "src", this.GetType());
				if (poly == null)
					throw new PhotoMovieException(BasicErrorCode.定義外, "poly", this.GetType());

				// Texel sizes are first set for the source. Both paths below overwrite them with
				// the size actually blurred.
				Size szSrc = src.GetSize();
				_res_x.Set(1.0 / szSrc.Width);
				_res_y.Set(1.0 / szSrc.Height);

				_saturation.Set(Saturation);
				_clipsize.Set(ClipSize);
				// Both bounds start at -1. The multi-level path sets 0 and 2 for the first level
				// and a minimum of 0.45 for deeper levels, and it sends -1 as the maximum on the
				// last level.
				_minscale.Set(-1);
				_maxscale.Set(-1);

				// Scales Scale by the image height relative to 1400 pixels. A 1400-pixel-high
				// source with the default Scale 2 gives 2. The ratio is recomputed later for each
				// texture actually blurred.
				double bratio = szSrc.Height * Scale / 1400;
				_scale.Set(bratio);

				// Degree is multiplied by π, so 0.5 gives cos 0 and sin 1, and 1 gives cos −1.
				_cos.Set(Math.Cos(Degree * Math.PI));
				_sin.Set(Math.Sin(Degree * Math.PI));
				_centerposition.Set(CenterPosition);
				_horzposition.Set(HorzPosition);
				_focusarea.Set(FocusArea);
				_circleratio.Set(CircleRatio);

				// Japanese and English enum names fold to one value. Any BlurType other than
				// Linear counts as Clip, and any FocusType other than Linear counts as Circular.
				TiltShiftBlurType blurtype = (BlurType == TiltShiftBlurType.Linear || BlurType == TiltShiftBlurType.リニア) ? TiltShiftBlurType.Linear : TiltShiftBlurType.Clip;
				TiltShiftFocusType focustype = (FocusType == TiltShiftFocusType.Linear || FocusType == TiltShiftFocusType.線形) ? TiltShiftFocusType.Linear : TiltShiftFocusType.Circular;

				// For linear blur or circular focus, the outer edge FocusArea + GradArea is sent
				// (0.1 + 0.4 = 0.5 by default). Only linear focus with clip blur sends GradArea
				// alone.
				if (blurtype == TiltShiftBlurType.Linear || focustype == TiltShiftFocusType.Circular)
				{
					double graddouble = FocusArea + GradArea;
					_gradarea.Set(graddouble);
				}
				else
					_gradarea.Set(GradArea);

				CD3DSquarePoly pt = new CD3DSquarePoly();
				Rect rcDest = new Rect(0, 0, 1, 1);
				pt.Normalize();

				// Technique pairs are 0/1 for linear focus with linear blur, 3/4 for circular
				// focus with either BlurType, and 5/6 for linear focus with clip blur. The first
				// of each pair is the blur pass, and the second runs on its result.
				uint blurpoint = 0;
				uint lastpoint = 1;

				if (focustype == TiltShiftFocusType.Circular)
				{
					blurpoint = 3;
					lastpoint = 4;
				}
				else if (blurtype == TiltShiftBlurType.Clip)
				{
					blurpoint = 5;
					lastpoint = 6;
				}

				ExpandReducePixelShader pp = ExpandReducePixelShader.Create();
				// The ratio is now measured at the intermediate size. For example, a szInter
				// height of 2100 with Scale 2 gives 3, which together with a side above 1024
				// selects the multi-level path.
				bratio = szInter.Height * Scale / 1400;

				if (bratio > 2 && (szInter.Width > ReduceSize || szInter.Height > ReduceSize))
				{
					// di accumulates the blurred result at szInter across the levels and is the
					// source of the final draw.
					DesignTexture di = new DesignTexture();
					try
					{
						DesignTexture iteratetex = new DesignTexture();
						bool iteratemode = false;
						Size szIterate = szInter;

						bool parentmode = false;

						try
						{
							// The first level is blurred with scale bounds 0 to 2.
							_minscale.Set(0);
							_maxscale.Set(2);

							// iteratetex is the input of the current level. For the first level it
							// is attached to the source texture, which may then be released.
							iteratetex.Attach(src.TextureType, src.Texture);
							if (cansrcdispose)
								src.Release();

							do
							{
								DesignTexture reducetex = new DesignTexture();
								DesignTexture reducetex2 = new DesignTexture();
								DesignTexture reducetex3 = new DesignTexture();
								try
								{
									reducetex.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szIterate.Width, (int)szIterate.Height);
									// Resamples the level input into reducetex at szIterate.
									// iteratetex is then disposed and set to null, so the outer
									// finally does not dispose it again if this level throws.
									pp.Render(iteratetex, reducetex, szIterate, pt, false);
									iteratetex.Dispose();
									iteratetex = null;

									try
									{
										reducetex2.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szIterate.Width, (int)szIterate.Height);
										reducetex3.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szIterate.Width, (int)szIterate.Height);

										SrcTexture.Set(reducetex);
										Size szRed = reducetex.GetSize();
										_res_x.Set(1.0 / szRed.Width);
										_res_y.Set(1.0 / szRed.Height);

										// Ratio for this level. A level 2100 pixels high with
										// Scale 2 gives 3, and the next level at 525 gives 0.75.
										bratio = szRed.Height * Scale / 1400;
										_scale.Set(bratio);

										// The level is the last when the ratio is under 2, both
										// sides fit within ReduceSize, or a further quarter would
										// be too small. The last level sends -1 as the maximum.
										// Otherwise parentmode keeps the loop going.
										if (bratio < 2.0 || (szIterate.Width <= ReduceSize && szIterate.Height <= ReduceSize) || !CheckReduce(szIterate))
										{
											_maxscale.Set(-1);
											parentmode = false;
										}
										else
											parentmode = true;

										// GPUWait is called around each draw only while further
										// levels follow.
										if (parentmode)
											EffectBase.GPUWait();

										CD3D10Wrapper.DoHLSLRender(Technique, blurpoint, reducetex2, rcDest, pt, false);

										if (parentmode)
											EffectBase.GPUWait();

										// The blur result becomes the input of the second
										// technique, which writes reducetex3.
										SrcTexture.Set(reducetex2);

										CD3D10Wrapper.DoHLSLRender(Technique, lastpoint, reducetex3, rcDest, pt, false);

										if (parentmode)
											EffectBase.GPUWait();
									}
									finally
									{
										// Unbinds the shader source before reducetex2 is disposed.
										SrcTexture.Set(null);
										reducetex2.Dispose();
									}

									// On the first level, di is created at szInter from reducetex3
									// alone. On deeper levels, the previous di is moved into
									// diobj, a fresh di is created, and ExpandReducePixelShader
									// combines diobj with this level's reducetex3 into it.
									if (iteratemode)
									{
										using (DesignTexture diobj = new DesignTexture())
										{
											diobj.Attach(di.TextureType, di.Texture);
											di.Dispose();
											di = null;
											di = new DesignTexture();
											di.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szInter.Width, (int)szInter.Height);
											pp.Render(diobj, reducetex3, di);
										}
									}
									else
									{
										di.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szInter.Width, (int)szInter.Height);
										pp.Render(reducetex3, di, false);
									}

									if (parentmode)
										EffectBase.GPUWait();

									if (parentmode)
									{
										// Deeper levels use a minimum scale of 0.45. The next
										// input is this level's reduced texture, with szIterate
										// cut to a quarter per side, e.g. 2100 becomes 525.
										_minscale.Set(0.45);
										iteratetex = new DesignTexture();
										iteratetex.Attach(reducetex.TextureType, reducetex.Texture);
										szIterate.Width = szIterate.Width / 4;
										szIterate.Height = szIterate.Height / 4;
										iteratemode = true;
									}
								}
								finally
								{
									reducetex.Dispose();
									reducetex3.Dispose();
								}
							} while (parentmode);

						}
						finally
						{
							// Clears the shader source and disposes any level input still held if
							// the loop exits by an exception.
							SrcTexture.Set(null);
							if (iteratetex != null)
								iteratetex.Dispose();
						}

						// The final draw goes through ExpandReducePixelShader rather than a
						// tilt-shift technique, and maps di onto the caller's polygon.
						newdest = CreateDestTexture(dest, szDest);
						pp.Render(di, newdest, szSrc, poly, RenderAlpha);

						// Clearing newdest gives the texture to the caller, so the outer finally
						// block does not dispose it.
						DesignTexture retobj = newdest;
						newdest = null;
						return retobj;
					}
					finally
					{
						// di is disposed after the final draw, on success or failure.
						di.Dispose();
					}
				}

				// Single-level path: one blur into reducetex2 at szInter, then lastpoint draws
				// into the destination. reducetex is disposed as soon as the blur pass is done.
				using (DesignTexture reducetex2 = new DesignTexture())
				{
					using (DesignTexture reducetex = new DesignTexture())
					{
						reducetex.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szInter.Width, (int)szInter.Height);
						pp.Render(src, reducetex, szInter, pt, false);
						// The source is released only after it has been resampled into reducetex.
						if (cansrcdispose)
							src.Release();

						SrcTexture.Set(reducetex);

						reducetex2.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szInter.Width, (int)szInter.Height);

						// Texel sizes and the ratio are recomputed for szInter, the size actually
						// blurred.
						_res_x.Set(1.0 / szInter.Width);
						_res_y.Set(1.0 / szInter.Height);

						bratio = szInter.Height * Scale / 1400;
						_scale.Set(bratio);

						CD3D10Wrapper.DoHLSLRender(Technique, blurpoint, reducetex2, rcDest, pt, false);
					}

					SrcTexture.Set(reducetex2);
					newdest = CreateDestTexture(dest, szDest);
					// The follow-up technique reads reducetex2 over the whole 0–1 rectangle and
					// draws it onto the caller's polygon.
					CD3D10Wrapper.DoHLSLRender(Technique, lastpoint, newdest, rcDest, poly, RenderAlpha);

					DesignTexture retobj = newdest;
					newdest = null;
					return retobj;
				}
			}
			finally
			{
				// Disposes the destination only if it was created and not yet returned.
				if (newdest != null)
					newdest.Dispose();
			}
		}

		#region　強さ
		/// <summary>
		/// 強さ
		/// </summary>
		public double Scale
		{
			// Blur strength. It reaches the shader only through the height-to-1400 ratio in
			// Render. The default is 2.
			get { return (double)GetAnimateValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}
		/// <summary>
		/// 強さ情報
		/// </summary>
		public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata((double)2));
		#endregion
		#region　中心位置
		/// <summary>
		/// 中心位置
		/// </summary>
		public double CenterPosition
		{
			// Sent to g_CenterPosition as it stands. The default is 0.5.
			get { return (double)GetAnimateValue(CenterPositionProperty); }
			set { SetValue(CenterPositionProperty, value); }
		}
		/// <summary>
		/// 中心位置存在
		/// </summary>
		public static readonly DependencyProperty CenterPositionProperty = DependencyProperty.Register("CenterPosition", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata(0.5));
		#endregion
		#region　フォーカス範囲
		/// <summary>
		/// フォーカス範囲
		/// </summary>
		public double FocusArea
		{
			// Sent as it stands, and also added to GradArea for linear blur or circular focus.
			get { return (double)GetAnimateValue(FocusAreaProperty); }
			set { SetValue(FocusAreaProperty, value); }
		}
		/// <summary>
		/// フォーカス範囲
		/// </summary>
		public static readonly DependencyProperty FocusAreaProperty = DependencyProperty.Register("FocusArea", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata(0.1));
		#endregion
		#region　ボケ範囲
		/// <summary>
		/// ボケ範囲
		/// </summary>
		public double GradArea
		{
			get { return (double)GetAnimateValue(GradAreaProperty); }
			set { SetValue(GradAreaProperty, value); }
		}
		/// <summary>
		/// ボケ範囲存在
		/// </summary>
		public static readonly DependencyProperty GradAreaProperty = DependencyProperty.Register("GradArea", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata(0.40));
		#endregion
		#region　フォーカスの角度
		/// <summary>
		/// フォーカスの角度
		/// </summary>
		public double Degree
		{
			// Multiplied by π before cos and sin are taken, so 1 means a half turn.
			get { return (double)GetAnimateValue(DegreeProperty); }
			set { SetValue(DegreeProperty, value); }
		}
		/// <summary>
		/// フォーカスの角度存在
		/// </summary>
		public static readonly DependencyProperty DegreeProperty = DependencyProperty.Register("Degree", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata((double)0));
		#endregion
		#region　彩度
		/// <summary>
		/// 彩度
		/// </summary>
		public double Saturation
		{
			get { return (double)GetAnimateValue(SaturationProperty); }
			set { SetValue(SaturationProperty, value); }
		}
		/// <summary>
		/// 彩度存在
		/// </summary>
		public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register("Saturation", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata(2.5));
		#endregion
		#region　左右位置
		/// <summary>
		/// 左右位置
		/// </summary>
		public double HorzPosition
		{
			get { return (double)GetAnimateValue(HorzPositionProperty); }
			set { SetValue(HorzPositionProperty, value); }
		}
		/// <summary>
		/// 左右位置存在
		/// </summary>
		public static readonly DependencyProperty HorzPositionProperty = DependencyProperty.Register("HorzPosition", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata(0.5));
		#endregion
		#region　丸　縦横比
		/// <summary>
		/// 丸　縦横比
		/// </summary>
		public double CircleRatio
		{
			get { return (double)GetAnimateValue(CircleRatioProperty); }
			set { SetValue(CircleRatioProperty, value); }
		}
		/// <summary>
		/// 丸　縦横比存在
		/// </summary>
		public static readonly DependencyProperty CircleRatioProperty = DependencyProperty.Register("CircleRatio", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata((double)1));
		#endregion
		#region　フォーカスタイプ
		/// <summary>
		/// フォーカスタイプ
		/// </summary>
		public TiltShiftFocusType FocusType
		{
			// Read with GetValue, not animated. Any value other than Linear or 線形 is treated as
			// Circular.
			get { return (TiltShiftFocusType)GetValue(FocusTypeProperty); }
			set { SetValue(FocusTypeProperty, value); }
		}
		/// <summary>
		/// フォーカスタイプ情報
		/// </summary>
		public static readonly DependencyProperty FocusTypeProperty = DependencyProperty.Register("FocusType", typeof(TiltShiftFocusType), typeof(TiltShiftPixelShader), new PropertyMetadata(TiltShiftFocusType.Linear));
		#endregion
		#region　ボカシタイプ
		/// <summary>
		/// ボカシタイプ
		/// </summary>
		public TiltShiftBlurType BlurType
		{
			// Read with GetValue, not animated. Any value other than Linear or リニア is treated as
			// Clip.
			get { return (TiltShiftBlurType)GetValue(BlurTypeProperty); }
			set { SetValue(BlurTypeProperty, value); }
		}
		/// <summary>
		/// ボカシタイプ情報
		/// </summary>
		public static readonly DependencyProperty BlurTypeProperty = DependencyProperty.Register("BlurType", typeof(TiltShiftBlurType), typeof(TiltShiftPixelShader), new PropertyMetadata(TiltShiftBlurType.Linear));
		#endregion
		#region　ボカシサイズ
		/// <summary>
		/// ボカシサイズ
		/// </summary>
		public double ClipSize
		{
			get { return (double)GetAnimateValue(ClipSizeProperty); }
			set { SetValue(ClipSizeProperty, value); }
		}
		/// <summary>
		/// Sent to g_ClipSize as it stands. The default is 1.
		/// </summary>
		public static readonly DependencyProperty ClipSizeProperty = DependencyProperty.Register("ClipSize", typeof(double), typeof(TiltShiftPixelShader), new PropertyMetadata((double)1));
		#endregion
	}
}
