/*
 * Applies per-channel tone curves through a 256-entry one-dimensional lookup texture that the
 * effect samples and that is blended by BlendRate. The constructor creates the lookup texture and
 * fills it with an identity ramp. After that, each assignment of RedTone, GreenTone or BlueTone
 * fires MappingChanged, which rebuilds the whole table from all three curves. SetupShader attaches
 * the effect and finds g_maptexture and g_blendrate, and Render binds the current table and blend
 * rate before drawing pass 0 into a new destination texture owned by the caller.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib;
using Quarovan.WPFLib.Control;
namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// トーンカーブ
    /// </summary>
    public class ToneCurvePixelShader:PixelShaderBase
    {
        /// <summary>
        /// Number of table entries; each entry takes four bytes in the staging arrays, so both
        /// filling methods allocate MapSize*4 bytes.
        /// </summary>
        protected static readonly int MapSize = 256;
        
        private CD3D10EffectResourceVar _maptexture;
        private CD3D10EffectScalarVar _blendrate;

        /// <summary>
        /// Default property values never fire the change callback, so the identity table built here
        /// is what Render uses until a curve is assigned.
        /// </summary>
        public ToneCurvePixelShader()
        {
            ToneMap = new DesignTexture1D();
            ToneMap.CreateTexture(D3DTextureType.Texture1D, MapSize);
            CreateDefaultTexture();
        }

        /// <summary>
        /// Fills a CPU-writable staging texture and copies it into ToneMap, disposing the staging
        /// texture even when the copy throws.
        /// </summary>
        private void CreateDefaultTexture()
        {
            byte[] imagebits=new byte[MapSize*4];
            //モノクロ
            for (int i = 0; i < MapSize; i++)
            {
                // Entry i gets value i in all four bytes, so entry 128 holds 128,128,128,128 and
                // each level maps to itself.
                imagebits[i * 4 + 0] = imagebits[i * 4 + 1] = imagebits[i * 4 + 2] = imagebits[i * 4 + 3] = (byte)i;
            }
            DesignTexture1D temp = new DesignTexture1D();
            try
            {
                temp.CreateCPUAccessableTexture(D3DTextureType.Texture1D,MapSize);
                temp.SetImageBits(imagebits);
                CD3D10Wrapper.CopyTexture(ToneMap, temp);
            }
            finally
            {
                temp.Dispose();
            }
        }

        /// <summary>
        /// シェーダのセットアップ
        /// </summary>
        protected override void SetupShader()
        {
            //効果の定義
            EffectBase.AttachResource(ShaderName,EffectBody);
            //変数の取得
            _maptexture = EffectBody.GetResourceVar("g_maptexture");
            _blendrate = EffectBody.GetScalarValueVar("g_blendrate");

            base.SetupShader();
        }
        protected override void DataBinding(object source)
        {
            this.DoBind(ToneCurvePixelShader.RedToneProperty, source);
            this.DoBind(ToneCurvePixelShader.GreenToneProperty, source);
            this.DoBind(ToneCurvePixelShader.BlueToneProperty, source);
            this.DoBind(ToneCurvePixelShader.BlendRateProperty, source);
            base.DataBinding(source);
        }

        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter,bool cansrcdispose,Size szDest)
        {
            DesignTexture dest_ret = null;
            try
            {
                //原画像をセットアップ
                SrcTexture.Set(src);

                // MappingChanged keeps ToneMap current, so Render only binds it and never rebuilds
                // it.
                _maptexture.SetTexture1D(ToneMap);
                _blendrate.Set(BlendRate);

                dest_ret=this.CreateDestTexture(dest, szDest);
                CD3D10Wrapper.DoHLSLRender(this.Technique, 0,dest_ret, rcSrc, poly, RenderAlpha);
                DesignTexture ret = dest_ret;
                dest_ret = null;
                return ret;
            }
            finally
            {
                if (dest_ret != null)
                    dest_ret.Dispose();
            }
        }

        /// <summary>
        /// Treats each curve array as evenly spaced control points across the input range and
        /// resamples it to MapSize entries by linear interpolation. Blue is written to byte 0,
        /// green to byte 1 and red to byte 2 of each entry, and the bytes are then staged into
        /// ToneMap as in CreateDefaultTexture.
        /// </summary>
        protected void RecreateToneMap()
        {
            byte[] imagebits = new byte[MapSize * 4];
            for (int i = 0; i < MapSize; i++)
            {
                // Example with BlueTone {0.0, 0.2, 1.0}: for i = 128, position = 2*128/255 ≈
                // 1.004, so low = 1, high = 2 and frac ≈ 0.004, and the entry is (0.2*0.996 +
                // 1.0*0.004)*255 ≈ 51.8, stored as 51.
                double position = (double)(BlueTone.Length - 1) * (double)i / (MapSize-1);
                int low = (int)Math.Floor(position);
                int high = (int)Math.Ceiling(position);
                // A one-element curve gives position 0 and low = high = 0, so every entry holds
                // that single value.
                if (low < 0)
                    low = 0;
                if (low >= BlueTone.Length)
                    low = BlueTone.Length - 1;
                if (high < 0)
                    high = 0;
                if (high >= BlueTone.Length)
                    high = BlueTone.Length - 1;

                double frac =(position-low);
                // Curve values are scaled by 255 and the cast truncates, so 0.5 becomes 127, not
                // 128.
                imagebits[i * 4 +0] = (byte)((BlueTone[low] * (1.0-frac) +BlueTone[high] * frac)*255.0);
            }

            // Same resampling for GreenTone into byte 1; each channel uses its own array length,
            // so the curves may have different numbers of points.
            for (int i = 0; i < MapSize; i++)
            {
                double position = (double)(GreenTone.Length - 1) * (double)i / (MapSize - 1);
                int low = (int)Math.Floor(position);
                int high = (int)Math.Ceiling(position);
                if (low < 0)
                    low = 0;
                if (low >= GreenTone.Length)
                    low = GreenTone.Length - 1;
                if (high < 0)
                    high = 0;
                if (high >= GreenTone.Length)
                    high = GreenTone.Length - 1;

                double frac = (position - low);
                imagebits[i * 4 + 1] = (byte)((GreenTone[low] * (1.0 - frac) + GreenTone[high] * frac) * 255.0);
            }
            // Same resampling for RedTone into byte 2.
            for (int i = 0; i < MapSize; i++)
            {
                double position = (double)(RedTone.Length - 1) * (double)i / (MapSize - 1);
                int low = (int)Math.Floor(position);
                int high = (int)Math.Ceiling(position);
                if (low < 0)
                    low = 0;
                if (low >= RedTone.Length)
                    low = RedTone.Length - 1;
                if (high < 0)
                    high = 0;
                if (high >= RedTone.Length)
                    high = RedTone.Length - 1;

                double frac = (position - low);
                imagebits[i * 4 + 2] = (byte)((RedTone[low] * (1.0 - frac) + RedTone[high] * frac) * 255.0);
            }
            // Staged through a CPU-writable texture as in CreateDefaultTexture, and the temporary
            // is disposed even if the copy fails.
            DesignTexture1D temp = new DesignTexture1D();
            try
            {
                temp.CreateCPUAccessableTexture(D3DTextureType.Texture1D, MapSize);
                temp.SetImageBits(imagebits);
                CD3D10Wrapper.CopyTexture(ToneMap, temp);
            }
            finally
            {
                temp.Dispose();
            }
        }

        /// <summary>
        /// 使用するシェーダ名
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                return "WPFLibCS.PixelShader.ToneCurve.ps";
            }
        }
        /// <summary>
        /// マッピング用のテクスチャ
        /// </summary>
        protected DesignTexture1D ToneMap
        { get; private set; }

        public double[] RedTone
        {
            get
            {
                return (double[])GetValue(RedToneProperty);
            }
            set
            {
                SetValue(RedToneProperty, value);
            }
        }
        /// <summary>
        /// The default is the two-point straight line {0.0, 1.0}, and that array instance is shared
        /// by all instances. MappingChanged runs only when a different array is assigned, so
        /// changing elements of the current array in place leaves ToneMap unchanged until the
        /// property is set again.
        /// </summary>
        public static readonly DependencyProperty RedToneProperty = DependencyProperty.Register("RedTone", typeof(double[]),typeof(ToneCurvePixelShader),
           new PropertyMetadata(new double[] { 0.0,1.0 },MappingChanged));

        public double[] GreenTone
        {
            get
            {
                return (double[])GetValue(GreenToneProperty);
            }
            set
            {
                SetValue(GreenToneProperty, value);
            }
        }
        public static readonly DependencyProperty GreenToneProperty = DependencyProperty.Register("GreenTone", typeof(double[]), typeof(ToneCurvePixelShader),
           new PropertyMetadata(new double[] { 0.0, 1.0 }, MappingChanged));

        public double[] BlueTone
        {
            get
            {
                return (double[])GetValue(BlueToneProperty);
            }
            set
            {
                SetValue(BlueToneProperty, value);
            }
        }
        public static readonly DependencyProperty BlueToneProperty = DependencyProperty.Register("BlueTone", typeof(double[]), typeof(ToneCurvePixelShader),
           new PropertyMetadata(new double[] { 0.0, 1.0 }, MappingChanged));

        public double BlendRate
        {
            get
            {
                return (double)GetAnimateValue(BlendRateProperty);
            }
            set
            {
                SetValue(BlendRateProperty, value);
            }
        }
        /// <summary>
        /// Defaults to 0.0; Render writes the value to g_blendrate on every draw.
        /// </summary>
        public static readonly DependencyProperty BlendRateProperty = DependencyProperty.Register("BlendRate", typeof(double), typeof(ToneCurvePixelShader),
           new PropertyMetadata(0.0));


        /// <summary>
        /// Rebuilds the full table from all three curves whichever one changed; objects of other
        /// types are ignored.
        /// </summary>
        private static void MappingChanged(DependencyObject depend, DependencyPropertyChangedEventArgs args)
        {
            ToneCurvePixelShader tone = depend as ToneCurvePixelShader;
            if (tone != null)
            {
                tone.RecreateToneMap();
            }
        }
    }
}
