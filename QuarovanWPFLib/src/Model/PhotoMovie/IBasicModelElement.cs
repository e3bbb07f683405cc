/*
 * A model-element contract. It is initialized with a ContextHandler, parsed from an XPath node and
 * written back into an XmlDocument. It exposes attribute and animation collections, type and name,
 * an active flag, resource lookup by name, cloning and copying, and validation.
 */
using System.Xml;
using System.Collections.Generic;
using System.Xml.XPath;
using Quarovan.WPFLibCore;
using Quarovan.WPFLib.Control.PhotoMovie;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
	#region IBasicModelElement
	public interface IBasicModelElement
	{
		//初期化時に１回(構造に問題がなければそのままDataContextに掘り込む　読み込みと書き込みは相対パスでされる)
		void Initialize(ContextHandler handler);
		void Parse(IXPathNavigable attach);			//属性の解析(IOの初期化)
        void Output(IXPathNavigable dest, XmlDocument xmldoc);
		void ActivateStyle();

		//以下フラグメント化されたXMLの構造体
		ICollection<IAttribute> Attributes { get; }			
		ICollection<IBasicModelElement> StyleAnimations { get; }
		ICollection<IBasicModelElement> Animations { get; }

		// IDの生成パス
		string ElementType { get; }
		string Name { get; set; }			//生成時に与えるだけのみ

		// 活性フラグ 　およびコンテキストのセットアップ
		bool Active { get; set; }
		ContextHandler Handler { get; set; }
		string TargetViewModel { get; }

		Resource GetResource(string name);		// マネージャ位置まで上る
		
		/// <summary>
		/// Clone returns another element, while Copy takes a source and returns nothing.
		/// </summary>
		IBasicModelElement Clone();
		void Copy(IBasicModelElement source);

		/// <summary>
		/// The method returns void and takes a list of CommonException, so any findings reach the
		/// caller only through that list.
		/// </summary>
		void ValidCheck(IList<CommonException> exceptions);

	}
	#endregion
}
