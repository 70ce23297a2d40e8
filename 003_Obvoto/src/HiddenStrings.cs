/// <summary>
/// fi.bra(id) looks a text up by number in a string table that is not in the repository: the
/// texts are hidden from the reader. No table can be had, so no id yields a text: each lookup
/// gives "" and the caller's handling of an empty value applies.
/// </summary>
internal static class fi
{
	internal static string bra(int id)
	{
		return "";
	}
}
