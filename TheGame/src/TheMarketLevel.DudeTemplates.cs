/*
 * Defines three non-player character templates. Each passes animation sets to the base template,
 * decides from story progress (and one also from the map being loaded) whether to spawn, and
 * adjusts the spawned dude. Only the first attaches a talk handler; it starts a conversation
 * script chosen by the spawned dude's name.
 */
using System;
using System.IO;
using Clunky;

namespace TheGame
{
	public class GwayMerchantTemplate : Clunky.NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standAnims = new Locomotion.DirectionalAnim[] {
			new Locomotion.DirectionalAnim (Path.Combine ("Wiggloni", "Image", "characters", "zay", "ready"), Locomotion.AnimDirection.Front)
		};

		/// <summary>
		/// One template class serves several names, since the constructor takes the name. All of
		/// them stop spawning once progress reaches DID_QUIZ.
		/// </summary>
		public override bool ShouldSpawn {
			get {
				return Winkali.progress < Winkali.StoryProgress.DID_QUIZ;
			}
		}

		public GwayMerchantTemplate (string name) :
			base (name, 
			null,
			standAnims) // anims
		{
		}

		public override void SetupForSpawn (Dude dude)
		{
			base.SetupForSpawn (dude);
			dude.isAnimDirectional = true;
			dude.toWigglyOrigin = new Vector3 (-0.75f, -1, 0);

			dude.myTalky = new Talk ();
			dude.color = Color.Green;
		}

		public class Talk : Talky
		{
			public override void OnInteract (Player player)
			{
				// The interaction ends before a script starts. Names other than the two cases do
				// nothing further.
				dude.EndInteract ();

				switch (dude.name) {

				case "Oogway":
					Script.StartScript (TheMarketLevel.ZayMerch1Convo1 (player, dude));
					break;

				case "Higway":
					Script.StartScript (TheMarketLevel.ZayMerch2Convo1 (player, dude));
					break;

				}
			}
		}
	}

	public class EenaTemplate : Clunky.NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standAnims = new Locomotion.DirectionalAnim[] {
			new Locomotion.DirectionalAnim (Path.Combine ("Wiggloni", "Image", "characters", "eena", "ready"), Locomotion.AnimDirection.Front)
		};

		public override bool ShouldSpawn {
			get {
				// Spawns only within the window from BOX_REJECTED up to, but not including,
				// EENA_BOOMED.
				return Winkali.progress >= Winkali.StoryProgress.BOX_REJECTED && Winkali.progress < Winkali.StoryProgress.EENA_BOOMED;
			}
		}

		/// <summary>
		/// The display name is fixed; the argument sets templateID instead, so several templates
		/// can share the name.
		/// </summary>
		public EenaTemplate (string id) :
			base ("Osho Mage", 
				null,
				standAnims) // anims
		{
			this.templateID = id;
		}

		public override void SetupForSpawn (Dude dude)
		{
			base.SetupForSpawn (dude);
			dude.isAnimDirectional = true;
			dude.toWigglyOrigin = new Vector3 (-0.66f, -1, 0);

			dude.color = Color.Red;
		}
	}

	public class AviTemplate: Clunky.NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standSet = new Locomotion.DirectionalAnim[] {
			new Locomotion.DirectionalAnim (Path.Combine ("avi", "standBAnim"), Locomotion.AnimDirection.Right)
		};

		public static Locomotion.DirectionalAnim[] sitSet = new Locomotion.DirectionalAnim[] {
			new Locomotion.DirectionalAnim (Path.Combine ("avi", "sitFAnim"), Locomotion.AnimDirection.Front)
		};

		public override bool ShouldSpawn {
			get {
				// Spawns whenever the cemetery map is loading, regardless of progress, or
				// otherwise within the window from HEARD_ABOUT_AVI to AVI_SPAWNED.
				return SpawnTemplate.IsLoadingMap ("cemetery") || (Bravelix.progress >= Bravelix.StoryProgress.HEARD_ABOUT_AVI && Bravelix.progress < Bravelix.StoryProgress.AVI_SPAWNED);
			}
		}

		public AviTemplate () :
			base ("Avi", 
				sitSet,
				standSet)
		{
		}

		public override void SetupForSpawn (Dude dude)
		{
			base.SetupForSpawn (dude);
			dude.isAnimDirectional = false;
			// The fade value is set to 0 through CutToFadeValue when the dude spawns.
			dude.CutToFadeValue (0f);
			dude.color = Color.Red;
		}
	}
}
