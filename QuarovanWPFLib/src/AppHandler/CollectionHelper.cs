/*
 * Disposes every IDisposable element of a list, then empties the list; other elements are removed
 * without disposal.
 */
using System;
using System.Collections;

namespace Quarovan.WPFLib.AppHandler
{
	public static class CollectionHelper
	{
		public static void Disposing(IList collections)
		{
			foreach (object item in collections)
			{
				IDisposable disposable = item as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			collections.Clear();
		}
	}
}
