/*
 * Names the eight logical segment types, 0 to 7, that a CIP path's logical segment can carry.
 */
namespace JaltaTec.EvtaVel.AB.Protocol.CIP.Decode
{
	internal enum SegmentLogicalType : byte
	{
		ClassID = 0,
		InstanceID = 1,
		MemberID = 2,
		ConnectionPoint = 3,
		AttributeID = 4,
		Special = 5,
		ServiceID = 6,
		Reserved = 7
	}
}
