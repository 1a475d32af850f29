/// <summary>
/// Service codes sent by TargetedActionPacket. The requests carry no attribute id and their replies
/// are read in the Get_Attributes_All layout, so the service sent is 0x01.
/// </summary>
internal enum ActionKind : byte
{
    GET_ATTRIBUTE_SINGLE = 0x01,
}
