/*
 * Wraps a PixelateOutTransition model element for the editing pane. It has no values of its own
 * and relies on the timing from TransitionViewModelBase.
 */
using Quarovan.WPFLib;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// <pp number="1692" state="ok"/>
    /// </summary>
    public class PixelateOutTransitionViewModel : TransitionViewModelBase {
        /// <summary>
        /// プロジェクト独自のDOMであるphotoMovieElementを取り込む為にPixelateOutTransitionの参照
        /// </summary>
        PixelateOutTransition _pixelateouttransition;

        /// <summary>
        /// コンストラクタ。
        /// ContextHandlerを引数に取る
        /// _pixelateouttransitionは必要無い。
        /// もし、クラスにフィールドがあれば、設定する
        /// </summary>
        /// <param name="handler"></param>
        public PixelateOutTransitionViewModel(ContextHandlerViewModel handler)
            : base(handler) {
            // fields of this class
        }

        /// <summary>
        /// テンプレートメソッド。参照に情報をコピーしPropertyを通じてマシンから受け取った値をEntitiでコピーする
        /// </summary>
        /// <param name="elm">コンテキストに入っている現在表示している画面のモデル</param>
        protected override void Parse(PixelShaderEffectElement elm) {
            // Null is rejected before the cast, so the base Parse chain never receives null.
            if(elm == null) {
                throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "elm", this.GetType());
            }
            
            // The cast uses as, so a different element type leaves the field null instead of
            // throwing InvalidCastException. The next check reports it as ConvertFailed.
            _pixelateouttransition = elm as PixelateOutTransition;
            if (_pixelateouttransition == null) {
                throw new PhotoMovieException(BasicErrorCode.ConvertFailed, "(PixelateOutTransition):" + elm.GetType().FullName, this.GetType());
            }
            // Only after this class's check passes does the base chain run its own
            // TransitionElement check.
            base.Parse(elm);
        }

        /// <summary>
        /// 個別要素の名称
        /// </summary>
        public override string TargetModel {
            get {
                // This is the same literal as TargetControl, and it is not taken from the model
                // type.
                return "PixelateOutTransition";
            }
        }

        /// <summary>
        /// EffectViewModelBaseMakeCode()からGeneratedPane_Loadedハンドラに注入される時の
        /// CurrentViewModelの値となります。
        /// </summary>
        public override string TargetControl {
            get {
                return "PixelateOutTransition";
            }
        }
    }
}
