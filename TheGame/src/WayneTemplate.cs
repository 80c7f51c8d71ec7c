/*
 * Spawn template for a non-player character who appears on the cemetery map or until Bravelix
 * progress reaches WayneLeftJumbomart. From GotWayneTask onward, its assets include a punch
 * animation set and a hit sound. Talk chooses a script by progress: it starts the taunt scene at
 * exactly GotWayneTask, a first conversation before that, and a post-fight conversation from
 * WaynePunched on.
 */
using Clunky;
using System.IO;

namespace TheGame
{
	public class WayneTemplate : NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standAnimSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("wayne", "standRAnim"), Locomotion.AnimDirection.Right, true),
			new Locomotion.DirectionalAnim(Path.Combine("wayne", "standRAnim"), Locomotion.AnimDirection.Left),
		};
		public static Locomotion.DirectionalAnim[] punchAnimSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("wayne", "punchRAnim"), Locomotion.AnimDirection.Right, true),
			new Locomotion.DirectionalAnim(Path.Combine("wayne", "punchRAnim"), Locomotion.AnimDirection.Left),
		};
		public static SoundEffectContent punchSound = null;

		public override bool ShouldSpawn
		{
			get
			{
				// Loading the cemetery map overrides the progress check, so the character spawns
				// there even after WayneLeftJumbomart.
				return IsLoadingMap("cemetery") || Bravelix.progress < Bravelix.StoryProgress.WayneLeftJumbomart;
			}
		}

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			if (Bravelix.progress >= Bravelix.StoryProgress.GotWayneTask)
			{
				AcquireDirectionalAnimSet(punchAnimSet);
				Acquire(ref punchSound, Path.Combine("fight", "bigHit1"));
			}
		}

		public override void ReleaseAssets()
		{
			Release(ref punchSound);
			// Released unconditionally, even when progress kept AcquireAssets from acquiring them.
			ReleaseDirectionalAnimSet(punchAnimSet);
			base.ReleaseAssets();
		}

		public WayneTemplate()
			: base("Wayne", null, standAnimSet, null)
		{
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Color.Green;
		}

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				// Between GotWayneTask and WaynePunched, apart from the task stage itself, talking to
				// Wayne starts no script.
				if (Bravelix.progress == Bravelix.StoryProgress.GotWayneTask)
				{
					Script.StartScript(TheJumbomart.TauntWayneScene());
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.GotWayneTask)
				{
					// This runs only when progress is strictly before GotWayneTask, because the
					// equal case is taken above.
					Script.StartScript(TheJumbomart.WayneConvo1(player, dude));
				}
				else if (Bravelix.progress >= Bravelix.StoryProgress.WaynePunched)
				{
					Script.StartScript(TheJumbomart.WaynePostFightConvo(player, dude));
				}
			}
		}
	}
}
