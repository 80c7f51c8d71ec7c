/*
 * Networking always reports offline with this machine as host; Init and Update do nothing.
 */
namespace Clunky
{
    public static class Net
    {
        public static void Init()
        {
        }

        public static void Update()
        {
        }

        public static bool IsOnline { get { return false; } }

        public static bool IsHost { get { return true; } }

    }
}
