using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SysFrame.util
{
    /// <summary>
    /// WM_COPYDATA 的数据结构
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string str;
    }

    /// <summary>
    /// 通过 WM_COPYDATA 向同名进程的主窗口发送字符串
    /// </summary>
    public static class WinSendMessage
    {
        public const int WM_COPYDATA = 74;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// 向名为 processName 的其他进程的主窗口发送 text，有一个回答 1 时返回 true
        /// </summary>
        public static bool SendMessageByProcessName(string processName, string text, IntPtr hWnd)
        {
            bool answered = false;
            foreach (IntPtr mainWindow in OtherMainWindows(processName))
            {
                if (Send(mainWindow, text, hWnd) == (IntPtr)1)
                {
                    answered = true;
                }
            }
            return answered;
        }

        /// <summary>
        /// 向名为 processName 的其他进程的主窗口发送 text，送到一个时返回 true
        /// </summary>
        public static bool isSuccessSendMsgByProcessName(string processName, string text, IntPtr hWnd)
        {
            bool sent = false;
            foreach (IntPtr mainWindow in OtherMainWindows(processName))
            {
                Send(mainWindow, text, hWnd);
                sent = true;
            }
            return sent;
        }

        private static System.Collections.Generic.List<IntPtr> OtherMainWindows(string processName)
        {
            System.Collections.Generic.List<IntPtr> windows = new System.Collections.Generic.List<IntPtr>();
            int currentId = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.Id != currentId && process.MainWindowHandle != IntPtr.Zero)
                {
                    windows.Add(process.MainWindowHandle);
                }
            }
            return windows;
        }

        private static IntPtr Send(IntPtr mainWindow, string text, IntPtr hWnd)
        {
            CopyDataStruct cds = new CopyDataStruct();
            cds.dwData = IntPtr.Zero;
            cds.cbData = System.Text.Encoding.Default.GetBytes(text).Length + 1;
            cds.str = text;
            return SendMessage(mainWindow, WM_COPYDATA, hWnd, ref cds);
        }
    }
}
