/*
 * Tells other top-level windows that environment settings changed, by broadcasting a
 * setting-change message with the text Environment through user32's SendMessageTimeout.
 */
using System;
using System.Runtime.InteropServices;

namespace JDK_Setup_Tool
{
    internal static class NativeMethods
    {
        private const uint WmSettingChange = 0x001A;
        private const uint SmtoAbortIfHung = 0x0002;

        private static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            uint msg,
            UIntPtr wParam,
            string lParam,
            uint fuFlags,
            uint uTimeout,
            out UIntPtr lpdwResult);

        /// <summary>
        /// Each window gets up to 5000 ms, and the abort-if-hung flag skips hung windows. The
        /// return value and any exception are ignored, so a failed broadcast never interrupts
        /// installation.
        /// </summary>
        public static void BroadcastEnvironmentChange()
        {
            try
            {
                UIntPtr result;
                SendMessageTimeout(
                    HwndBroadcast,
                    WmSettingChange,
                    UIntPtr.Zero,
                    "Environment",
                    SmtoAbortIfHung,
                    5000,
                    out result);
            }
            catch
            {
            }
        }
    }
}
