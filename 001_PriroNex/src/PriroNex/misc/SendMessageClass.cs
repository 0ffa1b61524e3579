using System;
using System.Runtime.InteropServices;

namespace SMS
{
    /// <summary>Sends a text to another window with WM_COPYDATA (the receiver reads lpData as an ANSI string).</summary>
    public static class SendMessageClass
    {
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        public static IntPtr SendMessageWithData(IntPtr target, string text, IntPtr sender)
        {
            IntPtr data = Marshal.StringToHGlobalAnsi(text ?? string.Empty);
            try
            {
                int length = 0;
                while (Marshal.ReadByte(data, length) != 0) length++;
                COPYDATASTRUCT copyData = new COPYDATASTRUCT { dwData = IntPtr.Zero, cbData = length + 1, lpData = data };
                return SendMessage(target, WM_COPYDATA, sender, ref copyData);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
