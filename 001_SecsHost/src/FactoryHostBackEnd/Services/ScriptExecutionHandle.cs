using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using GarnoNex.Secs;

namespace FactoryHostBackEnd.Services;

/// <summary>
/// Handle to a running script, holding its cancellation source and
/// single-step state.
/// </summary>
internal sealed class ScriptExecutionHandle : IDisposable
{
    private readonly object _stepLock = new();
    private TaskCompletionSource<bool>? _stepWaiter;

    public ScriptExecutionHandle(bool singleStepMode)
    {
        Cancellation = new CancellationTokenSource();
        SingleStepMode = singleStepMode;
    }

    /// <summary>The token source used to cancel the script.</summary>
    public CancellationTokenSource Cancellation { get; }

    /// <summary>Whether the script runs one step at a time.</summary>
    public bool SingleStepMode { get; }

    public void SetStepWaiter(TaskCompletionSource<bool> waiter)
    {
        lock (_stepLock) _stepWaiter = waiter;
    }

    /// <summary>Releases a paused single-step, if one exists.</summary>
    public bool TryContinue()
    {
        TaskCompletionSource<bool>? waiter;
        // Swapping the waiter out under the lock means each waiter is completed at most once, even
        // when continue and cancel race.
        lock (_stepLock)
        {
            waiter = _stepWaiter;
            _stepWaiter = null;
        }
        // Completed outside the lock so the paused script's continuations never run under it;
        // false when nothing is paused.
        return waiter?.TrySetResult(true) ?? false;
    }

    public void CancelStepWaiter()
    {
        TaskCompletionSource<bool>? waiter;
        lock (_stepLock)
        {
            waiter = _stepWaiter;
            _stepWaiter = null;
        }
        waiter?.TrySetCanceled();
    }

    public void Dispose()
    {
        // Releases any paused step before the token source is disposed.
        CancelStepWaiter();
        Cancellation.Dispose();
    }
}
