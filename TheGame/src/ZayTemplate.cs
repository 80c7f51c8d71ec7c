/*
 * Spawn template for a non-player character present on the cemetery map or until Winkali progress
 * reaches DefeatedZay; talking always starts TheMarketLevel.ZayConvo1.
 */
using Clunky;
using System.IO;

namespace TheGame
{
	public class ZayTemplate : NonPlayerDudeTemplate
	{
		public override bool ShouldSpawn
		{
			get
			{
				return IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.DefeatedZay;
			}
		}

		public ZayTemplate()
			: base("Zay", null, standAnims, null)
		{
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = true;
			// This moves the animation origin off the character's position by -0.75 on X and -1 on
			// Y.
			dude.toWigglyOrigin = new Vector3(-0.75f, -1f, 0f);
			dude.myTalky = new Talk();
			dude.color = Color.Green;
		}

		/// <summary>
		/// A single front-facing entry is the only standing animation passed to the base
		/// constructor.
		/// </summary>
		public static Locomotion.DirectionalAnim[] standAnims = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("Wiggloni", "Image", "characters", "zay", "ready"), Locomotion.AnimDirection.Front)
		};

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();
				Script.StartScript(TheMarketLevel.ZayConvo1(player, dude));
			}
		}
	}
}
