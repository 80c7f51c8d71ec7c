/*
 * Scripts conversations with two shop staff as iterator coroutines that yield ints, forwarding
 * every value yielded by the Script.SayWait and Script.SayChoose helpers. Each conversation that
 * plays sets up a scene, branches on Script.chooseIndex right after each choice, and calls
 * CleanupScene at the end. The static flags wayneConvo1Result, beenToldAboutSeeds and
 * hadMarcyIntroConvo2 record progress, so later talks take shorter paths. MarcyIntroConvo2 ends by
 * starting one of two seed conversations through Script.StartScript, and MarcyGiveSeed1Convo hands
 * out the Pansy seed only while the garden has no Pansy.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Clunky;

namespace TheGame
{
	public static partial class TheJumbomart
	{
		/// <summary>
		/// Plays Wayne's pitch in full the first time, and only a one-line offer once
		/// wayneConvo1Result has been set to 1 or 2.
		/// </summary>
		public static IEnumerable<int> WayneConvo1(Player bravelix, Dude wayne)
		{
			if (wayneConvo1Result != 0)
			{
				// The short path calls SetupScene with no actors, unlike the full path below.
				Script.SetupScene();

				foreach (int x in Script.SayWait(wayne, "I got a case of Mystery Eggs that I can sell for cheap,\nif you're interested."))
				{
					yield return x;
				}

				Script.CleanupScene();
				yield break;
			}

			Script.SetupScene(bravelix, wayne);

			foreach (int x in Script.SayChoose(wayne, "You seen the new Dragon Clash series?",
				new string[] { "Dragon Clash?", "Nope.", "Uh, yes." }))
			{
				yield return x;
			}

			// chooseIndex holds the option picked in the last SayChoose, so it is read before the
			// next choice can replace it. "Dragon Clash?" (0) and "Nope." (1) share the long
			// explanation, and "Uh, yes." (2) skips straight to the offer.
			switch (Script.chooseIndex)
			{
				case 0:
				case 1:
					foreach (int x in Script.SayWait(wayne, "You're not playing it?\nOh, it's sick."))
					{
						yield return x;
					}

					foreach (int x in Script.SayChoose(wayne, "It's a free phone game.\nYou just have to buy the figures.",
						new string[] { "Figures?", "I've heard enough." }))
					{
						yield return x;
					}

					if (Script.chooseIndex == 0)
					{
						foreach (int x in Script.SayWait(wayne, "The figures come in these Mystery Eggs.\nEach egg contains a random dragon figure."))
						{
							yield return x;
						}

						foreach (int x in Script.SayWait(wayne, "You scan the figure to get a dragon in game."))
						{
							yield return x;
						}

						foreach (int x in Script.SayChoose(wayne, "I've been looking for the new ultra-rare,\nbut all I got so far was trash.",
							new string[] { "Trash?", "I've heard enough." }))
						{
							yield return x;
						}

						if (Script.chooseIndex == 0)
						{
							foreach (int x in Script.SayChoose(wayne, "Yeah, you mostly get these weak trash dragons.\nBut I don't mind because you can grind them to chum.",
								new string[] { "Chum?", "I've heard enough." }))
							{
								yield return x;
							}

							if (Script.chooseIndex == 0)
							{
								foreach (int x in Script.SayChoose(wayne, "You feed chum to dragons for a chance to mutate them into better dragons.\nBut sometimes they get diseased.",
									new string[] { "Diseased?", "I've heard enough." }))
								{
									yield return x;
								}

								if (Script.chooseIndex == 0)
								{
									foreach (int x in Script.SayChoose(wayne, "Yeah, I got a few diseased dragons,\nbut they can be healed with gems.",
										new string[] { "Gems?", "I've heard enough." }))
									{
										yield return x;
									}

									if (Script.chooseIndex == 0)
									{
										foreach (int x in Script.SayChoose(wayne, "You earn gems when your dragon wins a battle.\nI haven't won in a while because I don't have any elixirs.",
											new string[] { "Elixirs?", "I've heard enough." }))
										{
											yield return x;
										}

										if (Script.chooseIndex == 0)
										{
											foreach (int x in Script.SayChoose(wayne, "Yeah elixirs boost a dragon's power for a while.\nBut they cost real money.",
												new string[] { "So... how are the dragon battles?", "I've heard enough." }))
											{
												yield return x;
											}

											if (Script.chooseIndex == 0)
											{
												// This choice has only one option, so it just waits
												// for the player to acknowledge before the offer.
												foreach (int x in Script.SayChoose(wayne, "You just swipe and it happens.\nI did five while we were talking.",
													new string[] { "I've heard enough." }))
												{
													yield return x;
												}
											}
										}
									}
								}
							}
						}
					}

					foreach (int x in Script.SayWait(wayne, "If you start playing, I got a case of Mystery Eggs\nthat I can sell for cheap."))
					{
						yield return x;
					}

					// Results 1 and 2 record which branch ran. Since both are nonzero, any later
					// call takes the short path at the top.
					wayneConvo1Result = 1;
					break;

				case 2:
					foreach (int x in Script.SayWait(wayne, "I got a case of Mystery Eggs that I can sell for cheap,\nif you're interested."))
					{
						yield return x;
					}

					wayneConvo1Result = 2;
					break;
			}

			Script.CleanupScene();
		}

		public static IEnumerable<int> MarcyGiveSeed1Convo(Player bravelix, Dude marcy)
		{
			// Ends before SetupScene when the garden already has a Pansy, so no scene is set up or
			// cleaned up.
			if (TheGarden.HasFlower(GardenFlower.Species.Pansy))
			{
				yield break;
			}

			Script.SetupScene(bravelix, marcy);

			bool accepted = false;

			// On the first-time path, beenToldAboutSeeds is set as soon as "What?" is picked, even
			// if the player declines later. Later visits then go straight to the Sure/no prompt.
			if (!beenToldAboutSeeds)
			{
				foreach (int x in Script.SayChoose(marcy, "So... You wanna buy some of the good stuff?",
					new string[] { "What?", "Uh, no thanks." }))
				{
					yield return x;
				}

				if (Script.chooseIndex == 0)
				{
					beenToldAboutSeeds = true;

					foreach (int x in Script.SayChoose(marcy, "Seeds, man. I've got a stash of premo seeds for growing your own bud.\nThat's the best way to do it. All natural.",
						new string[] { "You're really doing this at work?", "Uh, no thanks." }))
					{
						yield return x;
					}

					if (Script.chooseIndex == 0)
					{
						foreach (int x in Script.SayChoose(marcy, "It's fine. Nobody cares. You buying or what?",
							new string[] { "Sure.", "Uh, no thanks." }))
						{
							yield return x;
						}

						// accepted is true only for "Sure." at the final prompt. Declining at any
						// earlier prompt leaves it false.
						accepted = (Script.chooseIndex == 0);
					}
				}
			}
			else
			{
				foreach (int x in Script.SayChoose(marcy, "So... You wanna buy some of the good stuff?",
					new string[] { "Sure.", "Uh, no thanks." }))
				{
					yield return x;
				}

				accepted = (Script.chooseIndex == 0);
			}

			if (accepted)
			{
				ShowFlowerState.GiveSeed(GardenFlower.Species.Pansy);
				// After GiveSeed this yields one frame, then keeps yielding while
				// ShowFlowerState.inst.IsOnStack. The dialogue resumes only once that state is off
				// the stack.
				yield return 0;

				while (ShowFlowerState.inst.IsOnStack)
				{
					yield return 0;
				}

				foreach (int x in Script.SayWait(bravelix, "Is this really what I think it is?"))
				{
					yield return x;
				}

				foreach (int x in Script.SayWait(marcy, "One hundred percent."))
				{
					yield return x;
				}
			}
			else
			{
				// Both the decline and the flag-only paths reach this line and end with the same
				// reply.
				foreach (int x in Script.SayWait(marcy, "Cool. Cool."))
				{
					yield return x;
				}
			}

			Script.CleanupScene();
		}

		public static IEnumerable<int> MarcyIntroConvo2(Player bravelix, Dude marcy)
		{
			Script.SetupScene(bravelix, marcy);

			// The first visit plays the Wanda exchange and sets hadMarcyIntroConvo2, and later
			// visits only trade greetings.
			if (!hadMarcyIntroConvo2)
			{
				foreach (int x in Script.SayWait(marcy, "Heard you been talking to Wanda a lot.\nWhat's going on?"))
				{
					yield return x;
				}

				foreach (int x in Script.SayWait(bravelix, "Nothing really."))
				{
					yield return x;
				}

				foreach (int x in Script.SayWait(marcy, "Be careful dude, I think she's a lizard."))
				{
					yield return x;
				}

				foreach (int x in Script.SayWait(bravelix, "Ha..."))
				{
					yield return x;
				}

				hadMarcyIntroConvo2 = true;
			}
			else
			{
				foreach (int x in Script.SayWait(marcy, "Hey, man."))
				{
					yield return x;
				}

				foreach (int x in Script.SayWait(bravelix, "Hey."))
				{
					yield return x;
				}
			}

			// The scene is cleaned up before the seed conversation is started, so the follow-up
			// begins from a closed scene and sets up its own.
			Script.CleanupScene();

			// This is the same Pansy check that MarcyGiveSeed1Convo makes, so it routes the player
			// to the second seed conversation once a Pansy is in the garden.
			if (!TheGarden.HasFlower(GardenFlower.Species.Pansy))
			{
				Script.StartScript(MarcyGiveSeed1Convo(bravelix, marcy));
			}
			else
			{
				Script.StartScript(MarcyGiveSeed2Convo(bravelix, marcy));
			}
		}
	}
}
