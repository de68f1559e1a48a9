/*
 * Counts down from a set number of seconds on a one-second DispatcherTimer. It raises TimerTick on
 * each second so a display can show the remaining time, and raises RefreshTriggered each time the
 * count reaches zero before starting the count again. Start always restarts from the full
 * interval. Stop or Dispose halts it without resetting the count.
 */
using System;
using System.Windows.Threading;

namespace GARLEZO.Pictures.Services
{
    /// <summary>
    /// 自动刷新定时器管理
    /// </summary>
    public class RefreshTimerManager : IDisposable
    {
        private DispatcherTimer _timer;
        private int _countdownSeconds;
        private readonly int _intervalSeconds;

        /// <summary>
        /// 定时器Tick事件
        /// </summary>
        public event EventHandler TimerTick;

        /// <summary>
        /// 刷新触发事件
        /// </summary>
        public event EventHandler RefreshTriggered;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="intervalSeconds">刷新间隔秒数（默认60秒）</param>
        public RefreshTimerManager(int intervalSeconds = 60)
        {
            _intervalSeconds = intervalSeconds;
            // Example: with 60, Start raises TimerTick showing 60. Each later tick counts down,
            // and the 60th tick shows 0, then resets to 60 and raises RefreshTriggered.
            _countdownSeconds = intervalSeconds;
        }

        /// <summary>
        /// 是否正在运行
        /// </summary>
        public bool IsRunning => _timer?.IsEnabled == true;

        /// <summary>
        /// 当前倒计时秒数
        /// </summary>
        public int CountdownSeconds => _countdownSeconds;

        /// <summary>
        /// 启动定时器
        /// </summary>
        public void Start()
        {
            // Restarting tears down the old timer first, so two timers never both decrement the
            // count.
            if (_timer != null)
            {
                Stop();
            }

            _countdownSeconds = _intervalSeconds;
            // A DispatcherTimer raises Tick on the dispatcher thread of the thread that creates
            // it, so Start should run on the UI thread if handlers touch UI.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += OnTimerTick;
            _timer.Start();

            // 触发第一次更新（显示初始倒计时）
            TimerTick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 停止定时器
        /// </summary>
        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                // Unhooking the handler and dropping the timer makes IsRunning false. A later
                // Start builds a fresh timer.
                _timer.Tick -= OnTimerTick;
                _timer = null;
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            _countdownSeconds--;

            // TimerTick fires before the reset, so listeners see 0 on the tick that triggers a
            // refresh.
            TimerTick?.Invoke(this, EventArgs.Empty);

            // An interval of zero or less drops the count to 0 or below on the first tick, so a
            // refresh fires every second.
            if (_countdownSeconds <= 0)
            {
                // 触发刷新
                _countdownSeconds = _intervalSeconds;
                // The count is reset before this event, so a handler that reads CountdownSeconds
                // sees the full interval.
                RefreshTriggered?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Dispose only stops the timer. Start can still be called afterwards and will run
            // again.
            Stop();
        }
    }
}
