/*
 * Checks a FormDocument's EndDate, ReviewDate and StartDate against today's UTC date in whole
 * days, in that order, and stops at the first failing date with its code in lastResult.
 */
using System;

internal class DateRangeRule : CheckRule
{
    private FormDocument document;

    public DateRangeRule(FormDocument subscription)
    {
        this.document = subscription;
    }

    public override bool Check()
    {
        // Each test truncates both UtcNow and the document date to midnight, so time of day never
        // matters; example: today D and EndDate D+2 gives -2 days and fails with 9202.
        DateTime startDate = DateTime.UtcNow;
        startDate = startDate.Date;
        if (startDate.Subtract(document.EndDate.Date).TotalDays < 0.0) // subtraction should return 0 or +ve for successful validation
        {
            lastResult = new ServiceException(9202);
            return false;
        }

        startDate = DateTime.UtcNow;
        startDate = startDate.Date;
        // A ReviewDate equal to today gives 0 and fails with 9203, so it must be at least one day
        // after today.
        if (startDate.Subtract(document.ReviewDate.Date).TotalDays >= 0.0) // subtraction should return -ve in order for validation
        {
            lastResult = new ServiceException(9203);
            return false;
        }

        startDate = DateTime.UtcNow;
        startDate = startDate.Date;
        if (startDate.Subtract(document.StartDate.Date).TotalDays < 0.0) // ensure license has started
        {
            lastResult = new ServiceException(9301);
            return false;
        }

        // On success lastResult is not reset and keeps whatever an earlier call stored.
        return true;
    }
}
