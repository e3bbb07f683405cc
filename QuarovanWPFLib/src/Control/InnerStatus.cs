/*
 * Control lifecycle states: Initial (0), StandBy, Running and CacheReleased (3).
 */
using System.Xml.XPath;
using System.Windows;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Control
{
	public enum InnerStatus
	{
		Initial,
		StandBy,
		Running,
		CacheReleased,
	}

}
