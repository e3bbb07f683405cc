/*
 * Commands passed to StandBy and ReleaseResource on child controls.
 */
using Quarovan.WPFLib.Common;

namespace Quarovan.WPFLib.Behavior
{
	public enum StandByControlParam
	{
		None,
		StandByPreview,
		StandByPreRender,
		StandByStop,
		StandByRedraw,
		ReleasePreRender,
		FinalizePreRender,
	}
}
