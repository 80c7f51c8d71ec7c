/*
 * Controls how the DaveTemplate character spawns. ShouldSpawn gates it, and AcquireAssets loads an
 * animation set and possibly a sound, chosen by the map being loaded. SetupForSpawn gives the
 * spawned dude only the sets whose anims actually loaded, so it relies on AcquireAssets having run
 * first. ReleaseAssets releases both sets and the sound whichever ones were acquired.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;

using Clunky;
using static Clunky.Locomotion;


namespace TheGame {
	public class DaveTemplate : Clunky.NonPlayerDudeTemplate {

		public static DirectionalAnim[] reposeSet = {
			new DirectionalAnim(Path.Combine("dave", "reposeRAnim"), AnimDirection.Right, false, false),
			new DirectionalAnim(Path.Combine("dave", "reposeRAnim"), AnimDirection.Left, true, false),
		};

		public static DirectionalAnim[] sitSet = {
			new DirectionalAnim(Path.Combine("dave", "sitFAnim"), AnimDirection.Front, false, false),
		};

		public static SoundEffectContent fartSound = null;

		/// <summary>
		/// Spawns on the cemetery map, or on any map while progress is still before DaveWokeUp.
		/// </summary>
		public override bool ShouldSpawn => 
			Clunky.SpawnTemplate.IsLoadingMap("cemetery") || 
			Bravelix.progress < Bravelix.StoryProgress.DaveWokeUp;

		public class Talk : Talky {
			public override void OnInteract(Player player) {
				dude.EndInteract();
				// A script starts only on the yard map. Elsewhere the interaction just ends.
				if (Clunky.Map.IsLoaded("yard")) {
					Clunky.Script.StartScript(TheCarLevel.DaveInDrivewayScript(player, dude));
				}
			}
		}

		public override void AcquireAssets() {
			base.AcquireAssets();

			if (SpawnTemplate.IsLoadingMap("parkinglot") || SpawnTemplate.IsLoadingMap("yard")) {
				AcquireDirectionalAnimSet(reposeSet);
			} else if (SpawnTemplate.IsLoadingMap("house")) {
				AcquireDirectionalAnimSet(reposeSet);
				// Only within the half-open window from DaveFarted4 up to, but not including,
				// DaveFarted5.
				if (Bravelix.progress >= Bravelix.StoryProgress.DaveFarted4 && Bravelix.progress < Bravelix.StoryProgress.DaveFarted5) {
					Acquire(ref fartSound, "fart1");
				}
			} else {
				AcquireDirectionalAnimSet(sitSet);
			}
		}

		public override void ReleaseAssets() {
			Release(ref fartSound);
			ReleaseDirectionalAnimSet(reposeSet);
			ReleaseDirectionalAnimSet(sitSet);
			base.ReleaseAssets();
		}

		public DaveTemplate() : base("Dave", null, null, null) {}

		public override void SetupForSpawn(Dude dude) {
			base.SetupForSpawn(dude);

			// A null first anim means the set was not acquired for this map, so the walker keeps
			// its existing anims.
			if (reposeSet[0].anim != null) {
				dude.myWalky.standAnims = reposeSet;
			}

			if (sitSet[0].anim != null) {
				dude.myWalky.sitAnims = sitSet;
			}

			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.CutToFadeValue(0f);
			dude.color = Color.Blue;
		}
	}
}
