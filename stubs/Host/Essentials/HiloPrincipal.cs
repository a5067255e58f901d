// Stands in for Android's main (UI) thread and its Looper: one thread that runs the app's UI work in order.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace TiemposMaui.Host;

public sealed class HiloPrincipal : IDispatcherProvider, IDispatcher
{
    private readonly BlockingCollection<Action> _cola = new();
    private readonly Thread _hilo;
    private long _ejecutadas;
    private int _peticionesHttp;

    public HiloPrincipal()
    {
        _hilo = new Thread(Bucle) { IsBackground = true, Name = "main" };
        _hilo.Start();
        // HTTP requests in flight count as work under way (the app awaits them off the main thread).
        ActivitySource.AddActivityListener(new ActivityListener
        {
            ShouldListenTo = fuente => fuente.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
            ActivityStarted = _ => Interlocked.Increment(ref _peticionesHttp),
            ActivityStopped = _ => Interlocked.Decrement(ref _peticionesHttp),
        });
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _hilo;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action accion)
    {
        _cola.Add(accion);
        return true;
    }

    public bool DispatchDelayed(TimeSpan demora, Action accion)
    {
        _ = Task.Delay(demora).ContinueWith(_ => Dispatch(accion), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Temporizador(this);

    /// <summary>Runs the work on the main thread and waits for it (and the task it returns).</summary>
    public Task InvocarAsync(Func<Task> trabajo)
    {
        var fin = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(async () =>
        {
            try { await trabajo(); fin.SetResult(); }
            catch (Exception ex) { fin.SetException(ex); }
        });
        return fin.Task;
    }

    public Task InvocarAsync(Action trabajo) => InvocarAsync(() => { trabajo(); return Task.CompletedTask; });

    /// <summary>
    /// Waits until the app has been idle for <paramref name="quieto"/> (at most <paramref name="maximo"/>): nothing run on
    /// the main thread, no HTTP request in flight and no other work on the thread pool (database calls run there).
    /// </summary>
    public Task EsperarCalmaAsync(TimeSpan quieto, TimeSpan maximo) =>
        Task.Factory.StartNew(() => EsperarCalma(quieto, maximo), TaskCreationOptions.LongRunning);

    // Runs on a thread of its own, outside the pool, so every busy pool thread is the app's work.
    private void EsperarCalma(TimeSpan quieto, TimeSpan maximo)
    {
        var limite = DateTime.UtcNow + maximo;
        var desde = DateTime.UtcNow;
        var ejecutadas = Interlocked.Read(ref _ejecutadas);
        while (DateTime.UtcNow < limite)
        {
            Thread.Sleep(25);
            ThreadPool.GetMaxThreads(out var maximos, out _);
            ThreadPool.GetAvailableThreads(out var libres, out _);
            var ahora = Interlocked.Read(ref _ejecutadas);
            if (ahora != ejecutadas || _cola.Count > 0 || Volatile.Read(ref _peticionesHttp) > 0
                || maximos - libres > 0 || ThreadPool.PendingWorkItemCount > 0)
            {
                ejecutadas = ahora;
                desde = DateTime.UtcNow;
            }
            else if (DateTime.UtcNow - desde >= quieto)
            {
                return;
            }
        }
    }

    private void Bucle()
    {
        SynchronizationContext.SetSynchronizationContext(new Contexto(this));
        foreach (var accion in _cola.GetConsumingEnumerable())
        {
            try { accion(); }
            catch (Exception ex) { Console.Error.WriteLine($"[main] excepción no controlada: {ex}"); }
            Interlocked.Increment(ref _ejecutadas);
        }
    }

    private sealed class Contexto(HiloPrincipal hilo) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => hilo.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!hilo.IsDispatchRequired) d(state);
            else hilo.InvocarAsync(() => d(state)).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    private sealed class Temporizador(HiloPrincipal hilo) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => hilo.Dispatch(Disparar), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Disparar()
        {
            if (_timer is null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
