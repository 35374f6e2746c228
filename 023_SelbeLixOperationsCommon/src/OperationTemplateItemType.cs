namespace SelbeLix.Operations.Common
{
	/// <summary>
	/// Kinds of entries in an operation template.
	/// </summary>
	public enum OperationTemplateItemType
	{
		Operation = 0x0,
		NoOperation = 1,
		OperationTemplate = 2
	}
}
