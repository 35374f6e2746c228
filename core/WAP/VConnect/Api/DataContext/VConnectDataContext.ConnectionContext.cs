namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    /// <summary>
    /// The connection context this repository was last given (the web app's start hands it back
    /// before saving).
    /// </summary>
    public partial class VConnectDataContext
    {
        public string ConnectionContext { get; private set; }

        public void SetConnectionContext(string connectionContext)
        {
            ConnectionContext = connectionContext;
        }
    }
}
