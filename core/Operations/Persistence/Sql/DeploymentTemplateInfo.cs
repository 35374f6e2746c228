namespace SelbeLix.Operations.Persistence.Sql
{
	/// <summary>
	/// The template a deployment or deployment request was made from, as far as the tenant's
	/// template groups go. The Deployments and DeploymentRequests tables keep no template group in
	/// this source, so the property holding it is not mapped (every row is in group 0) and a filter
	/// on it runs on the rows read, not in the database.
	/// </summary>
	public class DeploymentTemplateInfo
	{
		public int TemplateGroupId { get; set; }
	}
}
