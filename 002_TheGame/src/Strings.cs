namespace TheGame
{
	/// <summary>
	/// Looks up dialog lines by key. No table of lines is in the game, so a key is its own line.
	/// </summary>
	public static class Strings
	{
		public static string Get(string key)
		{
			return key;
		}
	}
}
