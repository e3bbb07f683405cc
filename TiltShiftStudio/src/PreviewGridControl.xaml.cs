/*
 * Code-behind for the preview drawing grid, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TiltShiftStudio {
    /// <summary>
    /// プレビュー描画グリッドコントロールのコードビハインド
    /// </summary>
    public partial class PreviewGridControl : UserControl {
        /// <summary>
        /// プレビュー描画グリッドのコンストラクタ
        /// </summary>
        public PreviewGridControl() {
            InitializeComponent();
        }
    }
}
