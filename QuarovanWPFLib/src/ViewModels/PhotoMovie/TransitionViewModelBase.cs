/*
 * Serves as the common base for the transition view models. It adds a start time kept in the view
 * model, a duration kept in the model's TransitionElement, and a link to the owning scene. Derived
 * classes check and store their own element type in Parse before calling this Parse. This Parse
 * first runs EffectViewModelBase's Parse and then keeps the element as a TransitionElement.
 * Changing Duration asks ParentScene to adjust its transitions, while changing BeginTime only
 * raises notification.
 */
using System.Diagnostics.CodeAnalysis;

using Quarovan.WPFLib;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// <pp number="1675" state="ok"/>
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1038:EnumeratorsShouldBeStronglyTyped", Justification = "Ok.")]
    public abstract class TransitionViewModelBase : EffectViewModelBase {
        /// <summary>
        /// Framework Element as a Transitionという統一したインターフェイスを持った抽象的なクラスとして扱う為の参照
        /// </summary>
        private TransitionElement _transition;

        /// <summary>
        /// Transitionの開始時間
        /// </summary>
        private long _begintime;

        /// <summary>
        /// コンストラクタでTransitionに必要なフィールドを作る
        /// </summary>
        /// <param name="handler"></param>
        protected TransitionViewModelBase(ContextHandlerViewModel handler)
            : base(handler) {
            // BeginTime is held only in this field and is not written to the model element here,
            // so each new instance starts at 0 until the property is set.
            _begintime = 0;
        }

        /// <summary>
        /// 親クラスのParseを呼び親クラスのフィールドに値を取り込む。
        /// 親クラスのParseでハンドラやライブラリーIDや、エクステントのような、全ての編集画面に共通する基礎的なフィールドが設定される。
        /// 親クラスのParseの呼び出しの後、参照を作る
        /// </summary>
        /// <param name="elm"></param>
        protected override void Parse(PixelShaderEffectElement elm) {
            // The parent's Parse runs before the cast, so its fields are set even when the
            // TransitionElement check below throws.
            base.Parse(elm);
            _transition = elm as TransitionElement;
            if( _transition  == null) {
                throw new PhotoMovieException(BasicErrorCode.ConvertFailed, "(TransitionElement)" + elm.GetType().FullName, this.GetType());
                // Parseに失敗して_transitionがnullだとプロパティに値を設定した時に
                // NullReferenceExceptionが発生して画面遷移がロールバックした時に却ってデバッグしにくくなるのでここで例外を投げる。
            }
        }

        /// <summary>
        /// 親クラスへの参照を追加する
        /// </summary>
        public SceneViewModel ParentScene { get; set; }

        /// <summary>
        /// Transitionの開始時間。XACMLとXAMLの値を変換できるようにTimeToLongConverterを付ける
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public long BeginTime {
            get {
                return _begintime;
            }
            set {
                // The value is stored in this view model only, not in the model element.
                _begintime = value;
                RaisePropertyChanged("BeginTime");
                // AdjustTransitionベント呼び出しは全てのTransitionのViewModelを認識しているSceneに任せる。
            }
        }

        /// <summary>
        /// Transitionの再生時間
        /// Timelineに対して幅の変更通知が必要になる
        /// </summary>
        [Converter(typeof(TimeToLongConverter))]
        public long Duration {
            get {
                return _transition.Duration;
            }
            set {
                // The duration is written to the model element, and the call below then lets the
                // scene rework its transitions. With ParentScene unset, only the notification
                // happens.
                _transition.Duration = value;
                RaisePropertyChanged("Duration");
                if (ParentScene != null) {
                    ParentScene.AdjustTransition();
                }
            }
        }
    }
}
