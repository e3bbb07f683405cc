/*
 * Gives an image an oil-paint look through four shader passes on a texture reduced by Detail.
 * Render first resamples the source with ExpandReducePixelShader into a float texture whose longer
 * side becomes Detail when CheckReduce allows it. It then runs the PaintType technique (0 or 1)
 * over a 3×3 grid of overlapping tiles into a second texture, runs technique 2 back into the
 * first, and finally runs technique 3 into the destination. SetupShader must run first, and it
 * throws if the shader has no res_x or res_y variable.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control;
using System;

namespace Quarovan.WPFLib.Effect
{
	public class OilPaintPixelShader : PixelShaderBase
	{
		/// <summary>
		/// Lower bound for the reduced short side. Reduction happens only if the short side, scaled
		/// to Detail, would exceed this.
		/// </summary>
		private static readonly double ReduceMinimam = 4;

		private CD3D10EffectScalarVar _res_x;
		private CD3D10EffectScalarVar _res_y;

		public OilPaintPixelShader()
		{
		}

		protected override void SetupShader()
		{
			AttachResource("WPFLibCS.PixelShader.OilPaint.ps", EffectBody);
			_res_x = EffectBody.GetScalarValueVar("res_x");
			if (_res_x == null)
				throw new PhotoMovieException(BasicErrorCode.定義存在せず, "SetupShader()/res_x", this.GetType());
			_res_y = EffectBody.GetScalarValueVar("res_y");
			if (_res_y == null)
				throw new PhotoMovieException(BasicErrorCode.定義存在せず, "SetupShader()/res_y", this.GetType());
			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{
			BasicChildControlBase.DoBind(this, PaintTypeProperty, source);
			BasicChildControlBase.DoBind(this, DetailProperty, source);
			base.DataBinding(source);
		}

		public override bool IsNeedOriginalSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// True when the short side, scaled so that the long side equals Detail, exceeds
		/// ReduceMinimam. For example, 1920×1080 with Detail 400 gives 400 × 0.5625 = 225, which is
		/// above 4, so the result is true. With Detail 1 the scaled short side is at most 1, so the
		/// result is false for every size.
		/// </summary>
		private bool CheckReduce(Size sz)
		{
			if (sz.Width > sz.Height)
			{
				if ((Detail * (sz.Height / sz.Width)) > ReduceMinimam)
					return true;
			}
			else
			{
				if ((Detail * (sz.Width / sz.Height)) > ReduceMinimam)
					return true;
			}

			return false;
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture newtex = null;

			try
			{
				if (src == null)
					throw new PhotoMovieException(BasicErrorCode.定義外, "src", this.GetType());

				// Any PaintType other than 0 selects technique 1 for the tile pass.
				uint blurpoint = PaintType == 0 ? (uint)0 : (uint)1;

				Size szSrc;

				CD3DSquarePoly pt = new CD3DSquarePoly();
				Rect rcDest = new Rect(0, 0, 1, 1);
				pt.Normalize();

				ExpandReducePixelShader pp = ExpandReducePixelShader.Create();
				// blurtex first holds the reduced source, then receives the technique 2 result,
				// and finally is the source of the last pass. reducetex receives the tile pass.
				DesignTexture reducetex = new DesignTexture(), blurtex = new DesignTexture();
				// Tiles start at 0, 0.3 and 0.6 with size 0.4. The nine tiles therefore span 0 to
				// 1 on both axes, and neighbouring tiles overlap by 0.1.
				double[] startrectindex = new double[] { 0, 0.3, 0.6 };
				double scale = 0.4;

				try
				{
					try
					{
						szSrc = src.GetSize();
						if (CheckReduce(szSrc))
						{
							if (szSrc.Width > szSrc.Height)
							{
								// Keeps the aspect ratio: 1920×1080 with Detail 400 becomes
								// 400×225. The sizes are truncated to int when the textures are
								// created.
								szSrc.Height = Detail * (szSrc.Height / szSrc.Width);
								szSrc.Width = Detail;
							}
							else
							{
								szSrc.Width = Detail * (szSrc.Width / szSrc.Height);
								szSrc.Height = Detail;
							}
						}

						blurtex.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szSrc.Width, (int)szSrc.Height);
						pp.Render(src, blurtex, false);
						// The source is released only after it has been resampled into blurtex.
						if (cansrcdispose)
							src.Release();


						SrcTexture.Set(blurtex);
						// One texel in texture coordinates at the reduced size. For a 400×225
						// texture this gives 0.0025 and about 0.00444.
						_res_x.Set(1.0 / szSrc.Width);
						_res_y.Set(1.0 / szSrc.Height);

						reducetex.CreateFloatingTexture(D3DTextureType.MemoryResource, (int)szSrc.Width, (int)szSrc.Height);

						for (int i = 0; i < startrectindex.Length; i++)
						{
							for (int j = 0; j < startrectindex.Length; j++)
							{
								Rect rcSrc2 = new Rect(startrectindex[i], startrectindex[j], scale, scale);
								CD3DSquarePoly pt2 = new CD3DSquarePoly();
								pt2.Normalize();
								pt2.LTx = pt2.LBx = startrectindex[i];
								pt2.RTx = pt2.RBx = pt2.LTx + scale;
								pt2.LTy = pt2.RTy = startrectindex[j];
								pt2.LBy = pt2.RBy = pt2.RTy + scale;

								CD3D10Wrapper.DoHLSLRender(Technique, blurpoint, reducetex, rcSrc2, pt2, false);
								ForceGPUWait();
							}
						}

						SrcTexture.Set(reducetex);

						// SrcTexture now points at reducetex, so blurtex can be the target of
						// technique 2.
						CD3D10Wrapper.DoHLSLRender(Technique, 2, blurtex, rcDest, pt, false);
					}
					finally
					{
						// reducetex is disposed whether or not the passes succeed. The last pass
						// needs only blurtex.
						reducetex.Dispose();
					}

					SrcTexture.Set(blurtex);
					newtex = CreateDestTexture(dest, szDest);
					// Technique 3 draws the reduced blurtex into the caller's rectangle and
					// polygon at the destination size.
					CD3D10Wrapper.DoHLSLRender(Technique, 3, newtex, rcSrc, poly, RenderAlpha);

					// Clearing newtex gives the texture to the caller, so the outer finally block
					// leaves it alone.
					DesignTexture retobj = newtex;
					newtex = null;
					return retobj;
				}
				finally
				{
					blurtex.Dispose();
				}
			}
			finally
			{
				if (newtex != null)
					newtex.Dispose();
			}
		}

		/// <summary>
		/// 油絵ちっくタイプ
		/// </summary>
		public int PaintType
		{
			// Read with GetValue, not animated. 0 selects technique 0, and any other value selects
			// technique 1.
			get { return (int)GetValue(PaintTypeProperty); }
			set { SetValue(PaintTypeProperty, value); }
		}
		/// <summary>
		/// 油絵ちっくタイプ存在
		/// </summary>
		public static readonly DependencyProperty PaintTypeProperty = DependencyProperty.Register("PaintType", typeof(int), typeof(OilPaintPixelShader), new PropertyMetadata(0));

		#region　濃さ
		/// <summary>
		/// 濃さ
		/// </summary>
		public double Detail
		{
			// Target length in pixels of the reduced long side. With the default of 1, CheckReduce
			// is false for every size, so the source size is kept.
			get { return (double)GetAnimateValue(DetailProperty); }
			set { SetValue(DetailProperty, value); }
		}
		/// <summary>
		/// 濃さ存在
		/// </summary>
		public static readonly DependencyProperty DetailProperty = DependencyProperty.Register("Detail", typeof(double), typeof(OilPaintPixelShader), new PropertyMetadata(1d));
		#endregion
	}
}
