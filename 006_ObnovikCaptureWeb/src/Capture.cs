/*
 * Dialog that saves a web page in two passes driven by _WorkType. The constructor runs a SAVE_WEB
 * pass that checks the URL, loads the page through the shared WebParser and fills in the title;
 * when that succeeds the form reappears so the user can edit the title and category, and the save
 * button runs a FOLLOW_ALERT pass that writes the page through WebCatcher and then closes the
 * form. Each pass hides this form behind a ProgressBar and runs DoWork either inline or on a
 * worker thread. A second thread polls _IsFinish and then marshals ShowOrClose back to the UI
 * thread, with _WorkResult and _IsFinish as the state those threads share.
 */
using System;
using System.Windows.Forms;
using Obnovik.PCPlugin.Util;
using Obnovik.PCPlugin.Common.CaptureWeb;
using System.Drawing;
using System.Threading;
using System.Diagnostics;

namespace Obnovik.CaptureWeb
{
    public partial class Capture : Form
    {
        #region 变量定义
        private String _Title = "";
        private String _Url = "";
        /// <summary>
        /// Layout for page-selection mode: 776 is the form width, 70 the left edge of the input
        /// column, and 92 both the header panel height and the browser's top.
        /// </summary>
        private const int SELECT_WIDTH = 776;
        private const int SELECT_LEFT2 = 70;
        private const int SELECT_BROWSER_TOP = 92;
        /// <summary>
        /// Created on the first pass and reused by later passes through Start.
        /// </summary>
        private ProgressBar _ProgressBar;
        /// <summary>
        /// Set false by BeginCapture and true as the last step of DoWork; CheckWorkStatus spins on
        /// it from another thread, so DoWork raises it only after _WorkResult and the progress bar
        /// state are written.
        /// </summary>
        private bool _IsFinish = false;
        /// <summary>
        /// SAVE_WEB for the first pass that reads the page, FOLLOW_ALERT once the user presses
        /// save; ShowOrClose and the Enter key both branch on it.
        /// </summary>
        private CommonDefine.WorkType _WorkType = CommonDefine.WorkType.SAVE_WEB;
        /// <summary>
        /// Outcome of the latest DoWork pass, read by CheckWorkStatus and ShowOrClose only after
        /// _IsFinish turns true.
        /// </summary>
        private CommonDefine.Result _WorkResult;
        /// <summary>
        /// Set in txtTitle_KeyDown and consumed by the next KeyPress, which then checks the
        /// clipboard (paste) or skips filtering (copy).
        /// </summary>
        private bool _IsPaste = false;
        private bool _IsCopy = false;
        #endregion 变量定义

        #region 构造函数
        /// <summary>
        /// 构造函数，初始化窗体
        /// </summary>
        public Capture(String title, String url)
        {
            InitializeComponent();

            _Title = title;
            _Url = url;

            //设置来源标签的值
            lbUrl.Text = _Url;
            
            //设置文件名编辑框
            txtTitle.AutoSize = false;
            txtTitle.Height = 23;
            txtTitle.MaxLength = 75;
            // Hooked before Text is assigned so the save button is enabled at once when a
            // non-empty title was passed in.
            txtTitle.TextChanged += new EventHandler(txtTitle_TextChanged);
            txtTitle.Text = _Title;

            //设置分类控件               
            tagEditor1.Height = 23;

            // The constructor always starts with the read pass; BeginCapture hides this form until
            // ShowOrClose shows it again.
            _WorkType = CommonDefine.WorkType.SAVE_WEB;
            //开始工作
            BeginCapture();
        }
        #endregion 构造函数

