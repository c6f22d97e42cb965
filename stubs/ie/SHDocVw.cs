// 替身：Internet Explorer 的 SHDocVw 类型（ShellWindows、IWebBrowser2）。本机没有 IE。
// “已打开的 IE 窗口”来自一个纯文本列表文件，文件位置取环境变量 IESTUB_WINDOWS，
// 未设置时为 <ApplicationData>/IEStub/windows.txt（Mono: $HOME/.config/IEStub/windows.txt）。
// 每行一个窗口，字段以空格或制表符分隔（路径中不能有空格），# 开头的行忽略：
//   窗口句柄(十进制)  URL  保存的HTML文件  [选中元素的id，或 -]  [左,上,宽,高]
// HTML 文件按 UTF-8 读取（可带 BOM），相对路径相对于列表文件所在的目录；屏幕区域缺省为 0,0,800,600。
// 没有渲染：截取这样一个窗口得到的只是屏幕上那块区域本来显示的东西。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SHDocVw
{
    /// <summary>
    /// 一个浏览器窗口（替身只提供调用方用到的成员）。
    /// </summary>
    public interface IWebBrowser2
    {
        /// <summary>窗口句柄</summary>
        int HWND { get; }
        /// <summary>当前网页地址</summary>
        string LocationURL { get; }
        /// <summary>网页文档（mshtml.HTMLDocument）</summary>
        object Document { get; }
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
    }

    /// <summary>
    /// 列表文件中的一个“IE 窗口”。
    /// </summary>
    public class InternetExplorer : IWebBrowser2
    {
        private readonly string _HtmlFile;
        private readonly string _SelectedId;
        private object _Document;

        internal InternetExplorer(int hwnd, string url, string htmlFile, string selectedId, int left, int top, int width, int height)
        {
            HWND = hwnd;
            LocationURL = url;
            _HtmlFile = htmlFile;
            _SelectedId = selectedId;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int HWND { get; private set; }
        public string LocationURL { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// 第一次读取时由保存的 HTML 文件生成，之后总是同一个对象（与 IE 一样）。
        /// </summary>
        public object Document
        {
            get
            {
                if (_Document == null)
                {
                    mshtml.HTMLDocumentClass doc = new mshtml.HTMLDocumentClass(File.ReadAllText(_HtmlFile), LocationURL);
                    if (_SelectedId != null)
                    {
                        doc.SelectElementById(_SelectedId);
                    }
                    _Document = doc;
                }
                return _Document;
            }
        }
    }

    /// <summary>
    /// 所有已打开的 IE 窗口，每次创建时重新读取列表文件；文件不存在时没有窗口。
    /// </summary>
    public class ShellWindows : IEnumerable
    {
        public const string ENV_LIST_FILE = "IESTUB_WINDOWS";

        private readonly List<InternetExplorer> _Windows = new List<InternetExplorer>();

        /// <summary>
        /// Unlike Internet Explorer's ShellWindows, which reflects the windows open at the time,
        /// this instance keeps the list read here; later edits to the file are seen only by a new
        /// ShellWindows.
        /// </summary>
        public ShellWindows()
        {
            string listFile = GetListFile();
            if (!File.Exists(listFile))
            {
                return;
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(listFile));
            foreach (string line in File.ReadAllLines(listFile, Encoding.UTF8))
            {
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length < 3 || f[0].StartsWith("#"))
                {
                    continue;
                }
                string selectedId = f.Length > 3 && f[3] != "-" ? f[3] : null;
                int[] rect = { 0, 0, 800, 600 };
                if (f.Length > 4)
                {
                    rect = Array.ConvertAll(f[4].Split(','), int.Parse);
                }
                // A non-integer handle or rectangle value makes int.Parse throw, so one bad line
                // fails the whole constructor, an input the real class never has.
                _Windows.Add(new InternetExplorer(int.Parse(f[0]), f[1], Path.Combine(dir, f[2]), selectedId,
                    rect[0], rect[1], rect[2], rect[3]));
            }
        }

        /// <summary>
        /// 列表文件的位置：环境变量 IESTUB_WINDOWS，否则 ApplicationData/IEStub/windows.txt。
        /// </summary>
        private static string GetListFile()
        {
            string file = Environment.GetEnvironmentVariable(ENV_LIST_FILE);
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    Path.Combine("IEStub", "windows.txt"));
            }
            return file;
        }

        public IEnumerator GetEnumerator()
        {
            return _Windows.GetEnumerator();
        }
    }
}
