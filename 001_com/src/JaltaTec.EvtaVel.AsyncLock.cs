/// <summary>
/// Provides a lock that the same logical flow can take again while it holds it, through async or
/// blocking calls. Each acquire stores the caller's AsyncLocal flow id in a LockHandle and then
/// gives the caller a fresh id from a shared counter. TryClaim lets a request in when the lock is
/// free, or when the owner's flow id equals the saved id, and then makes the fresh id the owner.
/// stateGate serializes every check and change of the owner fields. Dispose restores the saved ids
/// and signals ReleaseSignal once the hold count reaches zero.
/// </summary>
internal class ReentrantAsyncLock
{
    /// <summary>
    /// Number of nested holds: TryClaim raises it and each Dispose lowers it, and the lock is free
    /// again only at zero.
    /// </summary>
    private int lockCount;

    /// <summary>
    /// Flow id of the current holder, or 0 when the lock is free; it is read and written under
    /// stateGate.
    /// </summary>
    internal long OwnerFlowId;

    /// <summary>
    /// Managed thread id of the holder, or 0 when the lock is free; blocking acquires must also
    /// match it.
    /// </summary>
    internal int OwnerThreadId;

    private static long CurrentFlowId
    {
        get { return currentFlowId.Value; }
    }

    private static int CurrentThreadId
    {
        get { return System.Threading.Thread.CurrentThread.ManagedThreadId; }
    }

    /// <summary>
    /// Binary gate held for each check or change of the owner ids and the count.
    /// </summary>
    private System.Threading.SemaphoreSlim stateGate = new System.Threading.SemaphoreSlim(1, 1);

    /// <summary>
    /// Starts empty with a maximum of 1; failed claims wait on it before retrying, and Dispose
    /// releases it when the count reaches zero.
    /// </summary>
    internal System.Threading.SemaphoreSlim ReleaseSignal = new System.Threading.SemaphoreSlim(0, 1);

    /// <summary>
    /// Shared source of flow ids; Interlocked.Increment gives each acquire its own id, starting at
    /// 1, so 0 can mean no owner.
    /// </summary>
    private static long flowCounter = 0L;

    /// <summary>
    /// Flow id of the current async context; its default of 0 marks a flow that holds no lock.
    /// </summary>
    private static readonly System.Threading.AsyncLocal<long> currentFlowId = new System.Threading.AsyncLocal<long>();

    public ReentrantAsyncLock()
    {
    }

