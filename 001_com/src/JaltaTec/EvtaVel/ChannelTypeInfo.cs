using System;
using System.Reflection;

namespace JaltaTec.EvtaVel
{
	/// <summary>
	/// A channel type as ASCommIot.GetChannelTypes lists it: the type itself, shown under its
	/// display name.
	/// </summary>
	internal sealed class ChannelTypeInfo : TypeDelegator
	{
		private readonly string _name;

		public ChannelTypeInfo(string name, Type channelType) : base(channelType)
		{
			_name = name;
		}

		public override string Name
		{
			get { return _name; }
		}
	}
}