        #region 函数
        /// <summary>
        /// 设置对话框显示
        /// </summary>
        private void InitControl()
        {
            // Default category text, restored by tagEditor1_TagLostFocus whenever the field is
            // left blank.
            tagEditor1.Text = "无分类";
            tagEditor1.TagLostFocus += new EventHandler(tagEditor1_TagLostFocus);

            // Selection mode turns the small dialog into a 776-wide window with the fields in a
            // 92-pixel header panel and the parsed page shown in the embedded editor filling the
            // rest.
            if (WebParser.GetWebParser().IsSelected)
            {
                //适应网页选取功能的显示样式
                this.Height = 626;
                this.Width = SELECT_WIDTH;
                MinimizeBox = true;
                MaximizeBox = false;

                panel1.BackColor = SystemColors.Control;
                panel1.Height = SELECT_BROWSER_TOP;
                panel1.Dock = DockStyle.Top;

                //原控件调整    
                tbUrl.Location = new Point(23, 7);
                lbUrl.Location = new Point(SELECT_LEFT2, 7);
                lbUrl.Width = 579;

                lbName.Location = new Point(11, 37);
                txtTitle.Location = new Point(SELECT_LEFT2, 34);
                txtTitle.Size = new Size(687, 23);

                lbClass.Location = new Point(23, 67);
                // Places the tag editor one field height plus an 8-pixel gap below the title: 34 +
                // 23 + 8 = 65.
                tagEditor1.Location = new Point(SELECT_LEFT2, txtTitle.Top + 23 + 8);
            
                // Save moves to the top right of the header as a flat icon button; Cancel is
                // hidden, leaving Escape as the way out.
                btCapture.Location = new Point(698, 4);                
                btCapture.Size = new Size(65, 23);
                btCapture.TextAlign = ContentAlignment.MiddleRight;
                btCapture.Image = Properties.Resources.Save;
                btCapture.ImageAlign = ContentAlignment.MiddleLeft;
                btCapture.FlatStyle = FlatStyle.Flat;
                btCapture.FlatAppearance.BorderSize = 0;

                btCancel.Visible = false;

                //添加网页选择控件             
                this.webBrowser.Visible = true;
                this.webBrowser.Top = SELECT_BROWSER_TOP;
                this.webBrowser.Dock = DockStyle.Fill;                
                this.webBrowser.ScriptErrorsSuppressed = true;
            
                //init charset
                this.webBrowser.Encoding = WebParser.GetWebParser().GetCharset();

                //load web
                this.webBrowser.HtmlCode = WebParser.GetWebParser().HtmlDoc.HtmlCode;

                picSplitLine.Visible = false;
            }
            else
            {
                // Without selection the page is not shown; the details button appears only when
                // CommonDefine.ShowWebDetail is set.
                this.webBrowser.Visible = false;
                btnWebDetail.Visible = CommonDefine.ShowWebDetail;
            }
        }

        /// <summary>
        /// 加载ChromeBrowser锚点
        /// </summary>
        private void InitDataForChrome()
        {
            // Only OpenType "3" copies the page into the embedded browser; other types leave the
            // method without doing anything.
            if (WebParser.GetWebParser().OpenType == "3")
            {
                Logger.GetRoot().Info("等待初始化完成......");
                // Blocks the calling thread in 50 ms steps until the parser reports that
                // initialization is done; there is no time limit on this wait.
                while (!WebParser.GetWebParser().IsFinishInit)
                {
                    Thread.Sleep(50);
                }
                Logger.GetRoot().Info("初始化完成了。");

                this.webBrowser.ScriptErrorsSuppressed = true;

                //init charset
                this.webBrowser.Encoding = WebParser.GetWebParser().GetCharset();

                //load web
                this.webBrowser.HtmlCode = WebParser.GetWebParser().HtmlDoc.HtmlCode;

                try
                {
                    // Hands the browser's loaded DOM to the parser; if it cannot be reached the
                    // error is logged and the method returns normally.
                    WebParser.GetWebParser().SetHtmlDocument(this.webBrowser.Document.DomDocument);
                }
                catch (Exception e)
                {
                    Logger.GetRoot().Error("无法获取HTMLDocument。", e);
                }
            }
        }

        private void Capture_Load(object sender, EventArgs e)
        {
            // An empty title puts the cursor in the title box; otherwise focus starts on the
            // category field.
            if (txtTitle.Text == "")
            {
                txtTitle.Focus();
            }
            else
            {
                tagEditor1.Focus();
            }

            // A layout failure is only logged, so the form still loads with its designer layout.
            try
            {
                InitControl();
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("初始化网摘控件时发生错误。", ex);
            }
        }

