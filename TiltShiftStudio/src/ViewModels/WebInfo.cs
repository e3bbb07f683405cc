/*
 * Settable pair of a message text and a URL string.
 */
using Quarovan.WPFLib.ViewModels.PhotoMovie;

namespace TiltShiftStudio.ViewModels
{
    public class WebInfo
    {
        // メッセージ
        public string MessageText { get; set; }

        // URL
        public string UrlText { get; set; }

    }
}
