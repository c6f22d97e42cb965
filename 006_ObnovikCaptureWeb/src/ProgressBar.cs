/*
 * Shows a small always-on-top notice in the bottom-right corner of the primary screen while a page
 * is being saved or a node initialised, then shows the outcome and fades out. Start builds the
 * texts from configured templates, fades the window in with timerShowGood and starts a
 * once-per-second hide countdown on timerCheck. Another thread later calls SetSaveWebState and
 * then End, which swaps in the result message, holds the window for some seconds and fades it out
 * through HideWindow, passing each window change through Invoke. A user close only hides the
 * window, so one instance can be reused by calling Start again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Obnovik.PCPlugin.Util;

namespace Obnovik.CaptureWeb
{
    /// <summary>
    /// 提示窗口。
    /// </summary>
    public partial class ProgressBar : Form
    {
        /// <summary>
        /// Start formats each template with the URL as its single argument, so any {0} in a
        /// template becomes the URL.
        /// </summary>
        private static readonly string TOOLTIP_START = Config.Get("msg.progressBar.startTooltip");
        private static readonly string TOOLTIP_OK = Config.Get("msg.progressBar.ok");
        private static readonly string TOOLTIP_NG = Config.Get("msg.progressBar.ng");
        private static readonly string TOOLTIP_INIT_START = Config.Get("msg.progressBar.work.init");
        private static readonly string TOOLTIP_INIT_OK = Config.Get("msg.progressBar.work.init.ok");
        private static readonly string TOOLTIP_INIT_NG = Config.Get("msg.progressBar.work.init.ng");
        private static readonly string TOOLTIP_EMPTY = Config.Get("msg.progressBar.empty");
        private static readonly string TOOLTIP_URL_INVALID = Config.Get("msg.progressBar.url.invalid");
        private static readonly string TOOLTIP_NO_LOGIN = Config.Get("msg.mindCloudWinClient.no.login");

        /// <summary>
        /// These settings are read once, when the type is first used; a value that does not parse
        /// makes the type initializer throw, and no ProgressBar can then be created.
        /// </summary>
        private static readonly int MARGIN_RIGHT = int.Parse(Config.Get("progressBar.margin.right"));
        private static readonly int MARGIN_BOTTOM = int.Parse(Config.Get("progressBar.margin.bottom"));
        /// <summary>
        /// HIDE_WAIT_TIME counts timerCheck ticks of 1000 ms, so it is in seconds; the close wait
        /// times count the one-second sleeps in End.
        /// </summary>
        private static readonly int HIDE_WAIT_TIME = int.Parse(Config.Get("progressBar.waitTime.hide"));
        private static readonly int CLOSE_WAIT_TIME = int.Parse(Config.Get("progressBar.waitTime.close"));
        private static readonly int CLOSE_WAIT_TIME4ERROR = int.Parse(Config.Get("progressBar.error.waitTime.close"));

        /// <summary>
        /// Fade-in: every SHOW_TIME_INTERVAL ms the opacity rises by SHOW_OPACITY_INTERVAL from
        /// SHOW_START_OPACITY; e.g. a start of 0.2 with steps of 0.1 reaches 1.0 after 8 ticks.
        /// </summary>
        private static readonly int SHOW_TIME_INTERVAL = int.Parse(Config.Get("progressBar.show.timeInterval"));
        private static readonly Double SHOW_OPACITY_INTERVAL = Double.Parse(Config.Get("progressBar.show.opacityInterval"));
        private static readonly Double SHOW_START_OPACITY = Double.Parse(Config.Get("progressBar.show.startOpacity"));

        /// <summary>
        /// Fade-out steps used by HideWindow; the step must be positive or its loop never ends.
        /// </summary>
        private static readonly int HIDE_TIME_INTERVAL = int.Parse(Config.Get("progressBar.hide.timeInterval"));
        private static readonly Double HIDE_OPACITY_INTERVAL = Double.Parse(Config.Get("progressBar.hide.opacityInterval"));
        private static readonly Double HIDE_OPACITY_INTERVAL4ERROR = Double.Parse(Config.Get("progressBar.error.hide.opacityInterval"));
        private static readonly Double HIDE_START_OPACITY = Double.Parse(Config.Get("progressBar.hide.startOpacity"));

        /// <summary>
        /// Seconds left before timerCheck hides the window; at zero the countdown is over and
        /// further ticks do nothing.
        /// </summary>
        private int _WaitTime = HIDE_WAIT_TIME;
        /// <summary>
        /// Set by SetSaveWebState and read by End, SetMessage and HideWindow; Start does not reset
        /// it, so it keeps the previous run's value until set again.
        /// </summary>
        private CommonDefine.Result _Result;

        /// <summary> 提示内容：开始 </summary>
        private string _TooltipStart = "";
        /// <summary> 提示内容：成功 </summary>
        private string _TooltipSucceed = "";
        /// <summary> 提示内容：失败 </summary>
        private string _TooltipFailed = "";
        /// <summary> 提示内容：空 </summary>
        private string _TooltipEmpty = "";
        /// <summary> 提示内容：URL无效 </summary>
        private string _TooltipUrlInvalid = "";

        private String _Url;
        private CommonDefine.WorkType _WorkType;


        /// <summary>
        /// InitializeComponent must run first, because Start writes to the label and timers it
        /// creates.
        /// </summary>
        public ProgressBar(String url, CommonDefine.WorkType workType)
        {
            InitializeComponent();

            Start(url, workType);
        }

        /// <summary>
        /// 设置网页保存成功与否的状态。
        /// </summary>
        /// <param name="result"></param>
        public void SetSaveWebState(CommonDefine.Result result)
        {
            // Call before End, since End picks its wait time, message and fade step from this
            // value.
            _Result = result;
        }

        /// <summary>
        /// 启动进度提示。复用窗口，而不是每次显示都new Form。
        /// </summary>
        public void Start(string url, CommonDefine.WorkType workType)
        {
            Logger.GetRoot().Info("信息提示窗口初始化：" + url);

            _Url = url;
            _WorkType = workType;

            // The start, success and failure texts are only rebuilt when both the template and the
            // URL are non-empty; otherwise they keep the value from an earlier Start on this
            // instance, or the initial empty string.
            if (_WorkType == CommonDefine.WorkType.InitHandleNode)
            {
                if (!string.IsNullOrEmpty(TOOLTIP_INIT_START) && !string.IsNullOrEmpty(url))
                {
                    this._TooltipStart = string.Format(TOOLTIP_INIT_START, url);
                }
                if (!string.IsNullOrEmpty(TOOLTIP_INIT_OK) && !string.IsNullOrEmpty(url))
                {
                    this._TooltipSucceed = string.Format(TOOLTIP_INIT_OK, url);
                }
                if (!string.IsNullOrEmpty(TOOLTIP_INIT_NG) && !string.IsNullOrEmpty(url))
                {
                    this._TooltipFailed = string.Format(TOOLTIP_INIT_NG, url);
                }

            }
            else
            {
                if (!string.IsNullOrEmpty(TOOLTIP_START) && !string.IsNullOrEmpty(url))
                {
                    this._TooltipStart = string.Format(TOOLTIP_START, url);
                }
                if (!string.IsNullOrEmpty(TOOLTIP_OK) && !string.IsNullOrEmpty(url))
                {
                    this._TooltipSucceed = string.Format(TOOLTIP_OK, url);
                }
                if (!string.IsNullOrEmpty(TOOLTIP_NG) && !string.IsNullOrEmpty(url))
                {
                    this._TooltipFailed = string.Format(TOOLTIP_NG, url);
                }
            }

            // These two are formatted even for an empty URL, because they are the texts shown
            // exactly when the URL is missing or invalid; a null url is formatted as empty text.
            if (!string.IsNullOrEmpty(TOOLTIP_EMPTY))
            {
                this._TooltipEmpty = string.Format(TOOLTIP_EMPTY, url);
            }
            if (!string.IsNullOrEmpty(TOOLTIP_URL_INVALID))
            {
                this._TooltipUrlInvalid = string.Format(TOOLTIP_URL_INVALID, url);
            }

            // The URL check picks the first text: its two error results show their messages at
            // once, and any other result shows the start text.
            switch (HtmlUtil.CheckURL(_Url))
            {
                case CommonDefine.Result.URL_INVALID:
                    lbTooltip.Text = _TooltipUrlInvalid;
                    break;
                case CommonDefine.Result.URL_EMPTY:
                    lbTooltip.Text = _TooltipEmpty;
                    break;
                default:
                    lbTooltip.Text = _TooltipStart;
                    break;
            }
            Logger.GetRoot().Info("lbTooltip.Text: " + lbTooltip.Text);

            TopMost = true;
            Opacity = SHOW_START_OPACITY;
            timerShowGood.Interval = SHOW_TIME_INTERVAL;
            timerShowGood.Enabled = true;

            // 位置，右下
            Point p = new Point();
            // X is the working-area width minus the window width minus the margin; e.g. 1920 − 271
            // − 10 = 1639. Y is computed the same way from the heights.
            p.X = Screen.PrimaryScreen.WorkingArea.Width - this.Width - MARGIN_RIGHT;
            p.Y = Screen.PrimaryScreen.WorkingArea.Height - this.Height - MARGIN_BOTTOM;
            Location = p;

            // A reused window gets a full hide countdown again; End stopped the countdown.
            _WaitTime = HIDE_WAIT_TIME;
            timerCheck.Enabled = true;

            Logger.GetRoot().Info("信息提示窗口初始化完成，进度提示开始。");
        }

        /// <summary>
        /// 根据网页保存状态，设置提示消息
        /// </summary>
        private void SetMessage()
        {
            switch (_Result)
            {
                case CommonDefine.Result.OK: lbTooltip.Text = _TooltipSucceed; break;
                case CommonDefine.Result.NG: lbTooltip.Text = _TooltipFailed; break;
                case CommonDefine.Result.URL_EMPTY: lbTooltip.Text = _TooltipEmpty; break;
                case CommonDefine.Result.URL_INVALID: lbTooltip.Text = _TooltipUrlInvalid; break;
                case CommonDefine.Result.NOT_LOGIN: lbTooltip.Text = TOOLTIP_NO_LOGIN; break;
                default: break;
            }
        }

        public void End()
        {
            Logger.GetRoot().Info("提示窗口准备关闭。");

            int closeWaitTime = CLOSE_WAIT_TIME;
            // Any result other than OK, including NG, URL_EMPTY, URL_INVALID and NOT_LOGIN, gets
            // the longer error wait.
            if (_Result != CommonDefine.Result.OK)
            { // 出错则关闭时延缓
                closeWaitTime = CLOSE_WAIT_TIME4ERROR;
            }

            Logger.GetRoot().Debug("提示窗口关闭前的信息提示。");
            // End runs on a worker thread: the label, the timer and the window are changed on the
            // thread that made them.
            Invoke(new MethodInvoker(SetMessage));

            Logger.GetRoot().Debug("提示窗口即将关闭：" + closeWaitTime + "s");

            // Stopping timerCheck keeps the countdown from hiding the result message; Show brings
            // back a window the countdown has already hidden.
            Invoke(new MethodInvoker(delegate
            {
                this.timerCheck.Enabled = false;
                base.Show();
            }));

            // Blocks the calling thread for closeWaitTime seconds, one per loop; a value of zero
            // or less starts the fade at once.
            while (closeWaitTime > 0)
            {
                System.Threading.Thread.Sleep(1000);
                closeWaitTime--;
                Logger.GetRoot().Debug("提示窗口即将关闭：" + closeWaitTime + "s");
            }
            HideWindow();
            Logger.GetRoot().Info("提示窗口关闭完成。");
        }

        /// <summary>
        /// Runs once per second on the UI thread. With HIDE_WAIT_TIME 5 the window hides on the
        /// fifth tick, and later ticks return early until Start or a click sets the count again.
        /// </summary>
        private void timerCheck_Tick(object sender, EventArgs e)
        {
            if (_WaitTime <= 0)
            {
                return;
            }

            _WaitTime--;

            Logger.GetRoot().Debug("本窗口即将隐藏: " + _WaitTime);

            if (_WaitTime <= 0)
            {
                this.Hide();
            }
        }

        private void timerShowGood_Tick(object sender, EventArgs e)
        {
            
            // 淡入显示
            try
            {
                Opacity += SHOW_OPACITY_INTERVAL;
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Warn("让窗体更好看地显示出来时出现错误。", ex);
            }
            // Form limits Opacity to at most 1, so this check is still reached when a step
            // overshoots, e.g. 0.95 + 0.1.
            if (Opacity >= 1)
            {
                timerShowGood.Enabled = false;
            }
        }

        /// <summary>
        /// 用户点击提示窗口时，重新开始隐藏前的等待计时。
        /// </summary>
        private void ProgressBar_Click(object sender, EventArgs e)
        {
            // This only takes effect while timerCheck runs; after End stops the timer, a click
            // changes nothing.
            _WaitTime = HIDE_WAIT_TIME;
        }


        /// <summary>
        /// Fades from HIDE_START_OPACITY in steps of HIDE_OPACITY_INTERVAL every HIDE_TIME_INTERVAL
        /// ms, then hides the window; e.g. 1.0 in steps of 0.25 takes 4 steps. Only NG and
        /// URL_EMPTY use the slower error step, so URL_INVALID and NOT_LOGIN fade at the normal
        /// rate although End gives them the longer wait.
        /// </summary>
        private void HideWindow()
        {
            double tempOpacity = HIDE_START_OPACITY;
            Invoke(new MethodInvoker(delegate { Opacity = tempOpacity; }));

            double interval = HIDE_OPACITY_INTERVAL;
            if (_Result == CommonDefine.Result.NG || _Result == CommonDefine.Result.URL_EMPTY)
            {
                // 出错时，让该提示信息停留得久一点。
                interval = HIDE_OPACITY_INTERVAL4ERROR;
            }
            Logger.GetRoot().Debug("开始隐藏提示窗口: Opacity=" + Opacity
                + ", interval=" + interval + ", tempOpacity=" + tempOpacity);
            // Each delegate reads tempOpacity when it runs, and since Invoke waits for it, that is
            // the value just computed; a last value below zero is clamped to 0 by Form.
            while (tempOpacity > 0)
            {
                System.Threading.Thread.Sleep(HIDE_TIME_INTERVAL);
                tempOpacity -= interval;
                Invoke(new MethodInvoker(delegate { Opacity = tempOpacity; }));
                Logger.GetRoot().Debug("正在隐藏提示窗口: Opacity=" + Opacity
                    + ", interval=" + interval + ", tempOpacity=" + tempOpacity);
            }
            Logger.GetRoot().Debug("结束隐藏提示窗口: Opacity=" + Opacity
                + ", interval=" + interval + ", tempOpacity=" + tempOpacity);
            // End runs on a worker thread; Mono's WinForms hangs when a window is hidden from a
            // thread other than the one that made it. The opacity above goes the same way.
            Invoke(new MethodInvoker(Hide));
        }

        /// <summary>
        /// Only a close by the user becomes a fade and hide, which keeps the instance for later
        /// Start calls; other close reasons, such as application shutdown, close the form normally.
        /// Here HideWindow runs on the UI thread, where Invoke runs its delegates directly and the
        /// fade runs inline.
        /// </summary>
        private void ProgressBar_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true; // 取消本次的处理结果： 不关闭窗口，仅隐藏窗口

                HideWindow();
            }
        }

    }
}
