/*
 * Timeline control for movies that holds the same four long dependency properties as the media
 * progress control (range begin, range end, current position and duration) so its markup and
 * parent views can bind to them. Unlike that control, it raises no routed events of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;

namespace TiltShiftStudio {
    /// <summary>
    /// 動画用のプログレスバー付きユーザコントロールのコードビハインド
    /// </summary>
    public partial class MovieTimelineUserControl : UserControl {
        /// <summary>再生範囲開始位置のDependencyProperty</summary>
        public static DependencyProperty RangeBeginPositionProperty = DependencyProperty.Register(
            "RangeBeginPosition", typeof(long), typeof(MovieTimelineUserControl));

        /// <summary>再生範囲終了位置のDependencyProperty</summary>
        public static DependencyProperty RangeEndPositionProperty = DependencyProperty.Register(
            "RangeEndPosition", typeof(long), typeof(MovieTimelineUserControl));

        /// <summary>再生現在位置のDependencyProperty</summary>
        public static DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
            "CurrentPosition", typeof(long), typeof(MovieTimelineUserControl));

        /// <summary>再生時間(動画のみ)のDependencyProperty</summary>
        public static DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration", typeof(long), typeof(MovieTimelineUserControl));

        #region プロパティ
        /// <summary>
        /// 再生範囲開始位置取得・設定プロパティ
        /// </summary>
        public long RangeBeginPosition {
            // Registered without metadata, so every property defaults to 0 and setting one
            // triggers no callback or validation; keeping begin, current and end within Duration
            // is left to whoever sets them.
            get { return (long)this.GetValue(RangeBeginPositionProperty); }
            set { this.SetValue(RangeBeginPositionProperty, value); }
        }

        /// <summary>
        /// 再生範囲終了位置取得・設定プロパティ
        /// </summary>
        public long RangeEndPosition {
            get { return (long)this.GetValue(RangeEndPositionProperty); }
            set { this.SetValue(RangeEndPositionProperty, value); }
        }

        /// <summary>
        /// 再生現在位置取得・設定プロパティ
        /// </summary>
        public long CurrentPosition {
            // Nothing here clamps CurrentPosition between RangeBeginPosition and RangeEndPosition;
            // the values are independent.
            get { return (long)this.GetValue(CurrentPositionProperty); }
            set { this.SetValue(CurrentPositionProperty, value); }
        }

        /// <summary>
        /// 再生時間(動画のみ)取得・設定プロパティ
        /// </summary>
        public long Duration {
            get { return (long)this.GetValue(DurationProperty); }
            set { this.SetValue(DurationProperty, value); }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MovieTimelineUserControl() {
            // InitializeComponent must run before the control is used, since it creates the parts
            // declared in the markup.
            InitializeComponent();
        }
    }
}
