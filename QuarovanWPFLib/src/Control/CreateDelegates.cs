/*
 * Factory shapes that build a pixel shader or a WPF UserControl view from a PencilViewModelBase.
 */
using System.Windows.Controls;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.ViewModels;

namespace Quarovan.WPFLib.Control
{
	public delegate IPixelShader PixelShaderCreateDelegate(PencilViewModelBase viewmodel);
	public delegate UserControl ViewCreateDelegate(PencilViewModelBase viewmodel);
}
