using System.Collections.Generic;
#if !WINDOWS_PHONE
using System.Dynamic;
#endif
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Clunky;

namespace TheGame
{
	public static partial class TheJumbomart
	{
		public static IEnumerable<int> TrinaSamplesConvo(Player bravelix, Dude trina)
		{
			if (triedTrinasSamples)
			{
				Script.SetupScene();
				foreach (int i in Script.SayWait(trina, "That's all I have for now.\nCome back tomorrow!"))
				{
					yield return 0;
				}
				Script.CleanupScene();
				yield break;
			}

			Script.SetupScene(bravelix, trina);
			string[] samples = new string[] { "Rhubarb Peanutbutter Crispies", "Sea-Salt Cream Puffs" };
			foreach (int i in Script.SayChoose(trina, "Fresh samples! Come and get 'em!", samples))
			{
				yield return 0;
			}
			int choice = Script.chooseIndex;

			ScreenTransition.DoStandardScriptTransition();
			while (ScreenTransition.IsNotFullyObscured)
			{
				yield return 0;
			}
			Sound.Play(BravelixTemplate.munchSound, 1.0f);
			while (Script.Wait(0.5f))
			{
				yield return 0;
			}
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition)
			{
				yield return 0;
			}

			switch (choice)
			{
				case 0:
				case 1:
					foreach (int i in Script.SayWait(bravelix, "Oh my god. That was... so bad."))
					{
						yield return 0;
					}
					foreach (int i in Script.SayWait(trina, "Aww, really?"))
					{
						yield return 0;
					}
					foreach (int i in Script.SayWait(bravelix, "Wow. I... hold on...\nCan I have another?"))
					{
						yield return 0;
					}
					foreach (int i in Script.SayWait(trina, "Yes!"))
					{
						yield return 0;
					}

					ScreenTransition.DoStandardScriptTransition();
					while (ScreenTransition.IsNotFullyObscured)
					{
						yield return 0;
					}
					Sound.Play(BravelixTemplate.munchSound, 1.0f);
					while (Script.Wait(0.5f))
					{
						yield return 0;
					}
					ScreenTransition.SignalGo();
					while (ScreenTransition.IsInTransition)
					{
						yield return 0;
					}

					foreach (int i in Script.SayWait(bravelix, "Actually, I think I'm starting to like it."))
					{
						yield return 0;
					}
					foreach (int i in Script.SayWait(bravelix, "In fact, I really like it."))
					{
						yield return 0;
					}

					Bravelix.AddMotivation(3, "from " + samples[choice] + ".");
					triedTrinasSamples = true;
					while (Dialog.IsWaitingForContinue)
					{
						yield return 0;
					}

					foreach (int i in Script.SayWait(trina, "That's fantastic! Actually... I came up with these myself.\nI'm SO glad you like them!"))
					{
						yield return 0;
					}
					break;
			}

			Script.CleanupScene();
		}
	}
}
