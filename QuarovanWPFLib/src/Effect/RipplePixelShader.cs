/*
 * Draws a ripple distortion using the effect in Ripple.ps. SetupShader caches five scalar handles,
 * and DataBinding links the four dependency properties to a source. Render splits CenterPosition
 * into separate horizontal and vertical scalars and sends Amplitude, Frequency and Phase as they
 * are. It then draws technique pass 0 into a new destination texture and returns that texture to
 * the caller.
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
	/// 波紋効果を提供するピクセルシェーダー
	/// </summary>
	public class RipplePixelShader : PixelShaderBase
	{
		/// <summary>
		/// The default is (0.5, 0.5), and its X and Y go to g_centerhorz and g_centervert.
		/// </summary>
		public static readonly DependencyProperty CenterPositionProperty =
			DependencyProperty.Register("CenterPosition",
			typeof(Point), typeof(RipplePixelShader),
			new PropertyMetadata(new Point(0.5, 0.5)));
		/// <summary>
		/// Defaults are amplitude 0.1, frequency 50.0 and phase 0.0, and none is clamped or checked
		/// before it reaches the shader.
		/// </summary>
		public static readonly DependencyProperty AmplitudeProperty =
			DependencyProperty.Register("Amplitude",
			typeof(Double), typeof(RipplePixelShader),
			new PropertyMetadata(0.1));
		public static readonly DependencyProperty FrequencyProperty =
			DependencyProperty.Register("Frequency",
			typeof(Double), typeof(RipplePixelShader),
			new PropertyMetadata(50.0));
		public static readonly DependencyProperty PhaseProperty =
			DependencyProperty.Register("Phase",
			typeof(Double), typeof(RipplePixelShader),
			new PropertyMetadata(0.0));

		/// <summary>
		/// 中心位置を取得/設定します。
		/// </summary>
		public Point CenterPosition
		{
			get { return (Point)GetAnimateValue(CenterPositionProperty); }
			set { SetValue(CenterPositionProperty, value); }
		}

		/// <summary>
		/// 振幅を取得/設定する。
		/// </summary>
		public Double Amplitude
		{
			get { return (Double)GetAnimateValue(AmplitudeProperty); }
			set { SetValue(AmplitudeProperty, value); }
		}

		/// <summary>
		/// 周波数を取得/設定する。
		/// </summary>
		public Double Frequency
		{
			get { return (Double)GetAnimateValue(FrequencyProperty); }
			set { SetValue(FrequencyProperty, value); }
		}

		/// <summary>
		/// 位相を取得/設定する。
		/// </summary>
		public Double Phase
		{
			get { return (Double)GetAnimateValue(PhaseProperty); }
			set { SetValue(PhaseProperty, value); }
		}

		/// <summary>
		/// SetupShader assigns these handles and Render writes through them, so they must be looked
		/// up before the first draw.
		/// </summary>
		CD3D10EffectScalarVar _centerhorz;
		CD3D10EffectScalarVar _centervert;
		CD3D10EffectScalarVar _amplitude;
		CD3D10EffectScalarVar _frequency;
		CD3D10EffectScalarVar _phase;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public RipplePixelShader()
		{
		}

		/// <summary>
		/// カスタムピクセルシェーダーを作成します。
		/// </summary>
		protected override void SetupShader()
		{
			// The handles are fetched after the resource is attached to EffectBody and before
			// base.SetupShader is called.
			EffectBase.AttachResource("WPFLibCS.PixelShader.Ripple.ps", EffectBody);

			_centerhorz = EffectBody.GetScalarValueVar("g_centerhorz");
			_centervert = EffectBody.GetScalarValueVar("g_centervert");
			_amplitude = EffectBody.GetScalarValueVar("g_amplitude");
			_frequency = EffectBody.GetScalarValueVar("g_frequency");
			_phase = EffectBody.GetScalarValueVar("g_phase");

			base.SetupShader();
		}

		protected override void DataBinding(object source)
		{

			DoBind(this, CenterPositionProperty, source);
			DoBind(this, AmplitudeProperty, source);
			DoBind(this, FrequencyProperty, source);
			DoBind(this, PhaseProperty, source);

			base.DataBinding(source);
		}

		protected override DesignTexture Render(DesignTexture src, DesignTexture dest,Rect rcSrc, CD3DSquarePoly poly, Size szInter, bool cansrcdispose, Size szDest)
		{
			DesignTexture dt = null;

			try
			{
				SrcTexture.Set(src);

				// A Point has no single scalar to match, so its two coordinates are written to two
				// scalar variables.
				_centerhorz.Set(CenterPosition.X);
				_centervert.Set(CenterPosition.Y);

				_amplitude.Set(Amplitude);
				_frequency.Set(Frequency);
				_phase.Set(Phase);


				dt = CreateDestTexture(dest, szDest);

				CD3D10Wrapper.DoHLSLRender(Technique, 0, dt, rcSrc, poly, RenderAlpha);

				// Ownership moves to the caller. dt is nulled so the finally block disposes the
				// texture only if CreateDestTexture succeeded and a later step threw.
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
