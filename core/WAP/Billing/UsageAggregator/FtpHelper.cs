/*
 * Uploads a file's content to a remote server over SFTP with SSH.NET or over plain FTP with
 * FtpWebRequest. The SFTP overloads connect, optionally change into destinationPath, and write
 * either text or a byte array under the file name of sourcefile. The path-only FTP overload reads
 * the local file and hands its bytes to the byte overload, which builds an ftp URI, writes the
 * data and reads the server's reply. Each call opens and releases its own connection, so no state
 * is shared between calls.
 */
using System;
using System.IO;
using System.Net;

using Renci.SshNet;
using Renci.SshNet.Common;

using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class FtpHelper
    {
        public static void UploadSftpFile(string ftpServerName, string ftpUserName, string ftpPassword, string sourcefile, 
            string destinationPath, string fileContent, int port = 22)
        {
            // The destination directory is entered before writing, and destFilename is only the
            // file name of sourcefile, so it is resolved against that directory.
            using (var client = new SftpClient(ftpServerName, port, ftpUserName, ftpPassword))
            {
                // Connect has to come before ChangeDirectory and the write, and the using block
                // disposes the client once the write returns.
                client.Connect();
                if (!string.IsNullOrEmpty(destinationPath))
                {
                    client.ChangeDirectory(destinationPath);
                }
                client.BufferSize = 4 * 1024; // bypass Payload error large files
                var destFilename = Path.GetFileName(sourcefile);
                // WriteAllText creates the remote file or replaces an existing one with this text.
                client.WriteAllText(destFilename, fileContent);
            }
        }

        public static void UploadSftpFile(string ftpServerName, string ftpUserName, string ftpPassword, string sourcefile,
            string destinationPath, byte[] content, int port = 22)
        {
            // This overload uploads only the file name of sourcefile into the current remote
            // directory. The source path itself is never read.
            Stream stream = new MemoryStream(content);
            using (var client = new SftpClient(ftpServerName, port, ftpUserName, ftpPassword))
            {
                client.Connect();
                if (!string.IsNullOrEmpty(destinationPath))
                {
                    client.ChangeDirectory(destinationPath);
                }
                client.BufferSize = 4 * 1024; // bypass Payload error large files
                // The MemoryStream was just created, so the upload starts at position 0 and sends
                // the whole array.
                client.UploadFile(stream, Path.GetFileName(sourcefile));
            }
        }

        public static void UploadFtpFile(string ftpServerName, string ftpUserName, string ftpPassword, string sourcefile, string destinationPath = null, int port = 21)
        {
            // The whole local file is read into memory first, so a missing file throws here before
            // any network call.
            var data = File.ReadAllBytes(sourcefile);
            UploadFtpFile(ftpServerName, ftpUserName, ftpPassword, sourcefile, destinationPath, data, port);

        }
        public static void UploadFtpFile(string ftpServerName, string ftpUserName, string ftpPassword, string sourcefile, string destinationPath, byte[] data, int port = 21)
        {
            var uploadName = Path.GetFileName(sourcefile);
            Uri ftpUri = new Uri($"ftp://{ftpServerName}:{port}/{(!string.IsNullOrEmpty(destinationPath)? (destinationPath  + "/"): null)}{uploadName}");

            if (BillingBuildConfigurationHelper.IsWapDebug() || BillingBuildConfigurationHelper.IsMasDebug())
            {
                System.Diagnostics.Trace.TraceInformation($"UploadFtpFile: FTP Uri: {ftpUri}");
            }
            FtpWebRequest request = WebRequest.Create(ftpUri) as FtpWebRequest;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            // In passive mode the client opens the data connection to the server.
            request.UsePassive = true;
            request.KeepAlive = true;
            request.Credentials = new NetworkCredential(ftpUserName, ftpPassword);
            // The request stream must be closed before GetResponse, or the upload is not
            // completed.
            var ftpStream = request.GetRequestStream();
            ftpStream.Write(data, 0, data.Length);
            ftpStream.Flush();
            ftpStream.Close();
            // GetResponse returns only after the server has finished the transfer, and it throws a
            // WebException when the server reports an FTP error.
            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            if (BillingBuildConfigurationHelper.IsWapDebug() || BillingBuildConfigurationHelper.IsMasDebug())
            {
                System.Diagnostics.Trace.TraceInformation("Upload Completed: {0}", response.StatusDescription);
            }
            response.Close();
        }
    }
}
