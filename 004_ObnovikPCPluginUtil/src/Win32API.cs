/*
 * Declares P/Invoke entry points into user32, gdi32, kernel32 and advapi32. They cover finding
 * windows and copying their image into device contexts and bitmaps, reading and writing INI files,
 * and opening or deleting registry keys. Handles made by CreateCompatibleDC and
 * CreateCompatibleBitmap are released with DeleteDC and DeleteObject. GetWindowDC handles are
 * released with ReleaseDC, which is not declared here.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnovik.PCPlugin.Util
{
    public static class Win32API
    {
        /// <summary>
        /// Laid out like the Win32 RECT and marshaled in field order, so the order must not change.
        /// GetWindowRect fills it in screen coordinates.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;

            public int right;

            public int bottom;
        }

        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className,
            IntPtr windowTitle);

        [DllImport("User32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, IntPtr wCmd);

        /// <summary>
        /// Passed as wCmd to GetWindow to step to the next window in Z order.
        /// </summary>
        public static IntPtr GW_HWNDNEXT = (IntPtr)2;

        [DllImport("User32.dll")]
        public static extern int GetWindowLongA(int hWnd, int wIndx);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("User32.dll")]
        public static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, int nFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd); //设置此窗体为活动窗体



        [DllImport("kernel32")]//返回0表示失败，非0为成功
        public static extern int WritePrivateProfileString(string section, string key,
            string val, string filePath);//写ini配置文件 
        /// <summary>
        /// Copies the value, or def when the key is missing, into retVal, truncated to fit size
        /// characters including the terminator. Returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32")]//返回取得字符串缓冲区的长度
        public static extern int GetPrivateProfileString(string section, string key,
            string def, System.Text.StringBuilder retVal, int size, string filePath);


        /// <summary>
        /// dwRop selects how source and destination pixels are combined.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hObject, int nXDest, int nYDest, int nWidth, int nHeight,
            IntPtr hObjectSource, int nXSrc, int nYSrc, int dwRop);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth, int nHeight);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);


        /// <summary>
        /// Returns 0 (ERROR_SUCCESS) on success. samDesired can include a SamDesired flag to pick
        /// the 32-bit or 64-bit registry view.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired,
            out UIntPtr hkResult);

        /// <summary>
        /// samDesired takes the same view flags, and reserved must be 0.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int RegDeleteKeyEx(UIntPtr hKey, string subKey, uint samDesired, uint reserved);
    }
}
