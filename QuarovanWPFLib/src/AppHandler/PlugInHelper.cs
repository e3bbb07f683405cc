/*
 * Finds plug-in assemblies on disk and inspects their public concrete classes, either listing
 * those assignable to a given type or instantiating each one and keeping the PlugInBase instances,
 * tagged with their source assembly.
 */
using System.Reflection;
using System.Collections.Generic;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.AppHandler
{
	public static class PlugInHelper
	{
		public static System.Type[] GetTargetTypes(Assembly asm, System.Type target)
		{
			var res = new List<System.Type>();
			foreach (var type in asm.GetTypes())
			{
				if (type.IsClass && type.IsPublic && !type.IsAbstract && target.IsAssignableFrom(type))
				{
					res.Add(type);
				}
			}
			return res.ToArray();
		}

		public static PlugInBase[] GetPlugInBase(Assembly asm)
		{
			var res = new List<PlugInBase>();
			foreach (var type in asm.GetTypes())
			{
				if (type.IsClass && type.IsPublic && !type.IsAbstract)
				{
					try
					{
						// Every public concrete class is instantiated, not only plug-ins; classes
						// whose creation throws, such as those without a public parameterless
						// constructor, are skipped by the empty catch.
						var temp = asm.CreateInstance(type.FullName) as PlugInBase;
						if (temp != null)
						{
							temp.Asm = asm;
							res.Add(temp);
						}
					}
					catch
					{
					}
				}
			}
	
			return res.ToArray();
		}

		public static Assembly[] SearchPlugIn(string pattern)
		{
			// A relative pattern is resolved against the entry assembly's folder, then split into
			// directory and file parts; for example, plugins\*.dll searches the plugins folder
			// beside the executable for *.dll.
			if (!System.IO.Path.IsPathRooted(pattern))
			{
				string path = System.IO.Path.Combine(
					System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
					pattern);

				pattern = System.IO.Path.GetDirectoryName(path);
				string file = System.IO.Path.GetFileName(path);

				pattern = System.IO.Path.GetFullPath(pattern);
				return AssemblyHandler.GetAssembly(pattern, file);
			}
			else
			{
				string dir = System.IO.Path.GetDirectoryName(pattern);
				string file = System.IO.Path.GetFileName(pattern);
				return AssemblyHandler.GetAssembly(System.IO.Path.GetFullPath(dir), file);
			}
		}
	}
}
