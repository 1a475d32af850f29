/*
 * Base for path decoders, holding its own clone of the source bytes.
 */
namespace JaltaTec.EvtaVel
{
	internal abstract class RawBlock
	{
		protected byte[] buffer;

		public RawBlock(byte[] source)
		{
			buffer = (byte[])source.Clone();
		}
	}
}
