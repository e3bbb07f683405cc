/*
 * Wraps a text formatter view model and, through StageChildElementBase, also carries before-action
 * and after-action stage settings. Attach casts the one handler two ways: as the general formatter
 * that every property here forwards to, and as the multi-line formatter, which is present only for
 * that kind. IsMultiLine reports which kind was attached. Each setter writes to the view model and
 * then raises PropertyChanged.
 */
using System.Windows;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Microsoft.Practices.Prism.ViewModel;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.AppHandler
{
    public class TextFormatterElement : StageChildElementBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TextFormatterElement()
            : base()
        {
        }

        /// <summary>
        /// 最終アタッチ
        /// </summary>
        /// <param name="handler"></param>
        protected override void Attach(IBasicViewModel handler)
        {
            // base.Attach stores the stage and element handlers; the two casts below keep typed
            // references to the same object.
            base.Attach(handler);
            // Null when the handler is not a TextFomratterViewModelBase; every property below
            // dereferences it.
            this.FormatterHandler = handler as TextFomratterViewModelBase;
            // Non-null only for a SimpleMultiLineFormatterViewModel; protected so derived classes
            // can reach the multi-line settings.
            this.MultiLineFormatterHandler = handler as SimpleMultiLineFormatterViewModel;
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public TextFomratterViewModelBase FormatterHandler
        {
            get;
            private set;
        }

        protected SimpleMultiLineFormatterViewModel MultiLineFormatterHandler
        {
            get;
            private set;
        }

        public bool IsMultiLine
        {
            get
            {
                // True exactly when the attached handler is a SimpleMultiLineFormatterViewModel;
                // false before Attach as well.
                return this.MultiLineFormatterHandler != null;
            }
        }

        /// <summary>
        /// 前アクションの種類
        /// </summary>
        public TextPickupType PrevType
        {
            get { return this.FormatterHandler.PrevType; }
            set
            {
                // Setters write straight to the formatter view model, so the value takes effect
                // there at once, before PropertyChanged is raised.
                this.FormatterHandler.PrevType = value;
                this.RaisePropertyChanged("PrevType");
            }
        }

        /// <summary>
        /// 前アクションの文間時間の扱い
        /// </summary>
        public TextDelayType PrevDelayType
        {
            get { return this.FormatterHandler.PrevDelayType; }
            set
            {
                this.FormatterHandler.PrevDelayType = value;
                this.RaisePropertyChanged("PrevDelayType");
            }
        }

        /// <summary>
        /// 前アクションの文間時間(割合)
        /// </summary>
        public double PrevDelayParam
        {
            get { return this.FormatterHandler.PrevDelayParam; }
            set
            {
                this.FormatterHandler.PrevDelayParam = value;
                this.RaisePropertyChanged("PrevDelayParam");
            }
        }

        /// <summary>
        /// 後アクションの種類
        /// </summary>
        public TextPickupType PostType
        {
            get { return this.FormatterHandler.PostType; }
            set
            {
                this.FormatterHandler.PostType = value;
                this.RaisePropertyChanged("PostType");
            }
        }

        /// <summary>
        /// 後アクションの文間時間の扱い
        /// </summary>
        public TextDelayType PostDelayType
        {
            get { return this.FormatterHandler.PostDelayType; }
            set
            {
                this.FormatterHandler.PostDelayType = value;
                this.RaisePropertyChanged("PostDelayType");
            }
        }

        /// <summary>
        /// 後アクションの文間時間(割合)
        /// </summary>
        public double PostDelayParam
        {
            get { return this.FormatterHandler.PostDelayParam; }
            set
            {
                this.FormatterHandler.PostDelayParam = value;
                this.RaisePropertyChanged("PostDelayParam");
            }
        }

        /// <summary>
        /// ワードの横ピッチ
        /// </summary>
        public double WordPitchHorz
        {
            get { return this.FormatterHandler.WordPitchHorz; }
            set
            {
                this.FormatterHandler.WordPitchHorz = value;
                this.RaisePropertyChanged("WordPitchHorz");
            }
        }

        /// <summary>
        /// ワードの縦ピッチ
        /// </summary>
        public double WordPitchVert
        {
            get { return this.FormatterHandler.WordPitchVert; }
            set
            {
                this.FormatterHandler.WordPitchVert = value;
                this.RaisePropertyChanged("WordPitchVert");
            }
        }
    }
}
