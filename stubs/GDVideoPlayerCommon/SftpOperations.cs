// Stand-in for the video player's common library, which no package registry here serves: the SD
// card operations over SFTP, done with SSH.NET. Each call opens its own connection.
using System.IO;
using Renci.SshNet;

namespace GDVideoPlayerCommon
{
    public class SftpOperations
    {
        readonly string _host;
        readonly string _user;
        readonly string _password;
        readonly int _port;

        public SftpOperations(string host, string user, string password, int port)
        {
            _host = host;
            _user = user;
            _password = password;
            _port = port;
        }

        /// <summary>
        /// Empties remotePath: every file and folder inside it goes, the folder itself stays. Symbolic
        /// links are left: the client resolves a path before removing it, so it would remove the target.
        /// </summary>
        public void DeleteAllFilesAndDirectories(string remotePath)
        {
            using (var client = new SftpClient(_host, _port, _user, _password))
            {
                client.Connect();
                DeleteContents(client, remotePath);
            }
        }

        public void UploadOneFile(string localPath, string remotePath)
        {
            using (var client = new SftpClient(_host, _port, _user, _password))
            using (var stream = File.OpenRead(localPath))
            {
                client.Connect();
                client.UploadFile(stream, remotePath, true);
            }
        }

        static void DeleteContents(SftpClient client, string path)
        {
            foreach (var entry in client.ListDirectory(path))
            {
                if (entry.Name == "." || entry.Name == ".." || entry.IsSymbolicLink)
                    continue;
                if (entry.IsDirectory)
                {
                    DeleteContents(client, entry.FullName);
                    client.DeleteDirectory(entry.FullName);
                }
                else
                    client.DeleteFile(entry.FullName);
            }
        }
    }
}
