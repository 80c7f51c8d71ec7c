/*
 * Player template for the main character. Its constructor attaches footstep sound keyframes to the
 * jog and stop sets and registers the stand, jog and stop sets as base requirements. AcquireAssets
 * loads palace animations every time, plus one group of extra animations and sounds chosen by
 * story progress. SetupForSpawn wires the sets into the walker, and uses sit animations only when
 * they have an anim loaded. Spawn restores the stored state when spawning again on the same map
 * file. Otherwise it records the new map and clears that state.
 */
using Microsoft.Xna.Framework.Input;
using Clunky;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace TheGame
{
	public class WinkaliTemplate : SinglePlayerTemplate
	{
		/// <summary>
		/// Entries are in the order Left, Front, Right, Back. The constructor indexes jogAnims and
		/// stopAnims by this order. Left and Right share the standL file, and only Left passes
		/// true.
		/// </summary>
		public static Locomotion.DirectionalAnim[] standAnims = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("winkali","standLAnim"), Locomotion.AnimDirection.Left, true ),
			new Locomotion.DirectionalAnim( Path.Combine("winkali","standFAnim"), Locomotion.AnimDirection.Front ),
			new Locomotion.DirectionalAnim( Path.Combine("winkali","standLAnim"), Locomotion.AnimDirection.Right ),
			new Locomotion.DirectionalAnim( Path.Combine("winkali","standBAnim"), Locomotion.AnimDirection.Back ),
		};

		public static Locomotion.DirectionalAnim[] jogAnims = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","jogL"), Locomotion.AnimDirection.Left, true ),
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","jogF"), Locomotion.AnimDirection.Front ),
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","jogL"), Locomotion.AnimDirection.Right ),
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","jogB"), Locomotion.AnimDirection.Back ),
		};

		public static Locomotion.DirectionalAnim[] stopAnims = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","stopL"), Locomotion.AnimDirection.Left, true ),
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","stopF"), Locomotion.AnimDirection.Front ),
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","stopL"), Locomotion.AnimDirection.Right ),
			new Locomotion.DirectionalAnim( Path.Combine("Wiggloni","Image","characters","winkali","stopB"), Locomotion.AnimDirection.Back ),
		};

		public static Locomotion.DirectionalAnim[] sitAnims = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("winkali","sitRAnim"), Locomotion.AnimDirection.Right, true ),
			new Locomotion.DirectionalAnim( Path.Combine("winkali","sitRAnim"), Locomotion.AnimDirection.Left ),
		};

		public static Locomotion.DirectionalAnim dropFAnim = new Locomotion.DirectionalAnim(
			Path.Combine("winkali","dropFAnim"),
			Locomotion.AnimDirection.Front
		);

		public static Locomotion.DirectionalAnim landFAnim = new Locomotion.DirectionalAnim(
			Path.Combine("winkali","landFAnim"),
			Locomotion.AnimDirection.Front
		);

		public static Locomotion.DirectionalAnim crossAnim = new Locomotion.DirectionalAnim(
			Path.Combine("Wiggloni","Image","characters","Winkali","cross"),
			Locomotion.AnimDirection.Front
		);

		public static Locomotion.DirectionalAnim meditateAnim = new Locomotion.DirectionalAnim(
			Path.Combine("Wiggloni","Image","characters","Winkali","meditate"),
			Locomotion.AnimDirection.Front
		);

		public static Locomotion.DirectionalAnim ponderAnim = new Locomotion.DirectionalAnim(
			Path.Combine("Wiggloni","Image","characters","Winkali","ponder"),
			Locomotion.AnimDirection.Front
		);

		public static Locomotion.DirectionalAnim singAnim = new Locomotion.DirectionalAnim(
			Path.Combine("Wiggloni","Image","characters","Winkali","sing"),
			Locomotion.AnimDirection.Front
		);

		public static SoundEffectContent fallingSound = null;
		public static SoundEffectContent landingSound = null;
		public static SoundEffectContent poundingSound = null;
		public static SoundEffectContent doorSmashSound = null;

		/// <summary>
		/// One volume shared by every footstep keyframe below.
		/// </summary>
		public static readonly float footstepVolume = 0.75f;

		public override void AcquireAssets()
		{
			base.AcquireAssets();

			// The palace scenes play these at any stage, so they are loaded with the template.
			Acquire( ref meditateAnim );
			Acquire( ref ponderAnim );
			Acquire( ref singAnim );

			// The else-if chain loads at most one group per call. Progress values that fall
			// between the ranges, such as after FinishedOnijaFight1 but before FoundSunflower,
			// load no extras. Sit animations load only before FinishedOnijaFight1.
			if( Winkali.progress < Winkali.StoryProgress.FinishedOnijaFight1 )
			{
				AcquireDirectionalAnimSet( sitAnims );
			}

			else if( Winkali.progress == Winkali.StoryProgress.FinishedOnijaFight1 )
			{
				Acquire( ref dropFAnim );
				Acquire( ref landFAnim );
				Acquire( ref fallingSound, "wind1" );
				Acquire( ref landingSound, "land1" );
				Acquire( ref poundingSound, Path.Combine("fight","slam1") );
			}

			else if( Winkali.progress >= Winkali.StoryProgress.FoundSunflower && Winkali.progress < Winkali.StoryProgress.SpokeToMaladaMiami )
			{
				Acquire( ref poundingSound, Path.Combine("fight","slam1") );
			}

			else if( Winkali.progress >= Winkali.StoryProgress.SeenBlackBabySpell && Winkali.progress < Winkali.StoryProgress.Done )
			{
				Acquire( ref crossAnim );
				Acquire( ref poundingSound, Path.Combine("fight","slam1") );
				Acquire( ref doorSmashSound, "doorSmash1" );
			}
		}

		public override void ReleaseAssets()
		{
			// Everything is released in the reverse of acquire order, whichever branch actually
			// acquired it.
			Release( ref doorSmashSound );
			Release( ref poundingSound );
			Release( ref landingSound );
			Release( ref fallingSound );
			Release( ref crossAnim );
			Release( ref landFAnim );
			Release( ref dropFAnim );
			ReleaseDirectionalAnimSet( sitAnims );
			Release( ref singAnim );
			Release( ref ponderAnim );
			Release( ref meditateAnim );
			base.ReleaseAssets();
		}

		public WinkaliTemplate() :
			base( "Winkali" )
		{
			// The Left and Right jogs play "step3" at 5 and 11, and Front and Back at 4 and 10:
			// two steps per cycle for each direction.
			jogAnims[0].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 5, "step3", footstepVolume ),
				new AnimPlayer.SoundKeyframe( 11, "step3", footstepVolume )
			};

			jogAnims[1].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 4, "step3", footstepVolume ),
				new AnimPlayer.SoundKeyframe( 10, "step3", footstepVolume )
			};

			jogAnims[2].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 5, "step3", footstepVolume ),
				new AnimPlayer.SoundKeyframe( 11, "step3", footstepVolume )
			};

			jogAnims[3].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 4, "step3", footstepVolume ),
				new AnimPlayer.SoundKeyframe( 10, "step3", footstepVolume )
			};

			// Each stop animation plays a single "step3" at 0.
			stopAnims[0].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 0, "step3", footstepVolume )
			};

			stopAnims[1].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 0, "step3", footstepVolume )
			};

			stopAnims[2].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 0, "step3", footstepVolume )
			};

			stopAnims[3].soundKeyframes = new AnimPlayer.SoundKeyframe[]{
				new AnimPlayer.SoundKeyframe( 0, "step3", footstepVolume )
			};

			// Only these three sets are registered here; every other animation and sound is
			// acquired in AcquireAssets depending on progress.
			AddDirectionalAnimationAssetRequirements( standAnims );
			AddDirectionalAnimationAssetRequirements( jogAnims );
			AddDirectionalAnimationAssetRequirements( stopAnims );
		}

		public override void SetupForSpawn( Player player, SpawnPoint spawnPoint )
		{
			player.isAnimDirectional = false;
			// When the first sit entry has no anim, the walker gets no sit set at all.
			if( sitAnims[0].anim == null )
				player.myWalky.sitAnims = null;
			else
				player.myWalky.sitAnims = sitAnims;
			player.myWalky.standAnims = standAnims;
			player.myWalky.moveAnims = jogAnims;
			player.myWalky.stopAnims = stopAnims;
		    player.color = Clunky.Color.Magenta;
		}

		public override Thing Spawn( SpawnPoint spawnPoint )
		{
			// The cast requires the base Spawn to return a Player.
			var pc = (Player) base.Spawn( spawnPoint );

			// Stored state is restored only when spawning again on the same map file. A different
			// map is recorded and its stored state cleared.
			if( Winkali.currentMap == Map.theMap.fileLocation )
			{
				Winkali.RestoreState( pc );
			}
			else
			{
				Winkali.currentMap = Map.theMap.fileLocation;
				Winkali.ClearStoredState();
			}

			return pc;
		}
	}
}
