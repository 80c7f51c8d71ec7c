/*
 * Defines the template for a red, non-directional non-player character that has front and back
 * standing animations and no move set. It loads a flash sound only before the first fight with
 * this character has started.
 */
using System.IO;
using Clunky;

namespace TheGame
{
	public class OnijaTemplate : NonPlayerDudeTemplate
	{
		public static Locomotion.DirectionalAnim[] standAnimSet = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("onija","standFAnim"), Locomotion.AnimDirection.Front ),
			new Locomotion.DirectionalAnim( Path.Combine("onija","standBAnim"), Locomotion.AnimDirection.Back ),
		};

		public static SoundEffectContent flashSound = null;

		public OnijaTemplate() : base(
			"Onija",
			null,
			standAnimSet,
			null
		)
		{}

		public override void AcquireAssets()
		{
			base.AcquireAssets();

			// At or after StartedOnijaFight1 the sound is not acquired, although ReleaseAssets
			// still calls Release on it.
			if( Winkali.progress < Winkali.StoryProgress.StartedOnijaFight1 )
			{
				Acquire( ref flashSound, Path.Combine("fight","slam1") );
			}
		}

		public override void ReleaseAssets()
		{
			Release( ref flashSound );
			base.ReleaseAssets();
		}

		public override void SetupForSpawn( Dude dude )
		{
			base.SetupForSpawn(dude);

			dude.isAnimDirectional = false;
		    dude.color = Clunky.Color.Red;
		}
	}
}
