/*
 * Exposes a LineRevealTransition model element to the editing pane, adding three Point values and
 * FuzzyAmount to the timing inherited from TransitionViewModelBase. Parse must run first, since it
 * assigns the typed reference that all four properties read and write. Each setter writes into the
 * model element and then raises change notification under the property's name.
 */
using System.Windows;

using Quarovan.WPFLib;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// <pp number="1689" state="ok"/>
    /// </summary>
    public class LineRevealTransitionViewModel : TransitionViewModelBase {
        /// <summary>
        /// プロジェクト独自のDOMであるphotoMovieElementを取り込む為にLineRevealTransitionの参照
        /// </summary>
        LineRevealTransition _linerevealtransition;

        /// <summary>
        /// コンストラクタ。
        /// ContextHandlerを引数に取る
        /// _linerevealtransitionは必要無い。
        /// もし、クラスにフィールドがあれば、設定する
        /// </summary>
        /// <param name="handler"></param>
        public LineRevealTransitionViewModel(ContextHandlerViewModel handler)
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
            
            // The as cast gives null for any element that is not a LineRevealTransition, and the
            // check below reports ConvertFailed with the actual full type name.
            _linerevealtransition = elm as LineRevealTransition;
            if (_linerevealtransition == null) {
                throw new PhotoMovieException(BasicErrorCode.ConvertFailed, "(LineRevealTransition):" + elm.GetType().FullName, this.GetType());
            }
            // The typed field is set before the base call, so it stays set even if the base chain
            // throws.
            base.Parse(elm);
        }

        /// <summary>
        /// 個別要素の名称
        /// </summary>
        public override string TargetModel {
            get {
                return "LineRevealTransition";
            }
        }

        /// <summary>
        /// EffectViewModelBaseMakeCode()からGeneratedPane_Loadedハンドラに注入される時の
        /// CurrentViewModelの値となります。
        /// </summary>
        public override string TargetControl {
            get {
                return "LineRevealTransition";
            }
        }

        /// <summary>
        /// LineOrigin属性に対するViewModel
        /// コンバーターを付ける
        /// </summary>
        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point LineOrigin {
            get {
                // Point is a struct, so this returns a copy. Changing X or Y on it does not reach
                // the model; only assigning a whole Point through the setter does. The converter
                // above carries its full namespace because System.Windows, imported here, also
                // defines a PointConverter.
                return _linerevealtransition.LineOrigin;
            }
            set {
                _linerevealtransition.LineOrigin = value;
                RaisePropertyChanged("LineOrigin");
            }
        }

        /// <summary>
        /// LineNormal属性に対するViewModel
        /// コンバーターを付ける
        /// </summary>
        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point LineNormal {
            get {
                return _linerevealtransition.LineNormal;
            }
            set {
                // The value is written into the model element before notifying, so a listener
                // reading LineNormal back gets the new value.
                _linerevealtransition.LineNormal = value;
                RaisePropertyChanged("LineNormal");
            }
        }

        /// <summary>
        /// LineOffset属性に対するViewModel
        /// コンバーターを付ける
        /// </summary>
        [Converter(typeof(Quarovan.WPFLib.Common.PointConverter))]
        public Point LineOffset {
            get {
                return _linerevealtransition.LineOffset;
            }
            set {
                _linerevealtransition.LineOffset = value;
                RaisePropertyChanged("LineOffset");
            }
        }

        /// <summary>
        /// FuzzyAmount属性に対するViewModel
        /// コンバーターを付ける
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double FuzzyAmount {
            get {
                return _linerevealtransition.FuzzyAmount;
            }
            set {
                // This follows the same pattern as the Point setters. The model holds the value,
                // and the notification name is a literal that a property rename would not update.
                _linerevealtransition.FuzzyAmount = value;
                RaisePropertyChanged("FuzzyAmount");
            }
        }
    }
}
