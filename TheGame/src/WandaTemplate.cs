#if !WINDOWS_PHONE
using System.Dynamic;
#endif
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class WandaTemplate : NonPlayerDudeTemplate
	{
		public WandaTemplate()
			: base("Wanda", sitAnimSet, null, null)
		{
			// nothing
		}
		
		public override bool ShouldSpawn
		{
			get
			{
				return SpawnTemplate.IsLoadingMap("cemetery") || Bravelix.progress < Bravelix.StoryProgress.HadSmallbulletitsInHisGut;
			}
		}
		
		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new WandaTemplate.Talk();
			dude.color = Color.Green;
		}
		
		public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[]
		{
			new DirectionalAnim( System.IO.Path.Combine("wanda","sitLAnim"), AnimDirection.Left, false, false ),
			new DirectionalAnim( System.IO.Path.Combine("wanda","sitLAnim"), AnimDirection.Right, true, false )
		};

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();

				if (Bravelix.progress == Bravelix.StoryProgress.MetOldBravelix)
				{
					Script.StartScript(TheJumbomart.WandaFireOldBravelix());
				}
				
				else if (Bravelix.progress == Bravelix.StoryProgress.GotFireOldBravelixMission)
				{
					Script.StartScript(TheJumbomart.WandaConvo_GotOldBravelixMission(player, dude));
				}
				else if (Bravelix.progress == Bravelix.StoryProgress.GotWayneTask)
				{
					Script.StartScript(TheJumbomart.WandaConvo_GotWayneMission(player, dude));
				}
				else if (Bravelix.progress == Bravelix.StoryProgress.GotDianeTask)
				{
					Script.StartScript(TheJumbomart.WandaConvo_GotDianeMission(player, dude));
				}
				else if (Bravelix.progress == Bravelix.StoryProgress.GotUnionTask)
				{
				    Script.StartScript(TheJumbomart.WandaConvo_GotUnionMission(player, dude));
				}

				else
				{
					Script.StartScript(TheJumbomart.WandaConvo_Default(player, dude));
				}
			}
		}
	}
}
