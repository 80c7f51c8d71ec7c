/*
 * Defines Old Bravelix, a standing green non-player character who spawns on the cemetery map or
 * before the fire mission. His Talk handler starts a story script chosen by Bravelix.progress
 * whenever the player interacts.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Clunky;
using Color = Clunky.Color;

namespace TheGame
{
	public class OldBravelixTemplate : NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("oldBravelix", "standFRAnim"), Locomotion.AnimDirection.Front, false, false),
		};

		public override bool ShouldSpawn
		{
			// At GotFireOldBravelixMission or later he spawns only on the cemetery map, so the
			// firing scene in Talk can be reached only there.
			get { return SpawnTemplate.IsLoadingMap("cemetery") || Bravelix.progress < Bravelix.StoryProgress.GotFireOldBravelixMission; }
		}

		public OldBravelixTemplate() : base("Old Bravelix", null, standSet, null)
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
				// The interaction ends before any script starts, including at stages where no
				// script runs.
				dude.EndInteract();

				// Only the fire mission plays the firing scene; before WantToSeeOldBravelixAgain the
				// first conversation plays, and later stages start nothing.
				if (Bravelix.progress == Bravelix.StoryProgress.GotFireOldBravelixMission)
				{
					Script.StartScript(TheJumbomart.OldBravelixStepsOnOut());
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.WantToSeeOldBravelixAgain)
				{
					Script.StartScript(TheJumbomart.OldBravelixConvo1(player, dude));
				}
			}

		}
		
	}

}
