/*
 * Produces a string from a from-string, a destination string and a double time.
 */
using System;
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Behavior;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Control
{
	public interface IStringAniamtionConverter
	{
		string Convert(string from, string dest, double mytime);
	}
}
