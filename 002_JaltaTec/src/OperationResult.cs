/*
 * Carries the outcome of one operation: whether it succeeded, the exception behind a failure if
 * any, and a message. The constructor sets all three, and each stays writable afterwards.
 */
using System;

internal class OperationResult
{
    internal OperationResult(bool succeeded, Exception error, string message)
    {
        Succeeded = succeeded;
        Error = error;
        Message = message;
    }

    private bool succeeded;

    public bool Succeeded
    {
        get => succeeded;
        set => succeeded = value;
    }

    private Exception error;

    public Exception Error
    {
        get => error;
        set => error = value;
    }

    private string message;

    public string Message
    {
        get => message;
        set => message = value;
    }
}
