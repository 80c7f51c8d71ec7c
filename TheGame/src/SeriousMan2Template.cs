/*
 * Defines a grey, non-directional character shown as "Other Serious Man", spawned in the cemetery
 * or during part of Bravelix's story, whose interaction ends at once and starts a script.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame {
	public class SeriousMan2Template : NonPlayerDudeTemplate {

		public static DirectionalAnim[] standSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("serious", "man2StandFAnim"), AnimDirection.Back, false, false)
		};

		/// <summary>
		/// Present in the cemetery map, and otherwise only between foundJang (included) and
		/// ghostShow (excluded) in Bravelix's progress.
		/// </summary>
		public override bool ShouldSpawn {
			get {
				return SpawnTemplate.IsLoadingMap("cemetery") || (Bravelix.progress >= Bravelix.StoryProgress.foundJang && Bravelix.progress < Bravelix.StoryProgress.ghostShow);
			}
		}

		public SeriousMan2Template() : base("Serious Man 2", null, standSet, null) {
			// Assigned after the base constructor runs, so this value replaces whatever the base
			// set from its arguments.
			name = "Other Serious Man";
		}

		public override void SetupForSpawn(Dude dude) {
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Color.Gray;
		}


		public class Talk : Talky {
			public override void OnInteract(Player player) {
				dude.EndInteract();
				Script.StartScript(TalkScript(player));
			}
			IEnumerable<int> TalkScript(Player player) {
				// The sequence is empty, so the started script finishes without yielding any step.
				yield break;
			}
		}

	}
}
