using System.Resources;

namespace JaltaTec.ASComm.SI.S7
{
	/// <summary>
	/// Plain resources of the S7 Item (Resource.resx beside this file): its default tag name,
	/// the namespace prefix cut off its Description, and its messages.
	/// </summary>
	internal static class Resource
	{
		private static readonly ResourceManager manager = new ResourceManager(typeof(Resource));

		internal static object GetObject(string name)
		{
			return manager.GetObject(name);
		}
	}
}
