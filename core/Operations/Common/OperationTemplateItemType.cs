namespace SelbeLix.Operations.Common
{
	/// <summary>
	/// Kinds of entries in an operation template. Callers name a step run by a provider in several
	/// ways; those names share its value (no engine reads the kind).
	/// </summary>
	public enum OperationTemplateItemType
	{
		Operation = 0x0,
		CodedOperation = Operation,
		Coded = Operation,
		Code = Operation,
		Mandatory = Operation,
		NotReversible = Operation,
		ApiCall = Operation,
		NoOperation = 1,
		OperationTemplate = 2,
		OperationTemplateParam = OperationTemplate
	}
}
