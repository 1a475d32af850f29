/*
 * Hands out increasing uint values under a lock, starting after a random point below int.MaxValue,
 * and wraps from uint.MaxValue to 1, so 0 is never returned.
 */
using System;

internal class SequenceGenerator
{
    private object syncRoot = new object();
    private uint current = 0;

    public SequenceGenerator()
    {
        Random random = new Random(DateTime.Now.Millisecond);
        current = (uint)random.Next(0, int.MaxValue);
    }

    public uint NextValue()
    {
        lock (syncRoot)
        {
            if (current == uint.MaxValue) current = 0;
            current = current + 1;
            return current;
        }
    }
}
