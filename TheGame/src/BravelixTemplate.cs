/*
 * Describes the player character Bravelix for the spawn system through static animation and sound
 * fields that every instance shares. The constructor adds footstep sounds to the walk set and
 * registers the stand, walk and sit sets as requirements. AcquireAssets then loads one-off sounds
 * and animations only when the map being loaded and Bravelix's current story progress call for
 * them, and ReleaseAssets releases them. SetupForSpawn puts the directional sets onto a spawned
 * player's locomotor. Static helpers turn Bravelix and Winkali story progress into hint strings,
 * and one sends the player to the house map at a set spawn point.
 */
using System.Collections.Generic;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
/// <summary>
/// Singleton class. Defines assets and other characteristics of Bravelix, the player character.
/// </summary>
public class BravelixTemplate : SinglePlayerTemplate
{
	/// <summary>
	/// One stand animation per direction, all loaded from the "bravelix" folder.
	/// </summary>
	public static DirectionalAnim[] standAnims = new DirectionalAnim[]{
		new DirectionalAnim(Path.Combine("bravelix", "standRAnim"), AnimDirection.Right),
			new DirectionalAnim(Path.Combine("bravelix", "standFAnim"), AnimDirection.Front), 
			new DirectionalAnim(Path.Combine("bravelix", "standLAnim"), AnimDirection.Left), 
			new DirectionalAnim(Path.Combine("bravelix", "standBAnim"), AnimDirection.Back)};

	/// <summary>
	/// Entries are Front, Back, Right, Left. The constructor sets footstep keyframes by index, so
	/// reordering this array moves the sounds onto the wrong animations.
	/// </summary>
	public static DirectionalAnim[] walkAnims = new DirectionalAnim[]{
		new DirectionalAnim(Path.Combine("Velbedor", "Image", "characters", "bravelix", "walkF"),
							AnimDirection.Front), 
			new DirectionalAnim(Path.Combine("Velbedor", "Image", "characters", "bravelix", "walkB"),
							AnimDirection.Back), 
			new DirectionalAnim(Path.Combine("Velbedor", "Image", "characters", "bravelix", "walkR"),
							AnimDirection.Right), 
			new DirectionalAnim(Path.Combine("Velbedor", "Image", "characters", "bravelix", "walkR"),
							AnimDirection.Left, true)};

	/// <summary>
	/// There is no Back sit animation; only Front, Right and Left (Left reuses sitRAnim) are
	/// given.
	/// </summary>
	public static DirectionalAnim[] sitAnims = new DirectionalAnim[]{
		new DirectionalAnim(Path.Combine("bravelix", "sitFAnim"), AnimDirection.Front), 
			new DirectionalAnim(Path.Combine("bravelix", "sitRAnim"), AnimDirection.Right), 
			new DirectionalAnim(Path.Combine("bravelix", "sitRAnim"), AnimDirection.Left, true)};

	/// <summary>
	/// The constructor does not register these single animations. AcquireAssets acquires each one
	/// only for the map and story window that uses it, and ReleaseAssets releases each of them.
	/// </summary>
	public static DirectionalAnim answerPhoneL = new DirectionalAnim(Path.Combine("bravelix", "phoneLAnim"), AnimDirection.Left);

	public static DirectionalAnim sleepAnim = new DirectionalAnim(Path.Combine("bravelix", "sleepAnim"),
		AnimDirection.Front);

	public static DirectionalAnim youngStandBAnim = new DirectionalAnim(Path.Combine("bravelix", "youngStandBAnim"),
		AnimDirection.Back);

	public static DirectionalAnim hugMeganAnim = new DirectionalAnim(Path.Combine("bravelix", "hugMeganAnim"),
		AnimDirection.Front);

	/// <summary>
	/// Every sound field starts null. Apart from doorbellSound, each one is filled only by
	/// AcquireAssets for particular maps and progress, so outside those cases it can still be null
	/// when read.
	/// </summary>
	public static SoundEffectContent frontDoorSound = null;

	public static SoundEffectContent doorbellSound = null;

	public static SoundEffectContent cerealBowlSound = null;

	public static SoundEffectContent housePhoneRingSound = null;

	public static SoundEffectContent housePhonePickupSound = null;

	public static SoundEffectContent housePhoneHangupSound = null;

	public static SoundEffectContent surpriseSound = null;

