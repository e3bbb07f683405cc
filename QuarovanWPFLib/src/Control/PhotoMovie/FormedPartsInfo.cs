/*
 * A mutable value type pairing an integer index with a double width.
 */
using System;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control.PhotoMovie;
namespace Quarovan.WPFLib.Control.PhotoMovie
{
	public struct FormedPartsInfo
	{
		public int Index;
		public double Width;
	}
}