        /// <summary>
        /// 弹出进度条对话框，启动抓取动作
        /// </summary>
        public void BeginCapture()
        {
            // Reset before any thread starts, so the checker started below cannot see the finished
            // flag of a previous pass.
            _IsFinish = false;

            OpenProgressBar();

            // On the save pass the browser content is refreshed for OpenType "3" before the work
            // begins.
            if (_WorkType == CommonDefine.WorkType.FOLLOW_ALERT)
            {
                InitDataForChrome();
            }

            //如果是邮箱等不启动线程
            if (_WorkType == CommonDefine.WorkType.SAVE_WEB
                && (WebParser.GetWebParser().OpenType == "1" || WebParser.GetWebParser().OpenType == "2"))
            {
                // For the read pass with OpenType "1" or "2", DoWork runs on the calling thread
                // and has finished before the checker starts; every other case gets its own
                // thread.
                Logger.GetRoot().Debug("不启动线程开始工作");
                DoWork();
            }
            else
            {
                Logger.GetRoot().Debug("启动线程开始工作");
                Thread t = new Thread(new ThreadStart(DoWork));
                t.Start();                
            }

            Logger.GetRoot().Debug("启动线程检查工作情况，如果工作完成则做相应处理");
            // The checker always runs on a separate thread, waits for _IsFinish, and marshals the
            // final step back to the UI thread.
            Thread f = new Thread(new ThreadStart(CheckWorkStatus));
            f.Start();    
        }

        /// <summary>
        /// 确认按钮事件，启动抓取工程
        /// </summary>
        private void btCapture_Click(object sender, EventArgs e)
        {
            // Switching to FOLLOW_ALERT makes DoWork save instead of read, makes ShowOrClose close
            // the form afterwards, and makes Capture_KeyDown ignore further Enter presses.
            _WorkType = CommonDefine.WorkType.FOLLOW_ALERT;

            // The title is normalized through FileUtil.GetValidTitle and written back, where the
            // save pass later reads it.
            txtTitle.Text = FileUtil.GetValidTitle(txtTitle.Text);


            if (WebParser.GetWebParser().IsSelected)
            {
                int scrolllTop = webBrowser.WebScrollTop;
                webBrowser.WebScrollTop = 0;
                //拍照网页(保证完整性)
                WebParser.GetWebParser().CaptureWebScreen(webBrowser.WebScreenRectangle);
                //显示隐藏后恢复滚动条位置
                webBrowser.WebScrollTop = scrolllTop;

                // Copies the browser's current HTML into the parser so the save pass writes the
                // page as it is in the editor.
                WebParser.GetWebParser().HtmlDoc.HtmlCode = webBrowser.HtmlCode;
            }
   
            

            BeginCapture();
        }

        /// <summary>
        /// 打开进度条窗口
        /// </summary>
        private void OpenProgressBar()
        {
            Logger.GetRoot().Debug("打开提示窗口并隐藏本窗口");

            // The first pass creates the progress window; later passes restart the same one with
            // the new work type.
            if (_ProgressBar == null)
            {
                _ProgressBar = new ProgressBar(_Url, _WorkType);
            }
            else
            {
                _ProgressBar.Start(_Url, _WorkType);
            }

            _ProgressBar.Show();
            // Minimized and hidden together; ShowOrClose reverses both when the read pass
            // succeeds.
            WindowState = FormWindowState.Minimized;
            this.Visible = false;
        }

