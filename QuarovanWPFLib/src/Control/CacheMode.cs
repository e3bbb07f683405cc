/*
 * Control cache choices. The name matches WPF's System.Windows.Media.CacheMode class.
 */
namespace Quarovan.WPFLib.Control
{
	public enum CacheMode
	{
		None,
		ImageRender,
		MovieRender,
	}
}
