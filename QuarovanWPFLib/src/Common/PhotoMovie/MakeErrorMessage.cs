/*
 * Builds the one-line error text shown for a resource check from a file name and a ValidationError
 * result.
 */
namespace Quarovan.WPFLib.Common.PhotoMovie
{
    using Quarovan.WPFLib.Control.PhotoMovie;

    /// <summary>
    /// エラーメッセージの文字列を生成する
    /// </summary>
    public static class MakeErrorMessage
    {
        /// <summary>
        /// リソースチェック時のエラーメッセージを生成する
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="check"></param>
        /// <returns></returns>
        public static string CreateResourceCheckError(string filename, ValidationError check)
        {
            if (filename == null)
            {
                // A null name is shown as <null>, so the message still names something.
                filename = "<null>";
            }

            string message = string.Empty;
            // Ok yields an empty string. TargetNotExist and TargetFormatError get their own
            // wording, and every other value gets the generic open failure. Example:
            // TargetNotExist with a.png gives "Not Exist File or Resource a.png".
            if (check == ValidationError.Ok)
            {
                // 問題無し
            }
            else if (check == ValidationError.TargetNotExist)
            {
                message = "Not Exist File or Resource " + filename;
            }
            else if (check == ValidationError.TargetFormatError)
            {
                message = "Failed to Open or Bad Format " + filename;
            }
            else
            {
                message = "Failed to Open " + filename;
            }

            return message;
        }

    }
}
