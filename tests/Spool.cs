using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALDALIA;
using Xunit;

namespace Tests
{
    // The FDALib tests share FaxDllAPI.Instance, so they run one at a time.
    [CollectionDefinition("FDALib")]
    public class FdaCollection { }

    // Gives each test its own copy of the sample server folder and connects to it as a client does.
    // The stand-in's defaults are used: the spool folder in the current folder, saves to the temp folder.
    static class Spool
    {
        static readonly string Root = Path.GetFullPath("spool");
        public static readonly string Saved = Path.GetTempPath();
        static readonly string m_run = Guid.NewGuid().ToString("N");
        static int m_count;

        public static string Sample
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/spool/localhost")); }
        }

        public static string Dir(FolderServer server)
        {
            return Path.Combine(Root, server.Caption);
        }

        public static FolderServer Connect(List<FaxFolder> added = null)
        {
            string host = "server" + (++m_count) + "-" + m_run;
            string to = Path.Combine(Root, host);
            foreach (string dir in Directory.GetDirectories(Sample, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(Sample, to));
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(Sample, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(Sample, to));

            List<FaxFolder> folders = added ?? new List<FaxFolder>();
            EventHandler handler = (sender, e) => folders.Add((FaxFolder)sender);
            FaxDllAPI.Instance.FolderAdded += handler;
            FolderServer.Account account = new FolderServer.Account();
            account.Host = host;
            account.UserName = "admin";
            FaxDllAPI.Instance.NewServer(account);
            FaxDllAPI.Instance.FolderAdded -= handler;
            return (FolderServer)folders.Single(f => f.Type == FaxFolder.ETYPE.SERVER);
        }

        // The names of what the folder lists now.
        public static List<string> List(FolderFile folder)
        {
            folder.List();
            return folder.Files.Keys.ToList();
        }

        public static T Folder<T>(FolderServer server) where T : FaxFolder
        {
            return server.Children.OfType<T>().Single();
        }
    }
}
