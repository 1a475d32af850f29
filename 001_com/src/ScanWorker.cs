using System;
using System.Threading;
using System.Diagnostics;
using JaltaTec.EvtaVel;

/// <summary>
/// Background loop that calls the group's Refresh at the group's UpdateRate and records how long
/// each scan takes.
/// </summary>
class ScanWorker : IDisposable
{
    private Thread _scan_thrd;
    private bool _exit_requested;
    private readonly Mutex _mutex;
    private Group _owner;

    private readonly ManualResetEvent _wait_event;

    private bool _scanning = true;

    public ScanWorker(Group owner)
    {
        _exit_requested = false;
        _scan_thrd = null;
        _mutex = new Mutex();
        _wait_event = new ManualResetEvent(false);
        // Set the group that owns this thread object.
        _owner = owner;
    }

    ~ScanWorker()
    {
        Stop();
    }

    public bool Enabled { get { return _scanning; } set { _scanning = value; } }

    /// <summary>
    /// Guarded by the mutex because Stop writes the flag from another thread while Run reads it.
    /// </summary>
    private bool ExitRequested
    {
        get
        {
            _mutex.WaitOne();
            bool rslt = _exit_requested;
            _mutex.ReleaseMutex();
            return rslt;
        }
        set
        {
            _mutex.WaitOne();
            _exit_requested = value;
            _mutex.ReleaseMutex();
        }
    }

    public void Stop()
    {
        if (_scan_thrd == null)
        {
            return;
        }
        if (!_scan_thrd.IsAlive)
        {
            return;
        }

        // Change the thread's state (variable) and wait for it to end.
        ExitRequested = true;
        // Signals the wait event so a sleeping Run wakes at once instead of waiting out the rest
        // of the update period.
        _wait_event.Set();
        Enabled = true;
        // Join blocks until Run sees the exit flag; if it is called from the scan thread itself,
        // it never returns.
        _scan_thrd.Join();
        // The mutex is closed only after Join, because Run takes it on each loop check.
        _mutex?.Close();
        _scan_thrd = null;
    }
    /// <summary>
    /// Starts the thread that runs Run; from then on Stop joins it, even before Run has begun.
    /// </summary>
    public void Start(Thread thread)
    {
        _scan_thrd = thread;
        thread.Start();
    }
    public void Run()
    {
        _scan_thrd = Thread.CurrentThread;
        DateTime start = DateTime.Now;
        DateTime end = start;

        // Keep checking for exit state until told to exit
        Stopwatch watch = new Stopwatch();
        while (!ExitRequested)
        {
            try
            {
                if (!_owner.Active)
                {
                    _wait_event.WaitOne(200);
                    // While the group is inactive, ScanTime reads 0 and end is set equal to start,
                    // so the first scan after reactivation waits a full period.
                    _owner.ScanTime = 0;
                    end = start;
                    continue;
                }
                TimeSpan elapsedTime = end.Subtract(start);
                int elapsed = Convert.ToInt32(elapsedTime.TotalMilliseconds);
                // Waits for what is left of the period. Example: UpdateRate 500 and last cycle 120
                // ms gives a 380 ms wait; an overrun waits 1 ms.
                if (elapsed < _owner.UpdateRate) { _wait_event.WaitOne(_owner.UpdateRate - elapsed, true); }
                else { _wait_event.WaitOne(1, true); }

                // This section of code should run right after the scan delay wait.
                start = DateTime.Now;
                if (!ExitRequested)
                {
                    // Skips the scan while the parent device is sending, to avoid overlapping
                    // traffic with it.
                    if (_owner.Parent != null && _owner.Active && !_owner.Parent._inSend)
                    {
                        watch.Reset();
                        watch.Start();
                        _owner.Refresh();
                        watch.Stop();
                        _owner.ScanTime = watch.ElapsedMilliseconds;
                    }
                }

            }
            catch
            {
            }
            // end marks the end of the whole cycle, so the next wait subtracts the time spent
            // scanning.
            end = DateTime.Now;
        }
    }
    public void Dispose()
    {
        // If the thread has already been stopped, no problem will occur.
        Stop();
        // Free up memory; mutex, event are unmanaged objects so need to be free'd up here.
        if (_wait_event != null) { _wait_event.Dispose(); }
        if (_mutex != null) { _mutex.Dispose(); }
    }
}
