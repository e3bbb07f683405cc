/*
 * Applies a bloom pass to a texture through a Direct3D 10 effect loaded from the embedded Bloom.ps
 * resource. SetupShader attaches that resource and caches handles to four scalar shader variables.
 * DataBinding links the four matching dependency properties to a source. Render copies the current
 * property values into those handles, draws pass 0 of the technique into a new destination texture
 * and returns it. SetupShader must have run before Render, because Render writes through the
 * cached handles.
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
	/// ブルーム効果を提供するピクセルシェーダー
	/// </summary>
	public class BloomPixelShader : PixelShaderBase
	{
		/// <summary>
		/// All four properties default to 1.0, and Render passes each value unchanged to its shader
		/// variable.
		/// </summary>
		public static readonly DependencyProperty BaseIntensityProperty =
			DependencyProperty.Register("BaseIntensity",
			typeof(Double), typeof(BloomPixelShader),
			new PropertyMetadata(1.0));

		public static readonly DependencyProperty BaseSaturationProperty =
			DependencyProperty.Register("BaseSaturation",
			typeof(Double), typeof(BloomPixelShader),
			new PropertyMetadata(1.0));

		public static readonly DependencyProperty BloomIntensityProperty =
			DependencyProperty.Register("BloomIntensity",
			typeof(Double), typeof(BloomPixelShader),
			new PropertyMetadata(1.0));

		public static readonly DependencyProperty BloomSaturationProperty =
			DependencyProperty.Register("BloomSaturation",
			typeof(Double), typeof(BloomPixelShader),
			new PropertyMetadata(1.0));




		/// <summary>
		/// Getters go through GetAnimateValue while setters use plain SetValue, and Render reads
		/// these getters each time it draws.
		/// </summary>
		public Double BaseIntensity
		{
			get { return (Double)GetAnimateValue(BaseIntensityProperty); }
			set { SetValue(BaseIntensityProperty, value); }
		}
		public Double BaseSaturation
		{
			get { return (Double)GetAnimateValue(BaseSaturationProperty); }
			set { SetValue(BaseSaturationProperty, value); }
		}
		public Double BloomIntensity
		{
			get { return (Double)GetAnimateValue(BloomIntensityProperty); }
			set { SetValue(BloomIntensityProperty, value); }
		}
		public Double BloomSaturation
		{
			get { return (Double)GetAnimateValue(BloomSaturationProperty); }
			set { SetValue(BloomSaturationProperty, value); }
		}


		/// <summary>
		/// These handles stay null until SetupShader assigns them from g_BaseIntensity,
		/// g_BaseSaturation, g_BloomIntensity and g_BloomSaturation.
		/// </summary>
		private CD3D10EffectScalarVar _baseintensity;
		private CD3D10EffectScalarVar _basesaturation;
		private CD3D10EffectScalarVar _bloomintensity;
		private CD3D10EffectScalarVar _bloomsaturation;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BloomPixelShader()
		{
		}

		protected override void SetupShader()
		{
			EffectBase.AttachResource( "WPFLibCS.PixelShader.Bloom.ps", EffectBody );

			// The handles are looked up after the resource is attached to EffectBody and before
			// base.SetupShader runs.
			_baseintensity = EffectBody.GetScalarValueVar("g_BaseIntensity");
			_basesaturation = EffectBody.GetScalarValueVar("g_BaseSaturation");
			_bloomintensity = EffectBody.GetScalarValueVar("g_BloomIntensity");
			_bloomsaturation = EffectBody.GetScalarValueVar("g_BloomSaturation");

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{
	
			DoBind(this, BaseIntensityProperty, source);
			DoBind(this, BaseSaturationProperty, source);
			DoBind(this, BloomIntensityProperty, source);
			DoBind(this, BloomSaturationProperty, source);

			base.DataBinding(source);
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest,Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture dt = null;

			try
			{
				SrcTexture.Set(src);

				// The shader variables are written before DoHLSLRender, so the draw uses the
				// property values of this call.
				_baseintensity.Set(BaseIntensity );
				_basesaturation.Set(BaseSaturation);
				_bloomintensity.Set(BloomIntensity);
				_bloomsaturation.Set(BloomSaturation);


				dt = CreateDestTexture(dest, szDest);

				CD3D10Wrapper.DoHLSLRender(Technique, 0, dt, rcSrc, poly, RenderAlpha);

				// Moving the texture to dtx and clearing dt hands ownership to the caller. The
				// finally block then disposes dt only if an exception came after
				// CreateDestTexture.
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