	public static SoundEffectContent jumboEntranceSound = null;

	public static SoundEffectContent jumboBackdoorSound = null;

	public static SoundEffectContent munchSound = null;

	public static SoundEffectContent engineSound = null;

	public static SoundEffectContent gotItemSound = null;

	public static SoundEffectContent foundItemSound = null;

	/// <summary>
	/// Song name of the music that goes with the battle a house scene has just started.
	/// </summary>
	public static string backgroundMusic = null;

	/// <summary>
	/// The Engadget tutorial script queued for the next time the house scene sets one up.
	/// </summary>
	public static IEnumerable<int> engadgeTutorial = null;

	/// <summary>
	/// Isaac's Gariverse team as he first brings it: Engadget, Binary Bard and Arsonaut.
	/// </summary>
	public static HomeTeam BuildIsaacTeam()
	{
		// Builds a new team on each call, so no two callers share the member objects.
		return new HomeTeam(new Engadget(2), new BinaryBard(4), new Arsonaut(1));
	}

	/// <summary>
	/// Shared volume for all eight footstep keyframes that the constructor sets.
	/// </summary>
	public static readonly float footstepVolume = 0.75f;

	/// <summary>
	/// Because walkAnims is static, each construction replaces the keyframe arrays on the same
	/// shared animations rather than adding to them. The name passed to base is the key that
	/// LoadToHouseAtFrontDoor uses to look up this template.
	/// </summary>
	public BravelixTemplate() : base("Bravelix")
	{
		// Front walk has step sounds at keyframes 1 and 13. The back walk below uses keyframes 1
		// and 11.
		walkAnims[0].soundKeyframes = new AnimPlayer.SoundKeyframe[2];
		walkAnims[0].soundKeyframes[0] = new AnimPlayer.SoundKeyframe(1, "step3",
			footstepVolume);
		walkAnims[0].soundKeyframes[1] = new AnimPlayer.SoundKeyframe(13, "step3",
			footstepVolume);
		walkAnims[1].soundKeyframes = new AnimPlayer.SoundKeyframe[2];
		walkAnims[1].soundKeyframes[0] = new AnimPlayer.SoundKeyframe(1, "step3",
			footstepVolume);
		walkAnims[1].soundKeyframes[1] = new AnimPlayer.SoundKeyframe(11, "step3",
			footstepVolume);
		// Right and mirrored left both play walkR, so both put their steps at keyframes 6 and 18.
		walkAnims[2].soundKeyframes = new AnimPlayer.SoundKeyframe[2];
		walkAnims[2].soundKeyframes[0] = new AnimPlayer.SoundKeyframe(6, "step3",
			footstepVolume);
		walkAnims[2].soundKeyframes[1] = new AnimPlayer.SoundKeyframe(18, "step3",
			footstepVolume);
		walkAnims[3].soundKeyframes = new AnimPlayer.SoundKeyframe[2];
		walkAnims[3].soundKeyframes[0] = new AnimPlayer.SoundKeyframe(6, "step3",
			footstepVolume);
		walkAnims[3].soundKeyframes[1] = new AnimPlayer.SoundKeyframe(18, "step3",
			footstepVolume);

		// Only the stand, walk and sit sets are registered here. The single animations are loaded
		// conditionally in AcquireAssets.
		AddDirectionalAnimationAssetRequirements(standAnims);
		AddDirectionalAnimationAssetRequirements(walkAnims);
		AddDirectionalAnimationAssetRequirements(sitAnims);

		// Unlike the other sounds, the doorbell is acquired at construction, and only while the
		// static field is still null. ReleaseAssets does not release it.
		if(doorbellSound == null)
			doorbellSound = SoundEffectDepot.AcquireSound("doorbell1");
	}

