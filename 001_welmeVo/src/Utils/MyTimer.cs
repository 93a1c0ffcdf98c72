using System;
using System.Threading;
using System.Threading.Tasks;

namespace welmeVo.Utils
{
    /// <summary>
    /// Repeating timer built on Task.Delay: each run waits IntervalMilSecond, raises Tick, then
    /// calls Start again until Stop cancels the pending delay.
    /// </summary>
    public class MyTimer
    {
        public bool IsStarted { get; set; }
        public double IntervalMilSecond { get; set; }
        public event EventHandler Tick;
        public CancellationTokenSource cancelToken;
        public async void Start()
        {
            try
            {
                // After Stop, the next Start call sees the cancelled source, clears it and ends
                // the cycle instead of scheduling again.
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    IsStarted = false;
                    cancelToken = null;
                    return;
                }
                IsStarted = true;
                cancelToken = new CancellationTokenSource();
                // IntervalMilSecond is truncated to int; Stop makes this throw, and the empty
                // catch ends the loop silently.
                await Task.Delay((int)IntervalMilSecond, cancelToken.Token);
                Tick?.Invoke(this, EventArgs.Empty);
                Start();
            }
            catch (Exception)
            {
            }
        }

        public void Stop()
        {
            IsStarted = false;
            if (cancelToken != null)
                cancelToken.Cancel();
        }
    }
}
