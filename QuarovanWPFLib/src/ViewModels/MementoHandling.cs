/*
 * Declares only ActualValueGetterDelegate, which takes a property name and returns an object, the
 * same shape as ActualValueGetter on IBasicChildControl.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels
{
	public delegate object ActualValueGetterDelegate(string prop);
}
