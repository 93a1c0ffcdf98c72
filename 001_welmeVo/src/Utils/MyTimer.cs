/*
 * Raises Tick repeatedly, waiting IntervalMilSecond before each one, until Stop cancels the
 * pending delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace welmeVo.Utils
{
    public class MyTimer
    {
        public bool IsStarted { get; set; }
        public double IntervalMilSecond { get; set; }
        public event EventHandler Tick;
        public CancellationTokenSource cancelToken;
        public async void Start()
        {
            // Cancellation by Stop and any exception from a Tick handler are caught below and end
            // the cycle quietly.
            try
            {
                IsStarted = true;
                // Each cycle stores its own token source, so Stop cancels only the latest one. The
                // interval is truncated to int, so 250.9 waits 250 ms.
                var token = cancelToken = new CancellationTokenSource();
                await Task.Delay((int)IntervalMilSecond, token.Token);
                Tick?.Invoke(this, EventArgs.Empty);
                // A Stop during Tick ends the cycle instead of scheduling again; a later Start
                // begins a new one.
                if (!token.IsCancellationRequested)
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
