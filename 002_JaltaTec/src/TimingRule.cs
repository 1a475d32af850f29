/*
 * Fails with 9301 when a sleep of DelayMs, measured by DateTime.UtcNow, comes out shorter than
 * RatioPercent of that delay.
 */
using System;

internal class TimingRule : CheckRule
{
    private int delayMs = 100;

    private int ratioPercent = 75;

    public TimingRule()
    {
    }

    public int DelayMs
    {
        get
        {
            return delayMs;
        }
        set
        {
            delayMs = value;
        }
    }

    public int RatioPercent
    {
        get
        {
            return ratioPercent;
        }
        set
        {
            // Values outside 1 to 100 are ignored silently and the old ratio stays.
            if (value >= 1 && value <= 100)
                ratioPercent = value;
        }
    }

    public override bool Check()
    {
        DateTime startTime = DateTime.UtcNow;

        // Thread.Sleep throws for negative values other than -1, and -1 waits forever; 0 makes the
        // limit 0, so the check always passes.
        System.Threading.Thread.Sleep(delayMs);

        DateTime completeTime = DateTime.UtcNow;

        TimeSpan ts = completeTime.Subtract(startTime);

        // Example: 100 ms at 75 percent gives 75.0, so a measured 60 ms fails and 80 ms passes.
        double acceptableLowerLimitTime = delayMs * (ratioPercent / 100.0);

        if (ts.TotalMilliseconds < acceptableLowerLimitTime)   // sleep should take at least the delay, allow some percentage of it to determine validation
        {
            lastResult = new ServiceException(9301);
            return false;
        }

        return true;

    }
}
