/*
 * Runs the Jumbomart location: Init registers trigger handlers, clickable map actions, character
 * spawn templates and an ambient sound, and the methods below are the scripts those hooks and
 * other code start. Each script is an iterator that yields 0 on every frame it has to wait,
 * whether for a screen transition, a dialog continue, a timer or a walk, so the caller can step it
 * until it ends. Most scenes follow the same order: Script.SetupScene, seat and frame the actors,
 * SignalGo and wait out the transition, play the lines, optionally call AdvanceStory, then
 * Script.CleanupScene. Control is shared through Bravelix.progress: trigger handlers check it to
 * choose between starting a scene and re-arming themselves, CanLeaveWork reads it to block the
 * exit, and the task scenes move it forward. A few static fields keep conversation state that
 * lasts across visits.
 */
namespace TheGame
{
	using System.Collections;
	using System.Collections.Generic;
	using Clunky;

	using Script = Clunky.Script;
	using System;

	public static partial class TheJumbomart
	{
		/// <summary>
		/// Position in the women's room response list below. It only grows and stops at the last
		/// entry, so repeated clicks step through the lines once and then repeat the final one.
		/// </summary>
		private static int womensRoomResponseIndex = 0;

		/// <summary>
		/// Read by TauntWayneWandaScene, where a value of 1 selects the threat line.
		/// </summary>
		public static int wayneConvo1Result = 0;
		private static bool hadMarycIntroConvo1 = false;
		private static bool beenToldAboutSeeds = false;
		private static bool hadMarcyIntroConvo2 = false;
		private static bool finishedMarcyConvo3 = false;
		private static bool finishedDeanConvo3 = false;
		public static bool triedTrinasSamples = false;

		/// <summary>
		/// Registers every hook this location uses. The string passed with each handler is the name
		/// the map uses to find that trigger or clickable, so each string has to match the map
		/// data.
		/// </summary>
		public static void Init()
		{
			// Trigger events
			Map.eventDictionary.AddEvent(
				new TriggerEvent(
					"JumboStart", Script.GetTriggerHandler(
						new Script.TriggerScript(StartScript))));
			// Like the others, this handler is wrapped by Script.GetTriggerHandler. The handlers
			// below re-arm their trigger by setting triggerEvent.isEnabled, so a trigger that is
			// not re-armed stays off after it has fired.
			Map.eventDictionary.AddEvent(
				new TriggerEvent(
					"EnterBreakroom", Script.GetTriggerHandler(
						new Script.TriggerScript(EnterBreakroomTriggerScript))));
			Map.eventDictionary.AddEvent(
				new TriggerEvent(
					"ApproachFlyer", Script.GetTriggerHandler(
						new Script.TriggerScript(ApproachFlyerTriggerScript))));
			Map.eventDictionary.AddEvent(
				new TriggerEvent(
					"EnterOffice", Script.GetTriggerHandler(
						new Script.TriggerScript(EnterOfficeTriggerScript))));
			Map.eventDictionary.AddEvent(
				new TriggerEvent(
					"BehindCounter", Script.GetTriggerHandler(
						new Script.TriggerScript(BehindCounterScript))));

			// Map item actions
			ClickableThing.Define(
				"Go Home", "JumboExit",
				new Script.TriggerScript(ExitTriggerScript));
			// The men's room is clickable but does nothing. It reuses the no-op script defined for
			// the house level.
			ClickableThing.Define(
				"Men's Room", "GoMensRoom",
				new Script.TriggerScript(TheHouseLevel.DoNothing));
			ClickableThing.Define(
				"Women's Room", "GoWomensRoom",
				new Script.TriggerScript(WomensRoomTriggerScript));
			// All four backroom doors, and both stockroom exits below, share JumboBackroomDoor, so
			// each of them plays the same sound and nothing else.
			ClickableThing.Define(
				"Stockroom", "GoStockRoomR",
				JumboBackroomDoor);
			ClickableThing.Define(
				"Stockroom", "GoStockRoomL",
				JumboBackroomDoor);
			ClickableThing.Define(
				"Wanda's Office", "GoOffice",
				JumboBackroomDoor);
			ClickableThing.Define(
				"Breakroom", "GoBreakroom",
				JumboBackroomDoor);

			ClickableThing.Define(
				"Leave", "ExitStockroomR",
				JumboBackroomDoor);
			ClickableThing.Define(
				"Leave", "ExitStockroomL",
				JumboBackroomDoor);

			// Spawn templates.
			Map.spawnFactory.AddTemplate(new OldBravelixTemplate());
			Map.spawnFactory.AddTemplate(new WayneTemplate());
			Map.spawnFactory.AddTemplate(new DianeTemplate());
			Map.spawnFactory.AddTemplate(new MarcyTemplate());
			Map.spawnFactory.AddTemplate(new TrinaTemplate());
			Map.spawnFactory.AddTemplate(new DeanTemplate());
			Map.spawnFactory.AddTemplate(new SeriousMan1Template());
			Map.spawnFactory.AddTemplate(new SeriousMan2Template());

			// The three cashier templates each get a talky object and no trailing number, unlike
			// the customer templates further down.
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Jeff", new int[] { 0, 1, 3 }, new Cashier1Talky()));

			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Jen", new int[] { 0, 1, 2 }, new Cashier2Talky()));

			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("John", new int[] { 0, 1, 4 }, new Cashier3Talky()));



