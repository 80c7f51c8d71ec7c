/*
 * Defines the NeilTemplate character. ShouldSpawn limits it to the cemetery map and a few
 * story-progress windows, and its guitar sit and stand sets go to the base template. AcquireAssets
 * adds map-specific extras: the seesaw pose for the playground, and the riff sound for the house
 * during the NeilPlaysRainbowConnection window. ReleaseAssets releases both extras either way.
 */
using System.IO;

using Clunky;
using static Clunky.Locomotion;

namespace TheGame {
	public class NeilTemplate : Clunky.NonPlayerDudeTemplate {

		public static DirectionalAnim[] standSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("neil", "standGuitarBRAnim"), AnimDirection.Right, false, false),
			new DirectionalAnim(Path.Combine("neil", "standFAnim"), AnimDirection.Front, false, false),
		};

		public static DirectionalAnim[] sitSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("neil", "sitGuitarFAnim"), AnimDirection.Front, false, false),
		};

		public static DirectionalAnim seesawSit = 
			new DirectionalAnim(Path.Combine("neil", "seesawSitRAnim"), AnimDirection.Right, false, false);

		/// <summary>
		/// Static, so all Neil dudes share one riff. It stays null unless the house condition in
		/// AcquireAssets held.
		/// </summary>
		public static Clunky.SoundEffectContent neilRiff = null;

		/// <summary>
		/// Spawns on the cemetery map, on Dave's night out (the ride, the parking lot, the Danger
		/// Cart and the playground, whose scenes use him), or inside either of the two progress
		/// windows. All windows are half-open ranges.
		/// </summary>
		public override bool ShouldSpawn => 
			Clunky.SpawnTemplate.IsLoadingMap("cemetery") ||
			(Bravelix.progress >= Bravelix.StoryProgress.DumpedByMegan && Bravelix.progress < Bravelix.StoryProgress.EighthNightOver) ||
			(Bravelix.progress >= Bravelix.StoryProgress.NeilPlaysRainbowConnection && Bravelix.progress < Bravelix.StoryProgress.NeilPlaysDumpsters) ||
			(Bravelix.progress >= Bravelix.StoryProgress.NeilPessimistic && Bravelix.progress < Bravelix.StoryProgress.DaveFarted5);

		public override void AcquireAssets() {
			base.AcquireAssets();
			// The branches are exclusive, so at most one extra asset loads for a given map.
			if (SpawnTemplate.IsLoadingMap("playground")) {
				Acquire(ref seesawSit);
			} else if (SpawnTemplate.IsLoadingMap("house") &&
					Bravelix.progress >= Bravelix.StoryProgress.NeilPlaysRainbowConnection && Bravelix.progress < Bravelix.StoryProgress.NeilPlaysDumpsters) {
				
				// The riff's progress window is the same as one of the ShouldSpawn windows, so it
				// only loads when Neil is set to spawn.
				Acquire(ref neilRiff, "neilRiff");
			}
		}

		public override void ReleaseAssets() {
			Release(ref neilRiff);
			Release(ref seesawSit);

			base.ReleaseAssets();
		}

		/// <summary>
		/// Passing the sets here lets the base template manage them.
		/// </summary>
		public NeilTemplate() : base("Neil", sitSet, standSet, null) {}

		public override void SetupForSpawn(Dude dude) {
			base.SetupForSpawn(dude);

			dude.isAnimDirectional = false;
			dude.CutToFadeValue(0f);
			dude.color = Color.Blue;
		}
	}
}
