/*
 * Layout values a control exposes for matrix building: four align edges, a transform origin, an
 * aspect taken from a render target, and horizontal and vertical render ratios.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control
{
	public interface IMatrixHandlingControl
	{
		double AlignLeft { get; }
		double AlignTop { get; }
		double AlignRight { get; }
		double AlignBottom { get; }
		Point TransformOrigin { get; }
		double GetMyAspect(CD2DRenderTarget rendertarget);
		double GetHorzRenderRatio();
		double GetVertRenderRatio();
	}
}
