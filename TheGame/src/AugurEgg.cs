/*
 * Holds the shared state of a six-dial letter puzzle and decides what word the dials spell. Each
 * GlyphState steps through a fixed 27-character strip. When every dial has stopped,
 * CheckForSolution joins their characters and matches the word against a fixed set, which picks a
 * text and sometimes a script. EggGameState drives the class: Init builds the dials, Reset and
 * SpinAll start a round, Update advances the dials every frame, and CheckForSolution runs after a
 * drag ends. All state is static, so only one puzzle exists at a time, and Init must run before
 * anything touches glyphDisplay.
 */
using System;
using Clunky;
using System.Collections.Generic;
using System.Linq;

namespace TheGame
{
	public class AugurEgg
	{
		/// <summary>
		/// Index 0 is a blank, so a dial resting there adds a space to the word. The length of 27
		/// also caps velocity and the distance of one Move. Letters run from Z down to A, so a
		/// rising index walks backward through the alphabet.
		/// </summary>
		public static readonly string allGlyphs = " ZYXWVUTSRQPONMLKJIHGFEDCBA";
		/// <summary>
		/// solutionInput holds the trimmed, uppercased word that matched. solutionResult holds the
		/// text to show, and a non-null value is what HasSolution means. solutionScript is an
		/// optional routine, started once the text appears.
		/// </summary>
		public static string solutionInput = null;
		public static string solutionResult = null;
		public static IEnumerable<int> solutionScript = null;

		public static SoundEffectContent dialSound = null;
		public static SoundEffectContent solutionSound = null;

		public static void Load ()
		{
			// The null checks let Load be called repeatedly without acquiring a sound twice.
			if (dialSound == null)
				dialSound = SoundEffectDepot.AcquireSound ("dial1");
			if (solutionSound == null)
				solutionSound = SoundEffectDepot.AcquireSound ("eggSolve1");
		}

		public static void Unload ()
		{
			if (solutionSound != null)
				SoundEffectDepot.ReleaseSound (ref solutionSound);
			if (dialSound != null)
				SoundEffectDepot.ReleaseSound (ref dialSound);
		}

		public static void Init ()
		{
			// Exactly six dials are created, matching the six hit areas and text heights in
			// EggGameState and the fixed loop of six in its Draw.
			EggGameState.Init ();
			AugurEgg.glyphDisplay = new GlyphState[] {
				new GlyphState (),
				new GlyphState (),
				new GlyphState (),
				new GlyphState (),
				new GlyphState (),
				new GlyphState (),
			};
		}

		/// <summary>
		/// Update all letters, and play a sound if needed.
		/// </summary>
		public static void Update ()
		{
			// The dials update first, so that any Move this frame can raise pendingDialSound
			// before the check below.
			foreach (var gs in glyphDisplay)
				gs.Update ();


			// Dial sounds are extra tricky. Only one can be playing at a time to
			// prevent the overall volume of this sound becoming too loud.
			var now = Game.CurrentTime;
			var minDiff = 0.1f;

			// The flag is cleared even when the sound is skipped, so a step inside the 0.1 s
			// window is dropped rather than deferred.
			if (pendingDialSound) {
				pendingDialSound = false;

				if (now > lastDialSoundTime + minDiff) {
					// The fastest signed velocity divided by 27 becomes the third Play argument: a
					// dial spun at the full 27 gives 1.0, and one at 9 gives about 0.33.
					float relVel = (float)glyphDisplay.Max (gd => gd.velocity) / allGlyphs.Length;
					Sound.Play (dialSound, 1f, relVel);

					lastDialSoundTime = now;
				}
			}
		}

		public static void Reset ()
		{
			// Clearing solutionResult is what makes HasSolution false again. Each dial returns to
			// the blank at index 0, stopped and not held.
			solutionInput = null;
			solutionResult = null;
			solutionScript = null;

			foreach (var gs in glyphDisplay)
				gs.Reset ();
		}

