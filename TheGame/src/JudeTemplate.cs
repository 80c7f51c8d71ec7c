/*
 * Defines the JudeTemplate character. Its sit and stand sets go to the base template through the
 * constructor, while the seesaw pose is acquired only when the playground map is loading. Spawned
 * dudes get directional animation off, their fade cut to 0 and a blue colour. ShouldSpawn combines
 * the cemetery map with several half-open story-progress windows.
 */
using System.IO;

using Clunky;
using static Clunky.Locomotion;

namespace TheGame {
	public class JudeTemplate : Clunky.NonPlayerDudeTemplate {
		public static DirectionalAnim[] standSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("jude", "standBLAnim"), AnimDirection.BackLeft, false, false),
			new DirectionalAnim(Path.Combine("jude", "standFAnim"), AnimDirection.Front, false, false),
		};

		public static DirectionalAnim[] sitSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("jude", "sitFAnim"), AnimDirection.Front, false, false),
		};

		public static DirectionalAnim seesawSit = 
			new DirectionalAnim(Path.Combine("jude", "seesawSitLAnim"), AnimDirection.Left, false, false);

		public override void AcquireAssets() {
			base.AcquireAssets();
			// On every other map, seesawSit stays unacquired, although ReleaseAssets still
			// releases it.
			if (SpawnTemplate.IsLoadingMap("playground")) {
				Acquire(ref seesawSit);
			}
		}

		public override void ReleaseAssets() {
			Release(ref seesawSit);

			base.ReleaseAssets();
		}

		/// <summary>
		/// Uses Neil's windows (Dave's night out among them) plus one of Jude's own that ends at
		/// DaveWokeUp.
		/// </summary>
		public override bool ShouldSpawn =>
			Clunky.SpawnTemplate.IsLoadingMap("cemetery") ||
			(Bravelix.progress >= Bravelix.StoryProgress.DumpedByMegan && Bravelix.progress < Bravelix.StoryProgress.EighthNightOver) ||
			(Bravelix.progress >= Bravelix.StoryProgress.NeilPlaysRainbowConnection && Bravelix.progress < Bravelix.StoryProgress.NeilPlaysDumpsters) ||
			(Bravelix.progress >= Bravelix.StoryProgress.NeilPessimistic && Bravelix.progress < Bravelix.StoryProgress.DaveFarted5) ||
			(Bravelix.progress >= Bravelix.StoryProgress.JudeAppears && Bravelix.progress < Bravelix.StoryProgress.DaveWokeUp);

		/// <summary>
		/// Passing sitSet and standSet here lets the base template take them, unlike templates that
		/// pass null and assign anims in SetupForSpawn.
		/// </summary>
		public JudeTemplate() : base("Jude", sitSet, standSet, null) {}
		public override void SetupForSpawn(Clunky.Dude dude) {
			base.SetupForSpawn(dude);

			dude.isAnimDirectional = false;
			dude.CutToFadeValue(0f);
			dude.color = Color.Blue;
		}
	}
}
