/*
 * Kinds of animated data: none, a double, a point, or a double array.
 */
using System;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
	public enum AnimationDataType
	{
		None,
		Double,
		Point,
		DoubleArray,
	}
}
