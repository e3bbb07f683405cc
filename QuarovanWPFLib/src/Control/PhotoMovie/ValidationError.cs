/*
 * None, OK and Ok all equal Success (0), so TargetNotExist is 1.
 */
namespace Quarovan.WPFLib.Control.PhotoMovie
{
	public enum ValidationError
	{
		Success,
		/// <summary>
		/// Success の別名(呼び出し元ごとの綴り)
		/// </summary>
		None = Success,
		OK = Success,
		Ok = Success,
		TargetNotExist,
		TargetFormatError,
	}
}
