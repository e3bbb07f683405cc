/*
 * Adjusts brightness with an effect from Brightness.ps that takes two scalars, g_force and
 * g_effectrate. Render picks their values in one of two ways. A non-negative EffectRate sends
 * Force and EffectRate as they are. A negative EffectRate derives both values from Brightness
 * instead. SetupShader caches the two handles and must run before Render.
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
	/// 明るさを調整するピクセルシェーダー
	/// </summary>
	public class BrightnessPixelShader : PixelShaderBase
	{
		public static readonly DependencyProperty ForceProperty =
			DependencyProperty.Register("Force",
			typeof(Double), typeof(BrightnessPixelShader),
			new PropertyMetadata(1.0));
		/// <summary>
		/// The default of 0.0 selects the direct Force/EffectRate branch in Render, so Brightness
		/// has no effect until EffectRate is made negative.
		/// </summary>
		public static readonly DependencyProperty EffectRateProperty =
			DependencyProperty.Register("EffectRate",
			typeof(Double), typeof(BrightnessPixelShader),
			new PropertyMetadata(0.0));
		/// <summary>
		/// Brightness has no shader variable of its own and reaches the shader only through the
		/// negative-EffectRate branch of Render.
		/// </summary>
		public static readonly DependencyProperty BrightnessProperty =
			DependencyProperty.Register("Brightness",
			typeof(Double), typeof(BrightnessPixelShader),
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
		public Double Brightness
		{
			get { return (Double)GetAnimateValue(BrightnessProperty); }
			set { SetValue(BrightnessProperty, value); }
		}

		CD3D10EffectScalarVar _force;
		CD3D10EffectScalarVar _effectrate;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BrightnessPixelShader()
		{
		}

		/// <summary>
		/// カスタムピクセルシェーダーを作成します。
		/// </summary>
		protected override void SetupShader()
		{
			EffectBase.AttachResource("WPFLibCS.PixelShader.Brightness.ps", EffectBody);

			_force = EffectBody.GetScalarValueVar("g_force");
			_effectrate = EffectBody.GetScalarValueVar("g_effectrate");

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{

			DoBind(this, ForceProperty, source);
			DoBind(this, EffectRateProperty, source);
			DoBind(this, BrightnessProperty, source);

			base.DataBinding(source);
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest,Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture dt = null;

			try
			{
				SrcTexture.Set(src);

				if (EffectRate >= 0.0)
				{
					_force.Set(Force);
					_effectrate.Set(EffectRate);
				}
				else
				{
					// Example: Brightness 0.3 gives force 0.7 and effect rate 0.6. Brightness -0.3
					// gives force 1.3 and effect rate 0.6, so the sign changes only force. A
					// Brightness with magnitude above 0.5 yields an effect rate over 1.0.
					_force.Set(1.0 - Brightness);
					_effectrate.Set(Math.Abs(Brightness) * 2);
				}

				dt = CreateDestTexture(dest, szDest);

				CD3D10Wrapper.DoHLSLRender(Technique, 0, dt, rcSrc, poly, RenderAlpha);

				// Ownership passes to the caller here. dt is cleared so the finally block disposes
				// the texture only on failure.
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
