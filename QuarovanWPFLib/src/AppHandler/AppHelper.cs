/*
 * Static entry points that pass work on to other library classes. They cover startup flags and
 * engine initialization, assembly registration, exception-report wiring, and loading and looking
 * up templates, resources and stock objects through ObjectCreator. They also build cached category
 * trees over the three resource packages. For each kind there is a tree root and a package field.
 * The Recreate method for that kind fills both fields together. The Get*Tree methods and the
 * package properties call it only while their own field is still null.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Reflection;
using System.Xml.XPath;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Control;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;


namespace Quarovan.WPFLib.AppHandler
{
    public static class AppHelper
    {
		#region EntryPoint for Use Accessing
		/// <summary>
		/// The flags are written to Initializer before Initialize is called, so anything Initialize
		/// reads from them already holds these arguments.
		/// </summary>
		static public void InitializeApp( bool isUseWarp, bool isUse8BitTexture )
		{
            Initializer.UseWarpFlag = isUseWarp;
            Initializer.Use8bitTexture = isUse8BitTexture;
			Initializer.Initialize();
		}
        static public int CompareHashKey(string path, string key)
        {
            return EngineControler.CompareHashKey(path, key);
        }
        /// <summary>
        /// This is one-way: nothing here sets VideoCacheTask.IsPreRenderOnly back to false.
        /// </summary>
        static public void SetPreRenderOnly()
        {
            VideoCacheTask.IsPreRenderOnly = true;
        }

		#endregion

		#region EntryPoint for adapt exe
		/// <summary>
		/// Registers the assembly returned by Assembly.GetEntryAssembly.
		/// </summary>
		static public void InitializeAssembly()
		{
			InitializeAssembly(Assembly.GetEntryAssembly());
		}
		/// <summary>
		/// FileName receives Assembly.FullName, which is the display name (name, version, culture,
		/// key token) and not a path on disk.
		/// </summary>
		static public void InitializeAssembly(Assembly myexe)
		{
			AssemblyHandler.AppendAddOn
				(
					new AssemblyInfo()
					{
						FileName = myexe.FullName,
						TargetAssembly = myexe,
					}
				);
		}
        /// <summary>
        /// Both values are stored in static members of CommonException, so a later call replaces
        /// the dispatcher and delegate for the whole process.
        /// </summary>
        static public void SetExceptionReport( System.Windows.Threading.Dispatcher dispatcher, RaiseReportDelegate func )
        {
            CommonException.UIDispatcher = dispatcher;
            CommonException.RaiseReportDelegateFunc = func;
        }

		#endregion

		#region EntryPoint for resource
		/// <summary>
		/// Each loader hands its single string to the ObjectCreator method of the same name. The
		/// Get methods also pass a ContextHandler, while the Info methods take only the name.
		/// </summary>
		static public void AddTemplateFile( string file )    { ObjectCreator.AddTemplateFile( file ); }
		static public void AddTemplateResource( string path )  { ObjectCreator.AddTemplateResource( path ); }
		static public void AddResourceFile( string file )    { ObjectCreator.AddResourceFile( file ); }
		static public void AddResourceResource( string resource )    { ObjectCreator.AddResourceResource( resource ); }
		static public void AddStockObjectFile( string file ) { ObjectCreator.AddStockObjectFile( file ); }
		static public void AddStockObjectResource( string resource ) { ObjectCreator.AddStockObjectResource( resource ); }
		static public DesignCanvas GetTemplate(string name, ContextHandler handler)
		{ return ObjectCreator.GetTemplate(name, handler); }
		static public Resource GetResource(string name, ContextHandler handler)
		{ return ObjectCreator.GetResource(name, handler); }
		static public IBasicModelElement GetStockObject(string name, ContextHandler handler)
		{ return ObjectCreator.GetStockObject(name, handler); }
		static public ResourceTarget GetTemplateInfo(string name) { return ObjectCreator.GetTemplateInfo(name); }
		static public ResourceTarget GetResourceInfo(string name) { return ObjectCreator.GetResourceInfo(name); }
		static public ResourceTarget GetStockObjectInfo(string name) { return ObjectCreator.GetStockObjectInfo(name); }

		#endregion
		
		#region EntryPoint for Tree
		/// <summary>
		/// These fields stay null until the matching Recreate method assigns the root and its
		/// package together.
		/// </summary>
		static private TreeNode _templatetreeroot = null;
		static private TreeNode _resourcetreeroot = null;
		static private TreeNode _stockobjecttreeroot = null;
		static private ResourcePackage _templatepackage = null;
		static private ResourcePackage _resourcepackage = null;
		static private ResourcePackage _stockobjectpackage = null;
		/// <summary>
		/// On the first call, or whenever the root is null, this builds the tree. Later calls
		/// return the same instance until a Recreate method replaces it.
		/// </summary>
		static public TreeNode GetTemplateTree()
		{
			if( null == _templatetreeroot )
				return RecreateTemplateTree();
			return _templatetreeroot;
		}
		static public TreeNode GetResourceTree()
		{
			if( null == _resourcetreeroot )
				return RecreateResourceTree();
			return _resourcetreeroot;
		}
		static public TreeNode GetStockObjectTree()
		{
			if( null == _stockobjecttreeroot )
				return RecreateStockObjectTree();
			return _stockobjecttreeroot;
		}
		/// <summary>
		/// Builds a fresh root from a freshly fetched package, so trees handed out earlier keep
		/// their old structure. A target is added as a leaf once per path from GetCategorys. An
		/// empty Category therefore places it among the root's own leaves.
		/// </summary>
		static public TreeNode RecreateTemplateTree()
		{
			_templatetreeroot = new TreeNode();
			_templatepackage = ObjectCreator.GetTemplates();
			foreach( ResourceTarget rt in _templatepackage.Resources )
			{
				foreach( string[] split in TreeHelper.GetCategorys( rt.Category ) )
					_templatetreeroot.AddLeaf( rt, split );
			}
			return _templatetreeroot;
		}
		static public TreeNode RecreateResourceTree()
		{
			_resourcetreeroot = new TreeNode();
			_resourcepackage = ObjectCreator.GetResources();
			foreach( ResourceTarget rt in _resourcepackage.Resources )
			{
				foreach( string[] split in TreeHelper.GetCategorys( rt.Category ) )
					_resourcetreeroot.AddLeaf( rt, split );
			}
			return _resourcetreeroot;
		}
		static public TreeNode RecreateStockObjectTree()
		{
			_stockobjecttreeroot = new TreeNode();
			_stockobjectpackage = ObjectCreator.GetStockObjects();
			foreach( ResourceTarget rt in _stockobjectpackage.Resources )
			{
				foreach( string[] split in TreeHelper.GetCategorys( rt.Category ) )
					_stockobjecttreeroot.AddLeaf( rt, split );
			}
			return _stockobjecttreeroot;
		}

		#endregion
		
		#region EntryPoint for Package
		/// <summary>
		/// Reading a package while it is null also rebuilds the matching tree, because the package
		/// field is assigned only inside Recreate.
		/// </summary>
		static public ResourcePackage TemplatePackage
		{ get { if( null == _templatepackage ) RecreateTemplateTree(); return _templatepackage; } }
		static public ResourcePackage ResourcePackage
		{ get { if( null == _resourcepackage ) RecreateResourceTree(); return _resourcepackage; } }
		static public ResourcePackage StockobjectPackage
		{ get { if( null == _stockobjectpackage ) RecreateStockObjectTree(); return _stockobjectpackage; } }
		
		#endregion
	}

	/// <summary>
	/// Video output formats, with values 0 to 2 in declared order.
	/// </summary>
	public enum MovieFormat
	{
		VideoWMV3,
		VideoH264,
		VideoAVI,
	}
}
