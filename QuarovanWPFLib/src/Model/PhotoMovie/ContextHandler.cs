/*
 * Holds a whole scene document and moves it between XML and the object model. Loading goes from a
 * file path or an embedded resource to a TextReader, then to an XmlDocument whose root name must
 * match this class's name, then to Parse on the root; the Add* methods each build one collection
 * from the children of a container element, and each new element is given this handler through
 * Initialize before it parses its node. When activation is requested, ActivateStyle runs on every
 * element only after the whole document is read. Writing walks the same collections back into
 * named containers, and Clone builds a second handler by reading that output back in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	/// <summary>
	/// シーン文書のルートです。
	/// &lt;ContextHandler BgColor=".."&gt;&lt;SceneElements&gt;Scene...&lt;/SceneElements&gt;&lt;RenderTextElements/&gt;
	/// &lt;AudioElements&gt;Audio...&lt;/AudioElements&gt;&lt;PrevLayerElements&gt;&lt;Layer&gt;Scene...&lt;/Layer&gt;&lt;/PrevLayerElements&gt;
	/// &lt;PostLayerElements/&gt;&lt;/ContextHandler&gt;
	/// </summary>
	public class ContextHandler : XmlHandleModel
	{
		public ContextHandler()
		{
			// The default background is white with zero alpha, that is, fully transparent.
			_bgcolor = CreateObjectAttribute("BgColor", new ColorParameterConverter(), typeof(DesignColor), new DesignColor { Alpha = 0.0, Red = 1.0, Green = 1.0, Blue = 1.0 });
			SceneElements = new List<IDesignElement>();
			RenderTextElements = new List<IDesignElement>();
			AudioElements = new List<Audio>();
			PrevLayerElements = new List<List<IDesignElement>>();
			PostLayerElements = new List<List<IDesignElement>>();
		}

		#region 読み込み

		/// <summary>
		/// ファイルから文書を読み込みます。activateがtrueならスタイルを反映します。
		/// </summary>
		public void AttachFile(string path, bool activate)
		{
			// The reader is disposed when Attach returns or throws; path is passed on only for use
			// in the parse-error message.
			using (TextReader re = UriHelper.GetReader(path))
			{
				Attach(re, path, activate);
			}
		}

		/// <summary>
		/// 登録されたアセンブリのリソース(マニフェスト名)から文書を読み込みます。
		/// </summary>
		public void AttachResource(string resourcename)
		{
			// A null stream is reported as ResourceFileNotFound; a document found this way is
			// always attached with activation on.
			Stream str = ObjectCreator.GetSystemResource(resourcename);
			if (str == null)
			{
				throw new PhotoMovieException(BasicErrorCode.ResourceFileNotFound, resourcename, GetType());
			}
			using (var re = new StreamReader(str))
			{
				Attach(re, resourcename, true);
			}
		}

		void Attach(TextReader reader, string path, bool activate)
		{
			var doc = new XmlDocument();
			// With no resolver set, loading does not fetch external DTDs or entities that the
			// document refers to.
			doc.XmlResolver = null;
			try
			{
				doc.Load(reader);
			}
			catch (XmlException ex)
			{
				// Only XmlException is wrapped, as FileParseFailed carrying the path and the
				// original exception text; any other exception from Load passes through unchanged.
				throw new PhotoMovieException(BasicErrorCode.FileParseFailed, "Failed to Analyse File. It's Possible Crushed File\r\n(" + path + ")\r\n" + ex.ToString(), GetType());
			}
			Attach(doc, activate);
		}

		void Attach(XmlDocument doc, bool activate)
		{
			// The root's local name must equal the runtime type name, so a ContextHandler needs a
			// <ContextHandler> root and a subclass would need its own class name there.
			if (doc.DocumentElement.LocalName != GetType().Name)
			{
				throw new PhotoMovieException(ErrorCode.FailedToAttachModelData, "Root is not ContextHandler :" + doc.DocumentElement.LocalName, GetType());
			}
			Parse(doc.DocumentElement);
			if (!activate)
			{
				return;
			}
			// Activation waits until Parse has filled every collection and then runs in
			// AllElements order.
			foreach (var elm in AllElements())
			{
				elm.ActivateStyle();
			}
		}

		IEnumerable<IBasicModelElement> AllElements()
		{
			// Yields scenes, then render-text elements, then audio, then each previous layer and
			// each post layer in list order; the same sequence is used for writing in
			// OutputElement.
			foreach (var elm in SceneElements) yield return elm;
			foreach (var elm in RenderTextElements) yield return elm;
			foreach (var elm in AudioElements) yield return elm;
			foreach (var layer in PrevLayerElements) foreach (var elm in layer) yield return elm;
			foreach (var layer in PostLayerElements) foreach (var elm in layer) yield return elm;
		}

		public void AddSceneElements(IXPathNavigable elm)
		{
			AddDesignElements(elm, SceneElements);
		}

		public void AddRenderTextElements(IXPathNavigable elm)
		{
			AddDesignElements(elm, RenderTextElements);
		}

		public void AddAudioElements(IXPathNavigable elm)
		{
			foreach (XPathNavigator node in Children(elm))
			{
				// Unlike design elements, each audio child is type-checked: an element name that
				// does not produce an Audio throws FailedToCreateObject with that name.
				var audio = ObjectCreator.CreateElement(node.LocalName) as Audio;
				if (audio == null)
				{
					throw new PhotoMovieException(ErrorCode.FailedToCreateObject, "(Audio):" + node.LocalName, GetType());
				}
				// Initialize receives this handler before Parse reads the node, the same order
				// AddDesignElements uses.
				audio.Initialize(this);
				audio.Parse(node);
				AudioElements.Add(audio);
			}
		}

		public void AddPrevLayerElements(IXPathNavigable elm)
		{
			AddLayers(elm, PrevLayerElements);
		}

		public void AddPostLayerElements(IXPathNavigable elm)
		{
			AddLayers(elm, PostLayerElements);
		}

		/// <summary>
		/// Each child element (its name is not checked, "Layer" is written) is one layer of scenes.
		/// </summary>
		void AddLayers(IXPathNavigable elm, ICollection<List<IDesignElement>> target)
		{
			// Example: <PrevLayerElements><Layer>A B</Layer><Layer/></PrevLayerElements> gives two
			// layers, the first holding two scenes and the second empty.
			foreach (XPathNavigator node in Children(elm))
			{
				var layer = new List<IDesignElement>();
				AddDesignElements(node, layer);
				target.Add(layer);
			}
		}

		void AddDesignElements(IXPathNavigable elm, ICollection<IDesignElement> target)
		{
			foreach (XPathNavigator node in Children(elm))
			{
				var des = ObjectCreator.CreateDesignElement(node.LocalName);
				des.Initialize(this);
				des.Parse(node);
				target.Add(des);
			}
		}

		static IEnumerable<XPathNavigator> Children(IXPathNavigable elm)
		{
			// Only element children are yielded, so text, comments and other node types are
			// skipped; when elm has no children nothing is yielded.
			var nav = elm.CreateNavigator();
			if (!nav.MoveToFirstChild())
			{
				yield break;
			}
			do
			{
				if (nav.NodeType == XPathNodeType.Element)
				{
					// A clone is yielded because nav keeps moving on MoveToNext; yielding nav
					// itself would leave the caller with a navigator that later points at another
					// node.
					yield return nav.Clone();
				}
			} while (nav.MoveToNext());
		}

		/// <summary>
		/// ルートにスタイルはありません。
		/// </summary>
		protected override void AttachStyle()
		{
		}

		#endregion

		#region 書き出し・複製

		/// <summary>
		/// 文書をファイルに書き出します。
		/// </summary>
		public void Output(string filename)
		{
			var doc = new XmlDocument();
			// The new XmlDocument is passed both as the destination and as the factory for new
			// nodes.
			Output(doc, doc);
			doc.Save(filename);
		}

		protected override void OutputElement(IXPathNavigable dest, XmlDocument xmldoc)
		{
			base.OutputElement(dest, xmldoc);
			var nav = dest.CreateNavigator();
			// Collections are written in the same order AllElements reads them, and empty
			// collections are left out.
			OutputList(nav, xmldoc, SceneElements, "SceneElements");
			OutputList(nav, xmldoc, RenderTextElements, "RenderTextElements");
			OutputList(nav, xmldoc, AudioElements, "AudioElements");
			OutputLayers(nav, xmldoc, PrevLayerElements, "PrevLayerElements");
			OutputLayers(nav, xmldoc, PostLayerElements, "PostLayerElements");
		}

		static void OutputList(XPathNavigator dest, XmlDocument xmldoc, IEnumerable<IBasicModelElement> list, string name, bool always = false)
		{
			// When always is false, an empty list writes no element at all, and reading the file
			// back leaves that collection empty just the same.
			if (!always && !list.Any())
			{
				return;
			}
			var node = xmldoc.CreateElement(name).CreateNavigator();
			foreach (var elm in list)
			{
				elm.Output(node, xmldoc);
			}
			dest.AppendChild(node);
		}

		/// <summary>
		/// An empty layer is still written, so the layer count survives.
		/// </summary>
		static void OutputLayers(XPathNavigator dest, XmlDocument xmldoc, ICollection<List<IDesignElement>> layers, string name)
		{
			// When there are no layers, not even the container element is written.
			if (layers.Count == 0)
			{
				return;
			}
			var node = xmldoc.CreateElement(name).CreateNavigator();
			foreach (var layer in layers)
			{
				OutputList(node, xmldoc, layer, "Layer", true);
			}
			dest.AppendChild(node);
		}

		/// <summary>
		/// 書き出した文書を新しいハンドラで読み直した複製を返します。
		/// </summary>
		public ContextHandler Clone()
		{
			var doc = new XmlDocument();
			// The copy holds only what output writes, and its styles are activated even when this
			// handler was attached with activate set to false.
			Output(doc, doc);
			var ret = new ContextHandler();
			ret.Attach(doc, true);
			return ret;
		}

		#endregion

		/// <summary>
		/// 名前のリソースを返します(登録されていなければnull)。
		/// </summary>
		public static Resource GetResource(string name, ContextHandler handler)
		{
			// Forwards to ObjectCreator, passing on the handler given.
			return ObjectCreator.GetResource(name, handler);
		}

		public DesignColor BgColor
		{
			get { return (DesignColor)_bgcolor.TargetObject; }
			set { _bgcolor.TargetObject = value; }
		}

		public ICollection<IDesignElement> SceneElements { get; private set; }
		public ICollection<IDesignElement> RenderTextElements { get; private set; }
		public ICollection<Audio> AudioElements { get; private set; }
		public ICollection<List<IDesignElement>> PrevLayerElements { get; private set; }
		public ICollection<List<IDesignElement>> PostLayerElements { get; private set; }

		private readonly IAttribute _bgcolor;
	}
}
