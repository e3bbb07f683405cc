/*
 * Wraps a TextViewModel as a child element. Attach also builds a TextFormatterElement for the
 * handler's TextFormatter using the same Context. Text, font and stroke properties forward to the
 * view model. AnimationType goes through the formatter view model and falls back to a default when
 * that view model has the wrong type, and TotalStrokeWidth is derived from the stroke widths.
 */
using System;
using System.Windows.Media;
using System.Windows;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.AppHandler
{
    public class TextElement : ChildElementBase
    {
        /// <summary>
        /// Returns a new, unattached TextElement for a TextViewModel and null otherwise.
        /// </summary>
        public static ChildElementBase IsCreate(IBasicViewModel target)
        {
            if ( target is TextViewModel)
            {
                return new TextElement();
            }

            return null;
        }

        protected override void Attach(IBasicViewModel handler)
        {
            base.Attach(handler);
            // Null when the handler is not a TextViewModel, and the next two lines would then fail
            // while reading TextFormatter.
            this.TextHandler = handler as TextViewModel;
            // A new formatter wrapper is made on each Attach and attached to the formatter view
            // model that TextHandler holds at that moment.
            this.FormatterElement = new TextFormatterElement();
            this.FormatterElement.Attach(this.TextHandler.TextFormatter, this.Context);
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public TextViewModel TextHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// フォーマッター
        /// </summary>
        public TextFormatterElement FormatterElement
        {
            get;
            private set;
        }

        /// <summary>
        /// テキスト
        /// </summary>
        public string Text
        {
            get { return this.TextHandler.Text; }
            set
            {
                this.TextHandler.Text = value;
                this.RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// フォントファミリー
        /// </summary>
        public String FontFamily
        {
            get { return this.TextHandler.FontFamily; }
            set
            {
                this.TextHandler.FontFamily = value;
                this.RaisePropertyChanged("FontFamily");
            }
        }

        /// <summary>
        /// フォントサイズ
        /// </summary>
        public double FontSize
        {
            get { return this.TextHandler.FontSize; }
            set
            {
                this.TextHandler.FontSize = value;
                this.RaisePropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// 太字文字
        /// </summary>
        public bool IsBold
        {
            get { return this.TextHandler.IsBold; }
            set
            {
                this.TextHandler.IsBold = value;
                this.RaisePropertyChanged("IsBold");
            }
        }

        /// <summary>
        /// 斜体文字
        /// </summary>
        public bool IsItalic
        {
            get { return this.TextHandler.IsItalic; }
            set
            {
                this.TextHandler.IsItalic = value;
                this.RaisePropertyChanged("IsItalic");
            }
        }

        /// <summary>
        /// アニメーションタイプ
        /// </summary>
        public TextAnimationType AnimationType
        {
            get 
            {
                TextFomratterViewModelBase elm = this.TextHandler.TextFormatter as TextFomratterViewModelBase;
                if (elm == null)
                {
                    // Letter is returned when the formatter view model is missing or not a
                    // TextFomratterViewModelBase.
                    return TextAnimationType.Letter;
                }
                return elm.AnimationType;
            }
            set
            {
                TextFomratterViewModelBase elm = this.TextHandler.TextFormatter as TextFomratterViewModelBase;
                // When the formatter has the wrong type, the value is dropped and no
                // PropertyChanged is raised.
                if (elm != null)
                {
                    elm.AnimationType = value;
                    this.RaisePropertyChanged("AnimationType");
                }
            }
        }

        /// <summary>
        /// 横方向文字位置
        /// </summary>
        public ObjectAlignHorz TextAlignHorz
        {
            get { return this.TextHandler.TextAlignHorz; }
            set
            {
                this.TextHandler.TextAlignHorz = value;
                this.RaisePropertyChanged("TextAlignHorz");

            }
        }

        /// <summary>
        /// 縦方向文字位置
        /// </summary>
        public ObjectAlignVert TextAlignVert
        {
            get { return this.TextHandler.TextAlignVert; }
            set
            {
                this.TextHandler.TextAlignVert = value;
                this.RaisePropertyChanged("TextAlignVert");

            }
        }

        /// <summary>
        /// 縦書き
        /// </summary>
        public bool Vertical
        {
            get { return this.TextHandler.Vertical; }
            set
            {
                this.TextHandler.Vertical = value;
                this.RaisePropertyChanged("Vertical");

            }
        }

        /// <summary>
        /// シンプル描画
        /// </summary>
        public bool IsSimple
        {
            get { return this.TextHandler.IsSimple; }
            set
            {
                this.TextHandler.IsSimple = value;
                this.RaisePropertyChanged("IsSimple");
            }
        }

        /// <summary>
        /// 縁
        /// </summary>
        public double StrokeWidth
        {
            get { return this.TextHandler.StrokeWidth; }
            set
            {
                this.TextHandler.StrokeWidth = value;
                this.RaisePropertyChanged("StrokeWidth");
            }
        }

        /// <summary>
        /// 追加描画用縁
        /// </summary>
        public double[] ExtStrokeWidth
        {
            get { return this.TextHandler.ExtStrokeWidth; }
            set
            {
                this.TextHandler.ExtStrokeWidth = value;
                this.RaisePropertyChanged("ExtStrokeWidth");
            }
        }

        /// <summary>
        /// 全体の縁
        /// </summary>
        public double TotalStrokeWidth
        {
            // Half the last ExtStrokeWidth entry when there is one, else half of StrokeWidth: [2,
            // 6] gives 3.0, and an empty array with StrokeWidth 4 gives 2.0. A null array throws,
            // and no change notification is raised for this property.
            get
            {
                return (this.ExtStrokeWidth.Length > 0) ?
                    this.ExtStrokeWidth[this.ExtStrokeWidth.Length - 1] / 2.0 :
                    this.StrokeWidth / 2.0;
            }
        }

        /// <summary>
        /// レンダーオフセット上
        /// </summary>
        public double FormatterRenderTopOffset
        {
            // Read-only pass-throughs; the values come from the view model.
            get { return this.TextHandler.FormatterRenderTopOffset; }
        }

        /// <summary>
        /// レンダーオフセット左
        /// </summary>
        public double FormatterRenderLeftOffset
        {
            get { return this.TextHandler.FormatterRenderLeftOffset; }
        }

        /// <summary>
        /// レンダー幅
        /// </summary>
        public double FormatterRenderWidth
        {
            get { return this.TextHandler.FormatterRenderWidth; }
        }

        /// <summary>
        /// レンダー高
        /// </summary>
        public double FormatterRenderHeight
        {
            get { return this.TextHandler.FormatterRenderHeight; }
        }
    }
}
