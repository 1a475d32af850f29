/// <summary>
/// Three alarm categories, numbered 0 to 2: TCP, protocol and class software errors.
/// </summary>
internal enum AlarmLevel : int {
    TCPError = 0,
    ProtocolError = 1,
    ClassSoftwareError = 2,
}