        /// <summary>
        /// 开始工作
        /// </summary>
        private void DoWork()
        {
            Logger.GetRoot().Debug("DoWork start");

            // Without a logged-in client no work is attempted: the result is NOLOGIN and the
            // client program is launched, with a launch error only logged.
            if (!CommonDefine.HasLoginMindCloudWinClient())
            {
                _WorkResult = CommonDefine.Result.NOLOGIN;
                Logger.GetRoot().Warn("没有登录智慧云, 打开智慧云!");
                try
                {
                    Process.Start(CommonDefine.GetMindCloudWinClientProgram());
                }
                catch (Exception ee)
                {
                    Logger.GetRoot().Error("打开智慧云出错。", ee);
                }

                
            }
            else
            {            
                // FAILED is the result for any work type the switch does not handle and for a save
                // whose WebCatcher.Save throws.
                _WorkResult = CommonDefine.Result.FAILED;
            
                switch(_WorkType)
                {
                    case CommonDefine.WorkType.SAVE_WEB:
                        // The URL check result becomes the pass result unless a later step
                        // overrides it.
                        _WorkResult = HtmlUtil.CheckURL(_Url);
                        if (_WorkResult == CommonDefine.Result.SUCCEED)
                        {
                            //初始化网页抓取工具           
                            WebParser.InitData();
                            // IsFailed after InitData marks a page that could not be read, and the
                            // pass ends as FAILED.
                            if (!WebParser.GetWebParser().IsFailed)
                            {
                                //对能得到网页标题的网站可直接取得网页标题
                                _Title = WebParser.GetWebParser().GetTitle();

                                // A title equal to the URL, or an empty one, counts as missing and
                                // triggers the second lookup below.
                                if (_Url == _Title || _Title == "")
                                {
                                    //重新获取网页标题
                                    //从文档树中读取title属性
                                    //防止title中没有html关键字，title中invait等特殊字符，但文档树中依然存在
                                    
                                    try
                                    {
                                        _Title = WebParser.GetWebParser().RegainTitle();
                                        //如果读出title，写到软件窗口里（工作线程经界面线程写）
                                        if (InvokeRequired)
                                        {
                                            Invoke(new MethodInvoker(delegate { txtTitle.Text = _Title; }));
                                        }
                                        else
                                        {
                                            txtTitle.Text = _Title;
                                        }
                                        // If RegainTitle throws, this line is skipped but
                                        // _WorkResult still holds SUCCEED from CheckURL, so the
                                        // pass succeeds with the title box left as it was.
                                        _WorkResult = CommonDefine.Result.SUCCEED;

                                    }
                                    catch (Exception e)
                                    {
                                        Logger.GetRoot().Error("重新获取网页名称时发生错误!", e);
                                    }
                                    
                                }
                                else
                                {
                                    _WorkResult = CommonDefine.Result.SUCCEED;
                                }
                            }
                            else
                            {
                                // 网页读取失败
                                _WorkResult = CommonDefine.Result.FAILED;
                            }
                        }
                    break;

                    case CommonDefine.WorkType.FOLLOW_ALERT:
                        //保存文件、建立连接（标题和分类在界面线程上读取）
                        String title = null, tag = null;
                        // Invoke blocks until the delegate has run, so title and tag are set
                        // before WebCatcher is built.
                        Invoke(new MethodInvoker(delegate { title = txtTitle.Text; tag = tagEditor1.Text; }));
                        WebCatcher wc = new WebCatcher(_Url, title, tag);

                        try
                        {
                            _WorkResult = wc.Save();
                        }
                        catch (Exception e)
                        {
                            Logger.GetRoot().Error("LoadPage Error!", e);
                        }

                        // Clean runs whether Save returned or threw, since the exception is caught
                        // above.
                        wc.Clean();
                    break;
                }
            }

            Logger.GetRoot().Debug("WorkType: " + _WorkType + ", WorkResult: " + _WorkResult);

            // The progress window gets the result before _IsFinish is raised, so it is already set
            // when CheckWorkStatus calls End.
            _ProgressBar.SetSaveWebState(_WorkResult);
            _IsFinish = true;

            Logger.GetRoot().Debug("DoWork end");
        }

        /// <summary>
        /// 检查工作情况
        /// </summary>
        private void CheckWorkStatus()
        {
            // Polls every 10 ms; for the inline read pass the flag is already true and the loop
            // exits at once.
            while(!_IsFinish)
            {
                Thread.Sleep(10);
            }

            Logger.GetRoot().Debug("WorkType: " + _WorkType + ", WorkResult: " + _WorkResult);
            
            _ProgressBar.End();

            // Mono's WinForms hangs when a window is shown or closed from a thread other than the
            // one that made it, so the dialog is shown again or closed on the UI thread.
            Invoke(new MethodInvoker(ShowOrClose));
        }

        /// <summary>
        /// 显示对话框或关闭
        /// </summary>
        private void ShowOrClose()
        {
            // Only a successful read pass reopens the form for editing; a failed or NOLOGIN read
            // and every save pass close it.
            if (_WorkType == CommonDefine.WorkType.SAVE_WEB && _WorkResult == CommonDefine.Result.SUCCEED)
            {
                //进入选网页模式, 弹出主窗口
                WebParser.GetWebParser().CaptureWebScreen();
                this.Visible = true;
                WindowState = FormWindowState.Normal;
                // The form is shown again after being minimized. This brings it to the front.
                Win32API.SetForegroundWindow(this.Handle);
                this.Focus();
            }
            else
            {
                //这里应该是抓取成功或者强制关闭
                Close();
            }
            Logger.GetRoot().Debug("Capture end");
        }

