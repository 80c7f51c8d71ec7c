// Stand-in: the lines of dialogue are not in the source, so Strings.Get returns its key.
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
