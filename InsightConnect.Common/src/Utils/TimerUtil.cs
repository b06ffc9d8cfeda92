/*
 * Wraps a System.Timers.Timer that runs a callback on each elapsed interval and can be stopped and
 * started again. Each Start attaches a new handler tied to the current cancellation source. Stop
 * cancels that source and installs a fresh one, so the old handler stops running the callback from
 * its next tick on.
 */
using System;
using System.Threading;
using System.Timers;

namespace InsightConnect.Common.Utils;

public class TimerUtil : IDisposable
{
    private readonly TimeSpan _timespan;
    private readonly System.Timers.Timer _timer;
    private readonly Action _callback;
    private CancellationTokenSource _cancellation;
    private ElapsedEventHandler _handler;
    
    public TimerUtil(TimeSpan timespan, Action callback, bool autoReset)
    {
        _timespan = timespan;
        _callback = callback;
        _cancellation = new CancellationTokenSource();
        _timer = new System.Timers.Timer(_timespan.TotalMilliseconds) { AutoReset = autoReset };
    }


    public void Start()
    {
        var startCancellation = _cancellation;
        ElapsedEventHandler handler = null;
        // A cancelled handler detaches itself on its next tick and stops the timer only if no
        // later Start has replaced it; so after Stop then Start, the old handler leaves and the
        // new one keeps running the callback.
        handler = (s, e) =>
        {
            if (startCancellation.IsCancellationRequested)
            {
                _timer.Elapsed -= handler;
                if (ReferenceEquals(_handler, handler))
                {
                    _timer.Stop();
                }
                return;
            }

            _callback();
        };
        _handler = handler;
        _timer.Start();
        _timer.Elapsed += handler;
    }
    public void Stop()
    {
        // The timer keeps ticking until the cancelled handler notices on its next tick; from then
        // on the callback is not run for that handler.
        var oldCancellation = Interlocked.Exchange(ref _cancellation, new CancellationTokenSource());
        oldCancellation.Cancel();
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