	/// <summary>
	/// Runs the base acquisition first, then picks extra assets by map and story progress. Each
	/// range test is half-open, running from the first value up to but not including the second,
	/// and depends on the declared order of StoryProgress. For example, in the house at
	/// SecondDayStarted the cereal sound loads; at LearnedAboutMomsMoney it does not, and the phone
	/// sounds load instead.
	/// </summary>
	public override void AcquireAssets()
	{
		base.AcquireAssets();

		// The front door sound is needed on both the house and yard maps, so this test sits
		// outside the else-if chain below.
		if(SpawnTemplate.IsLoadingMap("house") || SpawnTemplate.IsLoadingMap("yard"))
		{
			Acquire(ref frontDoorSound, "frontDoor1");
		}

		if(SpawnTemplate.IsLoadingMap("house"))
		{
			if((Bravelix.progress >= Bravelix.StoryProgress.SecondDayStarted &&
				Bravelix.progress < Bravelix.StoryProgress.LearnedAboutMomsMoney) ||
				(Bravelix.progress >= Bravelix.StoryProgress.MetOldBravelix &&
				Bravelix.progress < Bravelix.StoryProgress.GotJobBack))
				{
					Acquire(ref cerealBowlSound, "potThump1");
				}

			if(Bravelix.progress >= Bravelix.StoryProgress.LearnedAboutMomsMoney &&
				Bravelix.progress < Bravelix.StoryProgress.MeganVisited1)
			{
				Acquire(ref housePhoneRingSound, "phoneRing1");
				Acquire(ref housePhonePickupSound, "phonePickup1");
				Acquire(ref housePhoneHangupSound, "phoneHangUp1");
				Acquire(ref surpriseSound, "surprise2");
			}
			
			// The first window here repeats the phone-sound window above. The other two windows
			// load the phone animation without those sounds.
			if((Bravelix.progress >= Bravelix.StoryProgress.LearnedAboutMomsMoney &&
				Bravelix.progress < Bravelix.StoryProgress.MeganVisited1) ||
				(Bravelix.progress >= Bravelix.StoryProgress.HeardGong &&
				Bravelix.progress < Bravelix.StoryProgress.ChosenMessage) ||
				(Bravelix.progress >= Bravelix.StoryProgress.MomWentMissing &&
				Bravelix.progress < Bravelix.StoryProgress.SpearLoadingTextOn))
			{
				Acquire(ref answerPhoneL);
			}

			// Outside the range, EighthNightOver is the only other value that needs the sleep
			// animation.
			if((Bravelix.progress >= Bravelix.StoryProgress.SecondNightOver &&
				Bravelix.progress < Bravelix.StoryProgress.FourthDayStarted) ||
				Bravelix.progress == Bravelix.StoryProgress.EighthNightOver)
				Acquire(ref sleepAnim);

			if((Bravelix.progress >= Bravelix.StoryProgress.CalledDaveDay4 &&
				Bravelix.progress < Bravelix.StoryProgress.AtJumbomart1) ||
				(Bravelix.progress >= Bravelix.StoryProgress.HadDaveMeganTalk &&
				Bravelix.progress < Bravelix.StoryProgress.DaveOutFrontDay8))
				Acquire(ref hugMeganAnim);
		}
		else if(SpawnTemplate.IsLoadingMap("jumbomart"))
		{
			// The jumbomart sounds load whenever that map loads, whatever the story progress.
			Acquire(ref jumboEntranceSound, "jumboDoors1");
			Acquire(ref jumboBackdoorSound, "jumboBackDoor1");
			Acquire(ref munchSound, "munch1");
			Acquire(ref gotItemSound, "gotItem1");
			Acquire(ref foundItemSound, "foundItem1");
		}
		else if(SpawnTemplate.IsLoadingMap("daveCar"))
		{
			// On the car map only two exact progress values load anything. Any other progress
			// leaves both of these sounds unacquired here.
			if(Bravelix.progress == Bravelix.StoryProgress.CalledDaveDay4)
			{
				Acquire(ref surpriseSound, "surprise2");
			}
			else if(Bravelix.progress == Bravelix.StoryProgress.BegunDangerCart)
			{
				Acquire(ref engineSound, "engine1");
			}
		}
		else if (SpawnTemplate.IsLoadingMap("cemetery"))
		{
			Acquire(ref surpriseSound, "surprise2");
		}

		// This check comes after the map chain, so at BegunNap the young stand animation loads on
		// any map.
		if(Bravelix.progress == Bravelix.StoryProgress.BegunNap)
		{
			Acquire(ref youngStandBAnim);
		}
	}

