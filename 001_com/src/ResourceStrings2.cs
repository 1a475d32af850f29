/// <summary>
/// The code's own strings are hidden; each id gives only a neutral token made from the id.
/// </summary>
internal static class ResourceStrings2
{
	internal static string Lookup(int id)
	{
		return "#" + id;
	}
}
