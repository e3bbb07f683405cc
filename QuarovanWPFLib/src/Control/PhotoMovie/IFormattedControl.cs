/*
 * Render-matrix provider: builds a DesignMatrix4x4 from an IMatrixHandlingControl and a render
 * target. It repeats that interface's align edges and transform origin, and adds text animation
 * type and stroke width.
 */
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Control.PhotoMovie
{
	public interface IFormattedControl
	{
		DesignMatrix4x4 GetRenderMatrix(IMatrixHandlingControl control, CD2DRenderTarget rendertarget);
        TextAnimationType AnimationType { get; }
        double TotalStrokeWidth { get; }
        double AlignLeft { get; }
        double AlignRight { get; }
        double AlignTop { get; }
        double AlignBottom { get; }
        Point TransformOrigin { get; }
	}
}
