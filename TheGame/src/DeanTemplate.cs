/*
 * Sets up the DeanTemplate character as a non-directional dude whose single sitting anim also
 * serves as its stand pose. That anim is acquired and released along with the template's other
 * assets. Talking starts a conversation script chosen by story progress.
 */
using System.IO;

using Clunky;
using static Clunky.Locomotion;

namespace TheGame {
	public class DeanTemplate : Clunky.NonPlayerDudeTemplate {

		public static DirectionalAnim sitF = new DirectionalAnim(Path.Combine("dean", "sitFAnim"), AnimDirection.Front, false, false);

		public class Talk : Talky {
			public override void OnInteract(Player player) {
				dude.EndInteract();
				// Thresholds are checked in ascending order, so the first one not yet reached
				// picks the conversation. At or past DeanCatchThreeConvo, DeanConvo4 always runs.
				if (Bravelix.progress < Bravelix.StoryProgress.DeanCatchOneConvo) {
					Clunky.Script.StartScript(TheJumbomart.DeanConvo1(player, dude));
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.DeanCatchTwoConvo) {
					Clunky.Script.StartScript(TheJumbomart.DeanConvo2(player, dude));
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.DeanCatchThreeConvo) {
					Clunky.Script.StartScript(TheJumbomart.DeanConvo3(player, dude));
				}
				else {
					Clunky.Script.StartScript(TheJumbomart.DeanConvo4(player, dude));
				}
			}
		}

		public override void AcquireAssets() {
			base.AcquireAssets();
			Acquire(ref sitF);
		}

		public override void ReleaseAssets() {
			Release(ref sitF);
			base.ReleaseAssets();
		}

		public DeanTemplate() : base("Dean", null, null, null) {}

		public override void SetupForSpawn(Dude dude) {
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.myWalky.standAnims = new DirectionalAnim[] { sitF };
			dude.color = Color.Green;
		}
	}
}
