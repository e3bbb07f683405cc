/*
 * Loop modes reported as ActiveAnimationLoop. None is 0 and Inherit is 5.
 */
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
	public enum AnimationLoopType
	{
		None,
		Loop,
		ReverseLoop,
		LoopTime,
		ReverseLoopTime,
		Inherit,
	}
}
