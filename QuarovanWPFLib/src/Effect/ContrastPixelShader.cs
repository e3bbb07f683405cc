/*
 * Adjusts contrast with the effect in Contrast.ps, driven by the scalars g_force and g_effectrate.
 * Render sends Force and EffectRate directly while EffectRate is non-negative. A negative
 * EffectRate switches to values derived from Contrast, with the effect rate held between 0 and
 * 0.5. The texture that Render returns belongs to the caller.
 */
using System;
using System.Linq;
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
	/// コントラストを調整するピクセルシェーダー
	/// </summary>
	public class ContrastPixelShader : PixelShaderBase
	{
		public static readonly DependencyProperty ForceProperty =
			DependencyProperty.Register("Force",
			typeof(Double), typeof(ContrastPixelShader),
			new PropertyMetadata(1.0));
		public static readonly DependencyProperty EffectRateProperty =
			DependencyProperty.Register("EffectRate",
			typeof(Double), typeof(ContrastPixelShader),
			new PropertyMetadata(0.0));
		/// <summary>
		/// Contrast is read only in the negative-EffectRate branch of Render and has no shader
		/// variable of its own.
		/// </summary>
		public static readonly DependencyProperty ContrastProperty =
			DependencyProperty.Register("Contrast",
			typeof(Double), typeof(ContrastPixelShader),
			new PropertyMetadata(0.0));

		/// <summary>
		/// シェーダーに指定する強制値(0-1.0)を取得/設定します。
		/// </summary>
		public Double Force
		{
			get { return (Double)GetAnimateValue(ForceProperty); }
			set { SetValue(ForceProperty, value); }
		}

		/// <summary>
		/// シェーダーに指定するブレンド率(0-1.0)を取得/設定します。
		/// </summary>
		public Double EffectRate
		{
			get { return (Double)GetAnimateValue(EffectRateProperty); }
			set { SetValue(EffectRateProperty, value); }
		}
		
		/// <summary>
		/// 色の変化率を取得/設定します。
		/// </summary>
		public Double Contrast
		{
			get { return (Double)GetAnimateValue(ContrastProperty); }
			set { SetValue(ContrastProperty, value); }
		}

		/// <summary>
		/// SetupShader sets these handles and Render writes through them, so SetupShader must run
		/// first.
		/// </summary>
		CD3D10EffectScalarVar _force;
		CD3D10EffectScalarVar _effectrate;

		public ContrastPixelShader()
		{
		}

		protected override void SetupShader()
		{
			EffectBase.AttachResource( "WPFLibCS.PixelShader.Contrast.ps", EffectBody );

			_force = EffectBody.GetScalarValueVar("g_force");
			_effectrate = EffectBody.GetScalarValueVar("g_effectrate");

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{

			DoBind(this, ForceProperty, source);
			DoBind(this, EffectRateProperty, source);
			DoBind(this, ContrastProperty, source);

			base.DataBinding(source);
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest,Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture dt = null;

			try
			{
				SrcTexture.Set(src);

				// The default EffectRate of 0.0 lands in this branch.
				if (EffectRate >= 0.0)
				{
					_force.Set(Force);
					_effectrate.Set(EffectRate);
				}
				else
				{
					_force.Set(1.0 - Contrast);
					// Example: Contrast 0.3 gives force 0.7, er 0.6 and effect rate 0.3. Contrast
					// -0.8 gives force 1.8 and er 1.6, which is clamped to 1.0 for an effect rate
					// of 0.5.
					Double er = Math.Abs(Contrast * 2.0);
					er = Math.Max(er, 0.0);
					_effectrate.Set(Math.Min(er, 1.0) * 0.5);
				}

				dt = CreateDestTexture(dest, szDest);

				CD3D10Wrapper.DoHLSLRender(Technique, 0, dt, rcSrc, poly, RenderAlpha);

				// Clearing dt before returning keeps the finally block from disposing the texture
				// handed to the caller.
				DesignTexture dtx = dt;
				dt = null;
				return dtx;
			}
			finally
			{
				if (dt != null)
				{
					dt.Dispose();
				}
			}
		}
	}
}
