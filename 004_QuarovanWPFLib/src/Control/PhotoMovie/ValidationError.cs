namespace Quarovan.WPFLib.Control.PhotoMovie
{
	/// <summary>
	/// Result of checking a target reference.
	/// </summary>
	public enum ValidationError
	{
		Success,
		TargetNotExist,
		TargetFormatError,
	}
}