		/// <summary>
		/// Returns true if the rolling is over. That is, other glyphs should never
		/// be moved once a solution is discovered.
		/// </summary>
		/// <returns><c>true</c>, if for solution was checked, <c>false</c> otherwise.</returns>
		public static bool CheckForSolution ()
		{
			// All letter's must be at rest
			if (!glyphDisplay.All (gs => gs.IsAlmostAtRest))
				return false;

			// Once a word has matched, later calls skip the matching and simply report that the
			// dials are settled.
			if (!HasSolution) {
				string solution = "";
				// Trim drops blanks only at the ends. For example, dials showing blank, C, A, T,
				// blank, blank give " CAT  ", which becomes "CAT". That word matches no case, so
				// solutionResult stays null.
				foreach (var gs in glyphDisplay)
					solution += gs.Value;

				// Leading and trailing blanks are dropped, so "  BRAVELIX" matches, but a blank
				// between letters does not.
				solution = solution.Trim ();
				solution = solution.ToUpper ();

				// The script is cleared before matching so that one from an earlier word cannot
				// carry over; only one case assigns it.
				solutionScript = null;

				// Several cases are gated on story progress. Below the threshold they return a
				// generic "more to learn" text, which still counts as a solution. A word with no
				// case leaves the puzzle unsolved, and the player can drag again.
				switch (solution) {
				case "AVI":
					solutionResult = "Though the Labalaba undergo metamorphosis, they can never mature.";
					break;

				case "DAVE":
				case "DAVID":
					solutionResult = "Sintravos retraces the steps of his sunken kingdom,\nas eons pass him by.";
					break;

				case "DEAN":
					if (Bravelix.progress >= Bravelix.StoryProgress.METGABBY_SEEN_YOUR_TOOL)
						solutionResult = "Tooben-tee smothers his fear in false accusations.";
					else
						solutionResult = "I can only reveal what you already know,\nbut you have more to learn about Tooben-tee.";
					break;

				case "DIANE":
					if (Bravelix.progress >= Bravelix.StoryProgress.MET_TOOBEN)
						solutionResult = "Suckling souls weigh down the weary Wy-Yueen like an illness.";
					else
						solutionResult = "I can only reveal what you already know,\nbut you have more to learn about Wy-Yueen.";
					break;
				
				case "GABBY":
					solutionResult = "Kamal is tracing a path of love around the enflamed warrior.\n";
					break;
				
				case "BRAVELIX":
					solutionResult = "You, Winkali, are a friend to all.\nAnd so you shall be the hero of the Spear. May you prevail!";
					break;
				
				case "ISAAC":
					solutionResult = "Onija is engulfed by his own burning anger.";
					break;
				
				case "JUDE":
					solutionResult = "Gliovese wanders dark waters, masking her despair with empty cheer.";
					break;
				
				case "LILY":
					solutionResult = "Agridge hears the song of her own doom.\nYet she is steady, like a lily facing the setting sun.";
					break;
				
				case "MARCY":
					if (Bravelix.progress >= Bravelix.StoryProgress.METGABBY_SEEN_YOUR_TOOL)
						solutionResult = "Renja plots to overthrow Bow-Jooin.\nShe trusts not tyrants.";
					else
						solutionResult = "I can only reveal what you already know,\nbut you have more to learn about Renja.";
					break;
				
				case "MEGAN":
					solutionResult = "Ipo shines with such hope that can blind.\nBut eventually you must release her to the winds of fate.";
					break;
				
				case "NEIL":
					solutionResult = "Igaros sloshes aimlessly, plucking out songs of longing.";
					break;
				
				case "RYAN":
					// A script is attached only when this progress gate passes and the other
					// progress value is still below FINAL_BATTLE.
					if (Bravelix.progress >= Bravelix.StoryProgress.GAVE_KING_HIS_HAT) {
						solutionResult = "The King has retreated to Netherwater, unable to endure any longer.";
					if (Winkali.progress < Winkali.StoryProgress.FINAL_BATTLE)
						solutionScript = ThePalaceLevel.EggRevealedKingScene ();
					} else
						solutionResult = "I can only reveal what you already know,\nbut you have more to learn about your King.";
					break;
				
				case "TRINA":
					if (Bravelix.progress >= Bravelix.StoryProgress.METGABBY_SEEN_YOUR_TOOL)
						solutionResult = "Shinshow's warmth is an illusion.\nThough she is young, she is cold-blooded and cunning.";
					else
						solutionResult = "I can only reveal what you already know,\nbut you have more to learn about Shinshow.";
					break;
				
				case "WANDA":
					solutionResult = "Bow-Jooin's immense experience has only entrenched her paranoia.\nBut her tyranny will soon come to an end.";
					break;
				
				case "WAYNE":
					if (Bravelix.progress >= Bravelix.StoryProgress.REPORTED_THEFT)
						solutionResult = "Zay chose to steal because it made no difference to him.\nHe would fear incrimination either way.";
					else
						solutionResult = "I can only reveal what you already know,\nbut you have more to learn about Zay.";
					break;
				
				case "EVAN":
					solutionResult = "Lloyd Floyd is a funny little man who entwines life and legend\nfor the heroes of ages to come.";
					break;
				
				}

				// Gather the current solution, and make sure that's the one that's remembered when we close the state
				if (solutionResult != null) {
					// solutionInput is set only together with a result, so any word passed to
					// onCompleteSolution always has a text.
					solutionInput = solution;
				} else {
					solutionInput = null;
				}
			}

			// True means "the dials have settled", not "a word matched"; callers use HasSolution
			// to tell the two apart.
			return true;
		}

		public static bool HasSolution {
			get {
				return solutionResult != null;
			}
		}

