// Plain stand-in for AppUpdate.CheckForUpdate, the client of the maker's update server, which is
// not rebuilt. It reads the update list it is given and finds no newer version, for there is no
// server to offer one. Nothing in the program starts it (Frame.StartCheckUpdate has no caller).
using System.IO;

namespace AppUpdate
{
    public class CheckForUpdate
    {
        private readonly string updateListFile;

        public CheckForUpdate(string updateListFile)
        {
            this.updateListFile = updateListFile;
        }

        /// <summary>1: the update is required; otherwise the user is asked.</summary>
        public int UpdateLevel { get; private set; }

        /// <summary>True when the update server offers a newer version; with no server, never.</summary>
        public bool StartCheck()
        {
            return false;
        }

        public void StartUpdate()
        {
            throw new FileNotFoundException("没有可用的更新服务器", updateListFile);
        }
    }
}