    public System.Threading.Tasks.Task<System.IDisposable> LockAsync(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
    {
        // The handle keeps the caller's current flow id, which a nested acquire must match against
        // OwnerFlowId. LockAsync is not async, so the new id set next stays in the caller's
        // context. Example: the first call saves 0 and sets 1, and its claim makes OwnerFlowId 1;
        // a nested call saves 1, sets 2, matches, and makes OwnerFlowId 2; disposing them restores
        // 1 and then 0.
        LockHandle handle = new LockHandle(this, currentFlowId.Value, CurrentThreadId);
        currentFlowId.Value = System.Threading.Interlocked.Increment(ref flowCounter);
        return handle.AcquireAsync(token);
    }

    public System.IDisposable Lock(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
    {
        // Same id handoff as LockAsync; the blocking claim also requires the holder's thread.
        LockHandle handle = new LockHandle(this, currentFlowId.Value, CurrentThreadId);
        currentFlowId.Value = System.Threading.Interlocked.Increment(ref flowCounter);
        return handle.Acquire(token);
    }

    public bool TryRun(System.Action action, System.TimeSpan timeout)
    {
        LockHandle handle = new LockHandle(this, currentFlowId.Value, CurrentThreadId);
        currentFlowId.Value = System.Threading.Interlocked.Increment(ref flowCounter);
        // Null means the timeout ran out; the action runs only while the lock is held, and the
        // hold is released even if the action throws.
        System.IDisposable acquired = handle.TryAcquire(timeout);
        if (acquired == null)
        {
            return false;
        }
        try
        {
            action();
        }
        finally
        {
            acquired.Dispose();
        }
        return true;
    }

    private readonly struct LockHandle : System.IDisposable
    {
        private readonly ReentrantAsyncLock owner;

        private readonly long savedFlowId;

        private readonly int savedThreadId;

        internal LockHandle(ReentrantAsyncLock owner, long savedFlowId, int savedThreadId)
        {
            this.owner = owner;
            this.savedFlowId = savedFlowId;
            this.savedThreadId = savedThreadId;
        }

        internal async System.Threading.Tasks.Task<System.IDisposable> AcquireAsync(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            // After a failed claim the handle waits for a release signal and tries again;
            // cancellation during either wait throws.
            while (!await TryLockAsync(token))
            {
                await owner.ReleaseSignal.WaitAsync(token);
            }
            // Recording the thread lets a later blocking Lock on this same thread pass TryClaim's
            // thread check.
            owner.OwnerThreadId = CurrentThreadId;
            owner.stateGate.Release();
            return this;
        }

        internal async System.Threading.Tasks.Task<System.IDisposable> AcquireWithinAsync(System.TimeSpan timeout)
        {
            if (timeout == System.TimeSpan.Zero)
            {
                if (await TryLockWithinAsync(timeout))
                {
                    owner.OwnerThreadId = CurrentThreadId;
                    owner.stateGate.Release();
                    return this;
                }
                return null;
            }
            System.DateTimeOffset now = System.DateTimeOffset.UtcNow;
            System.DateTimeOffset last = now;
            System.TimeSpan remaining = timeout;
            while (remaining > System.TimeSpan.Zero)
            {
                if (await TryLockWithinAsync(remaining))
                {
                    owner.OwnerThreadId = CurrentThreadId;
                    owner.stateGate.Release();
                    return this;
                }
                now = System.DateTimeOffset.UtcNow;
                remaining -= now - last;
                last = now;
                if (remaining < System.TimeSpan.Zero || !await owner.ReleaseSignal.WaitAsync(remaining))
                {
                    return null;
                }
                now = System.DateTimeOffset.UtcNow;
                remaining -= now - last;
                last = now;
            }
            return null;
        }

        internal async System.Threading.Tasks.Task<System.IDisposable> AcquireOrCancelAsync(System.Threading.CancellationToken token)
        {
            try
            {
                while (!await TryLockAsync(token))
                {
                    await owner.ReleaseSignal.WaitAsync(token);
                }
            }
            catch (System.OperationCanceledException)
            {
                return null;
            }
            owner.OwnerThreadId = CurrentThreadId;
            owner.stateGate.Release();
            return this;
        }

        internal System.IDisposable Acquire(System.Threading.CancellationToken token)
        {
            // TryLock blocks on stateGate without the token, so cancellation is observed only
            // while waiting for ReleaseSignal.
            while (!TryLock())
            {
                owner.ReleaseSignal.Wait(token);
            }
            return this;
        }

        internal System.IDisposable TryAcquire(System.TimeSpan timeout)
        {
            // A zero timeout makes a single attempt that does not wait on stateGate.
            if (timeout == System.TimeSpan.Zero)
            {
                if (TryLock(timeout))
                {
                    return this;
                }
                return null;
            }
            // Each pass subtracts the elapsed wall time from remaining. Example: with 100 ms, the
            // claim fails after 10 ms, leaving 90 ms to wait for the signal; if the release comes
            // 30 ms later, the retry gets 60 ms. A negative timeout skips the loop and returns
            // null.
            System.DateTimeOffset now = System.DateTimeOffset.UtcNow;
            System.DateTimeOffset last = now;
            System.TimeSpan remaining = timeout;
            while (remaining > System.TimeSpan.Zero)
            {
                if (TryLock(remaining))
                {
                    return this;
                }
                now = System.DateTimeOffset.UtcNow;
                remaining -= now - last;
                last = now;
                // Gives up when time has run out or no release arrives within what remains.
                if (remaining < System.TimeSpan.Zero || !owner.ReleaseSignal.Wait(remaining))
                {
                    return null;
                }
                now = System.DateTimeOffset.UtcNow;
                remaining -= now - last;
                last = now;
            }
            return null;
        }

        private async System.Threading.Tasks.Task<bool> TryLockAsync(System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            await owner.stateGate.WaitAsync(token);
            return TryClaim(false);
        }

        private async System.Threading.Tasks.Task<bool> TryLockWithinAsync(System.TimeSpan timeout)
        {
            if (!await owner.stateGate.WaitAsync(timeout))
            {
                return false;
            }
            return TryClaim(false);
        }

        private bool TryLock()
        {
            owner.stateGate.Wait();
            return TryClaim(true);
        }

        private bool TryLock(System.TimeSpan timeout)
        {
            if (!owner.stateGate.Wait(timeout))
            {
                return false;
            }
            return TryClaim(true);
        }

        /// <summary>
        /// For synchronous callers the owner thread and flow must match and stateGate is always released
        /// here. For async callers stateGate stays held on success, and the caller releases it
        /// after it records its thread.
        /// </summary>
        private bool TryClaim(bool synchronous = false)
        {
            bool claimed = false;
            try
            {
                if (synchronous)
                {
                    // A blocking caller that finds no owner thread takes the lock; otherwise it
                    // must be on the owner thread and come from the owning flow.
                    if (owner.OwnerThreadId == 0)
                    {
                        owner.OwnerThreadId = CurrentThreadId;
                    }
                    else if (owner.OwnerThreadId != CurrentThreadId || owner.OwnerFlowId != savedFlowId)
                    {
                        return false;
                    }
                    owner.OwnerFlowId = CurrentFlowId;
                }
                else if (owner.OwnerFlowId == 0L)
                {
                    // An async caller takes a free lock by flow id alone; the caller sets
                    // OwnerThreadId afterwards.
                    owner.OwnerFlowId = CurrentFlowId;
                }
                else
                {
                    // Reentry requires the saved flow id to be the one that made the last claim.
                    if (owner.OwnerFlowId != savedFlowId)
                    {
                        return false;
                    }
                    owner.OwnerFlowId = CurrentFlowId;
                }
                System.Threading.Interlocked.Increment(ref owner.lockCount);
                claimed = true;
                return claimed;
            }
            finally
            {
                if (!claimed | synchronous)
                {
                    owner.stateGate.Release();
                }
            }
        }

        /// <summary>
        /// Release runs on a thread-pool task, so the count may still be nonzero right after
        /// Dispose returns. It puts back the saved owner ids and the caller's flow id so an outer
        /// hold owns the lock again.
        /// </summary>
        public void Dispose()
        {
            LockHandle handle = this;
            long flowId = savedFlowId;
            int threadId = savedThreadId;
            // Restoring the caller's flow id at once, in the caller's context, lets it re-enter an
            // outer hold it still owns.
            currentFlowId.Value = flowId;
            System.Threading.Tasks.Task.Run(async () =>
            {
                await handle.owner.stateGate.WaitAsync();
                try
                {
                    System.Threading.Interlocked.Decrement(ref handle.owner.lockCount);
                    handle.owner.OwnerFlowId = flowId;
                    handle.owner.OwnerThreadId = threadId;
                    if (handle.owner.lockCount == 0)
                    {
                        // Clearing both ids makes the next TryClaim see a free lock.
                        handle.owner.OwnerFlowId = 0L;
                        handle.owner.OwnerThreadId = 0;
                        // ReleaseSignal has a maximum of 1, so it is released only when empty; a
                        // Release at the maximum would throw SemaphoreFullException.
                        if (handle.owner.ReleaseSignal.CurrentCount == 0)
                        {
                            handle.owner.ReleaseSignal.Release();
                        }
                    }
                }
                finally
                {
                    handle.owner.stateGate.Release();
                }
            });
        }
    }
}
