
/*
 * Declares a partial class with one static native character pointer.
 */
namespace Quarovan.WPFLibCore
{
    #region CHashChecker
    public partial class CHashChecker
    {
        private unsafe static char* s_pMyClass;
    }
    #endregion
}
