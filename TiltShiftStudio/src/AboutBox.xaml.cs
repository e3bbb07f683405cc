/*
 * Backs the version information window by gathering application metadata and graphics capability
 * flags as string properties, then binding the window to itself so the XAML can show them. Text
 * values come from assembly attributes through CalculatePropertyValue. When an attribute yields an
 * empty string, the value comes instead from an XML document taken from the "aboutProvider"
 * resource via ResourceXmlDocument and GetLogicalResourceString. Capability strings are computed
 * once in the constructor from a single CD3D10Wrapper.D3DInfo() call, while the metadata
 * properties are recomputed on every read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Xml;
using Quarovan.WPFLibCore;
using TiltShiftStudio.Properties;

namespace TiltShiftStudio {
    /// <summary>
    /// バージョン情報画面コードビハインド
    /// </summary>
    public partial class AboutBox : Window {
        /// <summary>
        /// バージョン情報画面XMLドキュメント
        /// </summary>
        private XmlDocument xmlDoc;

        /// <summary>プロパティタイトルプロパティ名</summary>
        private const string propertyNameTitle = "Title";
        /// <summary>説明プロパティ名</summary>
        private const string propertyNameDescription = "Description";
        /// <summary>製品プロパティ名</summary>
        private const string propertyNameProduct = "Product";
        /// <summary>著作権プロパティ名</summary>
        private const string propertyNameCopyright = "Copyright";
        /// <summary>会社プロパティ名</summary>
        private const string propertyNameCompany = "Company";
        /// <summary>XPath定義</summary>
        private const string xPathRoot = "ApplicationInfo/";
        /// <summary>タイトルXPath</summary>
        private const string xPathTitle = xPathRoot + propertyNameTitle;
        /// <summary>バージョンXPath</summary>
        private const string xPathVersion = xPathRoot + "Version";
        /// <summary>説明XPath</summary>
        private const string xPathDescription = xPathRoot + propertyNameDescription;
        /// <summary>製品XPath</summary>
        private const string xPathProduct = xPathRoot + propertyNameProduct;
        /// <summary>著作権XPath</summary>
        private const string xPathCopyright = xPathRoot + propertyNameCopyright;
        /// <summary>会社XPath</summary>
        private const string xPathCompany = xPathRoot + propertyNameCompany;
        /// <summary>アドレスXPath</summary>
        private const string xPathLink = xPathRoot + "Link";
        /// <summary>アドレスタグのURI属性XPath</summary>
        private const string xPathLinkUri = xPathLink + "/@Uri";
        /// <summary>
        /// 既定のコンストラクタ
        /// </summary>
        protected AboutBox() {
            // Loads the XAML-defined content; the public constructor chains here so the window's
            // elements and resources exist before any other setup runs.
            this.InitializeComponent();
        }
        /// <summary>
        /// アバウトボックスのコンストラクタ
        /// </summary>
        /// <param name="parent">親ウィンドウ</param>
        public AboutBox(Window parent): this() {
            // Making the parent the owner keeps this window in front of it and minimizes and
            // closes it along with the parent.
            this.Owner = parent;
            // Reads the capability record once; the six properties below copy its fields as
            // strings, so later changes to that record do not show while this window is open.
            CDXDInfo info = CD3D10Wrapper.D3DInfo();
            // Each flag maps to a fixed label through CapsBoolChanger: false gives "使用不可" and true
            // gives "使用可".
            this.D3D10Caps = CapsBoolChanger(info.IsInitD3D10);
            this.D2DCaps = CapsBoolChanger(info.IsInitD2D);
            this.DWriteCaps = CapsBoolChanger(info.IsInitDWrite);
            this.MFCaps = CapsBoolChanger(info.IsInitMF);
            this.D3D10Ver = info.D3D10Device;
            // WARP usage uses a different label pair through UseBoolChanger: false gives "未使用" and
            // true gives "使用中".
            this.WarpUse = UseBoolChanger(info.IsRunningWarp);
            // Bound in the XAML; set last so the caps strings above are already in place.
            this.DataContext = this;
        }

        /// <summary>
        /// リンククリック時のハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">ナビゲート要求イベント引数</param>
        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            // A missing or empty URI leaves the event unhandled and launches nothing.
            if (e.Uri != null && !String.IsNullOrEmpty(e.Uri.OriginalString)) {
                // Passes the absolute form of the URI to Process.Start as the file name to launch.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                // Marks the navigation request handled so it is not routed any further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// アプリケーション名
        /// </summary>
        public string ProductTitle {
            get {
                // Tries the AssemblyTitle attribute first, then the ApplicationInfo/Title node in
                // the XML resource.
                string title = CalculatePropertyValue<AssemblyTitleAttribute>(AboutBox.propertyNameTitle, AboutBox.xPathTitle);
                // Catches both null and empty results; for example, a CodeBase ending in
                // /Studio.exe then yields the title "Studio".
                if (String.IsNullOrEmpty(title)) {
                    title = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return title;
            }
        }

        /// <summary>
        /// エディション
        /// </summary>
        public string Edition {
            // Read from the string resources rather than from assembly metadata or the XML
            // document.
            get { return Properties.Resources.EditionContents; }
        }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version {
            get {
                string version = string.Empty;
                System.Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (appVersion != null) {
                    version = appVersion.ToString();
                }
                else {
                    version = this.GetLogicalResourceString(xPathVersion);
                }
                return version;
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public string Description {
            // An empty AssemblyDescription value falls back to the text of
            // ApplicationInfo/Description in the XML resource.
            get { return CalculatePropertyValue<AssemblyDescriptionAttribute>(AboutBox.propertyNameDescription, AboutBox.xPathDescription); }
        }

        /// <summary>
        /// 製品名
        /// </summary>
        public string Product {
            // Uses the same lookup order as Description: the AssemblyProduct attribute first, then
            // ApplicationInfo/Product.
            get { return CalculatePropertyValue<AssemblyProductAttribute>(AboutBox.propertyNameProduct, AboutBox.xPathProduct); }
        }

        /// <summary>
        /// 著作権
        /// </summary>
        public string Copyright {
            get { return CalculatePropertyValue<AssemblyCopyrightAttribute>(AboutBox.propertyNameCopyright, AboutBox.xPathCopyright); }
        }

        /// <summary>
        /// 会社名
        /// </summary>
        public string Company {
            get { return CalculatePropertyValue<AssemblyCompanyAttribute>(AboutBox.propertyNameCompany, AboutBox.xPathCompany); ; }
        }

        /// <summary>
        /// リンク名
        /// </summary>
        public string LinkText {
            // Returns the text of the ApplicationInfo/Link element, or an empty string when the
            // resource document or the node is absent.
            get { return this.GetLogicalResourceString(xPathLink); }
        }

        /// <summary>
        /// リンク先
        /// </summary>
        public string LinkUri {
            // Selects the Uri attribute of the same Link element, so the attribute's value is
            // returned rather than element text.
            get { return this.GetLogicalResourceString(xPathLinkUri); }
        }

        /// <summary>
        /// D3D10情報
        /// </summary>
        public string D3D10Caps { get; private set; }

        /// <summary>
        /// D2D情報
        /// </summary>
        public string D2DCaps { get; private set; }

        /// <summary>
        /// DWrite情報
        /// </summary>
        public string DWriteCaps { get; private set; }

        /// <summary>
        /// MF情報
        /// </summary>
        public string MFCaps { get; private set; }

        /// <summary>
        /// D3D10バージョン
        /// </summary>
        public string D3D10Ver { get; private set; }

        /// <summary>
        /// warp使用状況
        /// </summary>
        public string WarpUse { get; private set; }

        /// <summary>
        /// 属性からプロパティ値を算出します。
        /// 属性から値を得られない場合は、引数xpathQuery(XPath形式)を使ってXMLを検索した値を返します。
        /// </summary>
        /// <typeparam name="T">属性の型</typeparam>
        /// <param name="propertyName">プロパティ名</param>
        /// <param name="xpathQuery">XPathクエリ</param>
        /// <returns>算出したプロパティ値</returns>
        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery) {
            // Starts empty so that a missing attribute or property falls through to the XML lookup
            // below.
            string result = String.Empty;
            // Searches only attributes declared directly on the executing assembly (inherit is
            // false); if several are present, only the first is used.
            object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attrs.Length != 0) {
                T cti = (T)attrs[0];
                PropertyInfo pi = cti.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (pi != null) {
                    // The as cast yields null when the property value is not a string.
                    result = pi.GetValue(attrs[0], null) as string;
                }
            }
            // Only an exact empty string triggers the XML fallback, and a null from above is
            // returned unchanged; for example, AssemblyCompany("") leads to the text of the
            // ApplicationInfo/Company node.
            if (result == String.Empty) {
                result = this.GetLogicalResourceString(xpathQuery);
            }
            return result;
        }

        /// <summary>
        /// XMLドキュメント
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument {
            get {
                // Caches the document after the first successful lookup; until then, every read
                // repeats the resource search.
                if (this.xmlDoc == null) {
                    // TryFindResource returns null rather than throwing when the key is missing,
                    // and the as cast also gives null for a resource of another type.
                    XmlDataProvider xdp = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (xdp != null) {
                        // If Document is still null, xmlDoc stays null and the next read tries
                        // again.
                        this.xmlDoc = xdp.Document;
                    }
                }
                return this.xmlDoc;
            }
        }

        /// <summary>
        /// リソースからXPathをキーにノードを取り出し、文字列として返す。
        /// </summary>
        /// <param name="xpathQuery">XPathクエリ</param>
        /// <returns>ノードの値</returns>
        protected virtual string GetLogicalResourceString(string xpathQuery) {
            // The result stays empty when there is no document, when the XPath matches nothing, or
            // when the matched node has no text.
            string result = string.Empty;

            XmlDocument doc = this.ResourceXmlDocument;
            if (doc != null) {
                // Paths are evaluated from the document node, so "ApplicationInfo/Title" matches
                // the Title child of the ApplicationInfo root element; only the first match is
                // used.
                XmlNode xn = doc.SelectSingleNode(xpathQuery);
                if (xn != null) {
                    // Attribute nodes, such as the one selected by "ApplicationInfo/Link/@Uri",
                    // return their value; element nodes return the concatenated text of all their
                    // descendants.
                    if (xn as XmlAttribute != null) {
                        result = xn.Value;
                    } else {
                        result = xn.InnerText;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// TF機能使用可否文字列変換処理
        /// </summary>
        /// <param name="b">使用可否</param>
        /// <returns>使用可否の文字列変換結果</returns>
        private string CapsBoolChanger(bool b) {
            if (b == false) { return "使用不可"; } else { return "使用可"; }
        }

        /// <summary>
        /// warp使用状況文字列変換処理
        /// </summary>
        /// <param name="b">使用状況</param>
        /// <returns>使用状況の文字列変換結果</returns>
        private string UseBoolChanger(bool b) {
            if (b == false) { return "未使用"; } else { return "使用中"; }
        }

        /// <summary>
        /// OKボタンクリック時のハンドラ
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void okButton_Click(object sender, RoutedEventArgs e) {
            // Closes the window without assigning DialogResult.
            this.Close();
        }
    }
}
