/*
 * Tests the restart loop of SourceBase through a subclass, Src. Src records the status seen when
 * each Run begins and releases a semaphore for every Run and every Backoff. By default its Backoff
 * waits until cancellation, so only a Restart or a cancel moves the loop on. The tests check four
 * things: a Run blocked in WaitForRestart resumes on Restart without a backoff, a fault or a plain
 * return leads to a backoff, real backoff spacing falls in a range, and cancel ends a pending
 * backoff quickly.
 */
using System.Diagnostics;
using NmeaService.Abstractions;

namespace Zalvedor.Tests;

public class SourceBaseTests
{
    static readonly TimeSpan T = TimeSpan.FromSeconds(5);

    /// <summary>
    /// With realBackoff false, Backoff waits until the token is cancelled, so the loop stays parked
    /// until Restart or cancel. With realBackoff true, the base delay is used.
    /// </summary>
    sealed class Src(Func<Src, Task> run, bool realBackoff = false) : SourceBase
    {
        /// <summary>
        /// Both semaphores start at zero, so WaitAsync blocks until the matching override has run.
        /// Runs is released in a finally block, so it counts a Run even when run throws
        /// synchronously.
        /// </summary>
        public readonly SemaphoreSlim Runs = new(0), Backoffs = new(0);
        public Exception? Fault;
        public (Status, string) AtStart;

        protected override Task Run()
        {
            AtStart = (Status, StatusDescription);
            try
            {
                return run(this);
            }
            finally
            {
                Runs.Release();
            }
        }

        protected override Task Backoff(Exception? exception, CancellationToken ct)
        {
            Fault = exception;
            Backoffs.Release();
            // Task.Delay with -1 never completes on its own; it only ends, as cancelled, when ct
            // is cancelled.
            return realBackoff ? base.Backoff(exception, ct) : Task.Delay(-1, ct);
        }

        public void DoRestart() => Restart();
        public Task Wait() => WaitForRestart();
        public void Set(Status s, string d) => SetStatus(s, d);
    }

    [Fact]
    public async Task Start_RunsRestartsWithoutBackoffAndStopsOnCancel()
    {
        using var cts = new CancellationTokenSource();
        var src = new Src(s =>
        {
            s.Set(Status.Active, "Listening");
            return s.Wait();
        });
        var task = src.Start(cts.Token);
        Assert.True(await src.Runs.WaitAsync(T));
        // AtStart is taken before run calls Set, so it shows the status that SourceBase left in
        // place before each Run, including the run that follows a restart.
        Assert.Equal((Status.Inactive, "Service starting"), src.AtStart);
        Assert.Equal((Status.Active, "Listening"), (src.Status, src.StatusDescription));

        src.DoRestart();
        Assert.True(await src.Runs.WaitAsync(T));
        Assert.Equal((Status.Inactive, "Service starting"), src.AtStart);

        cts.Cancel();
        await task.WaitAsync(T);
        // A count of zero shows that neither the restart nor the cancel path went through Backoff.
        Assert.Equal(0, src.Backoffs.CurrentCount);
    }

    [Theory]
    [InlineData("port closed")]
    [InlineData(null)]
    public async Task FaultOrEnd_BacksOffUntilRestart(string? fault)
    {
        using var cts = new CancellationTokenSource();
        var src = new Src(async _ =>
        {
            // Yielding first makes Run hand back an incomplete task, so the exception surfaces
            // through the awaited task rather than from the Run call itself.
            await Task.Yield();
            if (fault != null)
            {
                throw new IOException(fault);
            }
        });
        var task = src.Start(cts.Token);
        Assert.True(await src.Runs.WaitAsync(T));
        Assert.True(await src.Backoffs.WaitAsync(T));
        Assert.Equal(fault, src.Fault?.Message);
        Assert.Equal(fault == null ? Status.Inactive : Status.Faulted, src.Status);
        // When Run simply returns, the status and description stay as they were before Run, so the
        // description is still "Service starting".
        Assert.Equal(fault ?? "Service starting", src.StatusDescription);

        src.DoRestart();
        Assert.True(await src.Runs.WaitAsync(T));
        Assert.True(await src.Backoffs.WaitAsync(T));

        cts.Cancel();
        await task.WaitAsync(T);
    }

    [Fact]
    public async Task FirstFault_WaitsHalfSecondAndCancelCutsBackoffShort()
    {
        using var cts = new CancellationTokenSource();
        var starts = new List<long>();
        var src = new Src(async _ =>
        {
            starts.Add(Stopwatch.GetTimestamp());
            await Task.Yield();
            throw new IOException("no data");
        }, realBackoff: true);
        var task = src.Start(cts.Token);
        Assert.True(await src.Backoffs.WaitAsync(T));
        // The second Backoff release comes after the second Run has thrown, so starts already
        // holds both timestamps.
        Assert.True(await src.Backoffs.WaitAsync(T));
        // 250 ms * 2^1, with room for a loaded machine
        Assert.InRange(Stopwatch.GetElapsedTime(starts[0], starts[1]).TotalMilliseconds, 480, 1400);

        var sw = Stopwatch.StartNew();
        cts.Cancel();
        await task.WaitAsync(T);
        // Cancel arrives while the second backoff is waiting, and the task must still finish
        // within 900 ms.
        Assert.InRange(sw.ElapsedMilliseconds, 0, 900);
    }
}
