/*
 * Extends ResponseParser with static readers for the leading service byte and the 16-bit field
 * after it.
 */
using System;

namespace JaltaTec.EvtaVel
{
	class ExtendedParser : ResponseParser
	{
		public static byte ReadServiceCode(byte[] message)
		{
			return message[0];
		}

		public static ushort ReadUInt16Field(byte[] message)
		{
			return BitConverter.ToUInt16(message, 1);
		}
	}
}
