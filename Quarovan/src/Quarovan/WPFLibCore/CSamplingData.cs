/*
 * Declares a sampling-data resource type deriving from CD2DResource, with no members of its own.
 */
using Quarovan.WPFLib.Common;
using Quarovan.WPFLibCore;

namespace Quarovan.WPFLibCore
{
    #region CSamplingData
    public class CSamplingData : CD2DResource
    {
    }
    #endregion
}
