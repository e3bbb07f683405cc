/*
 * Hosts a progress slider for media playback and exposes its range start, range end, current
 * position and duration as long dependency properties for binding. Slider activity is republished
 * as two bubbling routed events of this control: ProgressChanged for value changes and
 * ThumbDragStart for the start of a thumb drag. Ancestors can therefore subscribe without reaching
 * into the slider. The republished events carry plain RoutedEventArgs, so handlers must read
 * CurrentPosition or the other properties to learn the new state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;

namespace TiltShiftStudio {
    /// <summary>
    /// マルチメディア再生のプログレスバー付きユーザコントロールのコードビハインド
    /// </summary>
    public partial class MediaElementProgressUserControl : UserControl {
        /// <summary>再生範囲開始位置のDependencyProperty</summary>
        public static DependencyProperty RangeBeginPositionProperty = DependencyProperty.Register(
            "RangeBeginPosition", typeof(long), typeof(MediaElementProgressUserControl));

        /// <summary>再生範囲終了位置のDependencyProperty</summary>
        public static DependencyProperty RangeEndPositionProperty = DependencyProperty.Register(
            "RangeEndPosition", typeof(long), typeof(MediaElementProgressUserControl));

        /// <summary>再生現在位置のDependencyProperty</summary>
        public static DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
            "CurrentPosition", typeof(long), typeof(MediaElementProgressUserControl));

        /// <summary>再生時間(動画のみ)のDependencyProperty</summary>
        public static DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration", typeof(long), typeof(MediaElementProgressUserControl));

        #region プロパティ
        /// <summary>
        /// 再生範囲開始位置取得・設定プロパティ
        /// </summary>
        public long RangeBeginPosition {
            // All four properties are registered without metadata, so each defaults to 0, has no
            // change callback or coercion, and stores values exactly as they are set.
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
        public MediaElementProgressUserControl() {
            InitializeComponent();
        }

        #region プログレスバーのスライダ値変更ルーティングイベント
        /// <summary>
        /// ProgressChanged CLR handler
        /// </summary>
        public event RoutedEventHandler ProgressChanged {
            // Wraps the routed event so code can subscribe with += and -=; handlers are kept in
            // the element's routed-handler store rather than in a delegate field.
            add { AddHandler(ProgressChangedEvent, value); }
            remove { RemoveHandler(ProgressChangedEvent, value); }
        }

        /// <summary>
        /// With the Bubble strategy, the event travels from this control up through each ancestor
        /// in the element tree after it is raised.
        /// </summary>
        public static readonly RoutedEvent ProgressChangedEvent = EventManager.RegisterRoutedEvent("ProgressChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementProgressUserControl));

        /// <summary>
        /// プログレスバーのスライダ値変更ハンドラ
        /// ルーティングイベントを上位に送信
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">ルーティングイベント引数</param>
        private void ProgressSlider_ValueChanged(object sender, RoutedEventArgs e) {
            // The new event's source is this control, and the slider's own arguments, including
            // the old and new values, are not passed on.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MediaElementProgressUserControl.ProgressChangedEvent);
            this.RaiseEvent(newEventArgs);
        }
        #endregion

        #region プログレスバーのスライダドラッグ開始時ルーティングイベント
        /// <summary>
        /// ThumbDragStart CLR handler
        /// </summary>
        public event RoutedEventHandler ThumbDragStart {
            add { AddHandler(ThumbDragStartEvent, value); }
            remove { RemoveHandler(ThumbDragStartEvent, value); }
        }

        public static readonly RoutedEvent ThumbDragStartEvent = EventManager.RegisterRoutedEvent("ThumbDragStart",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaElementProgressUserControl));

        /// <summary>
        /// プログレスバーのスライダドラッグ開始ハンドラ
        /// ルーティングイベントを上位に送信
        /// </summary>
        /// <param name="sender">イベント送信オブジェクト</param>
        /// <param name="e">ドラッグ開始イベント引数</param>
        private void ProgressSlider_DragStarted(object sender, DragStartedEventArgs e) {
            // Follows the same pattern as ProgressChanged and is raised once when a drag of the
            // slider thumb begins.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MediaElementProgressUserControl.ThumbDragStartEvent);
            this.RaiseEvent(newEventArgs);
        }
        #endregion
    }
}
