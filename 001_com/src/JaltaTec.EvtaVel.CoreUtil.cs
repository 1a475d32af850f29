/// <summary>
/// Hands out nonzero unsigned sequence numbers under a lock, starting from a random point; after
/// uint.MaxValue the next number is 1.
/// </summary>
internal class SequenceGenerator
{
    private uint sequence;

    private object syncRoot = new object();

    public SequenceGenerator()
    {
        System.Random random = new System.Random(System.DateTime.Now.Millisecond);
        sequence = (uint)random.Next(0, int.MaxValue);
    }

    public uint NextSequence()
    {
        uint next;
        lock (syncRoot)
        {
            if (sequence == uint.MaxValue)
            {
                sequence = 0u;
            }
            next = ++sequence;
        }
        return next;
    }
}
