// Stands in for the commercial Limilabs.FTP.Client library, which no registry here serves: only the
// members that PubAssist_FTP calls, handing the FTP work on to FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Limilabs.FTP
{
    /// <summary>When Enabled, every Ftp client logs its FTP conversation to the console.</summary>
    public static class Log
    {
        public static bool Enabled;
    }
}

namespace Limilabs.FTP.Client
{
    /// <summary>An FTPS client: ConnectSSL keeps the host, Login connects on port 990 with
    /// implicit TLS and logs in. The server's certificate is accepted as it is.</summary>
    public class Ftp : IDisposable
    {
        private string _host;
        private FtpClient _client;

        public event EventHandler<ProgressEventArgs> Progress;

        public void ConnectSSL(string host)
        {
            _host = host;
        }

        public void Login(string user, string password)
        {
            _client = new FtpClient(_host, user, password, 990);
            _client.Config.EncryptionMode = FtpEncryptionMode.Implicit;
            _client.Config.LogToConsole = Log.Enabled;
            _client.ValidateCertificate += (control, e) => e.Accept = true;
            _client.Connect();
        }

        public void ChangeFolder(string folder)
        {
            _client.SetWorkingDirectory(folder);
        }

        /// <summary>Sends MKD, which the server refuses when the folder already exists.</summary>
        public void CreateFolder(string folder)
        {
            FtpReply reply = _client.Execute("MKD " + folder);
            if (!reply.Success)
            {
                throw new FtpCommandException(reply);
            }
        }

        public bool FolderExists(string folder)
        {
            return _client.DirectoryExists(folder);
        }

        /// <summary>Uploads the local files matching the options into the remote folder, keeping
        /// their subfolders; Progress runs from 0 to 100 over all of them.</summary>
        public void UploadFiles(string remoteFolder, string localFolder, LocalSearchOptions options)
        {
            string root = Path.GetFullPath(localFolder);
            string[] files = Directory.GetFiles(root, options.Pattern,
                options.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            for (int i = 0; i < files.Length; i++)
            {
                int done = i;
                string relative = files[i].Substring(root.Length).TrimStart(Path.DirectorySeparatorChar);
                _client.UploadFile(files[i], remoteFolder.TrimEnd('/') + "/" + relative.Replace(Path.DirectorySeparatorChar, '/'),
                    FtpRemoteExists.Overwrite, true, FtpVerify.None,
                    p => OnProgress((done + Math.Max(p.Progress, 0) / 100) * 100 / files.Length));
            }
            OnProgress(100);
        }

        /// <summary>The items of the current remote folder and of all its subfolders.</summary>
        public List<RemoteSearchItem> Search(RemoteSearchOptions options)
        {
            return _client.GetListing("", FtpListOption.Recursive).Select(item => new RemoteSearchItem(item)).ToList();
        }

        public void Rename(string oldName, string newName)
        {
            _client.Rename(oldName, newName);
        }

        public void Close()
        {
            _client?.Disconnect();
        }

        public void Dispose()
        {
            _client?.Dispose();
        }

        private void OnProgress(double percentage)
        {
            Progress?.Invoke(this, new ProgressEventArgs(percentage));
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double percentage)
        {
            Percentage = percentage;
        }

        public double Percentage { get; }
    }

    /// <summary>Which local files an upload takes: a file name pattern, and whether subfolders
    /// are searched too.</summary>
    public class LocalSearchOptions
    {
        public LocalSearchOptions(string pattern, bool recursive)
        {
            Pattern = pattern;
            Recursive = recursive;
        }

        public string Pattern { get; }
        public bool Recursive { get; }
    }

    public class RemoteSearchOptions
    {
    }

    public class FtpItem
    {
        public string Name { get; internal set; }
    }

    /// <summary>An item found by Search.</summary>
    public class RemoteSearchItem
    {
        private readonly string _path;

        internal RemoteSearchItem(FtpListItem item)
        {
            _path = item.FullName;
            FtpItem = new FtpItem { Name = item.Name };
        }

        public FtpItem FtpItem { get; }

        public string GetRemotePath()
        {
            return _path;
        }
    }
}
