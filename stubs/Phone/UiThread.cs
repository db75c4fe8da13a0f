// Stands in for the phone's UI thread (Android's main looper) and MAUI's platform dispatcher with its timers,
// which run on the phone's clock.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace StandInPhone;

sealed class UiThread : SynchronizationContext, IDispatcherProvider, IDispatcher
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    int _pending;
    long _lastBusy = Stopwatch.GetTimestamp();
    int _http;
    readonly ActivityListener _httpListener;
    public event Action<Exception> Crashed;

    public UiThread()
    {
        _thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
        _thread.Start();
        // Outgoing HTTP requests count as work in progress, so that a command waits for the server's reply.
        _httpListener = new ActivityListener
        {
            ShouldListenTo = s => s.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
            ActivityStarted = _ => { Interlocked.Increment(ref _http); Touch(); },
            ActivityStopped = _ => { Interlocked.Decrement(ref _http); Touch(); },
        };
        ActivitySource.AddActivityListener(_httpListener);
    }

    void Touch() => Interlocked.Exchange(ref _lastBusy, Stopwatch.GetTimestamp());

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            // An exception from posted work goes to Crashed, and the loop goes on with the next
            // item, whereas on Android an uncaught exception on the main looper ends the app's
            // process.
            try { action(); }
            catch (Exception e) { Crashed?.Invoke(e); }
            finally { Touch(); Interlocked.Decrement(ref _pending); }
        }
    }

    public bool IsUiThread => Thread.CurrentThread == _thread;

    public void Post(Action action)
    {
        if (_queue.IsAddingCompleted) return;
        Interlocked.Increment(ref _pending);
        Touch();
        try { _queue.Add(action); }
        catch (InvalidOperationException) { }
    }

    /// <summary>Ends the thread, as when the app's process is killed: later work is dropped.</summary>
    public void Stop()
    {
        _httpListener.Dispose();
        _queue.CompleteAdding();
    }

    public T Invoke<T>(Func<T> func)
    {
        if (IsUiThread) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Waits until the UI thread has had nothing to do and no request was in flight for a moment.</summary>
    public void Settle(int quietMs = 150, int maxMs = 60000)
    {
        var start = Stopwatch.GetTimestamp();
        while (Stopwatch.GetElapsedTime(start).TotalMilliseconds < maxMs)
        {
            Thread.Sleep(10);
            if (_pending > 0 || _http > 0) continue;
            if (Stopwatch.GetElapsedTime(Interlocked.Read(ref _lastBusy)).TotalMilliseconds >= quietMs) return;
        }
    }

    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
    public override SynchronizationContext CreateCopy() => this;

    IDispatcher IDispatcherProvider.GetForCurrentThread() => IsUiThread ? this : null;
    bool IDispatcher.IsDispatchRequired => !IsUiThread;
    /// <summary>
    /// This always answers true, even after Stop, when the work is dropped; MAUI's Android
    /// dispatcher returns what the looper's Handler.Post returns, which is false once the looper
    /// has quit.
    /// </summary>
    bool IDispatcher.Dispatch(Action action) { Post(action); return true; }
    bool IDispatcher.DispatchDelayed(TimeSpan delay, Action action)
    {
        var t = new Timer { Ui = this, Interval = delay, IsRepeating = false };
        t.Tick += (_, _) => action();
        t.Start();
        return true;
    }
    IDispatcherTimer IDispatcher.CreateTimer() => new Timer { Ui = this };

    /// <summary>A dispatcher timer on the phone's clock.</summary>
    sealed class Timer : IDispatcherTimer
    {
        public UiThread Ui;
        IDisposable _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IDisposable self = null;
            self = _timer = Android.OS.SystemClock.At(Android.OS.SystemClock.Now + (long)Interval.TotalMilliseconds, () => Ui.Post(() =>
            {
                if (_timer != self) return;
                if (IsRepeating) Start(); else Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }));
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
