/*
 * Exposes a WPF IEasingFunction and a method returning another IEasingFunction.
 */
using System;
using System.Windows.Media.Animation;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
	public interface IEasingFunctionViewModel
	{
		IEasingFunction Func { get; }
		IEasingFunction CloneFreezedFunc(); 
	}
}
