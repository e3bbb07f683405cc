/*
 * Nine values: None is 0, the corners are 1 to 4, and the edges are 5 to 8.
 */
using System.Xml.XPath;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
	public enum FramePosition
	{
		None,
		TopLeft,  TopRight,  BottomLeft,  BottomRight,
		Top,   Bottom,   Left,  Right,
	}
}
