namespace JaltaTec.EvtaVel.AB.Legacy.Net
{
	/// <summary>
	/// Allen-Bradley Legacy network driver
	/// </summary>
	public enum Driver
	{
		/// <summary>CSP driver.</summary>
		CSP = 0,
		/// <summary>EIP driver.</summary>
		EIP = 1,
		/// <summary>ENI driver.</summary>
		ENI = 2,
		/// <summary>CLX gateway driver.</summary>
		CLX_GW = 3
	}
}
