/*
 * Three conversation coroutines that yield ints, with each yield handing control back to whatever
 * steps the enumerator. The Dean conversation plays a long monologue once, guarded by
 * finishedDeanConvo3, and afterwards only its last line. Both sample conversations share
 * triedTrinasSamples, so tasting in either one makes both fall back to the short refusal. Every
 * branch brackets its lines between Script.SetupScene and Script.CleanupScene.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Clunky;

namespace TheGame
{
	public static partial class TheJumbomart
	{
		static public IEnumerable<int> DeanNeighborsConvo(Player bravelix, Dude dean)
		{
			if(!finishedDeanConvo3)
			{
				Script.SetupScene(bravelix,dean);

				#region Monologue
				foreach(int n in Script.SayWait(dean,
@"Jeremy, my neighbors are trying to kill me."))
				yield return n;

				foreach(int n in Script.SayWait(bravelix, "They are?"))
				yield return n;

				foreach(int n in Script.SayWait(dean,
@"Every night they play their God. Damn. Music."))
				yield return n;

				foreach(int n in Script.SayWait(dean,
@"And it gets louder! And louder!"))
				yield return n;

				foreach(int n in Script.SayWait(dean,
@"And LOUDER!"))
				yield return n;

				foreach(int n in Script.SayWait(dean,
@"Until the drums are vibrating my skull!
Liquifying my brains!"))
				yield return n;

				foreach(int n in Script.SayChoose(dean,
@"And I'm coughing up blood and snot and
CHUNKS OF MY OWN BRAIN!",
"Oh.",
"Huh.",
"That sucks."))
				yield return n;

				foreach(int n in Script.SayWait(dean,
@"I need a vacation."))
				yield return n;

				#endregion
				Script.CleanupScene();

				// Set only after the whole monologue has run, so an enumeration abandoned partway
				// leaves the flag false and the full talk plays again.
				finishedDeanConvo3 = true;
			}
			else
			{
				// Unlike the first branch, this is called with no speakers.
				Script.SetupScene();

				#region Monologue
				foreach(int n in Script.SayWait(dean,
@"I need a vacation."))
				yield return n;

				#endregion
				Script.CleanupScene();
			}
		}

		static public IEnumerable<int> TrinaSampleConvo(Player bravelix, Dude trina)
		{
			if(triedTrinasSamples)
			{
				Script.SetupScene();

				#region Monologue
				foreach(int n in Script.SayWait(trina,
@"Sorry, only one per person."))
				yield return n;

				foreach(int n in Script.SayWait(trina,
@"Except me. I'm an exception."))
				yield return n;

				#endregion

				Script.CleanupScene();
				// Ends the iterator so that the offer below never runs once a sample has been
				// tried.
				yield break;
			}

			{
			Script.SetupScene(bravelix,trina);

			#region Monologue
			foreach(int n in Script.SayChoose(trina,
@"Oh, Bravelix! Wanna try some free samples?",
"Toffee Crumble Bites","Caramel Butter Biscuits"))
			yield return n;

			ScreenTransition.DoStandardScriptTransition();

			// Yields one step at a time until the screen is fully covered, so the munch sound
			// plays behind the transition.
			while(ScreenTransition.IsNotFullyObscured)
				yield return 0;
			Sound.Play(BravelixTemplate.munchSound,1,0,0);

			while(Script.Wait(.5f))
				yield return 0;

			// Lets the transition finish revealing the screen, and the loop below waits for that
			// before the reaction lines.
			ScreenTransition.SignalGo();

			while(ScreenTransition.IsInTransition)
				yield return 0;

			// Reads Script.chooseIndex only after the transition waits, while BobConvo copies it
			// before them. Any index other than 0 or 1 skips both reactions and leaves the flag
			// unset, but the closing lines still play.
			if(Script.chooseIndex == 0)
			{
				foreach(int n in Script.SayWait(bravelix,
"Wow, that's a lot of sugar."))
				yield return n;

				foreach(int n in Script.SayWait(bravelix,
@"They're kind of good though."))
				yield return n;

				Bravelix.AddMotivation(1,"from Toffee Crumble Bites.");
				triedTrinasSamples = true;
				// Holds until the dialog stops waiting for the player to continue before moving
				// on.
				while(Dialog.IsWaitingForContinue)
					yield return 0;
			}
			else if(Script.chooseIndex == 1)
			{
				foreach(int n in Script.SayWait(bravelix,
@"The texture is a little groaty."))
				yield return n;

				Bravelix.AddMotivation(-1,"from Caramel Butter Biscuits.");
				triedTrinasSamples = true;
				while(Dialog.IsWaitingForContinue)
					yield return 0;
			}
			foreach(int n in Script.SayWait(trina,
@"Yeah, they make me want to go to a dentist."))
			yield return n;

			foreach(int n in Script.SayWait(trina,
@"I snuck a few myself. Don't tell Wanda!"))
			yield return n;

			#endregion
			Script.CleanupScene();
			}
		}

		static public IEnumerable<int> BobConvo(Player bravelix, Dude trina)
		{
			if(triedTrinasSamples)
			{
				Script.SetupScene();

				#region Monologue
				foreach(int n in Script.SayWait(trina,
@"Sorry, only one per person."))
				yield return n;

				#endregion

				Script.CleanupScene();
				yield break;
			}

			{
			Script.SetupScene(bravelix,trina);

			string[] samples = new string[]{"Fried Sugar Bombs","Choco Nummies"};

			#region Monologue
			foreach(int n in Script.SayChoose(trina,
@"Bravelix! Come try a free sample!
Nobody else is taking them.",
samples))
			yield return n;

			// Copied into a local before the transition and sound waits, and reused below as the
			// index into samples.
			int chooseIndex = Script.chooseIndex;

			ScreenTransition.DoStandardScriptTransition();

			while(ScreenTransition.IsNotFullyObscured)
				yield return 0;
			Sound.Play(BravelixTemplate.munchSound,1,0,0);

			while(Script.Wait(.5f))
				yield return 0;

			ScreenTransition.SignalGo();

			while(ScreenTransition.IsInTransition)
				yield return 0;

			// Both options give the same reaction. Any other index skips straight to cleanup
			// without setting the flag.
			if(chooseIndex == 0 || chooseIndex == 1)
			{
				foreach(int n in Script.SayWait(bravelix,
"My tongue went numb there for a second."))
				yield return n;

				foreach(int n in Script.SayWait(bravelix,
@"But it's actually not bad!"))
				yield return n;

				Bravelix.AddMotivation(1,"from "+samples[chooseIndex]+".");
				triedTrinasSamples = true;
				while(Dialog.IsWaitingForContinue)
					yield return 0;

				foreach(int n in Script.SayWait(bravelix,
@"Oh, the after-taste is... strong."))
				yield return n;

				// Added to the earlier +1, this leaves a net change of -1 for either sample.
				Bravelix.AddMotivation(-2,"from "+samples[chooseIndex]+".");
				while(Dialog.IsWaitingForContinue)
					yield return 0;
				foreach(int n in Script.SayWait(trina,
@"Ooh, that's not a good reaction face.
Sorry bud."))
				yield return n;
			}

			#endregion
			Script.CleanupScene();
			}
		}
	}
}
