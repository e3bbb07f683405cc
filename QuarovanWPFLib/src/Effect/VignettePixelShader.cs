/*
 * Draws a vignette by reusing the edge-shadow shader variables of EdgeShadowPixelShader and adding
 * an aspect factor and an overlay choice. Render computes the two aspect values from the source
 * size and sets the center, Radius, Theta and shadow color. It then picks technique pass 2 for
 * overlay mode or pass 1 otherwise.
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
	/// ビネット効果を提供するピクセルシェーダー
	/// </summary>
	public class VignettePixelShader : EdgeShadowPixelShader
	{
		public static readonly DependencyProperty AspectProperty =
			DependencyProperty.Register("Aspect",
			typeof(double), typeof(VignettePixelShader),
			new PropertyMetadata(1.0));

		/// <summary>
		/// OverlayMode is read with GetValue, not GetAnimateValue. Both Overlay and オーバーレイ select
		/// pass 2 in Render.
		/// </summary>
		public static readonly DependencyProperty OverlayModeProperty =
			DependencyProperty.Register("OverlayMode",
			typeof(PixelShaderOverlayMode), typeof(VignettePixelShader),
			new PropertyMetadata(PixelShaderOverlayMode.Blend));

		/// <summary>
		/// アスペクト比を取得/設定する。
		/// </summary>
		public double Aspect
		{
			get { return (double)GetAnimateValue(AspectProperty); }
			set { SetValue(AspectProperty, value); }
		}

		/// <summary>
		/// オーバーレイモードを取得/設定します。
		/// </summary>
		public PixelShaderOverlayMode OverlayMode
		{
			get { return (PixelShaderOverlayMode)GetValue(OverlayModeProperty); }
			set { SetValue(OverlayModeProperty, value); }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public VignettePixelShader()
		{
		}

		protected override void DataBinding(object source)
		{
			// The base bindings are made before the two added here.
			base.DataBinding(source);

			DoBind(this, AspectProperty, source);
			DoBind(this, OverlayModeProperty, source);
		}
		
		protected override DesignTexture Render(DesignTexture src, DesignTexture dest,Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture dt = null;

			try
			{
				SrcTexture.Set(src);

				Size szSrc = src.GetSize();

				// Example with Aspect 1: an 800x600 source gives X 1 and Y 0.75, and a 600x800
				// source gives X 0.75 and Y 1. With AspectBySource set, the source size is
				// ignored, X is Aspect and Y is 1.
				if (AspectBySource)
				{
					psAspectX.Set(Aspect);
					psAspectY.Set(1);
				}
				else if (szSrc.Width > szSrc.Height)
				{
					psAspectX.Set(Aspect);
					psAspectY.Set(szSrc.Height / szSrc.Width);
				}
				else
				{
					psAspectX.Set(szSrc.Width / szSrc.Height * Aspect);
					psAspectY.Set(1);
				}
				psCenterX.Set(CenterPosition.X);
				psCenterY.Set(CenterPosition.Y);

				psRardius.Set(Radius);
				psTheta.Set(Theta);
				// The shadow color goes to the shader as four doubles in red, green, blue, alpha
				// order.
				psShadowColor.Set(new Double[]{ShadowColor.Red, ShadowColor.Green, ShadowColor.Blue, ShadowColor.Alpha});

				dt = CreateDestTexture(dest, szDest);

				if( OverlayMode == PixelShaderOverlayMode.Overlay || 
					OverlayMode == PixelShaderOverlayMode.オーバーレイ )
				{
					CD3D10Wrapper.DoHLSLRender(Technique, 2, dt, rcSrc, poly, RenderAlpha);
				}
				else
				{
					CD3D10Wrapper.DoHLSLRender(Technique, 1, dt, rcSrc, poly, RenderAlpha);
				}

				// Clearing dt hands the texture to the caller and limits disposal in the finally
				// block to failures.
				DesignTexture dtx = dt;
				dt = null;
				return dtx;
			}
			finally
			{
				if( dt!=null )
				{
					dt.Dispose();
				}
			}
		}
	}
}
