/*
 * Connects to the fax server named on the command line and prints its folder tree as FolderAdded
 * reports it, then the server's status, its users and the number of ports in its settings.
 */
using System;
using RALDALIA;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // One shared API object; the FolderAdded handler has to be attached before NewServer
            // so that the tree NewServer builds gets printed.
            FaxDllAPI api = FaxDllAPI.Instance;
            api.FolderAdded += (sender, e) =>
            {
                FaxFolder folder = (FaxFolder)sender;
                // The sender is the folder just added; only the server root is printed flush left,
                // and its child folders are indented two spaces.
                string indent = folder.Type == FaxFolder.ETYPE.SERVER ? "" : "  ";
                Console.WriteLine(indent + folder.Caption + " (" + folder.Type + ")");
            };

            FolderServer.Account account = new FolderServer.Account();
            // The host comes from the first argument, so the program needs one.
            account.Host = args[0];
            account.UserName = "admin";
            api.NewServer(account);
            // NewServer returns nothing; an empty Children list is how a failed connection shows,
            // and GetLastError holds the reason.
            if (api.Children.Count == 0)
            {
                Console.WriteLine(FaxDllAPI.GetLastError());
                return;
            }

            foreach (FolderServer server in api.Children)
            {
                Console.WriteLine();
                Console.WriteLine(server.GetStatus(false));
                foreach (FaxFolder folder in server.Children)
                {
                    if (folder is FolderUser)
                    {
                        FolderUser users = (FolderUser)folder;
                        // List fills Users, so it must run before Users is read.
                        users.List();
                        Console.WriteLine();
                        foreach (FolderUser.USER_DATA user in users.Users.Values)
                            Console.WriteLine(user.UID + " " + user.Name + " " + user.Gecos);
                    }
                    else if (folder is FolderConfig)
                    {
                        FolderConfig config = (FolderConfig)folder;
                        // List reads the settings, which fills Ports.
                        config.List();
                        Console.WriteLine();
                        Console.WriteLine("Ports: " + config.Ports.Count);
                    }
                }
            }
        }
    }
}
