/*
 * Declares a partial resource class with one static pointer to native characters.
 */
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLibCore
{
    #region CAudioEncodeCollection
    public partial class CAudioEncodeCollection : CD2DResource
    {
        private unsafe static char* s_pMyClass;
    }
    #endregion
}
