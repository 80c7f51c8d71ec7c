/*
 * Defines the Labalaba non-player character: when it spawns, how it is drawn, and which
 * conversation script an interaction starts. More than one Labalaba can exist, and each one's
 * place in the list of matching dudes decides which of two conversations it uses at each story
 * stage.
 */
using System;
using System.IO;
using System.Linq;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class LabalabaTemplate : NonPlayerDudeTemplate
	{
		public override bool ShouldSpawn
		{
			// Present on the cemetery map, and elsewhere only until the story reaches
			// MetLabalaba1Forest.
			get
			{
				return SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.MetLabalaba1Forest;
			}
		}

		public LabalabaTemplate() : base("Labalaba", LabalabaTemplate.sitAnimSet, null, null)
		{
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new LabalabaTemplate.Talk();
			dude.color = Color.Red;
		}

		/// <summary>
		/// Both facings use the same animation, differing only in the first boolean flag.
		/// </summary>
		public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[]
			{
				"labalaba",
				"sitRAnim"
			}), AnimDirection.Left, true, false),
			new DirectionalAnim(Path.Combine(new string[]
			{
				"labalaba",
				"sitRAnim"
			}), AnimDirection.Right, false, false)
		};

		public class Talk : Talky
		{
			/// <summary>
			/// Ends the interaction before any script starts. The dude's index among non-player
			/// dudes sharing its template ID picks the speaker: index 0 gets the first
			/// conversation, index 1 the second, and any other index, including -1 when it is
			/// absent, gets none. Banquet talks run before MetLitzStrong, the first forest talks
			/// before Labalaba1Joined, and the second forest talks after that.
			/// </summary>
			public override void OnInteract(Player player)
			{
				this.dude.EndInteract();
				Dude[] labalabas = (from d in AI.nonPlayerDudes
				where d.templateID == this.dude.templateID
				select d).ToArray<Dude>();
				int index = Array.IndexOf<Dude>(labalabas, this.dude);
				if (Winkali.progress < Winkali.StoryProgress.MetLitzStrong)
				{
					if (index == 0)
					{
						Script.StartScript(ThePalaceLevel.LabalabaBanquetConvo1(player, this.dude));
						return;
					}

					if (index != 1)
					{
						return;
					}

					Script.StartScript(ThePalaceLevel.LabalabaBanquetConvo2(player, this.dude));
					return;
				}
				else if (Winkali.progress < Winkali.StoryProgress.Labalaba1Joined)
				{
					if (index == 0)
					{
						Script.StartScript(ThePalaceLevel.Labalaba1ForestConvo1(player, this.dude));
						return;
					}

					if (index != 1)
					{
						return;
					}

					Script.StartScript(ThePalaceLevel.Labalaba2ForestConvo1(player, this.dude));
					return;
				}
				else
				{
					if (index == 0)
					{
						Script.StartScript(ThePalaceLevel.Labalaba1ForestConvo2(player, this.dude));
						return;
					}

					if (index != 1)
					{
						return;
					}

					Script.StartScript(ThePalaceLevel.Labalaba2ForestConvo2(player, this.dude));
					return;
				}
			}
		}
	}
}
