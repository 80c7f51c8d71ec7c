/*
 * Networking hooks that do nothing: IsOn always reads false and ignores assignment, and the three
 * methods are empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace TheGame {
	public static class FightyNet {
		public static bool IsOn { get { return false; } set { } }
		public static void Init() { }
		public static void Update() { }
		public static void NetSendTurn() { }
	}
}
