namespace SelbeLix.WAP.VConnect.Public.Contracts.Assets
{
	/// <summary>
	/// PsCredentialSettings
	/// </summary>
	public class PsCredentialSettings
	{
		/// <summary>
		/// User name of the credential
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// Password for the credential
		/// </summary>
		public string Password { get; set; }
	}
}
