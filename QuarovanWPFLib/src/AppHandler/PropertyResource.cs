/*
 * Holds a key string and a target string, set only by the constructor.
 */
using System.Windows;
using System.Xml.XPath;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.AppHandler
{
	public class PropertyResource
	{
		public PropertyResource(string key, string target)
		{
			Key = key;
			Target = target;
		}
		public string Key { get; private set; }
		public string Target { get; private set; }
	}

}
