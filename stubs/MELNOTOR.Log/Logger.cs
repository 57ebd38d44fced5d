// Stand-in for the maker's MELNOTOR.Log library: appends dated lines to SysFrame.log in the
// program's folder.
using System;
using System.IO;

namespace MELNOTOR.Log
{
    public enum MsgType { Error, ERROR, Warn, DEBUG, Debug, Normal }

    public static class Logger
    {
        private static readonly object sync = new object();

        public static string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysFrame.log");

        public static void wirte(MsgType type, string message)
        {
            lock (sync)
            {
                File.AppendAllText(FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }

        public static void wirte(Exception ex)
        {
            wirte(MsgType.Error, ex.ToString());
        }
    }
}