        #endregion 函数

        #region 按钮事件处理

        /// <summary>
        /// 点击取消按扭，停止抓取
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            // Closing raises Capture_FormClosed, which releases the parser and the browser.
            Close();
        }

        /// <summary>
        /// 输入控制，为空则不能点击确认
        /// </summary>
        private void txtTitle_TextChanged(object sender, EventArgs e)
        {
            // The save button, and through it the Enter key, is enabled only while the title is
            // non-empty.
            if (txtTitle.Text != "")
            {
                btCapture.Enabled = true;
            }
            else
            {
                btCapture.Enabled = false;
            }
        }

        /// <summary>
        /// 获取ctrl c 、ctrl v状态
        /// </summary>
        private void txtTitle_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Control == true) && (e.KeyCode == Keys.V))
            {
                // The KeyPress that follows this key then validates the whole clipboard text
                // instead of one character.
                _IsPaste = true;                
            }
            else if ((e.Control == true) && (e.KeyCode == Keys.C))
            {
                _IsCopy = true;
            }            
        }

        /// <summary>
        /// 将输入中带有非法字符的过滤
        /// </summary>
        private void txtTitle_KeyPress(object sender, KeyPressEventArgs e)
        {
            //处理完ctrl c和 ctrl v事件，都要关闭状态
            if (_IsCopy)
            {
                // The copy key press goes through unfiltered and the flag is cleared.
                _IsCopy = false;
                return;
            }
   
            //当处理非退格键时，我们要我们处理可输入字符过滤
            if (e.KeyChar != 8)
            {
                // Reached for every key but backspace (char 8); a pending paste is checked once
                // and its flag cleared whether or not the text passes.
                if (_IsPaste)
                {
                    _IsPaste = false;

                    //判断剪切板中的内容是否含有非法字符
                    if (!FileUtil.IsValidTitleInput(Clipboard.GetText()))
                    {
                        // Marking the key press handled stops it from reaching the text box.
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // Any other typed character is rejected when FileUtil.IsValidTitleInput
                    // refuses it.
                    if (!FileUtil.IsValidTitleInput(e.KeyChar))
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// 若分类为空则设为默认的“无分类”
        /// </summary>
        private void tagEditor1_TagLostFocus(object sender, EventArgs e)
        {
            // Text made only of whitespace counts as blank.
            if (tagEditor1.Text.Trim() == "")
            {
               tagEditor1.Text = "无分类";
            }
        }

        private void tagEditor1_Resize(object sender, EventArgs e)
        {
        }
        #endregion 按钮事件处理

        /// <summary>
        /// 窗口关闭销毁buffer文件
        /// </summary>
        private void Capture_FormClosed(object sender, FormClosedEventArgs e)
        {
            // In debug builds the parser is not closed.
            if (!CommonDefine.IsDebug)
            {
                WebParser.GetWebParser().Close();
            }
            // The browser is disposed in every case, debug or not.
            webBrowser.Dispose();
        }

        private void Capture_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:        //回车:保存
                    // Enter saves only when the button is enabled (a title was given) and no save has
                    // started: under Mono the combo box in TagEditor hands one Enter on twice.
                    if (btCapture.Enabled && _WorkType == CommonDefine.WorkType.SAVE_WEB)
                    {
                        btCapture_Click(null, null);
                    }
                    break;

                case Keys.Escape:       //退出
                    // Escape works even when the cancel button is hidden in selection mode, since
                    // KeyPreview hands keys to the form first.
                    btCancel_Click(null, null);
                    break;
            }
        }

        private void btnWebDetail_Click(object sender, EventArgs e)
        {
            // The embedded browser is refreshed from the parser (OpenType "3" only) before the
            // detail window opens, owned by this form.
            InitDataForChrome();
            WebDetail wd = new WebDetail();
            wd.Show(this);
        }
    }
}
