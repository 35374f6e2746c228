// Stands in for an SMTP mail server (none can be had here): accepts mail on 127.0.0.1 and keeps
// each received message's envelope and data in memory instead of delivering it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SmtpServer
{
    public class ReceivedMail
    {
        public string From { get; set; }
        public List<string> To { get; } = new List<string>();
        public string Data { get; set; }
    }

    public sealed class SmtpStandIn : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public List<ReceivedMail> Received { get; } = new List<ReceivedMail>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public SmtpStandIn()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var mail = new ReceivedMail();
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.ToUpperInvariant();
                    // Unmatched commands, RSET included, get 250 OK, and RSET keeps the envelope;
                    // under RFC 5321 a server answers an unknown command with 500 and clears
                    // sender and recipients on RSET.
                    if (command.StartsWith("EHLO") || command.StartsWith("HELO")) writer.WriteLine("250 127.0.0.1");
                    else if (command.StartsWith("MAIL FROM:")) { mail.From = line.Substring(10).Trim(' ', '<', '>'); writer.WriteLine("250 OK"); }
                    else if (command.StartsWith("RCPT TO:")) { mail.To.Add(line.Substring(8).Trim(' ', '<', '>')); writer.WriteLine("250 OK"); }
                    else if (command == "DATA")
                    {
                        // DATA is taken even with no MAIL FROM or RCPT TO, where RFC 5321 lets a
                        // server answer 503 or 554.
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        mail.Data = data.ToString();
                        lock (Received) Received.Add(mail);
                        mail = new ReceivedMail();
                        writer.WriteLine("250 OK queued");
                    }
                    else if (command == "QUIT") { writer.WriteLine("221 Bye"); return; }
                    else writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
