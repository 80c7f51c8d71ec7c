/*
 * Defines the NPC template for Kamal, who uses the same sit animation for both back directions,
 * and at spawn gets directional animation off, a cyan tint and a Talk handler.
 */
using System;
using Clunky;
using System.IO;

namespace TheGame {
	public class KamalTemplate : NonPlayerDudeTemplate {
		public static Locomotion.DirectionalAnim[] sitAnimSet = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim(Path.Combine("kamal", "sitRAnim"), Locomotion.AnimDirection.BackRight, true, false ),
			new Locomotion.DirectionalAnim(Path.Combine("kamal", "sitRAnim"), Locomotion.AnimDirection.BackLeft, false, false ),
		};

		public KamalTemplate() : base(
			"Kamal",
			KamalTemplate.sitAnimSet,
			null,
			null
		) {
		}
		public override void SetupForSpawn( Dude dude ) {
			base.SetupForSpawn( dude );
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Color.Cyan;
		}
		public class Talk : Talky {
			public override void OnInteract( Player player ) {
				dude.EndInteract();
				// Story progress picks the conversation: the banquet talk before KamalHugDialog,
				// then forest talks 1, 2 and 3 as ReadTurnScreen and OpenBrownDoorIntro are
				// reached. The interaction ends before the script starts.
				if( Winkali.progress < Winkali.StoryProgress.KamalHugDialog ) {
					Script.StartScript( ThePalaceLevel.KamalBanquetConvo( player, dude ) );
				} else if( Winkali.progress < Winkali.StoryProgress.ReadTurnScreen ) {
					Script.StartScript( ThePalaceLevel.KamalForestConvo1( player, dude ) );
				} else if( Winkali.progress < Winkali.StoryProgress.OpenBrownDoorIntro ) {
					Script.StartScript( ThePalaceLevel.KamalForestConvo2( player, dude ) );
				} else {
					Script.StartScript( ThePalaceLevel.KamalForestConvo3( player, dude ) );
				}
			}
		}
	}
}
