/*
 * Scripted cutscenes for the market level, each written as an iterator that yields 0 whenever it
 * must wait on a screen transition, a dialog line, a fade, a timer or a player choice. Every scene
 * opens with Script.SetupScene and calls Script.CleanupScene before it ends. The first scene hands
 * out the traitor quest and loads the house map. The second runs the Augur Egg puzzle and branches
 * on whether it was solved. The third stages the mutiny dialog and starts the fight.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
	public static partial class TheMarketLevel
	{
		/// <summary>
		/// Each dialog line is followed by a wait on Dialog.IsWaitingForContinue, so the next line
		/// or action starts only after the player continues.
		/// </summary>
		static IEnumerable<int> Ambush1Scene()
		{
			var player = Player.ThePlayer;
			var protagonist = AI.Get("Wy-Yueen");
			var antagonist = AI.Get("Agridge");
			var bushFolk = AI.Get("Ipo");
			var wink = AI.Get("Bow-Jooin");
			Script.SetupScene();

			// Ipo and Agridge are placed and set fully visible before SignalGo reveals the screen,
			// so they are already in position when the scene appears.
			bushFolk.TeleportToRefPoint(Map.GetRefPoint("Center", "IpoNearWyYueenPoint"));
			bushFolk.CutToFadeValue(1);
			antagonist.TeleportToRefPoint(Map.GetRefPoint("Center", "AgridgeNearWyYueenPoint"));
			antagonist.CutToFadeValue(1);

			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) yield return 0;
			Dialog.SayAndContinue(protagonist, "I am fading from this world. So be it.\nBut ask your friend Bow-Jooin about the warlord Onija!");


			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(protagonist, "He he he he he!");

			while (Dialog.IsWaitingForContinue) yield return 0;

			// The protagonist fades over half a second, then a further half-second pause follows
			// before the screen is covered.
			protagonist.FadeOut(.5f);
			while (!protagonist.IsFadingComplete) yield return 0;
			while (Script.Wait(.5f)) yield return 0;

			// The cast is moved to the Balcony only once the screen is fully obscured, so the
			// teleports happen out of view.
			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured) yield return 0;
			player.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			antagonist.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			bushFolk.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));

			Script.FrameScene(player, wink, true);

			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) yield return 0;
			Dialog.SayAndContinue(player, "That demon claimed you know about the warlord called Onija.");


			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "Onija... was once the highest Royal Guard in the King's court...\nBut as always happens, the King abandoned his people.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "As the city he knew crumbled, Onija became enraged.\nHe rallied an army to capture and burn the King's former subjects.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "Onija hoped that this atrocity would force the King to return.\nBut he underestimated the consequences.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "The King turned Onija and his army to stone.\nAnd so they remained as statues among the ruins of their city.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "That is, until I recently lifted the spell.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(player, "Do you know what you have done!?\nThe same Onija now terrorizes our Palace!");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "That is unfortunate, but it could not be helped.\nI needed the help of Onija's army.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(player, "Why!?");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.Say(wink, "I will not say at this time.");
			// -1 marks "no choice yet"; the callback overwrites it with the picked index (0, 1 or
			// 2), which ends the wait loop below.
			int chosenIndex = -1;
			Dialog.OfferChoices(new string[] { "You should have found another way.", "Eventually, you will tell me why.", "There is no excuse for what you have done." }, i => chosenIndex = i);
			while (chosenIndex == -1) yield return 0;

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "I will say more later.\nI have one more request...");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "There are murmurs among my crew that I am unfit to serve as Captain.\nSome whisper of mutiny.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "Mutiny! I cannot tolerate this.\nUse the Augur Egg to uncover the traitor. This is my last request.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayByNameAndContinue("Augur Egg", "Feed me the traitor's true name,\nand I will reveal them.", Color.Green );

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(player, "I admit, some guiding spirit has whispered the answers in my ear.\nBut at this moment I know nothing of your traitor.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "Do not play dumb with me!\nYou know the egg's secrets!");

			while (Dialog.IsWaitingForContinue) yield return 0;
			// The quest is recorded before the closing transition and map load, so the story state
			// is already set when the house map loads.
			Winkali.AdvanceStory(Winkali.StoryProgress.GotFindTraitorQuest);

			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured) yield return 0;
			// Cleanup runs while the screen is still obscured and before the new map is requested.
			Script.CleanupScene();
			PlayGameState.Instance.LoadMap("house");
		}

		/// <summary>
		/// teleportWink both moves the player to the Balcony Wink1 point and is passed on to
		/// Dialog.FrameScene. When it is false, the player stays wherever they already are.
		/// </summary>
		static IEnumerable<int> Ambush2Scene(bool teleportWink = false)
		{
			var player = Player.ThePlayer;
			var wink = AI.Get("Bow-Jooin");
			var aggridge = AI.Get("Agridge");
			var ipo = AI.Get("Ipo");
			var renja = AI.Get("Renja");
			var tooben = AI.Get("Tooben-tee");
			var shinshow = AI.Get("Shinshow");
			Script.SetupScene();
			if (teleportWink) player.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Wink1"));
			aggridge.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Agridge1"));
			ipo.TeleportToRefPoint(Map.GetRefPoint("Balcony", "Ipo1"));
			// Agridge and Ipo are shown at once with no fade, so they can be faded out later in
			// the solved branch.
			aggridge.CutToFadeValue(1);
			ipo.CutToFadeValue(1);

			var frameCast = new List<Thing>() { player, wink };
			Dialog.FrameScene(frameCast, teleportWink);

			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) yield return 0;
			Dialog.SayAndContinue(wink, "I have one more request...");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "There are murmurs among my crew that I am unfit to serve as Captain.\nSome whisper of mutiny.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(wink, "Mutiny! I cannot tolerate this.\nUse the Augur Egg to uncover the traitor. This is my last request.");

			while (Dialog.IsWaitingForContinue) yield return 0;
			// The egg puzzle is itself an iterator. Stepping it by hand and yielding once per step
			// keeps this scene paused until the puzzle finishes. The using block disposes the
			// enumerator even if this scene is stopped early.
			using (var enumerator = SolveEgg_Coroutine("MARCY", "Feed me the traitor's true name,\nand I will reveal them.", "Bow-Jooin", "Enough of this! Reveal the traitor!", wink.color).GetEnumerator())
				while (enumerator.MoveNext())
					yield return 0;

			// The progress check compares the enums as ints, so it depends on SolvedEggTraitor's
			// numeric value being ordered after the earlier stages. Both conditions must hold,
			// otherwise Bow-Jooin only scolds the player.
			if (TheMarketLevel.solvedEgg && (int)Bravelix.progress>=(int)Bravelix.StoryProgress.SolvedEggTraitor)
			{
				Dialog.SayAndContinue(wink, "Renja... she is respected. What promise she has...\nBut no! I will not tolerate a traitor!");

				while (Dialog.IsWaitingForContinue) yield return 0;
				Dialog.SayAndContinue(wink, "Bring Renja to the kneel before me.");

				while (Dialog.IsWaitingForContinue) yield return 0;

				// The three mutineers are moved to the Center map points where Ambush3Scene frames
				// them.
				renja.TeleportToRefPoint(Map.GetRefPoint("Center", "RenjaPoint1"));
				tooben.TeleportToRefPoint(Map.GetRefPoint("Center", "ToobenPoint1"));
				shinshow.TeleportToRefPoint(Map.GetRefPoint("Center", "ShinshowPoint1"));

				Winkali.AdvanceStory(Winkali.StoryProgress.GotDefeatTratorQuest);

				ipo.FadeOut(.5f);
				aggridge.FadeOut(.5f);
				while (!ipo.IsFadingComplete || !aggridge.IsFadingComplete) yield return 0;
			}
			else
			{
				Dialog.SayAndContinue(wink, "Do not play dumb with me!\nYou know the egg's secrets!");
				while (Dialog.IsWaitingForContinue) yield return 0;
			}

			// Cleanup runs on both branches. Unlike the first scene, no map is loaded here.
			Script.CleanupScene();
		}

		static IEnumerable<int> Ambush3Scene()
		{
			var player = Player.ThePlayer;
			var renja = AI.Get("Renja");
			var tooben = AI.Get("Tooben-tee");
			var shinshow = AI.Get("Shinshow");
			var aggridge = AI.Get("Agridge");
			var ipo = AI.Get("Ipo");
			Script.SetupScene();
			// For Ipo and Agridge, a fade-in is played only if they are not already near their
			// target point. For example, Ipo at (3, 4) with the point at (0, 0) gives a squared
			// length of 25. That is over .1, so Ipo drops to fade 0 and fades in over half a
			// second. Anyone within about 0.32 units keeps their current fade.
			var ipoTargetPoint = Map.GetRefPoint("Center", "IpoNearTraitorsPoint");
			if(ipoTargetPoint != null)
			{
				Vector3 ipoPosition = ipo.Position;
				Vector2 d = ipoPosition.GetXy() - ipoTargetPoint.position;
				if (d.LengthSquared() > .1f)
				{
					ipo.CutToFadeValue(0);
					ipo.FadeIn(.5f);
				}
			}
			// The teleport is called whether or not the point was found, because only the fade
			// logic above is guarded by the null check.
			ipo.TeleportToRefPoint(ipoTargetPoint);
			var aggridgeTargetPoint = Map.GetRefPoint("Center", "AgridgeNearTraitorsPoint");
			if(aggridgeTargetPoint != null)
			{
				var d = aggridge.Position.GetXy() - aggridgeTargetPoint.position;
				if (d.LengthSquared() > .1f)
				{
					aggridge.CutToFadeValue(0);
					aggridge.FadeIn(.5f);
				}
			}
			aggridge.TeleportToRefPoint(aggridgeTargetPoint);

			// Only the player and the three mutineers are framed, while Ipo and Agridge are placed
			// off-frame nearby.
			var frameCast = new List<Thing>() { player, renja, tooben, shinshow };
			Dialog.FrameScene(frameCast, false);

			Dialog.SayAndContinue(renja, "Fight with me, friends! Bow-Jooin is no leader!\nShe thinks we fear her, but it is she who fears us!");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(tooben, "I, too, am ready for battle!!!");

			while (Dialog.IsWaitingForContinue) yield return 0;
			Dialog.SayAndContinue(shinshow, "So be it!");

			while (Dialog.IsWaitingForContinue) yield return 0;

			// The fight music and fight start wait until the battle transition fully covers the
			// screen.
			ScreenTransition.DoBattleTransition();
			while (ScreenTransition.IsNotFullyObscured) yield return 0;
			// PlayNextMusic is called before cleanup and StartFight, so the next track is already
			// cued when the fight state begins.
			Sound.PlayNextMusic(true, 0);
			Script.CleanupScene();
			// The mutiny encounter is started with the Bow-Jooin, Agridge and Ipo party. Nothing
			// in this scene runs after this call.
			FightGameState.StartFight(FightGameState.mutinyFight, FightGameState.winkAgridgeIpoParty);
		}
	}
}
