/*
 * Resolves class names to new instances and keeps three static, name-keyed registries of XML nodes
 * for templates, resources and stock objects. Each Create method first tries the name inside the
 * namespace of its expected base type, then asks AssemblyHandler to search loaded assemblies, and
 * checks the result with a cast before returning it. The registries are filled from a loaded
 * XmlDocument, a file or an embedded resource. The root element picks the registry, and each child
 * element is stored under its Name attribute in the ResourcePrefix namespace. Lookups either
 * return the stored node or parse it into a new DesignCanvas, Resource or model element. The Check
 * methods let a caller learn a document's kind before loading it with AddData, and
 * ReleaseAllResource empties all three registries.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Quarovan.WPFLib.Effect;
using Quarovan.WPFLib.Control;
using System.Security.Permissions;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Resources;


namespace Quarovan.WPFLib.Common.PhotoMovie
{
	/// <summary>
	/// オブジェクト生成クラス
	/// </summary>
	public static class ObjectCreator
	{
		/// <summary>
		/// 未登録エラー再現モード
		/// &lt;strng&gt;
		/// 全て登録されているアプリならこれをtrueにして登録テストをしてもいいかも。
		/// </strng&gt;
		/// </summary>
		public static bool RaiseExceptionRegisted {
			get {
				return _raiseexceptionregisted;
			}
			// When true, adding a name that is already registered in any of the three registries
			// throws the matching AlreadyRegistered error. When false, the default, the duplicate
			// is dropped and the first entry stays. OverwriTetemplate ignores this flag.
			set {
				_raiseexceptionregisted = value;
			}
		}
		/// <summary>
		/// DesignElementの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static IDesignElement CreateDesignElement(string name)
		{
			// A Type.GetType name without an assembly qualifier is looked up only in the assembly
			// making the call and in the core library, so this step finds only classes beside
			// ObjectCreator. For name "Slide" it asks for "<namespace of IDesignElement>.Slide",
			// and it yields null when nothing matches.
			Type mytype = Type.GetType(typeof(IDesignElement).Namespace + "." + name);
			if (mytype != null)
			{
				// Activator needs a public parameterless constructor and throws when there is
				// none. A type that exists but is not an IDesignElement casts to null here and
				// falls through to the assembly search instead of failing.
				IDesignElement temp = Activator.CreateInstance(mytype) as IDesignElement;
				if (temp != null)
					return temp;
			}
			// The assembly search is handed the Model category and the expected type. A null
			// result means nothing was found and becomes a FailedToCreateObject error.
			mytype = GetTypeAssembly(name, CreateType.Model, typeof(IDesignElement));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			IDesignElement target = Activator.CreateInstance(mytype) as IDesignElement;
			// The cast catches a found type that does not implement IDesignElement; that case also
			// raises FailedToCreateObject.
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// TryDesignElementの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// この関数は，ObjectCreator.CreateDesignElementと違い例外発生時nullを返却します。
		/// 何か発見できたときは，そのインスタンスを戻すので注意が必要です。
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static IDesignElement TryCreateDesignElement(string name)
		{
			// This uses the same two-step lookup as CreateDesignElement, but a missing type or a
			// failed cast returns null instead of throwing. Exceptions raised while constructing
			// an instance are not caught and still reach the caller.
			Type mytype = Type.GetType(typeof(IDesignElement).Namespace + "." + name);
			if (mytype != null)
			{
				IDesignElement temp = Activator.CreateInstance(mytype) as IDesignElement;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Model, typeof(IDesignElement));
			if (mytype == null)
				return null;
			IDesignElement target = Activator.CreateInstance(mytype) as IDesignElement;
			if (target == null)
				return null;
			return target;
		}

		/// <summary>
		/// AnimationElementの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static AnimationElementBase CreateAnimationElement(string name)
		{
			// AnimationElementBase is a class, so the cast also accepts its subclasses. The
			// namespace tried first is the one that contains AnimationElementBase.
			Type mytype = Type.GetType(typeof(AnimationElementBase).Namespace + "." + name);
			if (mytype != null)
			{
				AnimationElementBase temp = Activator.CreateInstance(mytype) as AnimationElementBase;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Model, typeof(AnimationElementBase));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			AnimationElementBase target = Activator.CreateInstance(mytype) as AnimationElementBase;
			if(target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}

		/// <summary>
		/// PixelShaderEffectElementの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static PixelShaderEffectElement CreatePixelShaderEffectElement(string name)
		{
			// This follows the same flow with PixelShaderEffectElement as both the namespace
			// source and the cast target.
			Type mytype = Type.GetType(typeof(PixelShaderEffectElement).Namespace + "." + name);
			if (mytype != null)
			{
				PixelShaderEffectElement temp = Activator.CreateInstance(mytype) as PixelShaderEffectElement;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Model, typeof(PixelShaderEffectElement));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			PixelShaderEffectElement target = Activator.CreateInstance(mytype) as PixelShaderEffectElement;
			if(target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// ModelElementの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static IBasicModelElement CreateElement(string name)
		{
			// GetStockObject also calls this, passing an XML element's local name. Stock element
			// names must therefore match class names that one of these two steps can reach.
			Type mytype = Type.GetType(typeof(IBasicModelElement).Namespace + "." + name);
			if (mytype != null)
			{
				IBasicModelElement temp = Activator.CreateInstance(mytype) as IBasicModelElement;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Model, typeof(IBasicModelElement));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			IBasicModelElement target = Activator.CreateInstance(mytype) as IBasicModelElement;
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// ViewModelの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <param name="handler">対象のDesignCanvasのHandler</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static IBasicViewModel CreateViewModel(string name, ContextHandlerViewModel handler)
		{
			Type mytype = Type.GetType(typeof(IBasicViewModel).Namespace + "." + name);
			// The handler is the only constructor argument in both steps, so any view model
			// resolved here needs a public constructor that accepts it. A class with only a
			// parameterless constructor makes Activator throw rather than return null.
			object[] param = new object[] { handler };
			if (mytype != null)
			{
				IBasicViewModel temp = Activator.CreateInstance(mytype, param) as IBasicViewModel;
				if (temp != null)
					return temp;
			}
			// View models use the ViewModel category for the assembly search, while the element
			// creators above pass Model.
			mytype = GetTypeAssembly(name, CreateType.ViewModel, typeof(IBasicViewModel));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			IBasicViewModel target = Activator.CreateInstance(mytype, param) as IBasicViewModel;
			if(target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// AnimationActionの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static AnimationAction CreateAnimationAction(string name)
		{
			Type mytype = Type.GetType(typeof(AnimationAction).Namespace + "." + name);
			if (mytype != null)
			{
				AnimationAction temp = Activator.CreateInstance(mytype) as AnimationAction;
				if (temp != null)
					return temp;
			}
			// Animation actions are searched under the Action category; otherwise the flow matches
			// the other creators.
			mytype = GetTypeAssembly(name, CreateType.Action, typeof(AnimationAction));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			AnimationAction target = Activator.CreateInstance(mytype) as AnimationAction;
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// IPixelShaderの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static IPixelShader CreatePixelShader(string name)
		{
			// The first step builds the name from PixelShaderBase's namespace but casts to
			// IPixelShader, so any class there that implements the interface qualifies.
			Type mytype = Type.GetType(typeof(PixelShaderBase).Namespace + "." + name);
			if (mytype != null)
			{
				IPixelShader temp = Activator.CreateInstance(mytype) as IPixelShader;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Action, typeof(IPixelShader));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			IPixelShader target = Activator.CreateInstance(mytype) as IPixelShader;
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// ITransitionの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static ITransition CreateTransition(string name)
		{
			// The first step uses the PixelShaderBase namespace, so a class there that implements
			// ITransition is taken before the assembly search runs.
			Type mytype = Type.GetType(typeof(PixelShaderBase).Namespace + "." + name);
			if (mytype != null)
			{
				ITransition temp = Activator.CreateInstance(mytype) as ITransition;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Action, typeof(ITransition));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			ITransition target = Activator.CreateInstance(mytype) as ITransition;
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// resourceの生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成されたインスタンス</returns>
		/// <remarks>
		/// 1.Quarovan.WPFLib.Modelから検索
		/// 2.アセンブリから検索
		/// </remarks>
		public static ResourceBase CreateResource(string name)
		{
			// This returns a ResourceBase subclass. The two-argument overload further down does
			// the same lookup with a base type chosen by the caller and returns a plain object.
			Type mytype = Type.GetType(typeof(ResourceBase).Namespace + "." + name);
			if (mytype != null)
			{
				ResourceBase temp = Activator.CreateInstance(mytype) as ResourceBase;
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Action, typeof(ResourceBase));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			ResourceBase target = Activator.CreateInstance(mytype) as ResourceBase;
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// ChildControlBase形式のControlを生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成したインスタンス</returns>
		public static ChildControlBase CreateControl(string name)
		{
			// The first step uses the ChildControlBase namespace; the second step filters by
			// ChildControlBase, so a control found only there matches the type of the cast.
			Type mytype = Type.GetType(typeof(ChildControlBase).Namespace + "." + name);
			if (mytype != null)
			{
				ChildControlBase temp = Activator.CreateInstance(mytype) as ChildControlBase;
				if (temp != null)
					return temp;
			}
			// Controls are searched under the Action category, the same as actions, shaders and
			// resources.
			mytype = GetTypeAssembly(name, CreateType.Action, typeof(ChildControlBase));
			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			ChildControlBase target = Activator.CreateInstance(mytype) as ChildControlBase;
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}

		/// <summary>
		/// Unlike the typed creators, this one checks assignability before constructing, so a class
		/// with the same name in the ResourceBase namespace that is not a mytype is never
		/// instantiated. A null mytype returns null before any lookup. When the assembly search
		/// succeeds, mytype is replaced by the class it found, and that class is constructed and
		/// returned as an object.
		/// </summary>
		public static object CreateResource(string name, Type mytype)
		{
			Type newtype = Type.GetType(typeof(ResourceBase).Namespace + "." + name);
			if (mytype == null)
				return null;
			if (newtype != null && mytype.IsAssignableFrom(newtype))
			{
				object temp = Activator.CreateInstance(newtype);
				if (temp != null)
					return temp;
			}
			mytype = GetTypeAssembly(name, CreateType.Action, mytype);

			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			object target = Activator.CreateInstance(mytype);
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}


		/// <summary>
		/// 任意の型の生成
		/// </summary>
		/// <param name="name">生成対象</param>
		/// <returns>生成したインスタンス</returns>
		public static object CreateInstance(string name, Type mytype, CreateType basetype)
		{
			// This skips the namespace step and goes straight to the assembly search, using the
			// category the caller supplies. A null mytype returns null rather than throwing.
			if (mytype == null)
				return null;
			mytype = GetTypeAssembly(name, basetype, mytype);

			if (mytype == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Not Found Type :" + name, typeof(ObjectCreator));
			object target = Activator.CreateInstance(mytype);
			if (target == null)
				throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "Failed Type :" + mytype.GetType().FullName, typeof(ObjectCreator));
			return target;
		}
		/// <summary>
		/// Every type lookup in this class goes through this forwarder to AssemblyHandler.
		/// </summary>
		static Type GetTypeAssembly(string name, CreateType type, Type mytype)
		{
			return AssemblyHandler.GetTypeAssembly(name, type, mytype);
		}
		static Type GetTypeAssembly(string name, CreateType type, Type mytype, Type secondtype)
		{
			return AssemblyHandler.GetTypeAssembly(name, type, mytype, secondtype);
		}
		/// <summary>
		/// システムにあるリソースの取得
		/// </summary>
		/// <param name="resourcename">リソース名に含む名前</param>
		/// <returns>存在しなければnull</returns>
		public static Stream GetSystemResource(string resourcename)
		{
			//まず，ここにあるリソースを探す
			Stream str = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcename);
			// GetManifestResourceStream needs the exact, case-sensitive manifest name and returns
			// null when it is absent, so only a miss here falls back to AssemblyHandler. The
			// caller owns the returned stream and must close it.
			if (str != null)
				return str;
			return AssemblyHandler.GetSystemResource(resourcename);
		}
		/// <summary>
		/// テンプレート情報
		/// </summary>
		/// <param name="path"></param>
		/// <param name="taghash"></param>
		/// <returns></returns>
		static ResourceTarget GetResourceTarget(IXPathNavigable path, Hashtable taghash)
		{
			// This returns null for a null node or for one with no Name attribute in the
			// ResourcePrefix namespace. The listing methods rely on that null to leave nameless
			// nodes out.
			if (path == null)
				return null;
			XPathNavigator child = path.CreateNavigator();
			// MoveToAttribute moves the navigator only when it succeeds. After each hit,
			// MoveToParent returns it to the element before the next attribute is tried. A miss
			// leaves it on the element, so no move back is needed.
			if (!child.MoveToAttribute("Name", ResourcePrefix))
				return null;
			string name = child.Value;
			// Every attribute other than Name is optional and defaults to an empty string.
			string caption = string.Empty;
			string category = string.Empty;
			string explanation = string.Empty;
			string paramvalue = string.Empty;
			string tag = string.Empty;
			child.MoveToParent();
			if (child.MoveToAttribute("Caption", ResourcePrefix))
			{
				caption = child.Value;
				child.MoveToParent();
			}
			if (child.MoveToAttribute("Category", ResourcePrefix))
			{
				category = child.Value;
				child.MoveToParent();
			}
			if (child.MoveToAttribute("Explanation", ResourcePrefix))
			{
				explanation = child.Value;
				child.MoveToParent();
			}
			if (child.MoveToAttribute("Params", ResourcePrefix))
			{
				paramvalue = child.Value;
				child.MoveToParent();
			}
			if (child.MoveToAttribute("Tags", ResourcePrefix))
			{
				tag = child.Value;
				child.MoveToParent();
			}
			ResourceTarget target = new ResourceTarget(name, caption, category, explanation, paramvalue, tag);

			//Tag情報の登録
			if (taghash != null)
				AddTagItem(target, taghash);
			return target;

		}
		/// <summary>
		/// This splits the Tags value on semicolons and files the target under each piece. For
		/// example, "Photo;Frame" puts it in the list for "Photo" and in the list for "Frame".
		/// </summary>
		static void AddTagItem(ResourceTarget target, Hashtable taghash)
		{
			foreach (string code in target.Tags.Split(';'))
				AddTagItem(code, target, taghash);
		}
		/// <summary>
		/// The list for a tag is created on first use and appended to afterwards. A tag repeated
		/// within one Tags value, such as "a;a", therefore adds the same target twice to that list.
		/// </summary>
		static void AddTagItem(string tag, ResourceTarget target, Hashtable taghash)
		{
			object hashobject = taghash[tag];
			if (hashobject == null)
			{
				hashobject = new List<ResourceTarget>();
				taghash.Add(tag, hashobject);
			}
			(hashobject as List<ResourceTarget>).Add(target);
		}
		/// <summary>
		/// リソースの解放
		/// </summary>
		public static void ReleaseAllResource()
		{
			// This clears only the three registries; RaiseExceptionRegisted keeps its value.
			_templatedic.Clear();
			_systemresourcedic.Clear();
			_stockobjecthash.Clear();
		}
		/// <summary>
		/// 新規テンプレートの追加
		/// </summary>
		/// <param name="path"></param>
		/// <param name="name"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		public static void AddTemplate(IXPathNavigable path, string name)
		{
			// The key is the name passed in, not the node's Name attribute, so an entry added this
			// way may lack that attribute. GetTemplates then leaves such an entry out of its list.
			if (!_templatedic.ContainsKey(name))
				_templatedic.Add(name, path);
			else if (_raiseexceptionregisted)
				throw new PhotoMovieException(ErrorCode.AlreadyRegisteredTargetTemplateName, name, typeof(ObjectCreator));
		}
		/// <summary>
		/// 新規テンプレートの追加
		/// </summary>
		/// <param name="path"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		public static void AddTemplate(IXPathNavigable path)
		{
			// Here the Name attribute in the ResourcePrefix namespace is required and becomes the
			// key. navi.Value is read while the navigator still sits on that attribute.
			XPathNavigator navi = path.CreateNavigator();
			if (!navi.MoveToAttribute("Name", ResourcePrefix))
				throw new PhotoMovieException(ErrorCode.TemplateNameIsEmpty, "Name", typeof(ObjectCreator));
			if (!_templatedic.ContainsKey(navi.Value))
				_templatedic.Add(navi.Value, path);
			else if (_raiseexceptionregisted)
				throw new PhotoMovieException(ErrorCode.AlreadyRegisteredTargetTemplateName, navi.Value, typeof(ObjectCreator));
		}

		/// <summary>
		/// 新規テンプレートの追加
		/// </summary>
		/// <param name="path"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		/// <remarks>名前チェックなしで登録します．既存のものは削除されます。</remarks>
		public static void OverwriTetemplate(IXPathNavigable path)
		{
			// Any existing entry is removed first because Dictionary.Add throws on a duplicate
			// key, so this always leaves the new node registered.
			XPathNavigator navi = path.CreateNavigator();
			if (!navi.MoveToAttribute("Name", ResourcePrefix))
				throw new PhotoMovieException(ErrorCode.TemplateNameIsEmpty, "Name", typeof(ObjectCreator));
			if (_templatedic.ContainsKey(navi.Value))
				_templatedic.Remove(navi.Value);
			_templatedic.Add(navi.Value, path);
		}

		/// <summary>
		/// テンプレートに追加
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="path">なければ空</param>
		public static void AddTemplate(TextReader reader, string path)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops the load from fetching external DTDs or entities named in
				// the document.
				doc.XmlResolver = null;
				try
				{
					// Only XmlException is wrapped, as FileParseFailed with the path and the
					// original text. Other errors from the reader propagate unchanged.
					doc.Load(reader);
				}
				catch (XmlException ex)
				{
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Failed to Analyse File. It's Possible Crushed File\r\n(" + path + ")\r\n" + ex.ToString(), typeof(ObjectCreator));
				}
				XmlElement root = doc.DocumentElement;

				// The root's local name must be Templates; its namespace is not checked. Any other
				// root is rejected before anything is registered.
				if (root.LocalName != "Templates")
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Target File is not TemplateFile :" + root.LocalName + "\r\n(" + path + ")", typeof(ObjectCreator));

				XmlElement isexsit = null;
				// Each element child is registered by its Name attribute, and comments and text
				// nodes are skipped. Nothing is rolled back, so a nameless child throws after the
				// earlier children have already been added.
				foreach (object obj in root.ChildNodes)
				{
					isexsit = obj as XmlElement;
					if (isexsit != null)
					{
						// The stored value is the live XmlElement, so the whole loaded document
						// stays referenced while the entry remains.
						AddTemplate(isexsit);
					}
				}
			}
			finally
			{
				// The reader is closed whether the load succeeds or fails, so callers cannot reuse
				// it after this call.
				if (reader != null)
					reader.Close();
			}
		}
		/// <summary>
		/// テンプレートに追加
		/// </summary>
		/// <param name="filename"></param>
		public static void AddTemplateFile(string filename)
		{
			// The filename is also passed on as the label used in error messages.
			using (TextReader re = UriHelper.GetReader(filename))
			{
				AddTemplate(re, filename);
			}
		}
		/// <summary>
		/// テンプレートリソースの追加
		/// </summary>
		/// <param name="resourcename"></param>
		public static void AddTemplateResource(string resourcename)
		{
			// A missing resource is an error here, whereas CheckTypeResource returns None and
			// AddDataResource returns quietly for the same case.
			Stream str = GetSystemResource(resourcename);
			if (str == null)
				throw new PhotoMovieException(BasicErrorCode.ResourceFileNotFound, resourcename, typeof(ObjectCreator));
			// When AddTemplate closes this StreamReader, the resource stream underneath is closed
			// too.
			AddTemplate(new StreamReader(str), resourcename);
		}
		/// <summary>
		/// テンプレートの削除
		/// </summary>
		/// <param name="name"></param>
		public static void RemoveTemplate(string name)
		{
			// A name that is not registered is ignored.
			if (_templatedic.ContainsKey(name))
				_templatedic.Remove(name);
		}
		/// <summary>
		/// 指定されたテンプレートに合致するものを取得
		/// </summary>
		/// <param name="targetname"></param>
		/// <returns></returns>
		public static DesignCanvas GetTemplate(string targetname, ContextHandler handler)
		{
			IXPathNavigable target = null;
			// An unknown name returns null; a null name makes the dictionary throw
			// ArgumentNullException.
			if (!_templatedic.TryGetValue(targetname, out target))
				return null;
			XPathNavigator navi = target.CreateNavigator();
			// Each call builds a new canvas from the stored node: Initialize with the handler,
			// then Parse the XML, then ActivateStyle.
			DesignCanvas retorno = new DesignCanvas();
			retorno.Initialize(handler);
			retorno.Parse(navi);
			retorno.ActivateStyle();
			return retorno;
		}
		/// <summary>
		/// テンプレートを取得する
		/// </summary>
		/// <param name="targetname"></param>
		/// <returns></returns>
		public static IXPathNavigable GetTemplate(string targetname)
		{
			IXPathNavigable target = null;
			if (!_templatedic.TryGetValue(targetname, out target))
				return null;
			// This returns the registered node instance itself, shared with every later lookup of
			// the same name.
			return target;
		}
		/// <summary>
		/// テンプレートが登録されているか
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static bool IsExistTemplate(string name)
		{
			// This checks only the key, so an entry added under an explicit name counts even if it
			// has no Name attribute.
			return _templatedic.ContainsKey(name);
		}
		/// <summary>
		/// テンプレート情報の提供
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static ResourceTarget GetTemplateInfo(string name)
		{
			IXPathNavigable target = null;
			if (!_templatedic.TryGetValue(name, out target))
				return null;
			// Passing no tag table builds the info without recording its tags anywhere.
			return GetResourceTarget(target, null);
		}
		/// <summary>
		/// リソースの詳細取得
		/// </summary>
		/// <returns></returns>
		public static ResourcePackage GetTemplates()
		{
			List<ResourceTarget> list = new List<ResourceTarget>();
			// The 53 is only the initial capacity. The table maps each tag string to a List of
			// ResourceTarget.
			Hashtable hash = new Hashtable(53);
			foreach (KeyValuePair<string, IXPathNavigable> node in _templatedic)
			{
				// Entries without a Name attribute come back null and are left out. The order
				// follows dictionary enumeration.
				ResourceTarget info = GetResourceTarget(node.Value, hash);
				if (info != null)
					list.Add(info);
			}
			// ResourcePackage receives both the entries and the tag table built while listing
			// them, so tags cover only entries that had a Name attribute.
			return new ResourcePackage(list.ToArray(), hash);
		}


		/// <summary>
		/// 新規リソースの追加
		/// </summary>
		/// <param name="path"></param>
		/// <param name="name"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		public static void AddResrouce(IXPathNavigable path, string name)
		{
			// Resources follow the same duplicate rule as templates, using the resource error
			// codes.
			if (!_systemresourcedic.ContainsKey(name))
				_systemresourcedic.Add(name, path);
			else if (_raiseexceptionregisted)
				throw new PhotoMovieException(ErrorCode.AlreadyRegisteredTargetResourceDataName, name, typeof(ObjectCreator));
		}
		/// <summary>
		/// 既存リソースの追加
		/// </summary>
		/// <param name="path"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		public static void AddResrouce(IXPathNavigable path)
		{
			XPathNavigator navi = path.CreateNavigator();
			// A missing Name attribute raises ResourceDataNameIsEmpty here instead of the template
			// error.
			if (!navi.MoveToAttribute("Name", ResourcePrefix))
				throw new PhotoMovieException(ErrorCode.ResourceDataNameIsEmpty, "Name", typeof(ObjectCreator));
			if (!_systemresourcedic.ContainsKey(navi.Value))
				_systemresourcedic.Add(navi.Value, path);
			else if (_raiseexceptionregisted)
				throw new PhotoMovieException(ErrorCode.AlreadyRegisteredTargetResourceDataName, navi.Value, typeof(ObjectCreator));
		}

		/// <summary>
		/// リソースに追加
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="path">なければ空</param>
		public static void AddResrouce(TextReader reader, string path)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.Load(reader);
				}
				catch (XmlException ex)
				{
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Failed to Analyse File. It's Possible Crushed File\r\n(" + path + ")\r\n" + ex.ToString(), typeof(ObjectCreator));
				}
				XmlElement root = doc.DocumentElement;

				// The root must be Resources. Otherwise the flow matches the template loader,
				// including closing the reader in every case.
				if (root.LocalName != "Resources")
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Target File is not Resource File :" + root.LocalName + "\r\n(" + path + ")", typeof(ObjectCreator));

				XmlElement isexsit = null;
				foreach (object obj in root.ChildNodes)
				{
					isexsit = obj as XmlElement;
					if (isexsit != null)
					{
						AddResrouce(isexsit);
					}
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
		/// <summary>
		/// リソースに追加
		/// </summary>
		/// <param name="filename"></param>
		public static void AddResourceFile(string filename)
		{
			using (TextReader re = UriHelper.GetReader(filename))
			{
				AddResrouce(re, filename);
			}
		}
		/// <summary>
		/// リソースリソースの追加
		/// </summary>
		/// <param name="resourcename"></param>
		public static void AddResourceResource(string resourcename)
		{
			// A missing resource throws ResourceFileNotFound; AddResrouce closes the wrapping
			// reader and with it the stream.
			Stream str = GetSystemResource(resourcename);
			if (str == null)
				throw new PhotoMovieException(BasicErrorCode.ResourceFileNotFound, resourcename, typeof(ObjectCreator));
			AddResrouce(new StreamReader(str), resourcename);
		}
		/// <summary>
		/// 登録してあるリソースを削除
		/// </summary>
		/// <param name="name"></param>
		public static void RemoveResource(string name)
		{
			// A name that is not registered is ignored.
			if (_systemresourcedic.ContainsKey(name))
				_systemresourcedic.Remove(name);
		}
		/// <summary>
		/// リソースの取得
		/// </summary>
		/// <param name="targetname"></param>
		/// <returns></returns>
		public static Resource GetResource(string targetname, ContextHandler handler)
		{
			IXPathNavigable target = null;
			if (!_systemresourcedic.TryGetValue(targetname, out target))
				return null;
			XPathNavigator navi = target.CreateNavigator();
			// Each call constructs a new Resource with the handler and parses the stored node into
			// it.
			Resource retorno = new Resource(handler);
			retorno.Parse(navi);
			return retorno;
		}
		/// <summary>
		/// resourceを取得する
		/// </summary>
		/// <param name="targetname"></param>
		/// <returns></returns>
		public static IXPathNavigable GetResource(string targetname)
		{
			IXPathNavigable target = null;
			if (!_systemresourcedic.TryGetValue(targetname, out target))
				return null;
			// This returns the registered node instance itself, not a copy.
			return target;
		}
		/// <summary>
		/// リソースが登録されているか
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static bool IsExistResource(string name)
		{
			return _systemresourcedic.ContainsKey(name);
		}
		/// <summary>
		/// リソース情報の提供
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static ResourceTarget GetResourceInfo(string name)
		{
			IXPathNavigable target = null;
			if (!_systemresourcedic.TryGetValue(name, out target))
				return null;
			return GetResourceTarget(target, null);
		}
		/// <summary>
		/// リソースの詳細取得
		/// </summary>
		/// <returns></returns>
		public static ResourcePackage GetResources()
		{
			List<ResourceTarget> list = new List<ResourceTarget>();
			Hashtable hash = new Hashtable(53);
			foreach (KeyValuePair<string, IXPathNavigable> node in _systemresourcedic)
			{
				ResourceTarget info = GetResourceTarget(node.Value, hash);
				if (info != null)
					list.Add(info);
			}
			return new ResourcePackage(list.ToArray(), hash);
		}




		/// <summary>
		/// 新規Stockの追加
		/// </summary>
		/// <param name="path"></param>
		/// <param name="name"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		public static void AddStockObject(IXPathNavigable path, string name)
		{
			// Stock objects follow the same duplicate rule, using the StockObject error codes.
			if (!_stockobjecthash.ContainsKey(name))
				_stockobjecthash.Add(name, path);
			else if (_raiseexceptionregisted)
				throw new PhotoMovieException(ErrorCode.AlreadyRegisteredTargetStockObjectName, name, typeof(ObjectCreator));
		}
		/// <summary>
		/// 新規tockの追加
		/// </summary>
		/// <param name="path"></param>
		/// <remarks>記述を解析することはしないので，うまくすすまずに間違いが発生するかもしれません</remarks>
		public static void AddStockObject(IXPathNavigable path)
		{
			XPathNavigator navi = path.CreateNavigator();
			// A missing Name attribute raises StockObjectNameIsEmpty.
			if (!navi.MoveToAttribute("Name", ResourcePrefix))
				throw new PhotoMovieException(ErrorCode.StockObjectNameIsEmpty, "Name", typeof(ObjectCreator));
			if (!_stockobjecthash.ContainsKey(navi.Value))
				_stockobjecthash.Add(navi.Value, path);
			else if (_raiseexceptionregisted)
				throw new PhotoMovieException(ErrorCode.AlreadyRegisteredTargetStockObjectName, navi.Value, typeof(ObjectCreator));
		}

		/// <summary>
		/// Stockに追加
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="path">なければ空</param>
		public static void AddStockObject(TextReader reader, string path)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.Load(reader);
				}
				catch (XmlException ex)
				{
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Failed to Analyse File. It's Possible Crushed File\r\n(" + path + ")\r\n" + ex.ToString(), typeof(ObjectCreator));
				}
				XmlElement root = doc.DocumentElement;

				// The root must be StockObjects; any other root is rejected before registration
				// begins.
				if (root.LocalName != "StockObjects")
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Target File is not StockObject File :" + root.LocalName + "\r\n(" + path + ")", typeof(ObjectCreator));

				XmlElement isexsit = null;
				foreach (object obj in root.ChildNodes)
				{
					isexsit = obj as XmlElement;
					if (isexsit != null)
					{
						AddStockObject(isexsit);
					}
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
		/// <summary>
		/// Stockに追加
		/// </summary>
		/// <param name="filename"></param>
		public static void AddStockObjectFile(string filename)
		{
			using (TextReader re = UriHelper.GetReader(filename))
			{
				AddStockObject(re, filename);
			}
		}
		/// <summary>
		/// Stockリソースの追加
		/// </summary>
		/// <param name="resourcename"></param>
		public static void AddStockObjectResource(string resourcename)
		{
			// A missing resource throws ResourceFileNotFound.
			Stream str = GetSystemResource(resourcename);
			if (str == null)
				throw new PhotoMovieException(BasicErrorCode.ResourceFileNotFound, resourcename, typeof(ObjectCreator));
			AddStockObject(new StreamReader(str), resourcename);
		}
		/// <summary>
		/// 登録してあるStockを削除
		/// </summary>
		/// <param name="name"></param>
		public static void RemoveStockObject(string name)
		{
			// A name that is not registered is ignored.
			if (_stockobjecthash.ContainsKey(name))
				_stockobjecthash.Remove(name);
		}
		/// <summary>
		/// Stockオブジェクトの取得
		/// </summary>
		/// <param name="targetname"></param>
		/// <returns></returns>
		public static IBasicModelElement GetStockObject(string targetname, ContextHandler handler)
		{
			IXPathNavigable target = null;
			if (!_stockobjecthash.TryGetValue(targetname, out target))
				return null;
			XPathNavigator navi = target.CreateNavigator();
			// The stored element's local name is the class name given to CreateElement, so an
			// unknown element name throws FailedToCreateObject. The new element is initialized
			// with the handler before it parses the node.
			IBasicModelElement retorno = ObjectCreator.CreateElement(navi.LocalName);
			retorno.Initialize(handler);
			retorno.Parse(navi);
			return retorno;
		}
		/// <summary>
		/// Stockobjectを取得する
		/// </summary>
		/// <param name="targetname"></param>
		/// <returns></returns>
		public static IXPathNavigable GetStockObject(string targetname)
		{
			IXPathNavigable target = null;
			if (!_stockobjecthash.TryGetValue(targetname, out target))
				return null;
			// This returns the registered node instance itself, shared with later lookups.
			return target;
		}
		/// <summary>
		/// Stockが登録されているか
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static bool IsExistStockObject(string name)
		{
			return _stockobjecthash.ContainsKey(name);
		}
		/// <summary>
		/// Stock情報の提供
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static ResourceTarget GetStockObjectInfo(string name)
		{
			IXPathNavigable target = null;
			if (!_stockobjecthash.TryGetValue(name, out target))
				return null;
			return GetResourceTarget(target, null);
		}
		/// <summary>
		/// Stockの詳細取得
		/// </summary>
		/// <returns></returns>
		public static ResourcePackage GetStockObjects()
		{
			List<ResourceTarget> list = new List<ResourceTarget>();
			Hashtable hash = new Hashtable(53);
			foreach (KeyValuePair<string, IXPathNavigable> node in _stockobjecthash)
			{
				ResourceTarget info = GetResourceTarget(node.Value, hash);
				if (info != null)
					list.Add(info);
			}
			return new ResourcePackage(list.ToArray(), hash);
		}

		//###############################################################
		// 新しい拡張
		//###############################################################
		/// <summary>
		/// 指定されたリソース人
		/// </summary>
		public enum ResourceType { None=0, Template=1, Resource=2,StockObject=3}
		/// <summary>
		/// 読み込んだXMLのタイプを調べる
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static ObjectCreator.ResourceType CheckType(TextReader reader, string path)
		{
			try
			{
				// The whole document is loaded only to read its root name, and the reader is
				// closed afterwards. A caller that then wants the data must open the source again,
				// for example through AddDataFile.
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.Load(reader);
				}
				catch (XmlException ex)
				{
					throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Failed to Analyse File. It's Possible Crushed File\r\n(" + path + ")\r\n" + ex.ToString(), typeof(ObjectCreator));
				}
				return CheckType(doc);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
		/// <summary>
		/// ファイルのタイプだけを調べる
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static ObjectCreator.ResourceType CheckTypeFile(string filename)
		{
			using (TextReader re = UriHelper.GetReader(filename))
			{
				// The filename labels any parse error raised inside CheckType.
				return CheckType(re,filename);
			}
		}
		/// <summary>
		/// リソースのタイプだけを調べる
		/// </summary>
		/// <param name="resourcename"></param>
		public static ObjectCreator.ResourceType CheckTypeResource(string resourcename)
		{
			Stream str = GetSystemResource(resourcename);
			// A missing resource gives None rather than an error.
			if (str == null)
				return ResourceType.None;
			using (StreamReader strre = new StreamReader(str))
			{
				return CheckType(strre, resourcename);
			}
		}
		/// <summary>
		/// This compares the root's local name case-sensitively with the three known names.
		/// Anything else, including a differently cased name, gives None.
		/// </summary>
		static ObjectCreator.ResourceType CheckType(XmlDocument doc)
		{
			XmlElement root = doc.DocumentElement;

			//現在認識可能なのは3種
			if (root.LocalName == "StockObjects")
				return ResourceType.StockObject;
			if (root.LocalName == "Resources")
				return ResourceType.Resource;
			if (root.LocalName == "Templates")
				return ResourceType.Template;
			return ResourceType.None;
		}
		/// <summary>
		/// Typeによってリソースを追加する
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="type"></param>
		/// <param name="path"></param>
		public static void AddData(TextReader reader, ResourceType type, string path)
		{
			// Each branch hands off to a loader that checks the root itself, so a type that does
			// not match the document throws FileParseFailed. None leaves the reader unread and
			// open.
			switch (type)
			{
				case ResourceType.Template:
					AddTemplate(reader, path);
					break;
				case ResourceType.Resource :
					AddResrouce(reader, path);
					break;
				case ResourceType.StockObject:
					AddStockObject(reader, path);
					break;
				default :
					break;
			}
		}
		/// <summary>
		/// Xmlドキュメントからリソースを追加する
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="type"></param>
		public static void AddData(XmlDocument doc,ResourceType type)
		{
			// Unlike the reader overload, this does not check the root name, so the children are
			// registered as whatever kind the caller names. A document without a root registers
			// nothing, and None registers nothing either.
			XmlElement root = doc.DocumentElement;
			if (root == null)
				return;
			foreach (object obj in root.ChildNodes)
			{
				XmlElement isexsit = obj as XmlElement;
				if (isexsit != null)
				{
					switch (type)
					{
						case ResourceType.Template:
							AddTemplate(isexsit);
							break;
						case ResourceType.Resource:
							AddResrouce(isexsit);
							break;
						case ResourceType.StockObject:
							AddStockObject(isexsit);
							break;
						default :
							break;
					}
				}
			}
		}
		/// <summary>
		/// リソースファイルを指定して追加する
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="type"></param>
		public static void AddDataFile(string filename, ResourceType type)
		{
			// The using block closes the reader even when the type is None and nothing was read.
			using (TextReader re = UriHelper.GetReader(filename))
			{
				AddData(re, type, filename);
			}
		}
		/// <summary>
		/// リソース本体を指定してリソースを追加する
		/// </summary>
		/// <param name="resourcename"></param>
		/// <param name="type"></param>
		public static void AddDataResource(string resourcename, ResourceType type)
		{
			Stream str = GetSystemResource(resourcename);
			// A missing resource returns without an error here, unlike the Add...Resource methods,
			// which throw.
			if (str == null)
				return;
			using (StreamReader strre = new StreamReader(str))
			{
				AddData(strre, type, resourcename);
			}
		}

		#region データ

		/// <summary>
		/// 未登録エラー再現モード
		/// </summary>
		static bool _raiseexceptionregisted = false;
		/// <summary>
		/// テンプレート辞書
		/// </summary>
		/// <remarks>
		/// テンプレート辞書は，詳細設定へのXMLパスを記録して使用します。
		/// 別のUndoRedoの関係上，使用時，生成時にコピーして使用することを考えます。
		/// </remarks>
		static Dictionary<string, IXPathNavigable> _templatedic = new Dictionary<string, IXPathNavigable>();
		/// <summary>
		/// リソース辞書
		/// </summary>
		/// <remarks>
		/// リソース辞書は，詳細設定へのXMLパスを記録して使用します。
		/// 別のUndoRedoの関係上，使用時，生成時にコピーして使用することを考えます。
		/// </remarks>
		static Dictionary<string, IXPathNavigable> _systemresourcedic = new Dictionary<string, IXPathNavigable>();
		/// <summary>
		/// 資材辞書
		/// </summary>
		/// <remarks>
		/// 資材辞書は，詳細設定へのXMLパスを記録して使用します。
		/// 別のUndoRedoの関係上，使用時，生成時にコピーして使用することを考えます。
		/// </remarks>
		static Dictionary<string, IXPathNavigable> _stockobjecthash = new Dictionary<string, IXPathNavigable>();
		/// <summary>
		/// リソースの名称
		/// </summary>
		public readonly static string ResourcePrefix = "Quarovan.Resource";

		#endregion
	}
}
