/*
 * A single-method contract that checks one IAttribute and returns void, the same shape as
 * ValidCheckDelegate.
 */
using System.Xml.XPath;
using System.Windows;
using System.Windows.Media.Animation;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	public interface IValidator
	{
		void Valid(IAttribute attr);
	}
}
