namespace JaltaTec.EvtaVel.GE.SRTP.Properties
{
	/// <summary>
	/// The GE SRTP device's messages, read from Resources.resx (the routing-path errors of
	/// GE.SRTP.Device.RoutePath).
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new System.Resources.ResourceManager("JaltaTec.EvtaVel.GE.SRTP.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static System.Globalization.CultureInfo Culture { get; set; }

		internal static string STR_INVALID_ASCOMM_ROUTING_PATH
		{
			get { return ResourceManager.GetString("STR_INVALID_ASCOMM_ROUTING_PATH", Culture); }
		}

		internal static string STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_0
		{
			get { return ResourceManager.GetString("STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_0", Culture); }
		}

		internal static string STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_1
		{
			get { return ResourceManager.GetString("STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_1", Culture); }
		}

		internal static string STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_2
		{
			get { return ResourceManager.GetString("STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_2", Culture); }
		}

		internal static string STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_3
		{
			get { return ResourceManager.GetString("STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_3", Culture); }
		}

		internal static string STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_4
		{
			get { return ResourceManager.GetString("STR_INVALID_ASCOMM_ROUTING_PATH_DETAIL_4", Culture); }
		}
	}
}
