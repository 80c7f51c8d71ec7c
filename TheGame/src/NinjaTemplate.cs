/*
 * A shared template for named ninja characters, each with one ready-stance animation and a green
 * tint. An interaction chooses a market conversation script by the dude's name, and Renja's choice
 * also depends on the story stage.
 */
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class NinjaTemplate : NonPlayerDudeTemplate
	{
		public NinjaTemplate(string name) : base(name, null, NinjaTemplate.standAnims, null)
		{
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = true;
			dude.toWigglyOrigin = new Vector3(-0.75f, -1f, 0f);
			dude.myTalky = new NinjaTemplate.Talk();
			dude.color = Color.Green;
		}

		public static DirectionalAnim[] standAnims = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[]
			{
				"Wiggloni",
				"Image",
				"characters",
				"ninja",
				"ready"
			}), AnimDirection.FrontRight, false, false)
		};

		public class Talk : Talky
		{
			/// <summary>
			/// Renja gets the first talk before MetDarkFaery, the second before MetUsurpingTwin,
			/// the third before MetOnija, and nothing after that. Tooben-tee and Shinshow each
			/// always get the same single conversation, and any other name starts no script.
			/// </summary>
			public override void OnInteract(Player player)
			{
				this.dude.EndInteract();
				string name = this.dude.name;
				if (name == "Renja")
				{
					if (Winkali.progress < Winkali.StoryProgress.MetDarkFaery)
					{
						Script.StartScript(TheMarketLevel.RenjaConvo1(player, this.dude));
						return;
					}

					if (Winkali.progress < Winkali.StoryProgress.MetUsurpingTwin)
					{
						Script.StartScript(TheMarketLevel.RenjaConvo2(player, this.dude));
						return;
					}

					if (Winkali.progress >= Winkali.StoryProgress.MetOnija)
					{
						return;
					}

					Script.StartScript(TheMarketLevel.RenjaConvo3(player, this.dude));
					return;
				}

				if (name == "Tooben-tee")
				{
					Script.StartScript(TheMarketLevel.ToobenConvo1(player, this.dude));
					return;
				}

				if (name == "Shinshow")
				{
					Script.StartScript(TheMarketLevel.ShinshowConvo1(player, this.dude));
				}
			}
		}
	}
}
