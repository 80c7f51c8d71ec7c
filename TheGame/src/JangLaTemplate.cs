/*
 * Defines the Jang-La character: it spawns in the cemetery map or while Winkali's story is still
 * before acceptedJangChallenge, is tinted green with an offset origin, and on interaction plays
 * either the market challenge scene or Jang-La's regular conversation, chosen by Winkali's
 * progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame {
	public class JangLaTemplate : NonPlayerDudeTemplate {

		/// <summary>
		/// Only one back-facing ready animation is given, and it is used as the standing set.
		/// </summary>
		public static DirectionalAnim[] standAnims = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("Velbedor", "Image", "characters", "jangla", "ready"), AnimDirection.Back, false, false)
		};

		public override bool ShouldSpawn {
			get {
				// Outside the cemetery, Jang-La stops spawning once progress reaches
				// acceptedJangChallenge.
				return SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.acceptedJangChallenge;
			}
		}

		public JangLaTemplate() : base("Jang-La", null, standAnims, null) {
		}

		public override void SetupForSpawn(Dude dude) {
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = true;
			dude.toWigglyOrigin = new Vector3(-0.75f, -1, 0);
			dude.myTalky = new Talk();
			dude.color = Color.Green;
		}

		public class Talk : Talky {

			public override void OnInteract(Player player) {
				dude.EndInteract();
				// The challenge scene plays only from hadFirstMeeting up to, but not including,
				// acceptedJangChallenge. At other times Jang-La's own conversation plays.
				if (Winkali.progress >= Winkali.StoryProgress.hadFirstMeeting && Winkali.progress < Winkali.StoryProgress.acceptedJangChallenge) {
					Script.StartScript(TheMarketLevel.ChallengeJangLaScene());
				} else {
					Script.StartScript(TalkScript(player));
				}
			}
			/// <summary>
			/// Wraps the market level's Jang-La handler so both branches hand Script.StartScript an
			/// int sequence.
			/// </summary>
			IEnumerable<int> TalkScript(Player player) {
				return TheMarketLevel.JangLaHandler();
			}
		}

	}
}
