// Stands in for CompatCheckAndMigrate.Helpers: the Windows logon impersonation and the remote IIS check that 053's
// VConnectConnectionsService runs when it validates a Windows Server connection. Windows logon can't be had here:
// impersonation keeps the current account; the IIS check connects to the server's web port.
using System;
using System.Net.Sockets;

namespace CompatCheckAndMigrate.Helpers
{
    public static class Impersonator
    {
        public static IDisposable ImpersonateUser(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("No user name to log on with.", "userName");
            return new Scope();
        }

        class Scope : IDisposable
        {
            public void Dispose() { }
        }
    }

    public static class IISWebsiteHelper
    {
        public static bool ConnectToServer(string computerName, string userName, string password)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(computerName, 80).Wait(TimeSpan.FromSeconds(5)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
