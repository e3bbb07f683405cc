/*
 * A design element with an empty view-model key whose animation loop defaults to None; it writes
 * its own attributes and child elements into a given node.
 */
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;

namespace Quarovan.WPFLib.Model.PhotoMovie
{
    /// <summary>
    /// PhotoMovieの個々のアクションを表現するクラスです。
    /// </summary>
    public class PartAction : DesignBaseElement
    {
        #region コンストラクタ

        public PartAction()
        {
            // The base constructors have already created the loop attribute, so this replaces its
            // Inherit default.
            AnimationLoop = AnimationLoopType.None;
        }
        #endregion

        /// <summary>
        /// 外部ファイルに出力します。
        /// </summary>
        /// <param name="dest">要素を格納するノードの移動子</param>
        /// <param name="xmldoc">親となるドキュメント</param>
        public override void Output(IXPathNavigable dest, XmlDocument xmldoc)
        {
            // Both arguments are checked before anything is written, so a failure leaves dest
            // untouched.
            if (dest == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NotNullParameter, "dest", GetType());
            }

            if (xmldoc == null)
            {
                throw new PhotoMovieException(BasicErrorCode.NotNullParameter, "xmldoc", GetType());
            }
            // Attributes are written before child elements.
            OutputAttribute(dest, xmldoc);
            OutputElement(dest, xmldoc);
        }

        #region 抽象メソッドの実装
        
        /// <summary>
        /// ビューモデルのキーを返します。
        /// </summary>
        public override string TargetViewModel { get { return ""; } }
        #endregion
    }
}