	/// <summary>
	/// Releases every field that AcquireAssets can fill, then releases the base assets last. This
	/// is the reverse of acquisition, where the base goes first.
	/// </summary>
	public override void ReleaseAssets()
	{
		Release(ref youngStandBAnim);
		Release(ref sleepAnim);
		Release(ref answerPhoneL);
		Release(ref foundItemSound);
		Release(ref gotItemSound);
		Release(ref engineSound);
		Release(ref munchSound);
		Release(ref jumboBackdoorSound);
		Release(ref jumboEntranceSound);
		Release(ref hugMeganAnim);
		Release(ref surpriseSound);
		Release(ref housePhoneHangupSound);
		Release(ref housePhonePickupSound);
		Release(ref housePhoneRingSound);
		Release(ref cerealBowlSound);
		Release(ref frontDoorSound);

		base.ReleaseAssets();
	}

	public override void SetupForSpawn(Player player, SpawnPoint spawnPoint)
	{
		// The assignments below replace the locomotor's own animations with Bravelix's directional
		// sets.
		player.isAnimDirectional = false;

		//Override the locomotor anims, with directional anims.
		player.myWalky.sitAnims = sitAnims;
		player.myWalky.standAnims = standAnims;
		// The template's static arrays are assigned, not copied, so every spawned Bravelix shares
		// them along with the footstep keyframes the constructor put on walkAnims. The next line
		// scales the locomotor's current speed, so a move speed of 4 becomes 3; nothing here
		// resets the speed first.
		player.myWalky.moveAnims = walkAnims;

		//Slow him down, shader, for fun:
		player.myWalky.moveSpeed *= 0.75f;

		player.color = Color.Magenta;
	}

