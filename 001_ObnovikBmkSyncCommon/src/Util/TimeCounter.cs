/*
 * Measures a wait on a thread-pool timer. Each tick adds one to _Count, and the wait is over once
 * _Count times the interval reaches the wait time. At that point the timer is paused rather than
 * disposed, so Start can reuse it. All fields are touched under _Lock because ticks run on pool
 * threads.
 */
using System.Threading;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 计时器：Start后每隔interval毫秒计一次，累计满waitTime毫秒即结束；再次Start重新计时
    /// </summary>
    public class TimeCounter
    {
        private int _WaitTime;
        private int _Interval;
        private int _Count;
        private Timer _Timer;
        private object _Lock = new object();

        public TimeCounter(int waitTime, int interval)
        {
            _WaitTime = waitTime;
            _Interval = interval;
        }

        /// <summary>
        /// 是否已经计时结束
        /// </summary>
        public bool IsFinish
        {
            get
            {
                lock (_Lock)
                {
                    // False before the first Start and after Close, since _Timer is null in both
                    // cases.
                    return _Timer != null && _Count * _Interval >= _WaitTime;
                }
            }
        }

        /// <summary>
        /// 开始（重新开始）计时
        /// </summary>
        public void Start()
        {
            lock (_Lock)
            {
                _Count = 0;
                if (_Timer == null)
                {
                    _Timer = new Timer(Tick, null, _Interval, _Interval);
                }
                else
                {
                    _Timer.Change(_Interval, _Interval);
                }
            }
        }

        /// <summary>
        /// 停止计时
        /// </summary>
        public void Close()
        {
            lock (_Lock)
            {
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    _Timer = null;
                }
            }
        }

        private void Tick(object state)
        {
            lock (_Lock)
            {
                // A tick that was already queued when Close ran finds _Timer null and is ignored.
                if (_Timer == null)
                {
                    return;
                }
                _Count++;
                // Example: with waitTime 1000 and interval 300, the fourth tick finishes the wait,
                // because 1200 is the first multiple of 300 that reaches 1000.
                if (_Count * _Interval >= _WaitTime)
                {
                    _Timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }
    }
}
