/*
 * Spawn template for a non-player character with a single front-facing sit animation. An extra sit
 * animation is acquired only between MarcyMovedDesk and MarcyLeftDesk. Its Talk handler picks one
 * of four conversation scripts by story progress.
 */
using Clunky;
using System.IO;

namespace TheGame
{
	public class MarcyTemplate : NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] sitAnimSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("marcy", "sitFAnim"), Locomotion.AnimDirection.Front),
		};
		public static Locomotion.DirectionalAnim sitL = new Locomotion.DirectionalAnim(Path.Combine("marcy", "sitLAnim"), Locomotion.AnimDirection.Right);

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			if(Bravelix.progress >= Bravelix.StoryProgress.MarcyMovedDesk && Bravelix.progress < Bravelix.StoryProgress.MarcyLeftDesk)
			{
				Acquire(ref sitL);
			}
		}

		public override void ReleaseAssets()
		{
			// Released whether or not AcquireAssets acquired it.
			Release(ref sitL);
			base.ReleaseAssets();
		}

		public MarcyTemplate()
			: base("Marcy", sitAnimSet, null, null)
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
				// The thresholds rise in order and the first match wins: progress below
				// GotWayneTask starts MarcyConvo1, and progress at or beyond ImprovedComputer
				// starts MarcyConvo4.
				if (Bravelix.progress < Bravelix.StoryProgress.GotWayneTask)
				{
					Script.StartScript(TheJumbomart.MarcyConvo1(player, dude));
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.ChatWithDeborah)
				{
					Script.StartScript(TheJumbomart.MarcyConvo2(player, dude));
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.ImprovedComputer)
				{
					Script.StartScript(TheJumbomart.MarcyConvo3(player, dude));
				}
				else
				{
					Script.StartScript(TheJumbomart.MarcyConvo4(player, dude));
				}
			}
		}
	}
}
