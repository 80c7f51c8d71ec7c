#if !WINDOWS_PHONE
using System.Dynamic;
#endif
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class WajoloTemplate : NonPlayerDudeTemplate
	{
		public WajoloTemplate()
			: base("Wajolo", sitAnimSet, null, null)
		{
			// nothing
		}
		
		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.myTalky = new WajoloTemplate.Talk();
			dude.color = Color.Yellow;
		}
		
		public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[]
		{
			new DirectionalAnim( System.IO.Path.Combine("aven","sitRAnim3"), AnimDirection.Left, true, false ),
			new DirectionalAnim( System.IO.Path.Combine("aven","sitRAnim3"), AnimDirection.Right, false, false )
		};

		public class Talk : Talky
		{
			public override void OnInteract(Player player)
			{
				dude.EndInteract();

				if (Winkali.progress < Winkali.StoryProgress.LearnedAboutElementium)
				{
					Script.StartScript(TheMarketLevel.AvenScene(player, dude));
				}
				else if (Winkali.progress < Winkali.StoryProgress.LearnedWaruJuicedElementiumUpstream)
				{
					Script.StartScript(TheMarketLevel.AvenMarketConvo2(player, dude));
				}
				else
				{
					Script.StartScript(TheMarketLevel.AvenMarketConvo3(player, dude));
				}
			}
		}
	}
}
