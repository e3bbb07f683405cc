/*
 * Wraps an ImageViewModel as a child element. IsCreate is the factory probe used by
 * ChildElementBase.CreateElement, and Attach keeps the handler as ImageHandler. Every property
 * reads from and writes to that view model, raising PropertyChanged on the wrapper after each
 * write.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Common;


namespace Quarovan.WPFLib.AppHandler
{
    public class ImageElement : ChildElementBase
    {

        /// <summary>
        /// Returns a new, unattached ImageElement for an ImageViewModel and null for any other view
        /// model.
        /// </summary>
        public static ChildElementBase IsCreate(IBasicViewModel target)
        {
            if (target is ImageViewModel)
            {
                return new ImageElement();
            }

            return null;
        }

        protected override void Attach(IBasicViewModel handler)
        {
            // base.Attach runs first, so the shared effect and matrix wrappers exist before the
            // image handler is stored.
            base.Attach(handler);
            // Null when the handler is not an ImageViewModel; each property below dereferences it,
            // so none can be used before Attach.
            this.ImageHandler = handler as ImageViewModel;
        }

        /// <summary>
        /// ImageViewModel
        /// </summary>
        public ImageViewModel ImageHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// クリップ有
        /// </summary>
        public bool ClipImage
        {
            // Getters read the view model directly, so changes made to it elsewhere are seen here,
            // but they raise no notification on this wrapper.
            get { return this.ImageHandler.ClipImage; }
            set
            {
                this.ImageHandler.ClipImage = value;
                this.RaisePropertyChanged("ClipImage");
            }
        }

        /// <summary>
        /// ソース
        /// </summary>
        public String Source
        {
            get { return this.ImageHandler.Source; }
            set
            {
                this.ImageHandler.Source = value;
                this.RaisePropertyChanged("Source");
            }
        }

        /// <summary>
        /// 大きさ調整モード
        /// </summary>
        public StretchMode Stretch
        {
            get { return this.ImageHandler.Stretch; }
            set
            {
                this.ImageHandler.Stretch = value;
                this.RaisePropertyChanged("Stretch");
            }
        }

        /// <summary>
        /// ループ有
        /// </summary>
        public bool IsLoop
        {
            get { return this.ImageHandler.IsLoop; }
            set
            {
                this.ImageHandler.IsLoop = value;
                this.RaisePropertyChanged("IsLoop");
            }
        }

        /// <summary>
        /// 大きさ調整位置横
        /// </summary>
        public ObjectAlignHorz StretchHorzAlign
        {
            get { return this.ImageHandler.StretchHorzAlign; }
            set
            {
                this.ImageHandler.StretchHorzAlign = value;
                this.RaisePropertyChanged("StretchHorzAlign");
            }
        }

        /// <summary>
        /// 大きさ調整位置縦
        /// </summary>
        public ObjectAlignVert StretchVertAlign
        {
            get { return this.ImageHandler.StretchVertAlign; }
            set
            {
                this.ImageHandler.StretchVertAlign = value;
                this.RaisePropertyChanged("StretchVertAlign");
            }
        }

        /// <summary>
        /// 再生開始位置
        /// </summary>
        public long BeginPosition
        {
            get { return this.ImageHandler.BeginPosition; }
            set
            {
                this.ImageHandler.BeginPosition = value;
                this.RaisePropertyChanged("BeginPosition");
            }
        }

    }
}
