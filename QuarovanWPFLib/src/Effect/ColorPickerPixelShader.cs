/*
 * Draws the source texture through one shader pass. The pass takes a filter color, a main pick
 * color with a level, and two sub pick colors, each with its own level, all held as dependency
 * properties. SetupShader attaches the shader resource named by ShaderName and looks up one effect
 * variable for each of the seven properties. DataBinding binds the same seven properties to a
 * source object. Render copies the current property values into those variables, creates the
 * output texture and draws pass 0 into it, so SetupShader has to run before Render.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Effect
{
    /// <summary>
    /// カラーピックス効果を使用するピクセルシェーダです。
    /// </summary>
    public class ColorPickerPixelShader : PixelShaderBase
    {
        /// <summary>
        /// プロパティFilterColorの依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty FilterColorProperty = DependencyProperty.Register("FilterColor", typeof(DesignColor), typeof(ColorPickerPixelShader), new PropertyMetadata(new DesignColor() { Red = 1, Green = 1, Blue = 1, Alpha = 1 }));
        /// <summary>
        /// プロパティPickColorの依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty PickColorProperty = DependencyProperty.Register("PickColor", typeof(DesignColor), typeof(ColorPickerPixelShader), new PropertyMetadata(new DesignColor() { Red = 0.8, Green = 0, Blue = 0, Alpha = 1 }));
        /// <summary>
        /// カラーレベルプロパティの依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty LevelProperty = DependencyProperty.Register("Level", typeof(double), typeof(ColorPickerPixelShader), new PropertyMetadata(0.2));
        /// <summary>
        /// プロパティSubPickColor1の依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty SubPickColor1Property = DependencyProperty.Register("SubPickColor1", typeof(DesignColor), typeof(ColorPickerPixelShader), new PropertyMetadata(new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 1 }));
        /// <summary>
        /// プロパティSubPickColor2の依存プロパティを提供します。
        /// </summary>
        public static readonly DependencyProperty SubPickColor2Property = DependencyProperty.Register("SubPickColor2", typeof(DesignColor), typeof(ColorPickerPixelShader), new PropertyMetadata(new DesignColor() { Red = 0, Green = 0, Blue = 0, Alpha = 1 }));
        /// <summary>
        /// サブカラー1レベルプロパティの依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty SubLevel1Property = DependencyProperty.Register("SubLevel1", typeof(double), typeof(ColorPickerPixelShader), new PropertyMetadata(0.0));
        /// <summary>
        /// サブカラー2レベルプロパティの依存プロパティです。
        /// </summary>
        public static readonly DependencyProperty SubLevel2Property = DependencyProperty.Register("SubLevel2", typeof(double), typeof(ColorPickerPixelShader), new PropertyMetadata(0.0));
        /// <summary>
        /// Handles to the shader's variables, one per dependency property. They are assigned only
        /// in SetupShader and stay null until it runs, and Render writes through every one of them
        /// on each call.
        /// </summary>
        private CD3D10EffectVectorVar _filtercolor;
        private CD3D10EffectVectorVar _pickcolor;
        private CD3D10EffectScalarVar _level;
        private CD3D10EffectVectorVar _subpickcolor1;
        private CD3D10EffectVectorVar _subpickcolor2;
        private CD3D10EffectScalarVar _sublevel1;
        private CD3D10EffectScalarVar _sublevel2;

        /// <summary>
        /// ColorPickerPixelShaderクラスの新しいインスタンスを初期化します。
        /// </summary>
        public ColorPickerPixelShader()
        {
        }

        /// <summary>
        /// シェーダオブジェクトとプロパティのデータバインディングを行います。
        /// </summary>
        /// <param name="source">バインディングの元となるオブジェクト</param>
        protected override void DataBinding(object source)
        {
            // Every property that Render uploads is bound here to the same source, one DoBind per
            // property; a new property needs its own line here as well as in SetupShader and
            // Render.
            this.DoBind(FilterColorProperty, source);
            this.DoBind(PickColorProperty, source);
            this.DoBind(LevelProperty, source);
            this.DoBind(SubPickColor1Property, source);
            this.DoBind(SubPickColor2Property, source);
            this.DoBind(SubLevel1Property, source);
            this.DoBind(SubLevel2Property, source);

            // The base binding runs after all seven subclass bindings.
            base.DataBinding(source);
        }

        /// <summary>
        /// シェーダの初期化を行います
        /// </summary>
        protected override void SetupShader()
        {
            // The variable lookups below query EffectBody, so the shader resource is attached to
            // it first.
            EffectBase.AttachResource(this.ShaderName, this.EffectBody);

            // Each string is looked up by name in the attached shader, so renaming a shader
            // variable means changing the matching string here. Colors use vector variables and
            // levels use scalar variables.
            this._filtercolor = this.EffectBody.GetVectorValueVar("g_filterColor");
            this._pickcolor = this.EffectBody.GetVectorValueVar("g_pickColor");
            this._level = this.EffectBody.GetScalarValueVar("g_level");
            this._subpickcolor1 = this.EffectBody.GetVectorValueVar("g_subpickColor1");
            this._subpickcolor2 = this.EffectBody.GetVectorValueVar("g_subpickColor2");
            this._sublevel1 = this.EffectBody.GetScalarValueVar("g_sublevel1");
            this._sublevel2 = this.EffectBody.GetScalarValueVar("g_sublevel2");

            // The base setup runs only after every handle has been assigned.
            base.SetupShader();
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
            // retval holds the output texture only while it still needs cleanup; if anything
            // throws after it is created, the finally disposes it.
            DesignTexture retval = null;
            try
            {
                // The source texture goes into the shader's source slot before the constants are
                // set and the pass is drawn.
                SrcTexture.Set(src);

                // Colors are sent as four-element arrays in the order Red, Green, Blue, Alpha; the
                // default filter color gives {1, 1, 1, 1}. Each component access calls the
                // FilterColor getter again, so the getter runs four times here.
                this._filtercolor.Set(new double[] {
                    this.FilterColor.Red,
                    this.FilterColor.Green,
                    this.FilterColor.Blue,
                    this.FilterColor.Alpha });

                // With the default pick color this uploads {0.8, 0, 0, 1}.
                this._pickcolor.Set(new double[] {
                    this.PickColor.Red,
                    this.PickColor.Green,
                    this.PickColor.Blue,
                    this.PickColor.Alpha });

                // Level is sent as one scalar and defaults to 0.2.
                this._level.Set(this.Level);

                // Both sub pick colors default to opaque black, {0, 0, 0, 1}.
                this._subpickcolor1.Set(new double[] {
                    this.SubPickColor1.Red,
                    this.SubPickColor1.Green,
                    this.SubPickColor1.Blue,
                    this.SubPickColor1.Alpha
                    });

                this._subpickcolor2.Set(new double[] {
                    this.SubPickColor2.Red,
                    this.SubPickColor2.Green,
                    this.SubPickColor2.Blue,
                    this.SubPickColor2.Alpha
                    });

                // Both sub levels default to 0.
                this._sublevel1.Set(this.SubLevel1);

                this._sublevel2.Set(this.SubLevel2);

                // The output comes from CreateDestTexture using the caller's dest and szDest. Pass
                // 0 then draws the source into it over rcSrc and poly, with RenderAlpha passed
                // through.
                retval = this.CreateDestTexture(dest, szDest);

                CD3D10Wrapper.DoHLSLRender(this.Technique, 0, retval, rcSrc, poly, this.RenderAlpha);

                // Clearing retval before returning hands the texture to the caller, so the finally
                // leaves it alone. Only an exception thrown after creation leaves retval set, and
                // then the texture is disposed.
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
                // Resource name that SetupShader passes to EffectBase.AttachResource.
                return "WPFLibCS.PixelShader.ColorPicker.ps";
            }
        }

        /// <summary>
        /// FilterColorを取得/設定します。
        /// </summary>
        public DesignColor FilterColor
        {
            get
            {
                // Getters read through GetAnimateValue and setters store with SetValue. The same
                // pattern holds for all seven properties.
                return (DesignColor)this.GetAnimateValue(FilterColorProperty);
            }
            set
            {
                this.SetValue(FilterColorProperty, value);
            }
        }

        /// <summary>
        /// PickColorを取得/設定します。
        /// </summary>
        public DesignColor PickColor
        {
            get
            {
                return (DesignColor)this.GetAnimateValue(PickColorProperty);
            }
            set
            {
                this.SetValue(PickColorProperty, value);
            }
        }

        /// <summary>
        /// Levelを取得/設定します。
        /// </summary>
        public double Level
        {
            get
            {
                // Uploaded to g_level as a single scalar.
                return (double)this.GetAnimateValue(LevelProperty);
            }
            set
            {
                this.SetValue(LevelProperty, value);
            }
        }

        /// <summary>
        /// サブカラー1を取得/設定します。
        /// </summary>
        public DesignColor SubPickColor1
        {
            get
            {
                return (DesignColor)this.GetAnimateValue(SubPickColor1Property);
            }
            set
            {
                this.SetValue(SubPickColor1Property, value);
            }
        }

        /// <summary>
        /// サブカラー2を取得/設定します。
        /// </summary>
        public DesignColor SubPickColor2
        {
            get
            {
                return (DesignColor)this.GetAnimateValue(SubPickColor2Property);
            }
            set
            {
                this.SetValue(SubPickColor2Property, value);
            }
        }

        /// <summary>
        /// サブカラー1レベルを取得/設定します。
        /// </summary>
        public double SubLevel1
        {
            get
            {
                return (double)this.GetAnimateValue(SubLevel1Property);
            }
            set
            {
                this.SetValue(SubLevel1Property, value);
            }
        }

        /// <summary>
        /// サブカラー2レベルを取得/設定します。
        /// </summary>
        public double SubLevel2
        {
            get
            {
                return (double)this.GetAnimateValue(SubLevel2Property);
            }
            set
            {
                this.SetValue(SubLevel2Property, value);
            }
        }
    }
}
