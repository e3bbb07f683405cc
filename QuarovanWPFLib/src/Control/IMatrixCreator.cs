/*
 * Declares only MatrixCreateDelegate, which builds a MatrixResourceBase from a
 * PencilViewModelBase.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Resources;
using Quarovan.WPFLib.ViewModels;

namespace Quarovan.WPFLib.Control
{
	public delegate MatrixResourceBase MatrixCreateDelegate(PencilViewModelBase viewmodel);
}