		/// <summary>
		/// Directions alternate at the full speed of 27: dials 0, 2 and 4 get +27, and dials 1, 3
		/// and 5 get −27.
		/// </summary>
		public static void SpinAll ()
		{
			int vel = 1;
			foreach (var gs in glyphDisplay) {
				gs.Spin (vel * allGlyphs.Length);
				vel = -vel;
			}
		}

		#region Glyph States (aka The Whole Enchilada)

		public static GlyphState[] glyphDisplay = null;

		/// <summary>
		/// Any dial's Move sets this flag, and AugurEgg.Update consumes it. lastDialSoundTime uses
		/// the same clock as Game.CurrentTime.
		/// </summary>
		static bool pendingDialSound = false;
		static double lastDialSoundTime = 0;

		public class GlyphState
		{
			/// <summary>
			/// velocity is the signed budget of slot steps still to travel. Update reduces it by
			/// each step taken, and speed scales with the budget, so a spinning dial slows as it
			/// nears the end.
			/// </summary>
			public int velocity = 0;

			/// <summary>
			/// Value between -1 and 1,ish, for how much this glyph is off-slot, should it be at rest.
			/// </summary>
			public float offset = 0;

			/// <summary>
			/// Integer index into the character that's displayed
			/// </summary>
			public int index = 0;

			/// <summary>
			/// Has been grabbed by the player?
			/// </summary>
			public bool isHeld = false;

			/// <summary>
			/// Value is the character at index, a one-character string that may be the blank.
			/// </summary>
			public string Value {
				get {
					return allGlyphs [index].ToString ();
				}
			}

			public void Update ()
			{
				// A held dial is moved only by the drag code in EggGameState, not here.
				if (!isHeld) {
					var dt = Game.FrameDeltaTime;

					float baseSpeed = 4f;

					if (velocity != 0) {
						var moved = Move (baseSpeed * velocity * dt);
						// Example: velocity 27 at dt 1/60 requests Move(1.8). If that crosses one
						// slot, velocity becomes 26 and keeps its sign.
						velocity = Math.Sign (velocity) * TheMath.Limit (Math.Abs (velocity) - Math.Abs (moved), 0, allGlyphs.Length);
					} else {
						// Offset back to normal rest position here	
						offset = Math.Sign (offset) * Math.Max (Math.Abs (offset) - dt * baseSpeed, 0);
					}
				}
			}

			public bool IsAtRest {
				get {
					return !isHeld && velocity == 0 && Math.Abs (offset) <= float.Epsilon;
				}
			}

			/// <summary>
			/// Unlike IsAtRest, this ignores offset. That lets CheckForSolution match a word while
			/// the dials are still easing into their slots.
			/// </summary>
			public bool IsAlmostAtRest {
				get {
					return !isHeld && velocity == 0;
				}
			}

			public void Spin (int newVelocity)
			{
				velocity = TheMath.Limit (newVelocity, -allGlyphs.Length, allGlyphs.Length);
			}

			/// <summary>
			/// Move self by the specified value.
			/// </summary>
			/// <param name="value">Value.</param>
			public int Move (float value)
			{
				// The offset spans −1 to 1 across one slot, so a slot is 2 units wide.
				value = TheMath.Limit (value, -allGlyphs.Length, allGlyphs.Length);

				var dir = Math.Sign (value);
				var val = Math.Abs (value);

				// Each pass adds one unit of offset for up to two units of value. Traced: Move(3)
				// adds 2, Move(1.5) adds 1, and Move(0.7) adds 0.7.
				while (val > 1) {
					offset += dir;
					val = Math.Max (0, val - 2);
				}

				offset += dir * val;

				// Once the offset passes a whole unit, the index steps and the offset wraps to the
				// far side. Example: from offset 0.5, Move(0.7) reaches 1.2, which is one step, so
				// the index rises by 1 and the offset becomes −0.8.
				var wholes = TheMath.FloatToInt (Math.Abs (offset));
				var steps = Math.Sign (offset) * wholes;

				// Adding the length before taking the modulo keeps a single backward step from
				// index 0 inside the range, landing at 26.
				index = (index + allGlyphs.Length + steps) % allGlyphs.Length;

				pendingDialSound = pendingDialSound || wholes > 0;

				offset = TheMath.Limit (offset - 2 * steps, -1, 1);

				return steps;
			}

			public void Reset ()
			{
				index = 0;
				offset = 0;
				velocity = 0;
				isHeld = false;
			}

			/// <summary>
			/// Grabbing a dial stops it at once. Release does not restore the velocity;
			/// EggGameState sets a new one when the drag ends.
			/// </summary>
			public void BeginHold ()
			{
				isHeld = true;
				velocity = 0;
			}

			public void Release ()
			{
				isHeld = false;
			}
		};

		#endregion
	}
}