	/// <summary>
	/// Returns a hint for the real-world part of the story, or null. Away from the jumbomart,
	/// sleeping is checked before playing, so when both are allowed the combined line wins. The
	/// progress switch runs only at the jumbomart, or when Bravelix can do neither. For example,
	/// away from the jumbomart at FinishedDianeTask with play allowed, the Diane line below is
	/// returned; at the jumbomart at GotWayneTask, the switch gives the Wayne task line.
	/// </summary>
	public static string GetHint()
	{
		bool atJumbomart = Map.IsLoaded("jumbomart");

		if(!atJumbomart)
		{
			// The out values of CanGoToSleep and CanPlayGame are never read here; only their
			// return values choose the branch.
			if(Bravelix.CanGoToSleep(out bool tooEarly))
			{
				if(Bravelix.CanPlayGame(out string unimportant))
					return "I could go to sleep now, or I could keep playing Legend of the Spear";
				else
					return "I should probably go to sleep.";
			}
			else if(Bravelix.CanPlayGame(out string nothing))
			{
				// The very first hint needs both the earliest Bravelix progress and a Winkali
				// progress from before the first Onija fight ends.
				if(Bravelix.progress <= Bravelix.StoryProgress.FirstDayStarted &&
					Winkali.progress < Winkali.StoryProgress.FinishedOnijaFight1)
				{
					return "Finally, I can try that new game I installed on my PC.";
				}
				else if(Bravelix.progress < Bravelix.StoryProgress.BegunDangerCart)
				{
					// Any progress before BegunDangerCart stops here, so the equality tests after
					// this point only see progress at or past BegunDangerCart.
					return "I really want to keep playing Legend of the Spear.";
				}
				else if(Bravelix.progress == Bravelix.StoryProgress.FinishedWayneTask)
				{
					return "Wayne was stealing. I guess he deserved to be fired.";
				}
				else if(Bravelix.progress == Bravelix.StoryProgress.FinishedDianeTask)
				{
					return "Poor Diane. I feel like such a sleaze.";
				}
				else if(Bravelix.progress == Bravelix.StoryProgress.FinishedUnionTask)
				{
					return "Was it Dean, Marcy or Trina? I dunno. I wish I wasn't involved.";
				}
				else if(Bravelix.progress == Bravelix.StoryProgress.EighthDayStarted)
				{
					return "I want to play some Legend of the Spear... but Mom asked for help.";
				}
				else if(Bravelix.progress == Bravelix.StoryProgress.DumpedByMegan)
				{
					return "I'll keep playing so I can stop thinking about Megan.";
				}
				else if(Bravelix.progress == Bravelix.StoryProgress.FoundKingToy &&
					Winkali.progress < Winkali.StoryProgress.DefeatedOnija)
				{
					// FoundKingToy gets this line only until Onija is defeated in Winkali's story.
					// After that it falls through to the range tests below.
					return "I named my Taco King toy \"Ryan\", after my dad. Could that be the key?";
				}
				else if(Bravelix.progress < Bravelix.StoryProgress.SpearLoadingTextOn)
				{
					return "Something strange is going on with Legend of the Spear. I should see where it goes.";
				}
				else
				{
					// Reached for any progress at or past SpearLoadingTextOn that matched no case
					// above.
					return "I'm afraid to keep playing Legend of the Spear. But I can't stop now.";
				}
			}
		}

		// Reached at the jumbomart, or elsewhere when Bravelix can neither sleep nor play.
		switch(Bravelix.progress)
		{
			//Mom tasks.
			case Bravelix.StoryProgress.SecondDayStarted:
				return "I should see what Mom's up to.";
			case Bravelix.StoryProgress.ThirdDayStarted:
				return "I should check on Mom. She's old.";
			case Bravelix.StoryProgress.CalledDaveDay4:
				return "I have some time before Dave gets here. I'll check on Mom.";
			
			//Earning a raise tasks.
			case Bravelix.StoryProgress.MetOldBravelix:
				return "Gotta see Wanda. She's probably in her office.";
			case Bravelix.StoryProgress.GotFireOldBravelixMission:
				return "I'm supposed to fire Old Bravelix, the greeter.";
			// GotJobBack falls through and shares the FinishedWayneTask text.
			case Bravelix.StoryProgress.GotJobBack:
			// These cases break when Bravelix is not at the jumbomart, which ends in the null return.
			case Bravelix.StoryProgress.FinishedWayneTask:
				if(atJumbomart) return "I can leave now, I guess. Dave lives nearby, so he can pick me up.";
				break;
			case Bravelix.StoryProgress.FinishedDianeTask:
			case Bravelix.StoryProgress.FinishedUnionTask:
				if(atJumbomart) return "I can finally leave. God, I hate this job.";
				break;
			
			//Return to the cart.
			case Bravelix.StoryProgress.DaveOutFrontDay5:
			case Bravelix.StoryProgress.DaveOutFrontDay6:
			case Bravelix.StoryProgress.DaveOutFrontDay7:
			case Bravelix.StoryProgress.DaveOutFrontDay10:
				return "I should meet Dave out front.";

			case Bravelix.StoryProgress.HadDaveMeganTalk:
				return "Wanda said I should check in with her today. She's probably in her office.";
			case Bravelix.StoryProgress.GotWayneTask:
				return "I'm supposed to get Wayne fired somehow. He works in the back.";
			case Bravelix.StoryProgress.GotDianeTask:
				return "I'm supposed to convince pregnant Diane to go home. She's near the bathrooms.";
			case Bravelix.StoryProgress.GotUnionTask:
				return "I'm finding out who is starting a union. Maybe I'll overhear something in the breakroom.";
			
			//Wake-up tasks.
			case Bravelix.StoryProgress.NeedsNap:
				return "This hangover is killing me. I need a nap.";
			case Bravelix.StoryProgress.WokeFromNap:
				return "Dad and I buried our time capsule in the garden. Is it still there?";
			case Bravelix.StoryProgress.WandaFired:
				if(atJumbomart) return "They told me I can go home. I guess... I'll do that.";
				break;

			case Bravelix.StoryProgress.HeardGong:
				return "What the heck is that sound? It's like it's coming from all directions!";
			case Bravelix.StoryProgress.MomWentMissing:
				return "I need to find Mom!";
		}

		// Null means there is no hint. This happens for progress with no case, or for a
		// jumbomart-only case while Bravelix is elsewhere, so callers must handle null.
		return null;
	}

