/*
 * Runs a derived class's Run method in a supervised loop until the caller's token is cancelled.
 * Each attempt gets a token linked to both the caller's token and a per-attempt restart source, so
 * Restart cancels only the current attempt and the loop begins again without delay. A fault sets
 * the Faulted status and, like a normal return from Run, waits out an exponential backoff before
 * the next attempt.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace NmeaService.Abstractions;

public abstract class SourceBase : ISource, IStatus
{
    int _nFailures = 0;
    Stopwatch? _lastFailure = null;
    CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    CancellationTokenSource _innerSource = new CancellationTokenSource();
    protected abstract Task Run();
    protected CancellationToken CancellationToken => _innerSource.Token;
    public Status Status { get; private set; }
    public string StatusDescription { get; private set; }
    public virtual string ComponentName => GetType().Name;

    protected virtual async Task Backoff(Exception? exception, CancellationToken ct)
    {
        // The failure count resets once 90 seconds have passed since the last failure. The delay
        // is 250 ms times 2^min(n, 8), so n=1 waits 500 ms and n=8 or more waits 64 s.
        if (_lastFailure != null && _lastFailure.ElapsedMilliseconds > 90000)
        {
            _nFailures = 0;
        }

        _nFailures++;
        _lastFailure = Stopwatch.StartNew();
        await Task.Delay(Math.Pow(2, Math.Min(_nFailures, 8)) * TimeSpan.FromMilliseconds(250), ct);
    }

    public async Task Start(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            Exception? e = null;
            _cancellationTokenSource = new CancellationTokenSource();
            // Disposing the last attempt's linked source drops its registration on ct.
            _innerSource.Dispose();
            _innerSource = CancellationTokenSource.CreateLinkedTokenSource(ct, _cancellationTokenSource.Token);
            try
            {
                SetStatus(Status.Inactive, "Service starting");
                await Run();
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from Restart or from ct, skips the backoff; the while
                // condition then decides whether to start again.
                continue;
            }
            catch (Exception eIn)
            {
                e = eIn;
                SetStatus(Status.Faulted, eIn.Message);
            }

            if (!CancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Backoff(e, CancellationToken);
                }
                catch (OperationCanceledException)
                {
                }
            }

            e = null;
        }
    }

    protected void Restart()
    {
        _cancellationTokenSource?.Cancel();
    }

    [DoesNotReturn]
    protected async Task WaitForRestart()
    {
        // Parks until the current attempt is cancelled by Restart or ct. The delay then throws
        // OperationCanceledException, which Start treats as a restart.
        await Task.Delay(Timeout.Infinite, _innerSource.Token);
        throw new OperationCanceledException();
    }

    protected void SetStatus(Status status, string? description = null)
    {
        Status = status;
        StatusDescription = description;
    }
}
