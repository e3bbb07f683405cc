/*
 * Draws the source in one shader pass controlled by three dependency properties: Amount, Width and
 * Force. SetupShader attaches the shader named by ShaderName and looks up five variables, and
 * DataBinding binds the three properties to a source object. Render sends an aspect ratio, turns
 * Width into a small texture-coordinate step, uploads the constants and draws pass 0 into a new
 * output texture, so SetupShader must run first.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// 浮彫効果を行うピクセルシェーダです。
    /// </summary>
    public class EmbossPixelShader : PixelShaderBase
    {
        /// <summary>
        /// プロパティAmountの依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty AmountProperty = DependencyProperty.Register("Amount", typeof(double), typeof(EmbossPixelShader), new PropertyMetadata(8.0));
        /// <summary>
        /// プロパティWidthの依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(EmbossPixelShader), new PropertyMetadata(1.0));
        /// <summary>
        /// プロパティForceの依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty ForceProperty = DependencyProperty.Register("Force", typeof(double), typeof(EmbossPixelShader), new PropertyMetadata(0.4));
        /// <summary>
        /// Handles assigned only in SetupShader; res_x and res_y carry the source's aspect ratio
        /// rather than a texel size.
        /// </summary>
        private CD3D10EffectScalarVar _res_x;
        private CD3D10EffectScalarVar _res_y;
        private CD3D10EffectScalarVar _amount;
        private CD3D10EffectScalarVar _width;
        private CD3D10EffectScalarVar _force;

        /// <summary>
        /// EmbossPixelShaderクラスの新しいインスタンスを初期化します。
        /// </summary>
        public EmbossPixelShader()
        {
        }

        /// <summary>
        /// シェーダの初期化を行います。
        /// </summary>
        protected override void SetupShader()
        {
            EffectBase.AttachResource(this.ShaderName, this.EffectBody);

            this._res_x = this.EffectBody.GetScalarValueVar("res_x");
            this._res_y = this.EffectBody.GetScalarValueVar("res_y");
            this._amount = this.EffectBody.GetScalarValueVar("g_amount");
            this._width = this.EffectBody.GetScalarValueVar("g_width");
            // Force is sent to the shader variable g_edgeforce, not to one named after the
            // property.
            this._force = this.EffectBody.GetScalarValueVar("g_edgeforce");

            base.SetupShader();
        }

        /// <summary>
        /// シェーダオブジェクトとプロパティのデータバインディングを行います。
        /// </summary>
        /// <param name="source">バインディングの元となるオブジェクト</param>
        protected override void DataBinding(object source)
        {
            this.DoBind(AmountProperty, source);
            this.DoBind(WidthProperty, source);
            this.DoBind(ForceProperty, source);

            base.DataBinding(source);
        }

        /// <summary>
        /// シェーダーの描画を行います。
        /// </summary>
        /// <param name="src">描画対象となる元テクスチャ</param>
        /// <param name="dest">top目標となる描画済みテクスチャ</param>
        /// <param name="rcSrc">元テクスチャの描画を行うサイズ</param>
        /// <param name="poly">描画する元テクスチャの場所</param>
        /// <param name="szInter">切り出しパーツの中間テクスチャサイズ</param>
        /// <param name="cansrcdispose">srcを破棄して良いかどうかのフラグ</param>
        /// <param name="szDest">出力target予定テクスチャのサイズ</param>
        /// <returns>描画が行われたテクスチャオブジェクトを返します。</returns>
        protected override DesignTexture Render(DesignTexture src, DesignTexture dest, Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
        {
            DesignTexture retval = null;

            try
            {
                // The source is bound before its size is read and before the constants are
                // uploaded.
                SrcTexture.Set(src);

                Size szSrc = src.GetSize();
                double width = 1.0;

                // res_x is fixed at 1 and res_y is the source's width divided by its height; a
                // 1920x1080 source gives about 1.778.
                this._res_x.Set(1.0);
                this._res_y.Set(szSrc.Width / szSrc.Height);
                // Above 1, Width grows in powers of two; at or below 1 it is used directly, and
                // both branches give 1 at Width 1. Example: Width 3 gives 2^2 = 4, which becomes
                // 0.00390625 after the division by 1024; the default Width of 1 gives 1/1024.
                if (this.Width > 1.0)
                {
                    width = Math.Pow(2.0, this.Width - 1.0);
                }
                else
                {
                    width = this.Width;
                }
                width /= 1024.0;

                this._amount.Set(this.Amount);
                this._width.Set(width);
                this._force.Set(this.Force);

                // The output comes from CreateDestTexture, and pass 0 draws the source into it
                // over rcSrc and poly.
                retval = this.CreateDestTexture(dest, szDest);
                CD3D10Wrapper.DoHLSLRender(this.Technique, 0, retval, rcSrc, poly, this.RenderAlpha);

                // Clearing retval hands the texture to the caller, so the finally disposes it only
                // if an exception occurred after creation.
                DesignTexture texNew = retval;
                retval = null;
                return texNew;
            }
            finally
            {
                if (retval != null)
                {
                    retval.Dispose();
                }
            }
        }

        /// <summary>
        /// シェーダファイルの名称を取得します。
        /// </summary>
        protected override string ShaderName
        {
            get
            {
                return "WPFLibCS.PixelShader.Emboss.ps";
            }
        }

        /// <summary>
        /// 範囲を取得/設定します。
        /// </summary>
        public double Amount
        {
            get
            {
                return (double)this.GetAnimateValue(AmountProperty);
            }
            
            set
            {
                this.SetValue(AmountProperty, value);
            }
        }

        /// <summary>
        /// 幅を取得/設定します。
        /// </summary>
        public double Width
        {
            get
            {
                // Returns the raw property value; the power-of-two conversion happens only in
                // Render.
                return (double)this.GetAnimateValue(WidthProperty);
            }
            
            set
            {
                this.SetValue(WidthProperty, value);
            }
        }

        /// <summary>
        /// 強さを取得/設定します。
        /// </summary>
        public double Force
        {
            get
            {
                return (double)this.GetAnimateValue(ForceProperty);
            }
            
            set
            {
                this.SetValue(ForceProperty, value);
            }
        }
    }
}
