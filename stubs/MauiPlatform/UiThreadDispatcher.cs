// Stand-in for the MAUI platform's UI-thread dispatcher. Nothing runs on its own: queued actions
// and due timer ticks run, in due-time order, on the thread that calls RunFor.
using Microsoft.Maui.Dispatching;

namespace MauiPlatform;

public sealed class UiThreadDispatcher : IDispatcher, IDispatcherProvider
{
    private readonly List<(DateTime Due, Action Action)> _queue = new();

    public bool IsDispatchRequired => false;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action) => DispatchDelayed(TimeSpan.Zero, action);

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        lock (_queue) _queue.Add((DateTime.UtcNow + delay, action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiThreadTimer(this);

    /// <summary>Runs what falls due during the given span of real time.</summary>
    public void RunFor(TimeSpan duration)
    {
        var end = DateTime.UtcNow + duration;
        while (DateTime.UtcNow < end)
        {
            Action? next = null;
            lock (_queue)
            {
                int index = -1;
                for (int i = 0; i < _queue.Count; i++)
                    if (_queue[i].Due <= DateTime.UtcNow && (index < 0 || _queue[i].Due < _queue[index].Due))
                        index = i;
                if (index >= 0)
                {
                    next = _queue[index].Action;
                    _queue.RemoveAt(index);
                }
            }
            if (next is not null)
                next();
            else
                Thread.Sleep(1);
        }
    }

    private sealed class UiThreadTimer(UiThreadDispatcher dispatcher) : IDispatcherTimer
    {
        private int _generation;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }

        public event EventHandler? Tick;

        public void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            Schedule(++_generation);
        }

        public void Stop()
        {
            IsRunning = false;
            _generation++;
        }

        private void Schedule(int generation) =>
            dispatcher.DispatchDelayed(Interval, () =>
            {
                // A tick queued before Stop (or before a restart) is dropped.
                if (!IsRunning || generation != _generation) return;
                if (!IsRepeating) IsRunning = false;
                Tick?.Invoke(this, EventArgs.Empty);
                if (IsRunning && generation == _generation) Schedule(generation);
            });
    }
}
