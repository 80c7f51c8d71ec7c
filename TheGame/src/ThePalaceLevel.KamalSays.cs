/*
 * Runs a palace conversation with Kamal as a coroutine: each yield hands control back to the
 * caller, and the dialogue continues when the enumerator is advanced again. The scene plays only
 * when at least two Labalaba non-player dudes exist, because the first two take part in several
 * exchanges. A menu loop repeats until the goodbye option is picked. After that, a Rose sprout may
 * be shown, and the scene is cleaned up last. Script.chooseIndex is shared state: each choice
 * iterator sets it, and the following switch reads it.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
	public static partial class ThePalaceLevel
	{
		static IEnumerable<int> KamalSays()
		{
			Player wink = Player.ThePlayer;
			Dude kamal = AI.Get( "Kamal" );
			// Only the first two matches are ever used, so the array order decides which Labalaba
			// says which lines.
			Dude[] labalabas = AI.nonPlayerDudes.Where( d => d.templateID == "Labalaba" ).ToArray();
			// With fewer than two Labalabas the iterator ends at once: no scene is set up, nothing
			// is yielded and no cleanup is needed.
			if( labalabas.Length >= 2 )
			{
				Script.SetupScene( wink, kamal );
				foreach (int n in Script.SayWait( kamal, "Forgive these Labalabas.\nThey are frenzied.", null )) yield return 0;
				Dialog.Say( kamal, "They can be rude, but they have love in their hearts." );
				bool done = false;
				do{
					// Unlike the SayWait loops, which yield a plain 0, this passes through
					// whatever values Choose yields.
					foreach( var v in Script.Choose( new string[]{
						"Tell me about yourself.",
						"What do you know about the King's palace?",
						"What do you know about the intruders?",
						"Goodbye, and be safe." } ) )
						yield return v;
					// Indices follow the order of the four options above, so reordering that array
					// means renumbering these cases.
					switch( Script.chooseIndex )
					{
						case 0:
							foreach (int n in Script.SayWait( kamal, "I am Kamal, a student of Lady Agridge the Royal Shaman." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "I tend to the Labalabas who roam these grounds." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "They are my sweethearts." )) yield return 0;
							// The camera moves to the player and both Labalabas for their lines.
							// It is set back to the player and Kamal before the break so the menu
							// shows again in the usual frame.
							Dialog.FrameScene( new List<Thing>() {wink,labalabas[0],labalabas[1]} );
							foreach (int n in Script.SayWait( labalabas[0], "You are embarassing us, Lady Kamal!" )) yield return 0;
							foreach (int n in Script.SayWait( labalabas[1], "Do not chide our Lady! She loves us!" )) yield return 0;
							foreach (int n in Script.SayWait( labalabas[0], "Shuddup!" )) yield return 0;
							Script.FrameScene( wink, kamal, false );
							break;
						case 1:
							foreach (int n in Script.SayWait( kamal, "The King grew the great tree palace we call the Arbolisk." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "Truly, the King is a master of growing and cultivating life." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "I have lived all my life in the Arbolisk\nsafe from the wild." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "I never imagined we could be attacked like this." )) yield return 0;
							break;
						case 2: // intruders
							foreach (int n in Script.SayWait( kamal, "Only that they have swarmed into the Arbolisk,\nand locked us out." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "They are not like any men I have seen in our quiet kingdom." )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "But their leader Onija seemed to know the King." )) yield return 0;
							Dialog.FrameScene( new List<Thing>() {wink,labalabas[0],labalabas[1]} );
							foreach (int n in Script.SayWait( labalabas[0], "He is Onija the Mad!" )) yield return 0;
							// SayChoose speaks the first line and offers the two strings after it.
							// Case 0 below goes with "Who is Onija the Mad?" and case 1 with the
							// dismissive reply.
							foreach (int n in Script.SayChoose( labalabas[1], "Onija the Mad is just a story.", "Who is Onija the Mad?", "I do not care about your stories." )) yield return 0;
							switch( Script.chooseIndex )
							{
								case 0:
									foreach (int n in Script.SayWait( labalabas[0], "You never heard of Onija the Mad?" )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[1], "Of course he never heard of it! He is just a man." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "Fine. Listen up... You man." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "We Labalabas were once a people of a forgotten kingdom\nknown as Kokoro." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "The King ruled over Kokoro, so long ago." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[1], "The King is very old. Maybe he has always existed." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "Shut up! I am telling the story!" )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "Onija the Mad served in the King's Royal Guard." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[1], "And the King loved Onija." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "But Onija attacked the King." )) yield return 0;
									foreach (int n in Script.SayWait( labalabas[0], "So the King turned him to stone,\nand then the King left Kokoro." )) yield return 0;
									foreach (int n in Script.SayChoose( labalabas[1], "And he never came back.\nWithout the King, Kokoro fell to ruin.",
										"Why did Onija the Mad attack the King?", "This man cannot be Onija the Mad." )) yield return 0;
									// Only indices 0 and 1 are handled. Any other value simply
									// skips to the reframe below.
									switch( Script.chooseIndex )
									{
										case 0:
											foreach (int n in Script.SayWait( labalabas[0], "He was mad! Was that not obvious?" )) yield return 0;
											foreach (int n in Script.SayWait( labalabas[1], "Did you even listen?" )) yield return 0;
											break;
										case 1:
											foreach (int n in Script.SayWait( labalabas[1], "Of course not." )) yield return 0;
											foreach (int n in Script.SayWait( labalabas[0], "What do you know." )) yield return 0;
											break;
									}
									break;
								case 1:
									foreach (int n in Script.SayWait( labalabas[0], "Stupid man." )) yield return 0;
									break;
							}
							Script.FrameScene( wink, kamal, false );
							break;
						// Setting done ends the menu loop once this case finishes. The wider
						// four-person frame is never reset, since Kamal's rose line and cleanup
						// follow.
						case 3:
							done = true;
							Dialog.FrameScene( new List<Thing>() {wink,labalabas[0],labalabas[1],kamal} );
							foreach (int n in Script.SayWait( labalabas[0], "Go away!" )) yield return 0;
							foreach (int n in Script.SayWait( labalabas[1], "You are good for nothing!" )) yield return 0;
							foreach (int n in Script.SayWait( kamal, "Be calm, my sweethearts." )) yield return 0;
							break;
					}
				} while( !done );
				// The Rose is offered only if the garden doesn't already have one, so a repeat
				// conversation gives no second sprout.
				if( !TheGarden.HasFlower(GardenFlower.Species.Rose) )
				{
					foreach (int n in Script.SayWait( kamal, "May the Spirit of the Rose be with you on your journey." )) yield return 0;
					ShowFlowerState.MagicSprout( GardenFlower.Species.Rose, fullBloomed:false );
					// One frame passes before IsOnStack is first polled. The loop then waits until
					// the flower display is no longer on the stack.
					yield return 0;
					while( ShowFlowerState.inst.IsOnStack )
						yield return 0;
				}
				// Cleanup runs only inside the branch that set up the scene, after both the menu
				// and any flower display have finished.
				Script.CleanupScene();
			}
		}
	}
}
