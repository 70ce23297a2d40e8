/// <summary>
/// Stand-in for the string table that an obfuscator left behind: the first commit reads some
/// strings as fi.bra(id), but the table itself is not in the repository. No string is recovered
/// here; every id gives null, so each caller runs as it does when the string is missing (a
/// control without a Name, a visual-style lookup that fails and falls back to plain drawing).
/// </summary>
internal static class fi
{
	internal static string bra(int id)
	{
		return null;
	}
}