	/// <summary>
	/// Maps Winkali's progress to a hint line. Neighbouring stages often share one string, and a \n
	/// inside a string splits it across lines.
	/// </summary>
	public static string GetGameHint()
	{
		switch(Winkali.progress)
		{
			case Winkali.StoryProgress.Introduced:
			return "Maybe I'll talk to that Princess.";
			
			case Winkali.StoryProgress.FinishedOnijaFight1:
			case Winkali.StoryProgress.FellOutOfPalace:
			case Winkali.StoryProgress.MetAgridge:
			case Winkali.StoryProgress.FinishedMagicTutorial:
			case Winkali.StoryProgress.FinishedPostMagicTutorial:
			return "I dunno, I'll look around.";

			case Winkali.StoryProgress.MetIpo:
			return "Ipo needs help with those Glugs by the waterfall.";
			
			case Winkali.StoryProgress.GotElixir:
			return "I got the Glugs' weird elixir, so I can go through the waterfall.";
			
			case Winkali.StoryProgress.MetSintravos:
			return "Sintravos trapped Agridge until I slap the bullfrog. What a jerk!";
			
			case Winkali.StoryProgress.PassedSintravosTest:
			return "Sintravos will let me pass through Netherwater to wherever Onija came from.";
			
			case Winkali.StoryProgress.GotDefeatJangLaQuest:
			return "I need to fight Jang-La, the old turtle man I met before.";
			
			case Winkali.StoryProgress.GotJangLaRiddle:
			return "I need to solve Jang-La's riddle: When is a King fit to lead?";
			
			case Winkali.StoryProgress.GotFindTheifQuest:
			return "Bow-Jooin wanted something? I dunno.\nI still feel bad for Wayne. But he was stealing.";
			
			case Winkali.StoryProgress.GotFindPossessedQuest:
			return "Man. Poor Diane.";
			
			case Winkali.StoryProgress.GotHelpWyYueenQuest:
			return "I gotta go find Wy-Yueen. But why is her true name Diane?\nWhat's happening?";
			
			case Winkali.StoryProgress.GotFindTraitorQuest:
			return "Bow-Jooin wants to uncover the leader of a mutiny plot.\nThat's kinda like the unionizers at work. It could be Marcy, Dean, or Trina...";
			
			case Winkali.StoryProgress.GotDefeatTratorQuest:
			return "Now I have to find Renja. But Renja is really Marcy?\nI don't understand this at all.";
			
			case Winkali.StoryProgress.GotAugerEgg:
			return "I got the snake egg. I guess I can talk to Agridge to leave.";
			
			case Winkali.StoryProgress.ChoseToReturn:
			case Winkali.StoryProgress.FinishedGlugFight2:
			case Winkali.StoryProgress.FinishedPostGlugFight2Scene:
			return "I'm headed back to where I started. To find the Princess,\nwho might know the King's \"True Name\".";
			
			case Winkali.StoryProgress.FinishedPrincessGuardFight1:
			case Winkali.StoryProgress.HeardPrincessSong:
			case Winkali.StoryProgress.HeardAgridgeCallToBravelix:
			return "The Princess doesn't know the King's \"True Name\".\nBut, neither do I.";
			
			case Winkali.StoryProgress.RevealedKing:
			return "The egg said the King is in Netherwater.\nBack through the waterfall, I guess.";
			
			case Winkali.StoryProgress.GotSpear:
			return "I got the King's Spear. Now I'm probably supposed to go kick some ass.";
			
			case Winkali.StoryProgress.SintravosBlockedReturn:
			return "Sintravos won't let me go back. He's a demigod or something.\nI guess I need to find help.";
			
			case Winkali.StoryProgress.DefeatedBowJooin:
			case Winkali.StoryProgress.FinishedPostDefeatBowJooinScene:
			return "I think I absorbed the Spear, and now I have super powers.\nVideo games are rad.";
			
			case Winkali.StoryProgress.DefeatedSintravos:
			case Winkali.StoryProgress.FinishedPostDefeatSintravosScene:
			case Winkali.StoryProgress.FoundDeadPrincess:
			case Winkali.StoryProgress.FinishedPrincessGuardFight2:
			return "I'm heading back to the palace to kick Onija's butt.";

			case Winkali.StoryProgress.IpoAndAgridgeDisappeared:
			case Winkali.StoryProgress.OpenedPalaceDoor:
			case Winkali.StoryProgress.DefeatedManyGuards:
			case Winkali.StoryProgress.HeardGong:
			return "Shit, I don't know.";
			
		}

		// Any progress without a case, DefeatedOnija among them, gets null.
		return null;
	}

	public static void LoadToHouseAtFrontDoor()
	{
		// The cast throws if the "Bravelix" template has another type. The null check covers only a
		// missing template.
		BravelixTemplate gryTemp = (BravelixTemplate)Map.spawnFactory.GetTemplate("Bravelix");
		// The spawn point is set before the map load starts. If the template is missing, the house
		// map still loads, but with no pending spawn point set here.
		if(gryTemp != null)
			gryTemp.pendingSpawnPoint = new RefPointName("house", null, "Stairs0To1Exit");

		PlayGameState.Instance.LoadMap("house");
	}
}

}//End of namespace TheGame
