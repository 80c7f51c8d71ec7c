/*
 * Defines the Agridge non-player character: which of its animations and sounds to load for the
 * current Winkali.progress stage, how a spawned dude is set up, and which talk plays when the
 * player interacts. All asset fields are static, so every Agridge dude shares them. AcquireAssets
 * must run before SetupForSpawn, because SetupForSpawn tests whether the sit animations were
 * loaded. Talk.OnInteract compares progress against ordered stage thresholds and starts at most
 * one coroutine through Script.StartScript. That coroutine is either one of Talk's own scene
 * methods or a scene from a level class.
 */
using System.Collections.Generic;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class AgridgeTemplate : NonPlayerDudeTemplate
	{
		/// <summary>
		/// Loads only the assets the current story stage needs; ReleaseAssets frees all of them
		/// unconditionally, whichever were acquired.
		/// </summary>
		public override void AcquireAssets()
		{
			// Base assets come first here and are released last in ReleaseAssets, so the two
			// methods nest.
			base.AcquireAssets();
			// The palace scenes use these at any stage, so they are loaded with the template.
			base.Acquire(ref wideanim);
			// The string names the sound to load into the ref field; these sound fields stay null
			// until this runs.
			base.Acquire(ref omSound, "om1");
			base.Acquire(ref joinPartySound, "joinParty1");
			// Stages compare as ordered values, so any progress before MetLitzStrong loads the sit
			// set; this is the same range in which OnInteract plays the banquet talk.
			if (Winkali.progress < Winkali.StoryProgress.MetLitzStrong)
			{
				base.AcquireDirectionalAnimSet(sitAnims);
			}

			// This is an equality test, not a range: the lily front-stand animation is loaded for
			// exactly one stage, FinishedPrincessGuardFight2.
			if (Winkali.progress == Winkali.StoryProgress.FinishedPrincessGuardFight2)
			{
				base.Acquire(ref momStandF);
			}

			if (Winkali.progress >= Winkali.StoryProgress.MetLitzStrong && Winkali.progress < Winkali.StoryProgress.MetLyre)
			{
				// The surprise sound is needed between MetLitzStrong and MetLyre.
				base.Acquire(ref surpriseSound, "surprise1");
			}
		}

		public override void ReleaseAssets()
		{
			// Each Release is called whether or not its Acquire ran for the stage that was current
			// at load time.
			base.Release(ref surpriseSound);
			base.Release(ref momStandF);
			base.ReleaseDirectionalAnimSet(sitAnims);
			base.Release(ref joinPartySound);
			base.Release(ref omSound);
			base.Release(ref wideanim);
			// Own assets are released before the base ones, the reverse of AcquireAssets.
			base.ReleaseAssets();
		}

		/// <summary>
		/// Only the stand set goes to the base constructor; the sit set is attached per dude in
		/// SetupForSpawn.
		/// </summary>
		public AgridgeTemplate() : base("Agridge", null, standAnims, null)
		{
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			// Sit anims are loaded only before MetLitzStrong, so they are assigned only when
			// AcquireAssets loaded them.
			if (sitAnims[0].anim != null)
			{
				dude.myWalky.sitAnims = sitAnims;
			}

			dude.isAnimDirectional = false;
			// Each spawned dude gets its own Talk instance, whose OnInteract reads that dude
			// through this.dude.
			dude.myTalky = new AgridgeTemplate.Talk();
			// Spawns fully faded out, like Gabby.
			dude.CutToFadeValue(0f);
			// The dude's color is set to cyan, the same color GabbyTemplate assigns.
			dude.color = Color.Cyan;
		}

		/// <summary>
		/// Left and Right both use standRAnim and differ only in the first boolean, which is true
		/// for Left.
		/// </summary>
		public static DirectionalAnim[] standAnims = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[]
			{
				"agridge",
				"standFAnim"
			}), AnimDirection.Front, false, false),
			new DirectionalAnim(Path.Combine(new string[]
			{
				"agridge",
				"standRAnim"
			}), AnimDirection.Left, true, false),
			new DirectionalAnim(Path.Combine(new string[]
			{
				"agridge",
				"standRAnim"
			}), AnimDirection.Right, false, false),
			new DirectionalAnim(Path.Combine(new string[]
			{
				"agridge",
				"standBAnim"
			}), AnimDirection.Back, false, false)
		};

		/// <summary>
		/// Both entries use sitLAnim, with the first boolean set on Right instead of Left.
		/// SetupForSpawn checks only index 0, the Left entry, to tell whether the set is loaded.
		/// </summary>
		public static DirectionalAnim[] sitAnims = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[]
			{
				"agridge",
				"sitLAnim"
			}), AnimDirection.Left, false, false),
			new DirectionalAnim(Path.Combine(new string[]
			{
				"agridge",
				"sitLAnim"
			}), AnimDirection.Right, true, false)
		};

		/// <summary>
		/// This animation uses the "lily" folder, not "agridge".
		/// </summary>
		public static DirectionalAnim momStandF = new DirectionalAnim(Path.Combine(new string[]
		{
			"lily",
			"standFAnim"
		}), AnimDirection.Front, false, false);

		/// <summary>
		/// Loaded only in the MetLitzStrong to MetLyre range, so outside that range it stays null.
		/// </summary>
		public static SoundEffectContent surpriseSound = null;

		public static DirectionalAnim wideanim = new DirectionalAnim(Path.Combine(new string[]
		{
			"agridge",
			"wideAnim"
		}), AnimDirection.Front, false, false);

		/// <summary>
		/// Loaded at every stage, together with wideanim and joinPartySound.
		/// </summary>
		public static SoundEffectContent omSound = null;

		public static SoundEffectContent joinPartySound = null;

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				// The interaction ends before any branch runs, so the stages that return silently
				// leave nothing open.
				this.dude.EndInteract();
				// Checks run in increasing story order; each branch covers progress up to the next
				// stage, so reordering them changes which talk plays.
				if (Winkali.progress < Winkali.StoryProgress.MetLitzStrong)
				{
					Script.StartScript(AgridgeTemplate.Talk.BanquetConvo(player, this.dude));
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.MetGiantsShrine)
				{
					// For example, progress at MetLitzStrong fails the first test and passes this
					// one, so ThePalaceLevel's meeting scene plays instead of a Talk coroutine.
					Script.StartScript(ThePalaceLevel.MeetAgridgeScene());
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.BlessedByGiantsShrine)
				{
					Script.StartScript(AgridgeTemplate.Talk.BeforeLyreConvo(player, this.dude));
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.MentionedLyreElixir)
				{
					Script.StartScript(AgridgeTemplate.Talk.AfterLyreConvo(player, this.dude));
					return;
				}

				// From MentionedLyreElixir until entering the forest rift, Agridge says nothing.
				if (Winkali.progress < Winkali.StoryProgress.EnteredTheForestRift)
				{
					// This silent window runs from MentionedLyreElixir up to EnteredTheForestRift.
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.EnteredTavrosRift)
				{
					// This branch covers progress from EnteredTheForestRift up to
					// EnteredTavrosRift.
					Script.StartScript(AgridgeTemplate.Talk.AfterTavrosConvo(player, this.dude));
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.MetDarkFaery)
				{
					Script.StartScript(AgridgeTemplate.Talk.PreJangLaConvo(player, this.dude));
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.MetUsurpingTwin)
				{
					Script.StartScript(AgridgeTemplate.Talk.PreZayConvo(player, this.dude));
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.InvestigatingYueen)
				{
					Script.StartScript(AgridgeTemplate.Talk.PreWyYueenConvo(player, this.dude));
					return;
				}

				if (Winkali.progress < Winkali.StoryProgress.MetIpo)
				{
					Script.StartScript(AgridgeTemplate.Talk.PreTraitorConvo(player, this.dude));
					return;
				}

				// Between MetIpo and MetDeepKing there is no dialogue; after that only the second
				// market map starts a scene.
				if (Winkali.progress < Winkali.StoryProgress.MetDeepKing)
				{
					// No talk plays in this range, even on the market2 map.
					return;
				}

				// Past MetDeepKing, any map other than market2 gets no response.
				if (Map.IsLoaded("market2"))
				{
					Script.StartScript(TheMarketLevel.ReturnToPalaceScene());
				}
			}

			/// <summary>
			/// Each talk is a coroutine for Script: every yield waits a frame until the line is
			/// dismissed, and CleanupScene must run at the end.
			/// </summary>
			public static IEnumerable<int> BanquetConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				// The loop variable is unused; the loop only passes each frame of SayWait up to
				// Script, so the scene stays on this line until SayWait finishes.
				foreach (int s in Script.SayWait(agridge, "I sense your fate is stranger than you know, Winkali.", null))
				{
					yield return 0;
				}

				// CleanupScene is the last step of every talk and undoes the earlier SetupScene.
				Script.CleanupScene();
				yield break;
			}

			public static IEnumerable<int> BeforeLyreConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "Ipo is capable and shrewd.\nWe would be wise to join her in her search.", null))
				{
					yield return 0;
				}

				Script.CleanupScene();
				yield break;
			}

			public static IEnumerable<int> AfterLyreConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "With the Glugs' elixir, we may enter Netherwater\nthrough this waterfall.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayChoose(agridge, "But beware, it is a realm of cold misery between life and death\nwhere pitiful spirits wander.", new string[] { "What about this Sintravos?", "I am ready." }))
				{
					yield return 0;
				}

				// Choice 0 asks about Sintravos and plays three extra lines; choice 1 goes
				// straight to cleanup.
				if (Script.chooseIndex == 0)
				{
					// These three lines play in order, each waiting until it is dismissed, before
					// the shared cleanup below.
					foreach (int s in Script.SayWait(agridge, "Lord Sintravos rules over Netherwater.\nSome say he is as old as our King.", null))
					{
						yield return 0;
					}

					foreach (int s in Script.SayWait(agridge, "But unlike our King, he is twisted and cruel.", null))
					{
						yield return 0;
					}

					foreach (int s in Script.SayWait(agridge, "If Onija and his men passed through Netherwater,\nas the Glugs say, then Sintravos will know why.", null))
					{
						yield return 0;
					}
				}

				Script.CleanupScene();
				yield break;
			}

			/// <summary>
			/// OnInteract plays this talk from EnteredTheForestRift until EnteredTavrosRift.
			/// </summary>
			public static IEnumerable<int> AfterTavrosConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "With the Glugs' elixir, we may enter Netherwater\nthrough this waterfall.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayWait(agridge, "Sintravos granted us passage through Netherwater to where\nOnija and his men came from.", null))
				{
					yield return 0;
				}

				Script.CleanupScene();
				yield break;
			}

			/// <summary>
			/// Played from EnteredTavrosRift until MetDarkFaery.
			/// </summary>
			public static IEnumerable<int> PreJangLaConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "The captain of this strange ship wants you to vanquish\nan elder of her crew to earn her trust.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayWait(agridge, "What a cold-blooded people.\nBe careful, Winkali.", null))
				{
					yield return 0;
				}

				Script.CleanupScene();
				yield break;
			}

			/// <summary>
			/// Played from MetDarkFaery until MetUsurpingTwin.
			/// </summary>
			public static IEnumerable<int> PreZayConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "Captain Bow-Jooin said there is a thief,\nand her Augur Egg knows who.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayWait(agridge, "The egg requested the \"true name\" of the thief\nWhat could that mean?", null))
				{
					yield return 0;
				}

				Script.CleanupScene();
				yield break;
			}

			/// <summary>
			/// Played from MetUsurpingTwin until InvestigatingYueen.
			/// </summary>
			public static IEnumerable<int> PreWyYueenConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "Bow-Jooin wants you to use the Augur Egg again to reveal\nwhich crew is possessed by an evil spirit.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayWait(agridge, "What could be the \"true name\" of someone who\nis the host of another spirit?", null))
				{
					yield return 0;
				}

				Script.CleanupScene();
				yield break;
			}

			/// <summary>
			/// Played from InvestigatingYueen until MetIpo; it is the last of Talk's own coroutines
			/// in the stage order.
			/// </summary>
			public static IEnumerable<int> PreTraitorConvo(Player wink, Dude agridge)
			{
				Script.SetupScene(wink, agridge);
				foreach (int s in Script.SayWait(agridge, "Bow-Jooin has one last request for us,\nthen we may use the Augur Egg to reveal the King.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayWait(agridge, "She wants us to use her Augur Egg to reveal\nthe leader of a mutiny plot.", null))
				{
					yield return 0;
				}

				foreach (int s in Script.SayWait(agridge, "Somehow, you must learn the \"true name\" of the traitor.", null))
				{
					yield return 0;
				}

				Script.CleanupScene();
				yield break;
			}
		}
	}
}
