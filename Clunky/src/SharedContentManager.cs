/*
 * Holds one shared ContentManager rooted at "Content". It is created by Init, which has to run
 * before ReadSharedAsset. GetCleanPath is a path-normalising helper.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace Clunky
{
	public class SharedContentManager : ContentManager
	{
		private static SharedContentManager instance;

		public static void Init()
		{
			instance = new SharedContentManager(Game.gameInstance.XnaGame.Services);
			instance.RootDirectory = "Content";
		}

		public SharedContentManager(IServiceProvider serviceProvider)
			: base(serviceProvider)
		{

		}

		internal static string GetCleanPath(string path)
		{
			//Turn dir separator into proper file system separator.
			path = path.Replace(System.IO.Path.AltDirectorySeparatorChar,
								System.IO.Path.DirectorySeparatorChar);

			//Remove directory traversal paths.
			int i = 1;
			while (i < path.Length)
			{
				// For example, "a\b\..\c" matches at 3, "b\..\" is removed from index 2, and the
				// result is "a\c". Scanning resumes just before the removed part, so chained "..\"
				// segments collapse. Because the search starts at 1, a leading "\..\" is left in
				// place.
				i = path.IndexOf("\\..\\", i);
				if (i < 0) break;

				//Remove the ..\ component, and the containing directory as well.
				int pathStartI = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar, i - 1) + 1;
				path = path.Remove(pathStartI, (i - pathStartI) + "\\..\\".Length);
				i = Math.Max(pathStartI - 1, 1);
			}

			return path;
		}

		public static T ReadSharedAsset<T>(string assetPath)
		{
			return instance.ReadAsset<T>(assetPath, null);
		}
	}
}
