#if !WINDOWS_PHONE
using System.Dynamic;
#endif
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class TekoloTemplate : NonPlayerDudeTemplate
	{
		public TekoloTemplate()
			: base("Tekolo", sitAnimSet, null, null)
		{
			// nothing
		}
		
		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new TekoloTemplate.Talk();
			dude.color = Color.Yellow;
		}
		
		public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[]
		{
			new DirectionalAnim( System.IO.Path.Combine("aven","sitRAnim2"), AnimDirection.Left, true, false ),
			new DirectionalAnim( System.IO.Path.Combine("aven","sitRAnim2"), AnimDirection.Right, false, false )
		};

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();

				if (Winkali.progress < Winkali.StoryProgress.WonMerInThePalaceOffice)
				{
					Script.StartScript(ThePalaceLevel.AvenBanquetConvo2(player, dude));
				}
			}
		}
	}
}
