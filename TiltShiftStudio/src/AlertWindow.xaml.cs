/*
 * Shows an alert message together with an exception text in a window whose bindings read two
 * dependency properties on the window itself. The constructor fills those properties and sets the
 * owner, and the close button ends the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace TiltShiftStudio {
    /// <summary>
    /// アラート（警告・エラー）表示ウィンドウのコードビハインド
    /// </summary>
    public partial class AlertWindow : RadWindow {
        /// <summary>アラートメッセージのDependencyProperty</summary>
        public static DependencyProperty AlertMessageProperty = DependencyProperty.Register(
            "AlertMessage", typeof(string), typeof(AlertWindow));

        /// <summary>例外文字列のDependencyProperty</summary>
        public static DependencyProperty ExceptionStringProperty = DependencyProperty.Register(
            "ExceptionString", typeof(string), typeof(AlertWindow));

        /// <summary>
        /// アラートメッセージ取得・設定プロパティ
        /// </summary>
        public string AlertMessage {
            // Both properties are registered without metadata, so they hold null until the
            // constructor assigns them.
            get { return (string)this.GetValue(AlertMessageProperty); }
            set { this.SetValue(AlertMessageProperty, value); }
        }

        /// <summary>
        /// 例外文字列取得・設定プロパティ
        /// </summary>
        public string ExceptionString {
            get { return (string)this.GetValue(ExceptionStringProperty); }
            set { this.SetValue(ExceptionStringProperty, value); }
        }

        /// <summary>
        /// アラート（警告・エラー）ウィンドウのコンストラクタ
        /// </summary>
        /// <param name="ownerContent">オーナーウィンドウ</param>
        /// <param name="message">アラートメッセージ</param>
        /// <param name="exception">例外情報</param>
        public AlertWindow(ContentControl ownerContent, string message, string exception) {
            this.InitializeComponent();
            this.AlertMessage = message;
            this.ExceptionString = exception;
            // Owner takes a ContentControl here, so the owning element need not be a plain Window.
            this.Owner = ownerContent;
            // Using itself as DataContext lets the XAML bind to AlertMessage and ExceptionString
            // directly.
            this.DataContext = this;
        }

        /// <summary>
        /// 閉じるボタンのクリックハンドラ
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void Button_Click(object sender, RoutedEventArgs e) {
            // DialogResult is set before Close so that a caller waiting on the dialog receives
            // true.
            this.DialogResult = true;
            this.Close();
        }
    }
}
