/*
 * How a frame fills space: none, tile, stretch or mirrored tile.
 */
using System.Xml.XPath;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Common
{
	public enum FrameStretch
	{
		None,
		Tile,
		Stretch,
		MirrorTile,
	}
}
