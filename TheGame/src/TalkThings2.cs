/*
 * Defines spawn templates for non-player characters. Each passes a name and animation sets to the
 * base constructor, and SetupForSpawn attaches a Talk object and a colour. Each Talk.OnInteract
 * ends the interaction and then starts a script chosen by the current story progress. Two
 * templates override ShouldSpawn to depend on the map being loaded or on story progress.
 */
using System.Collections.Generic;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class WyYueenTemplate : NonPlayerDudeTemplate
	{
		public static DirectionalAnim[] standAnims = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[] { "Wiggloni", "Image", "characters", "wyyueen", "ready" }), AnimDirection.Front, false, false),
		};

		public override bool ShouldSpawn
		{
			get
			{
				// Spawns while the cemetery map loads, or anywhere before BossKilled.
				return SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.BossKilled;
			}
		}
		public WyYueenTemplate()
			: base("Wy-Yueen", null, standAnims, null)
		{
		}

		public override void SetupForSpawn(Clunky.Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = true;
			dude.toWigglyOrigin = new Vector3(-0.75f, -1.0f, 0.0f);
			dude.myTalky = new Talk();
			dude.color = Clunky.Color.Green;
		}
		
		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				// Every Talk here ends the interaction before starting its script.
				dude.EndInteract();

				// This is an exact match, so the confrontation starts only at this one progress
				// step. Every other step gets the first conversation.
				if (Winkali.progress == Winkali.StoryProgress.GotHelpWyYueenQuest)
				{
					Script.StartScript(TheMarketLevel.ConfrontPossessedScene());
				}
				else
				{
					Script.StartScript(TheMarketLevel.WyYueenConvo1(player, dude));
				}
			}
		}
	}

	public class TrinaTemplate : NonPlayerDudeTemplate
	{
		/// <summary>
		/// Both directions use the same animation file and differ only in the first flag. Trina
		/// sets it for Right, while Lloyd's set below sets it for Left.
		/// </summary>
		public static DirectionalAnim[] standAnimSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("trina", "standRAnim"), AnimDirection.Right, true, false),
			new DirectionalAnim(Path.Combine("trina", "standRAnim"), AnimDirection.Left, false, false) };
		public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("trina", "sitRAnim"), AnimDirection.Right, true, false),
			new DirectionalAnim(Path.Combine("trina", "sitRAnim"), AnimDirection.Left, false, false) };

		/// <summary>
		/// The sit set is passed before the stand set. Lloyd passes only a sit set, and the other
		/// two templates pass only a stand set.
		/// </summary>
		public TrinaTemplate()
			: base("Trina", sitAnimSet, standAnimSet, null)
		{
		}

		public override void SetupForSpawn(Clunky.Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Clunky.Color.Green;
		}
		
		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				
				// The checks run in ascending thresholds and the first one that holds wins. For
				// example, progress past ReturnedPhoneMessageString but before
				// ReturnedPotionMixerString gives TrinaConvo2, and anything from DefeatedVinroar
				// on gives TrinaConvo4.
				if (Bravelix.progress < Bravelix.StoryProgress.ReturnedPhoneMessageString)
				{
					Script.StartScript(TheJumbomart.TrinaConvo1(player, dude));
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.ReturnedPotionMixerString)
				{
					Script.StartScript(TheJumbomart.TrinaConvo2(player, dude));
				}
				else if (Bravelix.progress < Bravelix.StoryProgress.DefeatedVinroar)
				{
					Script.StartScript(TheJumbomart.TrinaSamplesConvo(player, dude));
				}
				else
				{
					Script.StartScript(TheJumbomart.TrinaConvo4(player, dude));
				}
			}
		}
	}

	public class TavrosTemplate : NonPlayerDudeTemplate
	{
		public static DirectionalAnim[] standAnims = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[] { "Wiggloni", "Image", "characters", "tavros", "ready" }), AnimDirection.Front, false, false),
		};

		public override bool ShouldSpawn
		{
			get
			{
				// Spawns while the cemetery map loads, or anywhere before DefeatedSlime.
				return SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.DefeatedSlime;
			}
		}

		public TavrosTemplate()
			: base("Tavros", null, standAnims, null)
		{
		}

		public override void SetupForSpawn(Clunky.Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.myTalky = new Talk();
			dude.isAnimDirectional = true;
			dude.toWigglyOrigin = new Vector3(-1.0f, -1.0f, 0f);
			dude.color = Clunky.Color.Blue;
		}

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				// The fight starts only at exactly MetSintravos. Other steps run TalkScript.
				if (Winkali.progress == Winkali.StoryProgress.MetSintravos)
				{
					Script.StartScript(TheNetherwater.BeginTavrosFightScript());
				}
				else
				{
					Script.StartScript(TalkScript(player));
				}
			}
			private IEnumerable<int> TalkScript(Player player)
			{
				yield break;
			}
		}
	}

	public class LloydTemplate : NonPlayerDudeTemplate
	{
		public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[] {
			new DirectionalAnim(Path.Combine("lloyd", "sitLAnim"), AnimDirection.Right, false, false),
			new DirectionalAnim(Path.Combine("lloyd", "sitLAnim"), AnimDirection.Left, true, false) };

		public LloydTemplate()
			: base("Lloyd", sitAnimSet, null, null)
		{
		}

		public override void SetupForSpawn(Clunky.Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new Talk();
			dude.color = Clunky.Color.Magenta;
		}

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				// The first banquet conversation plays before LloydWyBanquet, and the second from
				// that step on.
				if (Winkali.progress < Winkali.StoryProgress.LloydWyBanquet)
				{
					Script.StartScript(ThePalaceLevel.LloydBanquetConvo1(player, dude));
				}
				else
				{
					Script.StartScript(ThePalaceLevel.LloydBanquetConvo2(player, dude));
				}
			}
		}
	}
}
