/*
 * Reads key/target pairs from XML. The public GetResources scans the direct children of the given
 * node for PropertyResources elements in the ObjectCreator.ResourcePrefix namespace. For each one,
 * the private overload collects its Key children in that namespace as PropertyResource objects.
 */
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.ViewModels;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;

namespace Quarovan.WPFLib.AppHandler
{
	public static class PropertyResourceHelper
	{
		static private PropertyResource GetResource(IXPathNavigable elm)
		{
			XPathNavigator xnav = elm.CreateNavigator();
			// XPathNavigator.GetAttribute returns an empty string for a missing attribute, so Key
			// and Target are never null here.
			string key = xnav.GetAttribute("Key", string.Empty);
			string target = xnav.GetAttribute("Target", string.Empty);
			return new PropertyResource(key, target);
		}
		static private void GetResources(IXPathNavigable elm, List<PropertyResource> list)
		{
			XPathNavigator xnav = elm.CreateNavigator();
			if (xnav.MoveToFirstChild())
			{
				do
				{
					if ((xnav.NamespaceURI == ObjectCreator.ResourcePrefix) && (xnav.LocalName == "Key"))
						list.Add(GetResource(xnav));
				} while (xnav.MoveToNext());
			}
		}
		/// <summary>
		/// Pairs from several PropertyResources blocks are merged in document order. With no match,
		/// the result is an empty array.
		/// </summary>
		static public PropertyResource[] GetResources(IXPathNavigable elm)
		{
			XPathNavigator xnav = elm.CreateNavigator();
			List<PropertyResource> list = new List<PropertyResource>();
			if (xnav.MoveToFirstChild())
			{
				do
				{
					if ((xnav.NamespaceURI == ObjectCreator.ResourcePrefix) && (xnav.LocalName == "PropertyResources"))
						GetResources(xnav, list);
				} while (xnav.MoveToNext());
			}
			return list.ToArray();
		}
	}
}
