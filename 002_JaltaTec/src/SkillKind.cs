/// <summary>
/// The leading class segment SkillCastPacket may add: the template object (0x6C).
/// </summary>
internal enum SkillKind : byte
{
    _SB_ = 0x6C,
}
