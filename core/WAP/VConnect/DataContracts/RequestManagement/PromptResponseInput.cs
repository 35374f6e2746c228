/*
 * Carries an answer to a prompt identified by a Guid, with the response text, a reason and a
 * title.
 */
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.RequestManagement
{
	public class PromptResponseInput
	{
		public Guid PromptId { get; set; }

		public string Response { get; set; }

		public string ResponseReason { get; set; }

		public string Title { get; set; }
	}
}
