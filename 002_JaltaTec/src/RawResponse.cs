/// <summary>
/// The Message Router reply of one request: reply service, reserved byte, general status, size of
/// the extended status in words, the extended status and the reply data.
/// </summary>
internal class RawResponse
{
    internal byte[] _data;
    internal int _length;

    internal RawResponse(byte[] data)
    {
        _data = data;
        _length = data.Length;
    }
}
