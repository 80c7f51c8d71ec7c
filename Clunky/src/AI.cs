/*
 * Keeps one static list of non-player Dude objects and drives them as a group. Spawning calls
 * OnSpawn and then adds the Dude. Update and Draw walk the list in insertion order. Unloading
 * calls OnDespawn, then Unload, then removes it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System.Linq;

namespace Clunky {
	public static class AI {
		public static void Init () {
		}

		/// <summary>
		/// Returns the first Dude whose templateID matches, or null when none does.
		/// </summary>
		public static Dude Get(string templateID) {
			return nonPlayerDudes.FirstOrDefault(d => d.templateID == templateID);
		}

		public static void Update () {
			foreach (Dude d in nonPlayerDudes) {
				d.Update ();
			}
		}

		public static void Draw () {
			foreach (Dude d in nonPlayerDudes) {
				// Objects with no map layer, or forced visible, are always drawn; only a hidden layer
				// hides them.
				if (d.forceVisible || d.MapLayer == null || ! d.MapLayer.IsHidden) {
					d.Draw ();
				}
			}
		}

		public static void SpawnNonPlayerDude (Dude d, SpawnPoint spawnPoint) {
			d.OnSpawn(spawnPoint);
			nonPlayerDudes.Add (d);
		}

		public static void UnloadNonPlayerDude (ref Dude d) {
			d.OnDespawn();
			d.Unload ();
			nonPlayerDudes.Remove (d);
			d = null;
		}

		public static void UnloadAllNonPlayerDudes () {
			// The list is cleared only after the loop, because removing entries inside a foreach
			// would end the enumeration with an exception.
			foreach (Dude d in nonPlayerDudes) {
				d.OnDespawn();
				d.Unload();
			}
			nonPlayerDudes.Clear ();
		}

		public static List<Dude> nonPlayerDudes = new List<Dude>();
	}
}
