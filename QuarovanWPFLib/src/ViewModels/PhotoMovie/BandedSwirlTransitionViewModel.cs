/*
 * Exposes a BandedSwirlTransition model element to the editing pane, adding its TwistAmount and
 * Frequency values to the timing inherited from TransitionViewModelBase. Parse must run first,
 * because it stores the typed reference that both properties read and write, and then passes the
 * element on to the base chain. Setters write into the model element itself and then raise change
 * notification.
 */
using System.Windows;

using Quarovan.WPFLib;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;

namespace Quarovan.WPFLib.ViewModels.PhotoMovie
{
    /// <summary>
    /// <pp number="1677" state="ok"/>
    /// </summary>
    public class BandedSwirlTransitionViewModel : TransitionViewModelBase {
        /// <summary>
        /// プロジェクト独自のDOMであるphotoMovieElementを取り込む為にBandedSwirlTransitionの参照
        /// </summary>
        BandedSwirlTransition _bandedswirltransition;

        /// <summary>
        /// コンストラクタ。
        /// ContextHandlerを引数に取る
        /// _bandedswirltransitionは必要無い。
        /// もし、クラスにフィールドがあれば、設定する
        /// </summary>
        /// <param name="handler"></param>
        public BandedSwirlTransitionViewModel(ContextHandlerViewModel handler)
            : base(handler) {
            // fields of this class
        }

        /// <summary>
        /// テンプレートメソッド。参照に情報をコピーしPropertyを通じてマシンから受け取った値をEntitiでコピーする
        /// </summary>
        /// <param name="elm">コンテキストに入っている現在表示している画面のモデル</param>
        protected override void Parse(PixelShaderEffectElement elm) {
            // Null is rejected here, before the cast, so neither the cast nor the base Parse chain
            // ever sees a null element.
            if(elm == null) {
                throw new PhotoMovieException(BasicErrorCode.ArgumentNull, "elm", this.GetType());
            }
            
            // The as cast gives null rather than throwing when another effect type is passed, and
            // the check below turns that into a ConvertFailed error that names the actual type.
            _bandedswirltransition = elm as BandedSwirlTransition;
            if (_bandedswirltransition == null) {
                throw new PhotoMovieException(BasicErrorCode.ConvertFailed, "(BandedSwirlTransition):" + elm.GetType().FullName, this.GetType());
            }
            // The typed field is already set when the base call runs, so it keeps pointing at the
            // element even if the base chain throws.
            base.Parse(elm);
        }

        /// <summary>
        /// 個別要素の名称
        /// </summary>
        public override string TargetModel {
            get {
                return "BandedSwirlTransition";
            }
        }

        /// <summary>
        /// EffectViewModelBaseMakeCode()からGeneratedPane_Loadedハンドラに注入される時の
        /// CurrentViewModelの値となります。
        /// </summary>
        public override string TargetControl {
            get {
                return "BandedSwirlTransition";
            }
        }

        /// <summary>
        /// TwistAmount属性に対するViewModel
        /// コンバーターを付ける
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double TwistAmount {
            get {
                // The field is null until Parse has assigned it, so a read before then throws
                // NullReferenceException.
                return _bandedswirltransition.TwistAmount;
            }
            set {
                _bandedswirltransition.TwistAmount = value;
                RaisePropertyChanged("TwistAmount");
            }
        }

        /// <summary>
        /// Frequency属性に対するViewModel
        /// コンバーターを付ける
        /// </summary>
        [Converter(typeof(DoubleConverter))]
        public double Frequency {
            get {
                return _bandedswirltransition.Frequency;
            }
            set {
                _bandedswirltransition.Frequency = value;
                RaisePropertyChanged("Frequency");
            }
        }
    }
}
