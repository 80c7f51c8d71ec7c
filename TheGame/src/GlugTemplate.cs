/*
 * Template for a non-player character that has two named variants built by factory methods.
 * Whether it spawns depends on the map being loaded and on story progress. AcquireAssets loads a
 * lounge or a standing animation set according to progress. SetupForSpawn then uses whichever set
 * has a loaded animation, so sitting or standing follows what was acquired. Talk starts a
 * conversation script chosen by the character's name, but only before a given point in the story.
 */
using Clunky;

using Locomotion = Clunky.Locomotion;
using Path = System.IO.Path;

namespace TheGame
{
	public class GlugTemplate : NonPlayerDudeTemplate
	{
		public override bool ShouldSpawn
		{
			get
			{
				// Spawns while loading the "cemetery" map, or before Glug_Chase_Scene_Solved, or
				// from Aural_Saved_At_Palace up to but not including Glug2_In_Lounge.
				return SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.Glug_Chase_Scene_Solved || (Winkali.progress >= Winkali.StoryProgress.Aural_Saved_At_Palace && Winkali.progress < Winkali.StoryProgress.Glug2_In_Lounge);
			}
		}

		public static Locomotion.DirectionalAnim[] standAnims = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("Wiggloni", "Image", "characters", "glug", "ready"), Locomotion.AnimDirection.Right),
		};

		/// <summary>
		/// Both directions share one animation path; the second entry passes an extra true flag.
		/// </summary>
		public static Locomotion.DirectionalAnim[] loungeAnims = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("glug","loungeRAnim"), Locomotion.AnimDirection.BackRight),
			new Locomotion.DirectionalAnim(Path.Combine("glug","loungeRAnim"), Locomotion.AnimDirection.FrontLeft, true),
		};

		public override void AcquireAssets()
		{
			base.AcquireAssets();

			if (Winkali.progress < Winkali.StoryProgress.Glug_Has_Gated)
			{
				AcquireDirectionalAnimSet(loungeAnims);
			}
			else
			{
				AcquireDirectionalAnimSet(standAnims);
			}
		}

		public override void ReleaseAssets()
		{
			// Releases both sets no matter which one was acquired.
			ReleaseDirectionalAnimSet(loungeAnims);
			ReleaseDirectionalAnimSet(standAnims);
			base.ReleaseAssets();
		}

		public static GlugTemplate CreateGlug1Template()
		{
			// The string goes to the base constructor as the template's key, and the display name
			// is set afterwards.
			var newOne = new GlugTemplate("Glug 1");
			newOne.name = "Igaros";
			return newOne;
		}
		public static GlugTemplate CreateGlug2Template()
		{
			var newOne = new GlugTemplate("Glug 2");
			newOne.name = "Gliovese";
			return newOne;
		}

		private GlugTemplate(string name)
			: base(name, null, null, null)
		{
		}

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				// The interaction ends before any script starts. From Glug_Has_Gated onward, or
				// for any other name, nothing further happens.
				dude.EndInteract();

				if (Winkali.progress < Winkali.StoryProgress.Glug_Has_Gated)
				{
					switch (dude.name)
					{
						case "Igaros":
							Script.StartScript(ThePalaceLevel.IgarosWaterfallConvo1(player, dude));
							break;
						case "Gliovese":
							Script.StartScript(ThePalaceLevel.GlioveseWaterfallConvo1(player, dude));
							break;
					}
				}
			}
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);

			dude.myTalky = new Talk();

			// This is what makes these sit or stand

            if(loungeAnims[0].anim != null)
            {
                dude.myWalky.standAnims = loungeAnims;
                dude.isAnimDirectional = false;
                dude.toWigglyOrigin = Vector3.Zero;
            }
            else if (standAnims[0].anim != null)
            {
                dude.myWalky.standAnims = standAnims;
                dude.isAnimDirectional = true;
                dude.toWigglyOrigin = new Vector3(-1f, -1f, 0f);
            }

            dude.color = Color.Blue;
		}
	}
}
