/*
 * A DesignTexture that remembers the stocker key it came from. When disposed, it hands that key
 * back to ImageStocker before the base disposal runs.
 */
using System.Windows;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLib.Common.PhotoMovie
{
    public class StockedTexture : DesignTexture
    {
        #region PublicMethod
        public StockedTexture(string key, StockType type)
        {
            this.MyKey = key;
            this.MyType = type;
            // Stays 0x0 until a caller sets it.
            this.OriginalSize = new Size(0, 0);
        }

        /// <summary>
        /// The type given at construction picks the return path: CanReduce goes to Release, and any
        /// other type goes to ReleaseRealSize.
        /// </summary>
        protected override void Dispose(bool value)
        {
            // 元のトキストをストッカーに返します・
            //
            if (this.MyType == StockType.CanReduce)
            {
                ImageStocker.Release(this.MyKey);
            }
            else
            {
                ImageStocker.ReleaseRealSize(this.MyKey);
            }
            base.Dispose(value);
        }
        #endregion

        private StockType MyType { get; set; }
        private string MyKey { get; set; }

        public string SourceFormat { get; set; }

        /// <summary>
        /// 元の画像のサイズ
        /// </summary>
        public Size OriginalSize { get; set; }
    }
}