			// In every customer template the trailing argument is one less than the day in its
			// name (Day4 passes 3, Day10 passes 9), and each day has five customers. The fifth
			// customer in each group gets a one-element array.
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer1Day4", new int[] { 0, 2 }, null, 3));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer2Day4", new int[] { 0, 3 }, null, 3));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer3Day4", new int[] { 0, 4 }, null, 3));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer4Day4", new int[] { 0, 5 }, null, 3));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer5Day4", new int[] { 0 }, null, 3));

			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer1Day5", new int[] { 0, 2 }, null, 4));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer2Day5", new int[] { 0, 3 }, null, 4));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer3Day5", new int[] { 0, 4 }, null, 4));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer4Day5", new int[] { 0, 5 }, null, 4));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer5Day5", new int[] { 0 }, null, 4));

			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer1Day6", new int[] { 0, 2 }, null, 5));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer2Day6", new int[] { 0, 3 }, null, 5));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer3Day6", new int[] { 0, 4 }, null, 5));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer4Day6", new int[] { 0, 5 }, null, 5));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer5Day6", new int[] { 0 }, null, 5));

			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer1Day7", new int[] { 0, 2 }, null, 6));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer2Day7", new int[] { 0, 3 }, null, 6));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer3Day7", new int[] { 0, 4 }, null, 6));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer4Day7", new int[] { 0, 5 }, null, 6));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer5Day7", new int[] { 0 }, null, 6));

			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer1Day10", new int[] { 0, 2 }, null, 9));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer2Day10", new int[] { 0, 3 }, null, 9));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer3Day10", new int[] { 0, 4 }, null, 9));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer4Day10", new int[] { 0, 5 }, null, 9));
			Map.spawnFactory.AddTemplate(
				new GenericDudeTemplate("Customer5Day10", new int[] { 0 }, null, 9));

			// Adds the store's looping background sound to the shared list that AmbientPlayer
			// plays from.
			AmbientPlayer.allSounds.Add(
				new AmbientSound("jumbomart", "ambientJumbo1", .7f));
		}

		/// <summary>
		/// Handles every backroom door click. It re-arms the trigger so the door can be clicked
		/// again, ends the player's interaction, plays the door sound and finishes at once without
		/// waiting a frame.
		/// </summary>
		public static IEnumerable<int> JumboBackroomDoor(TriggerRegion trigger, Object playerObject)
		{
			trigger.triggerEvent.isEnabled = true;
			Player.ThePlayer.EndInteract();

			Sound.Play(BravelixTemplate.jumboBackdoorSound, 1.0f, 0.0f, 0.0f);

			yield break;
		}

		/// <summary>
		/// Unlike most handlers in this file, this one does not re-arm its trigger, so it does not
		/// fire again unless something else re-enables it.
		/// </summary>
		public static IEnumerable<int> StartScript(
			TriggerRegion trigger, Object playerObject)
		{
			// The store's own start sets the props and who is present from the progress, then
			// starts the entry scene.
			Script.StartScript(TheJumbomartInitScript());
			yield break;
		}

		/// <summary>
		/// Returns false while the story is in the middle of a work task. Each range is half-open:
		/// AtJumbomart1 and the steps after it block leaving, and GotJobBack allows it again.
		/// </summary>
		public static Boolean CanLeaveWork()
		{
			// Blocked from AtJumbomart1 until GotJobBack, HadDaveMeganTalk until FinishedWayneTask,
			// FifthNightOver until FinishedDianeTask, SixthNightOver until FinishedUnionTask and
			// NinethNightOver until WandaFired. Any other step, including anything from WandaFired
			// on, lets the player go home.
			if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.AtJumbomart1
			 && (int)Bravelix.progress < (int)Bravelix.StoryProgress.GotJobBack)
			{
				// The tests compare the enum's integer values, so the ranges depend on the order
				// in which StoryProgress members are declared. Adding a member between two bounds
				// puts it inside that blocked range.
				return false;
			}

			// The upper bounds are excluded. At exactly GotJobBack the first test has already
			// failed, so leaving is allowed unless a later range also contains that step.
			if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.HadDaveMeganTalk
			 && (int)Bravelix.progress < (int)Bravelix.StoryProgress.FinishedWayneTask)
			{
				return false;
			}

			if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.FifthNightOver
			 && (int)Bravelix.progress < (int)Bravelix.StoryProgress.FinishedDianeTask)
			{
				return false;
			}

			if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.SixthNightOver
			 && (int)Bravelix.progress < (int)Bravelix.StoryProgress.FinishedUnionTask)
			{
				return false;
			}

			if ((int)Bravelix.progress >= (int)Bravelix.StoryProgress.NinethNightOver
			 && (int)Bravelix.progress < (int)Bravelix.StoryProgress.WandaFired)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs when the player clicks the store exit. It either refuses with a spoken line or
		/// hands over to the clock-out script, and in both cases it ends the player's interaction
		/// afterwards.
		/// </summary>
		public static IEnumerable<int> ExitTriggerScript(
			TriggerRegion trigger, Object playerObject)
		{
			Player bravelix = Player.ThePlayer;

			if (CanLeaveWork() == false)
			{
				// The refusal is a small scene of its own, with setup before the line and cleanup
				// after it, so player control is suspended while the line is shown.
				Script.SetupScene();

				// Relays each wait of SayWait outward, so this script resumes only after the line
				// has been dismissed.
				foreach (int result in Script.SayWait(
					bravelix, "I really shouldn't leave.", null)) { yield return 0; }

				Script.CleanupScene();
				// Only the refusal path re-arms the exit here, which lets the player try again
				// later. When the player is allowed to leave, the trigger is not re-enabled in
				// this method.
				trigger.triggerEvent.isEnabled = true;
			}
			else
			{
				// Steps through the clock-out script inside this one, so EndInteract below runs
				// only after clocking out has finished.
				foreach (int result in ClockoutTriggerScript(trigger, playerObject)) { yield return 0; }
			}

			bravelix.EndInteract();

			yield break;
		}

		/// <summary>
		/// Entering the breakroom starts the first union scene only while progress is exactly
		/// GotUnionTask. In that case the trigger is not re-armed, so the scene plays once per
		/// arming. At every other step the trigger is re-armed so it is checked again on the next
		/// entry.
		/// </summary>
		public static IEnumerable<int> EnterBreakroomTriggerScript(
			TriggerRegion trigger, Object playerObject)
		{
			if (Bravelix.progress == Bravelix.StoryProgress.GotUnionTask)
			{
				Script.StartScript(UnionBustingScene1());
			}
			else
			{
				trigger.triggerEvent.isEnabled = true;
			}

			yield break;
		}

		public static IEnumerable<int> EnterOfficeTriggerScript(
			TriggerRegion trigger, Object playerObject)
		{
			// The HQ interview plays only at DaveOutFrontDay10. At any other point the trigger is
			// re-armed so it fires on the next entry.
			if (Bravelix.progress == Bravelix.StoryProgress.DaveOutFrontDay10)
			{
				// The trigger stays disabled after the interview starts, which stops the interview
				// from being started twice.
				Script.StartScript(InterviewPart1());
			}
			else
			{
				trigger.triggerEvent.isEnabled = true;
			}

			yield break;
		}

		/// <summary>
		/// Works like the breakroom trigger, at the same GotUnionTask step. Here the scene started
		/// is UnionBustingScene.
		/// </summary>
		public static IEnumerable<int> ApproachFlyerTriggerScript(
			TriggerRegion trigger, Object playerObject)
		{
			if (Bravelix.progress == Bravelix.StoryProgress.GotUnionTask)
			{
				Script.StartScript(UnionBustingScene());
			}
			else
			{
				trigger.triggerEvent.isEnabled = true;
			}

			yield break;
		}

		/// <summary>
		/// Each click shows one line from the list in order. The clamp below keeps the position on
		/// the last line once the list runs out.
		/// </summary>
		public static IEnumerable<int> WomensRoomTriggerScript(
			TriggerRegion trigger, Object playerObject)
		{
			Player bravelix = Player.ThePlayer;

			Script.SetupScene();

			// The list is built again on every click. Only its length and order matter to the
			// index, so adding or removing lines changes when the last line starts to repeat.
			String[] womensRoomResponses = new String[] {
				"That's the Women's Room.",
				"I'm a man.",
				"I'm not going in the Women's Room.",
				"I feel like someone is telling me to go in the Women's Room.\nBut, no. I won't.",
				"I'm definitely not going in the Women's Room.",
				"The Women's Room is a room exclusively for women.",
				"I'm not a woman.",
				"I do not want to go in there.",
				"Going in there is a very bad idea.",
				"Men who enter Women's Rooms\nget in very, very big trouble.",
				"I need to get away from the Women's room before someone\nthinks that I might go or have gone into the Women's Room.",
				"It's like there is a voice in my head telling me to go in the Women's Room.",
				"Is someone trying to control me?",
				"Is someone telling me where to go and what to do?\nLike a video game character?",
				"No...",
				"I won't do it!",
				"Stop it!",
				"Stop!",
				"This is so weird. I'm really losing my mind.",
				"I know... I'll repeat myself.\nI always stop messing with a video game character when it repeats.",
				"I will NOT go in the Women's Room."
			};

			// Reads the index before it is advanced, so the first click shows entry 0.
			Dialog.SayAndContinue(bravelix, womensRoomResponses[womensRoomResponseIndex]);

			while (Dialog.IsWaitingForContinue)
			{
				yield return 0;
			}

			womensRoomResponseIndex = Math.Min(
				womensRoomResponseIndex + 1, womensRoomResponses.Length - 1);

			Script.CleanupScene();
			bravelix.EndInteract();
			// The trigger is re-armed after cleanup so the door can be clicked again. That is how
			// the index keeps advancing.
			trigger.triggerEvent.isEnabled = true;
		}

		/// <summary>
		/// The first meeting with Old Bravelix. Every line waits for the player to continue before
		/// the next one is shown.
		/// </summary>
		public static IEnumerable<int> OldBravelixIntro()
		{
			Player bravelix = Player.ThePlayer;
			// Looks Old Bravelix up by the name he was registered with, so this string must match that
			// registration.
			Dude oldBravelix = AI.Get("Old Bravelix");

			Script.SetupScene();
			// Frames the camera on the player and Old Bravelix while the screen is covered, and
			// SignalGo then starts the reveal. No line is spoken until IsInTransition turns false.
			Script.FrameScene(bravelix, oldBravelix, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			// Bravelix says something.
			Dialog.SayAndContinue(oldBravelix, "Welcome to Jumbomart.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Hi Bravelix, it's me, Bravelix.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(oldBravelix, "Is- Is this a trick?");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "No, my name is Bravelix, too. I work here. I mean I used to... We worked together.\nLook, I gotta talk to Wanda.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(oldBravelix, "Oh, right! Bravelix! Wanda should be in her office.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			// The story advances before cleanup, so any check made after the scene ends already
			// sees MetOldBravelix.
			Bravelix.AdvanceStory(Bravelix.StoryProgress.MetOldBravelix);

			Script.CleanupScene();
		}

		/// <summary>
		/// Shows the left-facing office chair, hides the default one and turns Wanda to face left.
		/// Office scenes call it before their transition and call WandaSitRight before cleanup to
		/// put her back.
		/// </summary>
		private static void WandaSitLeft()
		{
			Dude wanda = AI.Get("Wanda");

			Map.SetPlacementVisible("office", "officeChairLModel", true);
			Map.SetPlacementVisible("office", "officeChairModel", false);
			wanda.FaceDirection = new Vector2(-1.0f, 0.0f);
		}

		/// <summary>
		/// Undoes WandaSitLeft: it restores the default chair model and turns Wanda to face right.
		/// </summary>
		private static void WandaSitRight()
		{
			Dude wanda = AI.Get("Wanda");

			Map.SetPlacementVisible("office", "officeChairLModel", false);
			Map.SetPlacementVisible("office", "officeChairModel", true);
			wanda.FaceDirection = new Vector2(1.0f, 0.0f);
		}

		/// <summary>
		/// Wanda's first office conversation. It moves the player to the office bench and seats
		/// Wanda facing him before the screen transition, and it does not advance the story.
		/// </summary>
		public static IEnumerable<int> WandaIntroScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");

			Script.SetupScene();

			WandaSitLeft();
			// The player is teleported to the bench point while the screen is still covered, so
			// the jump is never seen. The office scenes below all use the same bench point.
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			// The wording depends on whether the Wayne task has been finished. Before
			// FinishedWayneTask the line says "yet". From that step on it says "today".
			String a = Bravelix.progress < Bravelix.StoryProgress.FinishedWayneTask
				? "I haven't gotten that task done yet."
				: "I haven't gotten that task done today.";

			Dialog.SayAndContinue(wanda, "Bravelix, it's you.\n" + a + "\nDid they threaten you with writing you up?");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Uh, yeah.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "OK, just don't tell the others.\nI can't stand having to defend\nyour incompetence to them.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			WandaSitRight();

			Script.CleanupScene();
		}

		/// <summary>
		/// Office scene after Old Bravelix has been fired. It ends with a timed bubble and, unlike
		/// the task scenes, does not call AdvanceStory.
		/// </summary>
		public static IEnumerable<int> FireOldBravelixScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude oldBravelix = AI.Get("Old Bravelix");

			Script.SetupScene();

			WandaSitLeft();
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "I fired Old Bravelix.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Good job.\nWe definitely don't need that old idiot.\nCustomers went to his register. Can you believe it?");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Uh, yeah.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Anyway, we don't want to get in trouble with management.\nNo more funny business like that. Got it?");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Sure.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			// Waits half a second before the bubble. Script.Wait stays true until the time has
			// passed, so each such loop yields one frame at a time.
			while (Script.Wait(.5f)) { yield return 0; }
			// The text is shown as a bubble over the player, labelled with Old Bravelix's name. The
			// loop waits until the bubble has closed.
			Dialog.PlayerSay(oldBravelix.name + ": '" + fireEmoji + "'");
			while (Script.Wait(4.0f)) { yield return 0; }
			Dialog.ClearPlayerSay();

			Script.CleanupScene();
		}

		/// <summary>
		/// Marker text placed inside lines. It is used for the bubble in FireOldBravelixScene and
		/// as a prefix on three of Wanda's lines in WandaEndingScene.
		/// </summary>
		private const String fireEmoji = "(fire emojie)";

		/// <summary>
		/// Hands out the Wayne task. Progress moves to StartedWayneTask only after Wanda has been
		/// reseated, just before cleanup.
		/// </summary>
		public static IEnumerable<int> StartFireWayneTaskScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude oldBravelix = AI.Get("Old Bravelix");

			Script.SetupScene();

			WandaSitLeft();
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(wanda, "See, you have the touch.\nNow if you can just convince Wayne to be fired by you...");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Oh, no.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Now you got all the workers afraid of you,\nForget about Wayne, worry about your job!\nHe won't fire you. I promise.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "See me when you get it done, and I'll do\nyour monthly report for you, plus some.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			Bravelix.AdvanceStory(Bravelix.StoryProgress.StartedWayneTask);

			Script.CleanupScene();
		}

		/// <summary>
		/// Office scene in which Wanda reacts to the player's first attempt with Wayne. Her wording
		/// depends on wayneConvo1Result, and the scene ends by setting progress to WayneTaunted.
		/// </summary>
		public static IEnumerable<int> TauntWayneWandaScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude wayne = AI.Get("Wayne");

			Script.SetupScene();

			WandaSitLeft();
			// Shows the "Bravelix!" bubble before the teleport and the screen transition.
			Dialog.PlayerSay("Bravelix!");
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			// Only the value 1 chooses the threat question. Any other value, including the
			// starting 0, chooses the other line.
			String a = wayneConvo1Result == 1
				? "Did Wayne threaten you?"
				: "Commit a murder!";

			Dialog.SayAndContinue(wanda, "Well, what did you scare him with?\n" + a);
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Oh.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Get some of his blood splattered in the dirt around his terminal\nif you can because I need more evidence for an excuse to fire him.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }
			// Wayne's line is shown as a bubble with his name in front. It stays up for two and a
			// half seconds and is then cleared.
			Dialog.PlayerSay(wayne.name + ": '@!#$ you Bravelix, old man!'");
			while (Script.Wait(2.5f)) { yield return 0; }
			Dialog.ClearPlayerSay();

			Dialog.SayAndContinue(wanda, "See? See that? Now I need more blood to set him up!");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			Bravelix.AdvanceStory(Bravelix.StoryProgress.WayneTaunted);

			Script.CleanupScene();
		}

		/// <summary>
		/// Completes the Wayne task. FinishedWayneTask is the upper bound of CanLeaveWork's second
		/// blocked range, so after this scene the player may go home again.
		/// </summary>
		public static IEnumerable<int> TauntWayneCompleteScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");

			Script.SetupScene();

			WandaSitLeft();
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Ooh, I see some blood! Good job.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Now nobody will blame me if I fire Wayne.\nPeople always blame me. But not this time!");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Yeah... no problem.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Here is your first paycheck in advance.\nBut don't think this means our deal is done.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "See me tomorrow for more special tasks.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedWayneTask);

			Script.CleanupScene();
		}

		/// <summary>
		/// Hands out the Diane task. Wanda's first sentence is split across two dialog boxes, and
		/// each box needs its own continue.
		/// </summary>
		public static IEnumerable<int> StartTrickDianeTaskScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude diane = AI.Get("Diane");

			Script.SetupScene();

			WandaSitLeft();
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Now we are up to the second big secret task.\nDiane is constantly calling sick, which is very");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "inconvenient for me because I don't know\nany sick reason to fire her on the spot.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Yes, inconv- you're just saying that to confuse me.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "That's exactly why I thought you'd be perfect for this job.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Err...");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Anyway, whatever tricksy plan you can think of to get her to go home,\ndo it. I don't care how you trap her or get her to leave or what you do in the bathroom,\njust follow her and don't let her stay.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			Bravelix.AdvanceStory(Bravelix.StoryProgress.StartedDianeTask);

			Script.CleanupScene();
		}

		/// <summary>
		/// One of the two scenes that finish the Diane task. It and TrickDianeCompleteScene both
		/// set FinishedDianeTask, which closes CanLeaveWork's third blocked range.
		/// </summary>
		public static IEnumerable<int> TrickDianeScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude diane = AI.Get("Diane");

			Script.SetupScene();

			WandaSitLeft();
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Diane is gone.\nAnd a good thing, too.\nLook at this!");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "She left a very unsanitary mess all over the restroom.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Good thing I got her out of there.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "She was definitely too sick to work.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Oh goodness, you're right.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Good job Bravelix.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedDianeTask);

			Script.CleanupScene();
		}

		/// <summary>
		/// The other way of finishing the Diane task, with different lines and the same progress
		/// step as TrickDianeScene.
		/// </summary>
		public static IEnumerable<int> TrickDianeCompleteScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");

			Script.SetupScene();

			WandaSitLeft();

			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "She went home. I feel like a turd.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Get over it. If she kept working she could have had a miscarriage.\nYou did her a favor.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "No more today, but see me tomorrow for more special tasks.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			Bravelix.AdvanceStory(Bravelix.StoryProgress.FinishedDianeTask);

			Script.CleanupScene();
		}

		/// <summary>
		/// Hands out the union task and then sets up the breakroom for it. It reveals the flyer and
		/// seats Marcy, Dean and Trina there.
		/// </summary>
		public static IEnumerable<int> StartBustingUnionTaskScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");

			Script.SetupScene();

			WandaSitLeft();
			bravelix.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Okay, last secret task I have for you.\nSomebody keeps leaving flyers in the breakroom about starting a union.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "If there's one thing that's guaranteed to get me fired,\nit's letting some fools start a union here.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "You go hang out in the breakroom until you figure out who is putting up flyers.\nThen you tell me so I can fire them.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "They think I can't fire them for this but I'll find a reason.\nI will fire this person harder than I have ever fired anyone.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Now go! GO!");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			WandaSitRight();

			// GotUnionTask is the step that the breakroom and flyer triggers check for, so from
			// here on entering either one starts its union scene.
			Bravelix.AdvanceStory(Bravelix.StoryProgress.GotUnionTask);

			Map.SetPlacementVisible("breakroom", "flyerModel", true);

			Dude marcy = AI.Get("Marcy");
			Dude dean = AI.Get("Dean");
			Dude trina = AI.Get("Trina");

			marcy.TeleportToRefPoint(Map.GetRefPoint("breakroom", "BreakRoomPoint1"));
			// The sitting animation is played only if it has been loaded. Without it, Marcy is
			// still moved to her spot.
			if (MarcyTemplate.sitL.anim != null)
			{
				marcy.PlayAnimation(MarcyTemplate.sitL.anim, LoopMode.Loop);
			}
			dean.TeleportToRefPoint(Map.GetRefPoint("breakroom", "BreakRoomPoint2"));
			trina.TeleportToRefPoint(Map.GetRefPoint("breakroom", "BreakRoomPoint3"));

			Script.CleanupScene();
		}

		/// <summary>
		/// The breakroom confrontation with the three coworkers. It does not advance the story, and
		/// each spoken line is relayed through SayWait so that one line finishes before the next
		/// starts.
		/// </summary>
		public static IEnumerable<int> UnionBustingScene1()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude marcy = AI.Get("Marcy");
			Dude dean = AI.Get("Dean");
			Dude trina = AI.Get("Trina");

			Script.SetupScene();

			// The coworkers are placed below before the screen transition starts.
			// Repeats the placement from StartBustingUnionTaskScene, so the scene looks right even
			// if the coworkers have moved since then.
			marcy.TeleportToRefPoint(
				Map.GetRefPoint("breakroom", "BreakRoomPoint1"));
			if (MarcyTemplate.sitL.anim != null)
			{
				marcy.PlayAnimation(
					MarcyTemplate.sitL.anim, LoopMode.Loop);
			}
			dean.TeleportToRefPoint(
				Map.GetRefPoint("breakroom", "BreakRoomPoint2"));
			trina.TeleportToRefPoint(
				Map.GetRefPoint("breakroom", "BreakRoomPoint3"));
			// The camera framing uses the player and Wanda, even though the lines below are spoken
			// by the coworkers.
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			foreach (int result in Script.SayWait(
				marcy, "Hi Bravelix.", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				trina, "Shhh. Poor man. Someone put him up to that.", null))
			{
				yield return 0;
			}
			
			foreach (int result in Script.SayWait(
				dean, "Sit down and fill out the union form.", null))
			{
				yield return 0;
			}

			foreach (int result in Script.SayWait(
				bravelix, "You guys really shouldn't be putting up union flyers\nif you don't want the boss to see.", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				trina, "No! No! You don't understand!", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				trina, "They sent him to get our names.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// A short scene at the flyer.
		/// </summary>
		public static IEnumerable<int> UnionBustingScene2()
		{
			Player bravelix = Player.ThePlayer;

			// The player is first walked to the labelled spot by the flyer. The line is spoken
			// only after that walk has finished.
			Script.SetupScene();
			bravelix.MoveToRefPoint(Map.GetRefPoint("Flyer", "WayneBustPoint"));
			// hasDestination stays true while the player walks, so the loop holds the scene until
			// he arrives.
			while (bravelix.hasDestination)
			{
				yield return 0;
			}

			Dialog.SayAndContinue(bravelix,
				"Looks like Dean wrote this.");

			while (Dialog.IsWaitingForContinue)
			{
				yield return 0;
			}

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's reaction to the name the player gives. chosenPersonIndex picks the name that is
		/// read out, and the scene then sets ChoseUnionPerson.
		/// </summary>
		public static IEnumerable<int> UnionBustingCompleteScene(int chosenPersonIndex)
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");
			Dude marcy = AI.Get("Marcy");
			Dude dean = AI.Get("Dean");
			String personName = chosenPersonIndex == 0 ? marcy.name
				: chosenPersonIndex == 1 ? dean.name : "I did not catch their name";

			Script.SetupScene();
			// Wanda is passed first here, the reverse of the other office scenes. No chair change
			// is made, and Wanda is not reseated before cleanup.
			Script.FrameScene(wanda, bravelix, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(bravelix, "Wanda, " + personName + " did it.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "Excellent. They're as good as fired.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "I hope they realize that my policy on disgruntled employees is\nthat anyone involved with a union\nhas a cardboard box on their desk.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			// Progress is advanced only after the half-second pause that follows the last line.
			Bravelix.AdvanceStory(Bravelix.StoryProgress.ChoseUnionPerson);

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's final office scene. She is seated left at the start, her first three lines carry
		/// the fireEmoji prefix, and the scene ends at WandaBlamesBravelix.
		/// </summary>
		public static IEnumerable<int> WandaEndingScene()
		{
			Player bravelix = Player.ThePlayer;
			Dude wanda = AI.Get("Wanda");

			Script.SetupScene();

			WandaSitLeft();
			Script.FrameScene(bravelix, wanda, true);
			ScreenTransition.SignalGo();
			while (ScreenTransition.IsInTransition) { yield return 0; }

			Dialog.SayAndContinue(wanda, fireEmoji + "This union dude you fired spent the last ten minutes\nbeing loudly interviewed on the TV news about how cruel I am.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, fireEmoji + "I let you fire one of his buddies and he didn't thank me!\nHe didn't thank ME! The news anchors told him that I tried to help!");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, fireEmoji + "He said that during an investigation, you acted AGAINST ME and were actually mad that I was sending you out to collect employee names.\nAnd that you fired them when I had not given you explicit instructions to do so.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "I wasn't directed by them to direct you to do that.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "They say they're going to fire me because I sent you on a personal errand.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			Dialog.SayAndContinue(wanda, "I don't like you anymore.");
			while (Dialog.IsWaitingForContinue) { yield return 0; }

			while (Script.Wait(.5f)) { yield return 0; }

			// WandaBlamesBravelix is set after the last line, and Wanda is not reseated before
			// cleanup.
			Bravelix.AdvanceStory(Bravelix.StoryProgress.WandaBlamesBravelix);

			Script.CleanupScene();
		}

		// -----------------------------------------------
		// Dudes Conversations
		// -----------------------------------------------

		public static IEnumerable<int> OldBravelixConvo1(Player bravelix, Dude oldBravelix)
		{
			// Short talk scripts receive the player and the speaker from the caller instead of
			// looking them up by name. Each one wraps its lines in a setup and cleanup of its own.
			Script.SetupScene();

			foreach (int result in Script.SayWait(
				oldBravelix, "Wanda's office is to the right.\nPut in a good word for me, eh?", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's reminder while the Old Bravelix firing is still the current task. It only
		/// repeats directions and changes no state.
		/// </summary>
		public static IEnumerable<int> WandaConvo_GotOldBravelixMission(Player bravelix, Dude wanda)
		{
			Script.SetupScene();

			foreach (int result in Script.SayWait(
				wanda, "What are you waiting for?\nGo fire Old Bravelix.", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				wanda, "He's near the entrance.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's reminder for the Wayne task. It is two lines, and each waits for the player
		/// before the next.
		/// </summary>
		public static IEnumerable<int> WandaConvo_GotWayneMission(Player bravelix, Dude wanda)
		{
			Script.SetupScene();

			foreach (int result in Script.SayWait(
				wanda, "Go annoy Wayne until he gives me a reason to fire him.\nWayne! Not me!", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				wanda, "He's probably in the back.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's reminder for the Diane task.
		/// </summary>
		public static IEnumerable<int> WandaConvo_GotDianeMission(Player bravelix, Dude wanda)
		{
			Script.SetupScene();

			foreach (int result in Script.SayWait(
				wanda, "Get Diane to leave without permission so I can fire her.\nShe's near the restrooms.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's reminder for the union task.
		/// </summary>
		public static IEnumerable<int> WandaConvo_GotUnionMission(Player bravelix, Dude wanda)
		{
			Script.SetupScene();

			foreach (int result in Script.SayWait(
				wanda, "Find out who is trying to organize a union.\nStart in the breakroom.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Wanda's line when no task reminder applies.
		/// </summary>
		public static IEnumerable<int> WandaConvo_Default(Player bravelix, Dude wanda)
		{
			Script.SetupScene();

			foreach (int result in Script.SayWait(
				wanda, "I'm busy.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Unlike the Wanda talks, the Diane talks pass both speakers to SetupScene.
		/// </summary>
		public static IEnumerable<int> DianeConvo1(Player bravelix, Dude diane)
		{
			Script.SetupScene(bravelix, diane);

			foreach (int result in Script.SayWait(
				diane, "Oh, hi Bravelix. Glad you're back.", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				diane, "I'm so tired.", null)) { yield return 0; }

			Script.CleanupScene();
		}

		/// <summary>
		/// Diane's second idle talk. It uses the same two-speaker setup as the first and changes no
		/// state.
		/// </summary>
		public static IEnumerable<int> DianeConvo2(Player bravelix, Dude diane)
		{
			Script.SetupScene(bravelix, diane);

			foreach (int result in Script.SayWait(
				diane, "Ugh, my back. I hardly slept last night.", null)) { yield return 0; }

			foreach (int result in Script.SayWait(
				diane, "Is the day almost over yet?", null)) { yield return 0; }

			Script.CleanupScene();
		}
	}
}
