/*
 * Builds a colour-print look by layering thresholded bands of the source image. Diff gives the
 * width of each band, and DesignColors supplies the ink for every other band, with opaque black in
 * between. Render turns Diff into running thresholds and pairs each threshold with a colour. It
 * renders one Step1 pass from the source, then one Step2 pass per remaining band, each reading the
 * previous pass's result. A final Step3 pass composites the result over BgColor into the
 * destination. Throughout, g_basetexture stays bound to the original source while the source
 * texture variable follows the accumulated result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

using Quarovan.WPFLibCore;

using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Effect
{
	/// <summary>
	/// カラー印刷風画像処理（疑似実装）を行うシェーダクラスです。
	/// </summary>
	public class PrintPixelShader : PixelShaderBase
	{
		/// <summary>
		///	<see cref="Diff"/> の依存関係プロパティです。
		/// </summary>
		public static readonly DependencyProperty DiffProperty =
			DependencyProperty.Register("Diff", typeof(double[]), typeof(PrintPixelShader),
			new PropertyMetadata(new double[]{}));

        /// <summary>
        /// <see cref="DesignColors"/> の依存関係プロパティです。
        /// </summary>
        public static readonly DependencyProperty DesignColorsProperty =
            DependencyProperty.Register(
            "DesignColors",
            typeof(ObservableCollection<DesignColor>),
            typeof(PrintPixelShader),
            new PropertyMetadata(new ObservableCollection<DesignColor>()));

        /// <summary>
        /// <see cref="BgColor"/> の依存関係プロパティです。
        /// </summary>
        public static readonly DependencyProperty BgColorProperty =
            DependencyProperty.Register(
            "BgColor",
            typeof(DesignColor),
            typeof(PrintPixelShader),
            new PropertyMetadata(
                new DesignColor() { Red = 1.0, Green = 1.0, Blue = 1.0, Alpha = 1.0 })
            );

		/// <summary>
		/// These hold the current band threshold (g_level), the current band or background colour
		/// (g_color) and the original source (g_basetexture). Render changes the first two on every
		/// pass.
		/// </summary>
		CD3D10EffectScalarVar _level;
		CD3D10EffectVectorVar _color;
		CD3D10EffectResourceVar _basetexture;

		/// <summary>
		/// <see cref="PrintPixelShader"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		public PrintPixelShader()
		{
		}

		/// <summary>
		/// シェーダ初期化時のオーバーライド メソッドです。
		/// </summary>
		protected override void SetupShader()
		{
			// The Print effect is attached before the variable lookups, which read from
			// EffectBody, and base setup runs last.
			AttachResource("WPFLibCS.PixelShader.Print.ps", EffectBody);

			_level = EffectBody.GetScalarValueVar("g_level");
			_color = EffectBody.GetVectorValueVar("g_color");
			_basetexture = EffectBody.GetResourceVar("g_basetexture");

			base.SetupShader();
		}

		/// <summary>
		/// バインドのオーバーライドメソッドです。
		/// </summary>
		/// <param name="source">バインドするオブジェクト。</param>
		protected override void DataBinding(object source)
		{
			// Diff, BgColor and DesignColors are bound to the source, then the base class binds
			// its own properties.
			Control.BasicChildControlBase.DoBind(this, DiffProperty, source);
            Control.BasicChildControlBase.DoBind(this, BgColorProperty, source);
            Control.BasicChildControlBase.DoBind(this, DesignColorsProperty, source);

            base.DataBinding(source);
		}

		/// <summary>
		/// <c>Diff</c> が保持する値の配列の要素数から処理を繰り返し、
		/// <paramref name="src"/> が持つ画像を黒白画像に置き換えてから
		/// 積算を行い、積算値から求めた値によって
		/// 最終的なカラー印刷風画像処理（疑似実装）を行います。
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
            DesignTexture dt = null;

            try
            {
                // sz sets the size of every intermediate pass texture, so the bands are computed
                // at source resolution rather than at szInter.
                Size sz = src.GetSize();

                DesignTexture destdata = new DesignTexture();
                CD3DSquarePoly drawPoly = new CD3DSquarePoly();
                Rect rc = new Rect(0.0, 0.0, 1.0, 1.0);

                drawPoly.Normalize();

                // The default Diff is an empty array, so a shader whose Diff has not been set
                // fails here.
                if (Diff.Length == 0)
                {
                    throw new Common.PhotoMovie.PhotoMovieException(
                        BasicErrorCode.InvalidAplParameter,
                        "Render()/Diff count is zero.", GetType());
                }
                // Only the even indices take a colour, so the number of colours needed is the
                // number of even indices, (n+1)/2. For example, three Diff entries need two
                // colours and four entries also need two.
                if (DesignColors.Count < (Diff.Length + 1) / 2)
                {
                    throw new Common.PhotoMovie.PhotoMovieException(
                        BasicErrorCode.InvalidAplParameter,
                        "Render()/DesignColor count is too less.", GetType());
                }

                // Each threshold is the running sum of Diff: {0.2, 0.3, 0.5} gives {0.2, 0.5,
                // 1.0}.
                double[] level = new double[Diff.Length];
                double sum = 0.0;
                for (int i = 0; i < level.Length; i++)
                {
                    sum += Diff[i];
                    level[i] = sum;
                }

                double[][] color = new double[Diff.Length][];

                // i walks the bands while j walks DesignColors. In the three-band example, band 0
                // gets colour 0, band 1 gets opaque black, and band 2 gets colour 1.
                for (int i = 0, j = 0; i < Diff.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        DesignColor dColor = DesignColors[j];
                        j++;
                        color[i] = new double[] { dColor.Red, dColor.Green, dColor.Blue, dColor.Alpha };
                    }
                    else
                    {
                        color[i] = new double[] { 0.0, 0.0, 0.0, 1.0 };
                    }

                }

                try
                {
                    SrcTexture.Set(src);
                    // g_basetexture keeps pointing at src for every pass below, while SrcTexture
                    // moves on to each pass's output.
                    _basetexture.Set(src);
                    _level.Set(level[0]);
                    _color.Set(color[0]);

                    using (var texture = new DesignTexture())
                    {
                        texture.CreateFloatingTexture(
                            D3DTextureType.DesignTex,
                            (int)sz.Width, (int)sz.Height);
                        // The first band is drawn from src with Step1, and destdata is attached to
                        // the output so that the next pass can read it.
                        CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step1,
                            texture, rc, drawPoly, false);
                        destdata.Attach(texture.TextureType, texture.Texture);
                    }

                    // Each later band runs Step2 on the previous result with its own threshold and
                    // colour. A single Diff entry skips this loop entirely.
                    for (int i = 1; i < level.Length; i++)
                    {
                        SrcTexture.Set(destdata);
                        _level.Set(level[i]);
                        _color.Set(color[i]);

                        using (var texture = new DesignTexture())
                        {
                            texture.CreateFloatingTexture(
                                D3DTextureType.DesignTex,
                                (int)sz.Width, (int)sz.Height);
                            CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step2,
                                texture, rc, drawPoly, false);
                            destdata.Attach(texture.TextureType, texture.Texture);
                        }
                    }

                    // src is released only after every band pass has read it. The Step3 pass that
                    // follows reads destdata.
                    if (cansrcdispose)
                    {
                        src.Release();
                    }

                    SrcTexture.Set(destdata);
                    // The background colour is set into the same g_color variable for the
                    // compositing pass.
                    _color.Set(new double[] { BgColor.Red, BgColor.Green, BgColor.Blue, BgColor.Alpha });

                    dt = CreateDestTexture(dest, szDest);

                    // Only this last pass uses the caller's rcSrc, poly and RenderAlpha. The band
                    // passes all use the unit rectangle and the normalized polygon.
                    CD3D10Wrapper.DoHLSLRender(Technique, (uint)PassType.Step3,
                        dt, rcSrc, poly, RenderAlpha);

                    DesignTexture ret = dt;
                    // dt is cleared before returning so that the outer finally does not dispose
                    // the texture handed to the caller.
                    dt = null;

                    return ret;
                }
                finally
                {
                    // This inner finally clears g_basetexture and disposes destdata whether or not
                    // the passes succeed.
                    _basetexture.Set(null);
                    destdata.Dispose();
                }
            }
            finally
            {
                // dt is disposed only when a failure happens after it was created.
                if (dt != null)
                {
                    dt.Dispose();
                }
            }
		}

        /// <summary>
        /// 満たす割合の配列を取得または設定します。
        /// </summary>
        public double[] Diff
		{
			get
			{
				// Unlike BgColor, Diff is read with GetValue rather than as an animated value.
				return (double[])GetValue(DiffProperty);
			}
			set
			{
				SetValue(DiffProperty, value);
			}
		}

        /// <summary>
        /// 黒白画像に置き換える際の、色のデータへの依存関係プロパティを取得または設定します。
        /// </summary>
        public ObservableCollection<DesignColor> DesignColors
        {
            get
            {
                return (ObservableCollection<DesignColor>)GetValue(DesignColorsProperty);
            }

            set
            {
                SetValue(DesignColorsProperty, value);
            }
        }


        /// <summary>
        /// 背景の色への依存関係プロパティを取得または設定します。
        /// </summary>
        public DesignColor BgColor
        {
            get
            {
                // Returns the animated BgColor; the default is opaque white.
                return (DesignColor)GetAnimateValue(BgColorProperty);
            }
            set
            {
                SetValue(BgColorProperty, value);
            }
        }
    }
}
