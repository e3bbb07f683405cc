/*
 * Abstract plug-in contract: subclasses supply name, info, params, version and assembly info, and
 * the loader assigns Asm after instantiating.
 */
using System.Reflection;
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.AppHandler
{
	public abstract class PlugInBase : IQuarovanPlugin, IBasicPlugin
	{
		public abstract string Name { get; }

		public abstract string Info { get; }

		public abstract object[] Params { get; }

		public abstract int Version { get; }

		public abstract AssemblyInfo AsmInfo { get; }

		public Assembly Asm { get; set; }

		protected PlugInBase()
		{
		}
	}
}
