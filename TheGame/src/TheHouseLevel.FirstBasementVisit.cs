/*
 * Runs a scripted basement cutscene as an iterator that yields 0 whenever it has to wait, so it
 * only moves on when whoever enumerates it advances it again. It stages the player, Neil and Jude,
 * plays their dialog, fades Megan in, hands the player a pocket item, then restages Megan and the
 * player for a branching talk. Nearly every step waits on shared state in Dialog,
 * ScreenTransition, Script or a character's fade before going on. It ends by recording Megan's
 * answer, lowering motivation, advancing the story and cleaning up the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Clunky;

namespace TheGame
{
	public static partial class TheHouseLevel
	{
		/// <summary>
		/// Each yield returns 0 and the value carries no meaning; only the order in which the waits
		/// are passed matters.
		/// </summary>
		static public IEnumerable<int> GetBasementVisitedSequence1()
		{
			Player player = Player.ThePlayer;
			Dude megan = AI.Get("Megan");
			Dude neil = AI.Get("Neil");
			Dude jude = AI.Get("Jude");

			// Setup comes before any teleport or framing, and the matching CleanupScene call sits
			// just before the final yield break.
			Script.SetupScene();

			player.TeleportToRefPoint( Map.GetSpawnPoint("Basement", "Bravelix") );
			neil.TeleportToRefPoint( Map.GetRefPoint("Basement", "NeilPoint") );
			// Neil and Jude are set to fade value 1 at once, while Megan is left until her FadeIn
			// further down.
			neil.CutToFadeValue(1);
			jude.TeleportToRefPoint( Map.GetRefPoint("Basement", "JudePoint") );
			jude.CutToFadeValue(1);

			List<Thing> framesThings = new List<Thing>();
			framesThings.Add(player);
			framesThings.Add(neil);
			framesThings.Add(jude);
			Dialog.FrameScene(framesThings, true);

			// The transition is started only after the actors are placed and framed, and nothing
			// plays until it has finished.
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
				yield return 0;

			// SayAndContinue followed by a loop on IsWaitingForContinue is the pattern each line
			// of speech uses, so lines appear one at a time.
			Dialog.SayAndContinue(neil, "See, I was driving, and I feel this song bubbling in my brains.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(jude, "We were nearby and I said \"Hey, you know who's cool? Bravelix.\"");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(neil, "For sure, Bravelix sends out good vibes. We gotta hash this song out here at Bravelix HQ.\nWe need your vibes, man.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			megan.FadeIn(0.5f);

			//-BUDDIES SEQUENCE 2 - MEGAN
			Sound.PlaySequence(TheGaryverse.enterStepsSequence);

			Script.FrameScene(player, megan);

			while (!megan.IsFadingComplete)
				yield return 0;

			Dialog.Say(megan, "Hi, your mom let me in. You have company?\nForgot I was coming over, huh?");

			// -1 marks that no choice has been made yet; the delegate writes the picked index,
			// which ends the loop below.
			int chosenIndex = -1;
			Dialog.OfferChoices(new string[]{"I didn't, uh...", "They need to write a song.", "Sorry."},
				delegate(int i){chosenIndex = i;});

			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// The choice index is not read here, so every answer costs 1 motivation, and the loop
			// after it waits out any continue prompt still open before Megan speaks.
			Bravelix.AddMotivation(-1, "from disappointing Megan.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(megan, "Guys, can Bravelix and I have a minute to talk in private?");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			List<Thing> framesThings2 = new List<Thing>();
			framesThings2.Add(player);
			framesThings2.Add(megan);
			framesThings2.Add(neil);
			framesThings2.Add(jude);
			Dialog.FrameScene(framesThings2, false);

			Dialog.SayAndContinue(neil, "Ooh, I got it!");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(null, "(Neil strums a catchy melody.)");
			Sound.Play(NeilTemplate.neilRiff, 0.4f, 0, 0);

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(jude, "Ooh, that's good. I'll write it down.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(megan, "Guys. That's fantastic. Time to go.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(neil, "Got it! Hey, one more thing. You and Dave are tight.\nCan you talk to him? He seems really bummed out lately.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(jude, "We need our lead singer to be kinda bummed out but not this bummed out.\nHe's like mega bummed out now.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			Dialog.SayAndContinue(neil, "Thanks, dude.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// Neil's fade must finish before Jude's starts, so the two leave one after the other.
			neil.FadeOut(0.5f);
			Sound.PlaySequence(TheGaryverse.exitStepsSequence);

			while (!neil.IsFadingComplete)
				yield return 0;

			jude.FadeOut(0.5f);
			Sound.PlaySequence(TheGaryverse.exitStepsSequence);

			while (!jude.IsFadingComplete)
				yield return 0;

			Script.FrameScene(player, megan);

			Dialog.SayAndContinue(player, "They forgot their music scribbles.");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// Besides the continue prompt, this waits for speech bubbles to stop animating before
			// the pocket item appears.
			while (Dialog.IsAnimatingBubbles)
				yield return 0;

			GarysPockets.songKeyIcon.LoadToPocket();
			GarysPockets.RefreshMouseBlocker();
			GarysPockets.songKeyIcon.StartState();

			// This single yield puts one step between StartState and the first IsTopState test
			// below.
			yield return 0;

			while (ShowPocketItemState.inst.IsTopState)
				yield return 0;

			GarysPockets.ForceShow(1);

			// Script.Wait keeps returning true until its time has passed, here 1, so the loop acts
			// as a pause.
			while (Script.Wait(1))
				yield return 0;

			Dialog.SayAndContinue(megan, "Bravelix, please listen...");

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			megan.FadeOut(0.5f);
			player.FadeOut(0.5f);

			// The loop goes on while either fade is unfinished, so both actors are fully faded out
			// before they are moved.
			while (!megan.IsFadingComplete ||
			       !player.IsFadingComplete)
				yield return 0;

			// Megan and the player are moved to the points Neil and Jude stood on, and Megan loops
			// a sitting animation.
			megan.TeleportToRefPoint( Map.GetRefPoint("Basement", "NeilPoint") );
			player.TeleportToRefPoint( Map.GetRefPoint("Basement", "JudePoint") );
			megan.PlayAnimation(MeganTemplate.sitF.anim, LoopMode.Loop);
			megan.FadeIn(0.5f);
			player.FadeIn(0.5f);

			Script.FrameScene(player, megan);

			while (Script.Wait(0.5f))
				yield return 0;

			Dialog.Say(megan, "I'm thinking about joining the Marines.");

			chosenIndex = -1;
			Dialog.OfferChoices(new string[]{"That's... great!", "Huh.", "What? Why?"},
				delegate(int i){chosenIndex = i;});

			while (chosenIndex == -1)
				yield return 0;

			while (Dialog.IsWaitingForContinue)
				yield return 0;

			// Answers 0 and 1 each add one exchange and then jump to case 2, so all three paths
			// reach the same remaining conversation.
			switch (chosenIndex)
			{
				case 0:
				Dialog.Say(megan, "You really think so?");

				chosenIndex = -1;
				Dialog.OfferChoices(new string[]{"Yeah! But why?", "No... I don't really get it."},
					delegate(int i){chosenIndex = i;});

				while (chosenIndex == -1)
					yield return 0;

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				goto case 2;

				case 1:
				Dialog.Say(megan, "That's all you have to say?");

				chosenIndex = -1;
				Dialog.OfferChoices(new string[]{"I think I understand.", "I don't really understand."},
					delegate(int i){chosenIndex = i;});

				while (chosenIndex == -1)
					yield return 0;

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				goto case 2;

				// The rest of the cutscene lives in this section and ends with yield break, so
				// control never leaves the switch by falling through.
				case 2:
				default:
				Dialog.Say(megan, "I've dreamed of this since I was a kid.\nMy dad and brothers served. I know I can, too.");

				// chosenIndex is reset to -1 before each new offer; otherwise the previous answer
				// would end the wait at once.
				chosenIndex = -1;
				Dialog.OfferChoices(new string[]{"Then you should do it.", "What about us?", "I don't think you should do it."},
					delegate(int i){chosenIndex = i;});

				while (chosenIndex == -1)
					yield return 0;

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				switch (chosenIndex)
				{
					case 0:
					Dialog.SayAndContinue(megan, "You know what this means for our relationship...\nI'll have to move away.");

					while (Dialog.IsWaitingForContinue)
						yield return 0;

					break;

					case 1:
					Dialog.SayAndContinue(megan, "I'm not sure we can make it work. I'll have to move away.");

					while (Dialog.IsWaitingForContinue)
						yield return 0;

					break;

					case 2:
					Dialog.SayAndContinue(megan, "Because of our relationship? I'll have to move away.");

					while (Dialog.IsWaitingForContinue)
						yield return 0;

					break;
				}

				Dialog.SayAndContinue(megan, "How can things work out between us?\nI love you, but I don't think I can rely on you when things get difficult.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(megan, "You enjoy life. You're fun. I like that about you.\nBut sometimes you're too... selfish.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.Say(megan, "Anyway, I'm just thinking about it. I haven't made up my mind yet.");

				chosenIndex = -1;
				Dialog.OfferChoices(new string[]{"I can be better.", "We are great together.", "The military is dangerous for women.", "We should break up."},
					delegate(int i){chosenIndex = i;});

				// Choice 3, the breakup line, needs at least 20 motivation and always one more
				// than the current value: motivation 25 gives 26, motivation 10 gives 20.
				Bravelix.SetChoiceMotivationRequirement(3, Math.Max(20, Bravelix.motivation + 1));

				while (chosenIndex == -1)
					yield return 0;

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				// The stored value can be 0 to 3; the switch below has no case 3, so that answer
				// goes straight to the shared line that follows.
				Bravelix.meganAnswer1 = chosenIndex;

				switch (chosenIndex)
				{
					case 0:
					Dialog.SayAndContinue(megan, "I think you can. But I don't know if you will.\nI think you want me to be the always attentive girlfriend.");

					while (Dialog.IsWaitingForContinue)
						yield return 0;

					break;

					case 1:
					Dialog.SayAndContinue(megan, "Are we? I think you want me to be the always attentive girlfriend.");

					while (Dialog.IsWaitingForContinue)
						yield return 0;

					break;

					case 2:
					Dialog.SayAndContinue(megan, "I'm not afraid. You treat me like I need protecting.");

					while (Dialog.IsWaitingForContinue)
						yield return 0;

					break;
				}

				Dialog.SayAndContinue(megan, "But I am not the girl you think I am.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(player, "That's... weird.\n\"I am not the girl you think I am.\"");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(player, "You just said a line from the video game I've been playing.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(megan, "Dude. Please just stop thinking about video games for a minute.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(player, "Sorry.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				Dialog.SayAndContinue(megan, "It's fine. I gotta go. We'll talk more later.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				megan.FadeOut(0.5f);
				Sound.PlaySequence(TheGaryverse.exitStepsSequence);

				while (!megan.IsFadingComplete)
					yield return 0;

				while (Script.Wait(0.5f))
					yield return 0;

				// Every path through the talk ends here, so this loss of 5 motivation applies
				// whatever was chosen.
				Bravelix.AddMotivation(-5, "from hearbreak.");

				while (Dialog.IsWaitingForContinue)
					yield return 0;

				// The player's contextual animation, custom draw plane and sitting flag are
				// cleared before the story advances and the scene is cleaned up.
				player.StopContextualAnimation();
				player.ClearCustomDrawPlane();
				player.isSitting = false;

				Bravelix.AdvanceStory(Bravelix.StoryProgress.MeganVisited1);
				Script.CleanupScene();
				// yield break ends the enumeration; nothing after the outer switch runs.
				yield break;
			}
		}
	}
}
