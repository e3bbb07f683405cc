/*
 * Error codes with explicit numbers, grouped by range. The 1000s cover attribute access and
 * parsing, the 1500s creation and name registration, the 1600s model attach and animation
 * resources, and 9999 marks unimplemented. StockType is an unrelated enum with two values.
 */
namespace Quarovan.WPFLib.Common.PhotoMovie
{
	public enum ErrorCode
	{
		None = 0,
		ReadValueFromNoValueAttribute = 1000,
		WriteValueToNoValueAttribute = 1001,
		ReadStringFromNoStringAttribute = 1002,
		WriteStringToNoStringAttribute = 1003,
		ReadBoolFromNoBoolAttribute = 1004,
		WriteBoolToNoBoolAttribute = 1005,
		WriteToReadOnlyAttribute = 1006,
		StyleIsNotFound = 1007,
		FailedToParseBlock = 1008,
		IllegalDataStored = 1009,
		UndefineWidthHeight = 1010,
		FailedToCreateObject = 1500,
		TemplateNameIsEmpty = 1501,
		AlreadyRegisteredTargetTemplateName = 1502,
		StockObjectNameIsEmpty = 1503,
		AlreadyRegisteredTargetStockObjectName = 1504,
		ResourceDataNameIsEmpty = 1505,
		AlreadyRegisteredTargetResourceDataName = 1506,
		FailedToAttachModelData = 1600,
		NoResourceForAnimationElement = 1601,
		Unimplemented = 9999,
	}
	public enum StockType
	{
		CanReduce,
		RealSize,
	}
}
