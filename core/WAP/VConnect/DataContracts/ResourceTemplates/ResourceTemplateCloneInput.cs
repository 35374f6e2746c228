/*
 * Carries the id of a template to copy, plus a name and template JSON.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
	public class ResourceTemplateCloneInput
	{
		public long ResourceTemplateId { get; set; }

		public string Name { get; set; }

		public string ResourceTemplateJson { get; set; }
	}
}
