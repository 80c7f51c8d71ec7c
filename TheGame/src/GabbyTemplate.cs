using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
	public class GabbyTemplate : NonPlayerDudeTemplate
	{
		public override bool ShouldSpawn
		{
			get
			{
				// Until the breakfast where she drops Isaac off (IsaacIntro, from Introduced until it
				// sets MetIsaac), and between meeting Onija and the forest meeting, unless on the
				// cemetery map.
				return SpawnTemplate.IsLoadingMap("cemetery") || (Bravelix.progress >= Bravelix.StoryProgress.Introduced && Bravelix.progress < Bravelix.StoryProgress.MetIsaac) || (Bravelix.progress >= Bravelix.StoryProgress.MetOnija && Bravelix.progress < Bravelix.StoryProgress.MetLabalaba1Forest);
			}
		}

		public GabbyTemplate() : base("Gabby", null, GabbyTemplate.standSet, null)
		{
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			// Spawns fully faded out; something else must fade it in.
			dude.CutToFadeValue(0f);
			dude.color = Color.Cyan;
		}

		public static DirectionalAnim[] standSet = new DirectionalAnim[]
		{
			new DirectionalAnim(Path.Combine(new string[]
			{
				"gabby",
				"standBLAnim"
			}), AnimDirection.FrontLeft, false, false)
		};
	}
}
