/*
 * Two cutscene coroutines for the house level, each written as an iterator that yields 0 on any
 * frame where it must wait, so it can be resumed on a later frame. Both open with
 * Script.SetupScene, close with Script.CleanupScene, and move the story forward through
 * Bravelix.AdvanceStory just before the end. Script_WakeUp turns off the full-screen pulse and
 * plays a talk with Avi over three fade transitions. That talk branches on
 * Bravelix.convincedIsaacNotToHide and on four player choices, then returns the player to the
 * basement. Script_MomWentMissing turns the pulse on, sets IsoRender.shatterEverything, and plays
 * a short monologue with one choice. Throughout, the script shows a line with
 * Dialog.SayAndContinue and then loops on Dialog.IsWaitingForContinue before going on.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using System.Collections;
using Clunky;

namespace TheGame {
	public static partial class TheHouseLevel {
		/// <summary>
		/// The scene starts already obscured. Only the player is framed at first, and the fade-in
		/// begins with SignalGo, so the camera is in place before anything becomes visible.
		/// </summary>
		public static IEnumerable<int> Script_WakeUp() {
		    var player = Player.ThePlayer;
		    var avi = AI.Get("Avi");

			Script.SetupScene();

		    Script.FrameScene(player); // don't animate	
			ScreenTransition.SignalGo();

			// The pulse is stopped only after the fade-in has fully finished, so it stays visible
			// while the screen reveals.
			while (ScreenTransition.IsInTransition)
				yield return 0;
			FullScreenEffects.StopPulse();			

			// Script.Wait is polled every frame and keeps the loop going while it returns true,
			// which gives a pause of about one second before the first line.
			while (Script.Wait(1.0f))
				yield return 0;

			// "Oh I feel normal again"
			Dialog.SayAndContinue(player, "Oh, I-- I feel normal again.");

			// This loop holds the script until the player dismisses the line. Without it, the next
			// SayAndContinue would be issued in the same frame.
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// A null speaker gives a line attributed to no actor, played together with the
			// doorbell sound.
			Dialog.SayAndContinue(null, "(Doorbell ringing)", BravelixTemplate.doorbellSound);				

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(player, "It's just the doorbell. It sounded like... I don't know.\nI feel like I'm losing my mind.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

            // The fade-out must reach full cover before the teleport and framing below, so the
            // player never sees the cut.
            ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured) 
				yield return 0;

			// While the screen is hidden, the player is moved to the door, Avi is made fully
			// visible, and both are framed. SignalGo then reveals the result.
			player.TeleportToRefPoint(Map.GetRefPoint("Floor1", "GreetPoint1"));
			avi.CutToFadeValue(1.0f);
			var actors = new List<Thing>();
			actors.Add(player); actors.Add(avi);
			Dialog.FrameScene(actors);

			ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;
			
			Dialog.SayAndContinue(avi, "Hi, Bravelix? I'm Avi, Isaac's dad.\nMay I come in?");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(player, "Uh, sure.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
				yield return 0;

			// Same hidden-cut pattern as before: both actors are seated at the table and framed
			// again before the fade-in.
			player.TeleportToRefPoint(Map.GetRefPoint("Floor1", "TableSeat2"));
			avi.TeleportToRefPoint(Map.GetRefPoint("Floor1", "TableSeat1"));

			actors = new List<Thing>();
			actors.Add(player);
			actors.Add(avi);
			Dialog.FrameScene(actors);
			ScreenTransition.SignalGo();

			while (ScreenTransition.IsInTransition)
				yield return 0;

			Dialog.SayAndContinue(avi, "Sorry to bother you so late. Like this. I--\nI needed to-- I couldn't wait.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// Avi's opening depends on an earlier outcome stored in
			// Bravelix.convincedIsaacNotToHide. Both branches end with Dialog.Say instead of
			// SayAndContinue, so Avi's question stays on screen as the prompt for the choice menu
			// below.
			if (Bravelix.convincedIsaacNotToHide) {
				Dialog.SayAndContinue(avi, "I know you've been spending some time with Isaac.\nHe talks about you. I think he looks up to you.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(avi, "I... I don't know what I'm doing. I want to be a real dad for him.\nBut he hates me. I don't blame him...");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
				
				Dialog.Say(avi, "You know Isaac. You know how to talk to him.\nWhat do I do?");
			}
			else {
				Dialog.SayAndContinue(avi, "Isaac... he was caught bringing a gun to school.\nThey sent him to a juvenile detention center.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(avi, "I don't know what he planned to do. He won't say.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(avi, "I can't help but feel like my return pushed him to do this.\nWhen we argue his anger gets... out of control.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(avi, "I haven't given up. I visit him everyday.\nBut he doesn't want to talk to me.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
					
				Dialog.Say(avi, "You know Isaac. What would you say to him?");
			}

			// The value -1 means no choice yet. The anonymous delegate captures this local, so the
			// choice callback writes straight into the iterator's state. The same delegate serves
			// all four menus in this scene, and chosenIndex is reset to -1 before each one.
			var chosenIndex = -1;
			Dialog.OnChoiceDelegate setChosenIndex = delegate(int i) {
				chosenIndex = i;
			};
			Dialog.OfferChoices(new [] {"He needs compassion from you.",
				"He needs discipline from you.", "He needs commitment from you.", "I don't know."}, setChosenIndex);

			// First wait for the callback to deliver an index, then wait out any pending continue,
			// before the chosen branch speaks.
			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			switch (chosenIndex) {
				case 0:
					Dialog.SayAndContinue(avi, "I tell him I care about him, and I listen.\nBut it just seems to make him angrier.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(avi, "Like, he doesn't believe I care.\nOr he's indignant that I would ask for his forgiveness.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(avi, "I only have so much patience.\nWhat happens when I lose my temper?");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.Say(avi, "Maybe I'll just make things worse. Maybe I shouldn't be in his life.");
					break;
				case 1:
					Dialog.SayAndContinue(avi, "Yes. He certainly seems to be out of control sometimes.\nHe's so... disrespectful.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(avi, "But when I try to lay down some rules, he explodes.\nThe harder I fight, the more he fights back.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(avi, "I can't blame him. I used to be the same way.\nSo sometimes I just give in. I let him ignore me.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.Say(avi, "Maybe he's worse off having me as a dad. Maybe I should go.");
					break;
				case 2:
					Dialog.SayAndContinue(avi, "Yes. He keeps saying I'll walk out on him again any day now.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					
					Dialog.Say(avi, "Honestly, I think I might. I don't know if I'm cut out for this.");
					break;
				case 3:
					if (Bravelix.convincedIsaacNotToHide)
						Dialog.Say(avi, "But you're doing something different...\nWhat am I doing wrong?");
					else
						Dialog.Say(avi, "...");
					break;				
			}

			chosenIndex = -1;
			Dialog.OfferChoices(new [] {"I think you should keep trying.",
				"Maybe your relationship can't be fixed."}, setChosenIndex);

			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// There are only two options, so cases 0 and 1 cover every choice. Both end with the
			// player's last line dismissed, and Avi then asks his question at the next Say.
			switch (chosenIndex) {
				case 0:
					Dialog.SayAndContinue(player, "The only thing that's going to bring you closer is time.\nHe needs you to be there for him consistently before he can trust you again.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(player, "Fights are going to happen.\nBut as long as he sees that you're trying... well, that's all you can do.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;				
					break;
				case 1:
					Dialog.SayAndContinue(player, "You've been gone a long time. He won't forget that.\nIt's always going to be an issue.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					break;
			}

			Dialog.Say(avi, "I know you don't know me that well, but...\ndo you think Isaac will be better off without me?");

			chosenIndex = -1;
			Dialog.OfferChoices(new [] {"No. Even if you leave he won't forget you.", "I don't know.",
				"Maybe. If you leave he can forget you and move on."}, setChosenIndex);

			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			if (chosenIndex == 1)
				Dialog.Say(avi, "...Thanks anyway.");
			else
				Dialog.Say(avi, "...Yeah. I see your point.");

			chosenIndex = -1;
			Dialog.OfferChoices(new [] {"It doesn't matter anymore why you left.",
				"Why did you leave when Isaac was a baby?", "You shouldn't have left when Isaac was a baby."}, setChosenIndex);

			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// Index 1, asking why he left, has no case here. That choice goes straight on to Avi's
			// explanation below, which every path also reaches.
			switch (chosenIndex) {
				case 0:
					Dialog.SayAndContinue(player, "You're here now and you're trying to do what's right.\nIsaac will see that eventually.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(avi, "Thanks. I hope so. But I know he might never understand why I did it...");
					while (Dialog.IsWaitingForContinue)
						yield return 0;					
					break;
				case 2:
					Dialog.SayAndContinue(avi, "You're right. And I know if I could go back right now\nI would do it differently.");
					while (Dialog.IsWaitingForContinue)
						yield return 0;

					Dialog.SayAndContinue(avi, "But at the time, with what I knew and what I felt...\nIt seemed like I had no choice...");
					while (Dialog.IsWaitingForContinue)
						yield return 0;
					break;
			}

			Dialog.SayAndContinue(avi, "I had a crisis of faith in myself.\nGabby was unsatisfied with me. It seemed like the world was ending.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(avi, "In my head my life was like a test. Or a game. And I had failed.\nI just wanted to reset. Start over. Onto the next life.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(avi, "But I realized that it's not really game over.\nIt's still going. I can't pretend otherwise.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(avi, "I should have been grateful. But I threw it away.");
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(avi, "I couldn't help it at the time.\nI was lacking... perspective. Maybe I have enough now.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// The closing thanks depend on the same flag used at the start of the conversation.
			if (Bravelix.convincedIsaacNotToHide) {
				Dialog.SayAndContinue(avi, "Thanks for listening, Bravelix.\nAnd thanks for looking out for Isaac. You're a good guy.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
			}
			else {
				Dialog.SayAndContinue(avi, "I just wish things turned out differently for Isaac.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(avi, "I guess there's nothing else to say about it. Thanks for listening, Bravelix.");
				while (Dialog.IsWaitingForContinue)
					yield return 0;
			}

			// A final fade-out covers the teardown that follows.
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured) 
				yield return 0;

			// All of these run while the screen is fully obscured: Avi is hidden, Bravelix is returned
			// to the basement spawn, the framed camera is cleared, and the story is advanced. Only
			// after that does the fade back in start.
			avi.CutToFadeValue(0.0f);
			player.TeleportToRefPoint(Map.GetSpawnPoint("Basement", "Bravelix"));
			Dialog.ClearFramedCamera();
			CameraStack.CutToActiveCamera();
			Bravelix.AdvanceStory(Bravelix.StoryProgress.AviVisited);
			ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;
			// Cleanup runs only after the fade-in has finished.
			Script.CleanupScene();
		}

		/// <summary>
		/// Mirrors the start of Script_WakeUp, but turns the pulse on instead of off and sets
		/// IsoRender.shatterEverything before the screen is revealed.
		/// </summary>
		public static IEnumerable<int> Script_MomWentMissing() {
			var player = Player.ThePlayer;
			
			Script.SetupScene();
			Script.FrameScene(player); // don't animate
			FullScreenEffects.StartPulse();
			IsoRender.shatterEverything = true;
			ScreenTransition.SignalGo();
			
			while (ScreenTransition.IsInTransition)
				yield return 0;
			
			Dialog.SayAndContinue(player, "Oh shit!");		

			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			// A half-second pause follows the first exclamation before "Oh..." is shown.
			while (Script.Wait(0.5f))
				yield return 0;			

			// Dialog.Say leaves this line on screen as the prompt for the choice menu.
			Dialog.Say(player, "Oh...");

			var chosenIndex = -1;
			Dialog.OnChoiceDelegate setChosenIndex = delegate(int i) {
				chosenIndex = i;
			};
			// All four options lead to the same lines. chosenIndex is used only to detect that
			// some choice was made.
			Dialog.OfferChoices(new [] {"Oh Shit!", "Oh Shit! Oh Shit!", "Oh Shit! Shit! Shit!", "SHIIIIIIT!"}, setChosenIndex);

			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.SayAndContinue(player, "That was Mom. That was Mom for sure!\nWas that real? Where is she?");
			
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(player, "It's midnight.");
			
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.SayAndContinue(player, "This is when she said the world would end.");
			
			while (Dialog.IsWaitingForContinue)
				yield return 0;
			
			Dialog.SayAndContinue(player, "I need to find her.");
			
			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// Unlike the transitions in Script_WakeUp, this one is started with SignalGo alone and
			// only waits for IsInTransition to end.
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			// The telescope's pan and zoom are reset to their defaults before the story is
			// advanced to MomWentMissing and the scene is cleaned up.
			TheTelescope.SetPanZoomToDefaults();
			Bravelix.AdvanceStory(Bravelix.StoryProgress.MomWentMissing);
			Script.CleanupScene();
		}
	}
}
