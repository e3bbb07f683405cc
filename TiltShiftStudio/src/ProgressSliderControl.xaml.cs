/*
 * Timeline slider control that exposes a single long CurrentPosition dependency property, which
 * its markup and parent views can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace TiltShiftStudio {
    /// <summary>
    /// タイムライン用プログレススライダコントロールのコードビハインド
    /// </summary>
    public partial class ProgressSliderControl : UserControl {
        /// <summary>再生位置用のDependencyProperty</summary>
        public static DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
            "CurrentPosition", typeof(long), typeof(ProgressSliderControl));

        /// <summary>
        /// 再生位置
        /// </summary>
        public long CurrentPosition {
            // Registered without metadata, so the value defaults to 0 and is not limited to any
            // range.
            get { return (long)this.GetValue(CurrentPositionProperty); }
            set { this.SetValue(CurrentPositionProperty, value); }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgressSliderControl() {
            InitializeComponent();
        }
    }
}
