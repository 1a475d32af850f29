/// <summary>
/// Base for pass/fail checks: each subclass implements Check and stores its outcome in lastResult,
/// which starts as a ServiceException with code 0.
/// </summary>
internal abstract class CheckRule
{
    internal ServiceException lastResult = new ServiceException(0);

    protected CheckRule()
    {
    }

    public virtual ServiceException LastResult
    {
        get
        {
            return lastResult;
        }
        set
        {
            lastResult = value;
        }
    }


    public abstract bool Check();

}
