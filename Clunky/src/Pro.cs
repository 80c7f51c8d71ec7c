/*
 * Empty hooks: Start returns one shared default Pro, and Stop does nothing.
 */
namespace Clunky
{
	public struct Pro
	{
		static Pro dummy = new Pro();
		public static Pro Start(string functionName) {
			return dummy;
		}
		public void Stop() {

		}
	}
}
