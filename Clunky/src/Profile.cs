/*
 * Setup, frame start and frame stop hooks, all with empty bodies.
 */
namespace Clunky
{
	public static class Profile
	{
		public static void Init() {
		}

		public static void StartFrame() { }
		public static void StopFrame() { }
	}
}
