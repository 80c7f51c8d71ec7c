/*
 * Palace cutscenes written as iterators. Each scene yields 0 to pause for a frame, and loops on a
 * condition before taking its next step: a transition, a pending dialog continue, an arrival, a
 * fade or a Script.Wait timer. The first two scenes start with Script.SetupScene. They end with
 * Script.CleanupScene only once ScreenTransition reports the screen fully obscured, and then hand
 * off to a fight or a map load. The last six scenes yield once and end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Keys = Microsoft.Xna.Framework.Input.Keys;

using Clunky;

namespace TheGame {
  public static partial class ThePalaceLevel {
    /// <summary>
    /// Plays the banquet that Onija interrupts, advances the story to MetOnija and starts the first
    /// fight. Dudes are looked up by name. Ipo, the dragonflies, the warriors and the drowsy guard
    /// are null-checked, but the king and Onija are used without checks.
    /// </summary>
    public static IEnumerable<int> PalaceOpens() {
      Player player = Player.ThePlayer;
      Dude theKing = AI.Get("The King");
      Dude thePrincess = AI.Get("The Princess");
      Dude agridge = AI.Get("Agridge");
      Dude onija = AI.Get("Onija");
      Dude ipo = AI.Get("Ipo");

      Script.SetupScene();
      // Ipo is hidden at once with a zero fade value; a missing Ipo is skipped.
      if (ipo != null) {
        ipo.CutToFadeValue(0f);
      }

      // FirstOrDefault gives null when no active ambient has this sound location, so the stop only
      // runs if the banquet loop is playing.
      var banquetSound = AmbientPlayer.activeSounds.FirstOrDefault(amb => amb.soundEffectLocation == "ambientBanquet1");
      if (banquetSound != null) {
        banquetSound.Stop();
      }

      var toFrame = new List<Thing> { player, theKing };
      Dialog.FrameScene(toFrame, true);
      player.TeleportToRefPoint(Map.GetRefPoint(null, "WinkaliSeat"));

      // SignalGo starts the reveal, and no dialog begins until the transition has finished.
      ScreenTransition.SignalGo();

      while (ScreenTransition.IsInTransition) {
        yield return 0;
      }
      // Each line waits on IsWaitingForContinue, so the next line appears only after the current
      // one is dismissed.
      Dialog.SayAndContinue(theKing, "Winkali of the Wooly tribe is much more than a huntsman.");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.SayAndContinue(theKing, "He has shown us courage, cunning, and kindness.");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.SayAndContinue(theKing, "But more importantly he is a friend.\nI know we may rely on him in our most difficult times.");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.FrameScene(new List<Thing> { theKing }, false);
      Dialog.SayAndContinue(theKing, "...Yes, our most difficult times...");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.SayAndContinue(theKing, "Agridge, my Shaman.\nPlease conduct the rites--");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }

      // Dragonflies are taken in list order: the first carries Onija, the second Yagoon Warrior 1
      // and the third Yagoon Warrior 2. ElementAtOrDefault gives null past the end, and the as
      // cast gives null for a non-FlyingDude. Without a usable first dragonfly, the else branch
      // fades Onija in instead.
      var fairies = AI.nonPlayerDudes.FindAll(d => d.name == "Dragonfly");

      var onFairy = fairies.ElementAtOrDefault(0) as FlyingDude;
      var flyFairy = fairies.ElementAtOrDefault(1) as FlyingDude;
      var fightFairy = fairies.ElementAtOrDefault(2) as FlyingDude;

      var morry = AI.Get("Yagoon Warrior 1");
      var zam = AI.Get("Yagoon Warrior 2");

      Sound.PlayNextMusic(true);

      var duration = DragonflyTemplate.buzzSound;
      // The buzz instance is kept so it can be stopped once the dragonflies settle.
      var instance = Sound.PlayAndKeepInstance(duration);

      if (onFairy != null) {
        // The destination is the spawn point minus this offset, so the rider held at the offset
        // lands on the spawn point at z 0. For example, spawn (4, 7) gives a dragonfly target of
        // (3.9, 7.001, 2).
        var nonDudeOffset = new Vector3(.1f, -.001f, -2);
        onFairy.AttachThing(onija, nonDudeOffset);
        var refLeft = Map.GetSpawnPoint(null, "Onija");
        var destLeft = Vector3.FromXyAndZ(refLeft.position, 0);
        onFairy.SetDestination3(destLeft - nonDudeOffset);
        onFairy.CutToFadeValue(1f);
        if (flyFairy != null && morry != null) {
          var refMorry = Map.GetSpawnPoint(null, "Yagoon Warrior 1");
          var destMorry = Vector3.FromXyAndZ(refMorry.position, 0);
          flyFairy.AttachThing(morry, nonDudeOffset);
          flyFairy.SetDestination3(destMorry - nonDudeOffset);
          flyFairy.CutToFadeValue(1f);
        }
        if (fightFairy != null && zam != null) {
          var refZam = Map.GetSpawnPoint(null, "Yagoon Warrior 2");
          var destZam = Vector3.FromXyAndZ(refZam.position, 0);
          fightFairy.AttachThing(zam, nonDudeOffset);
          fightFairy.SetDestination3(destZam - nonDudeOffset);
          fightFairy.CutToFadeValue(1f);
        }
        // One frame passes before the riders are made visible.
        yield return 0;
        onija.CutToFadeValue(1f);
        if (morry != null) {
          morry.CutToFadeValue(1f);
        }
        if (zam != null) {
          zam.CutToFadeValue(1f);
        }
        while (onFairy.hasDestination) {
          yield return 0;
        }
        // When Onija's carrier arrives, the flash plays, Onija is released and the dragonfly flies
        // on to DragonflyPoint1.
        Sound.Play(OnijaTemplate.flashSound);

        ScreenTransition.DoFlashTransition();
        onFairy.DetachThing(onija);
        var halfwayRef = Map.GetRefPoint(null, "DragonflyPoint1");
        onFairy.SetDestination3(Vector3.FromXyAndZ(halfwayRef.position, 5.7f));
        // moveSpeed is multiplied, not set, so this dragonfly leaves at half whatever speed it
        // had.
        onFairy.myWalky.moveSpeed *= .5f;

        var drowsyGuard = AI.Get("Palace Guard 3");
        if (drowsyGuard != null) {
          drowsyGuard.PlayAnimation(Locomotion.GetClosestDirectionalAnim(PalaceGuardTemplate.fallenSet, drowsyGuard.FaceDirection).anim, LoopMode.Loop);
          drowsyGuard.hasShadow = false;
          drowsyGuard.SetCustomDrawPlane(.001f);
        }

        // The wait covers both warrior carriers only when both exist. With one missing, the
        // other's rider is released without waiting.
        if (flyFairy != null && fightFairy != null) {
          while (flyFairy.hasDestination || fightFairy.hasDestination) {
            yield return 0;
          }
        }
        if (flyFairy != null && morry != null) {
          flyFairy.DetachThing(morry);
        }
        if (fightFairy != null && zam != null) {
          fightFairy.DetachThing(zam);
        }
        var halfwayRef1 = Map.GetRefPoint(null, "DragonflyPoint2");
        var halfwayRef2 = Map.GetRefPoint(null, "DragonflyPoint3");
        // A missing ref point leaves that dragonfly where it is and keeps its speed.
        if (flyFairy != null && halfwayRef1 != null) {
          flyFairy.SetDestination3(Vector3.FromXyAndZ(halfwayRef1.position, 5.7f));
          flyFairy.myWalky.moveSpeed *= .5f;
        }
        if (fightFairy != null && halfwayRef2 != null) {
          fightFairy.SetDestination3(Vector3.FromXyAndZ(halfwayRef2.position, 5.7f));
          fightFairy.myWalky.moveSpeed *= .5f;
        }

        while (onFairy.hasDestination) {
          yield return 0;
        }
        // Once settled, the first dragonfly faces left (-1, 0) and the other two face right.
        onFairy.FaceDirection = new Vector2(-1, 0);
        if (flyFairy != null && fightFairy != null) {
          while (flyFairy.hasDestination || fightFairy.hasDestination) {
            yield return 0;
          }
          flyFairy.FaceDirection = new Vector2(1, 0);
          fightFairy.FaceDirection = new Vector2(1, 0);
        }
        // The buzz stops only after the arrivals above have been waited for.
        if (instance != null) {
          instance.Stop();
          Sound.StopAndRelease(ref instance);
        }

        // The flash started earlier must finish before the confrontation dialog.
        while (ScreenTransition.IsInTransition) {
          yield return 0;
        }
      }
      else {
        // Fallback without a carrier: the king and Onija are framed and Onija fades in over .5.
        var sceneKeepers = new List<Thing> { theKing, onija };
        Dialog.FrameScene(sceneKeepers, false);
        onija.FadeIn(.5f);
        while (!onija.IsFadingComplete) {
          yield return 0;
        }
      }
      while (Script.Wait(1)) {
        yield return 0;
      }

      Dialog.SayAndContinue(onija, "Betrayer!\nDid you forget about me?");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.SayAndContinue(theKing, "Onija!");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.SayAndContinue(onija, "Give me the Spear!\nYou are unfit to command its power!");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Dialog.SayAndContinue(theKing, "Unfit? And what of you,\nchild?");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      // The king's exit: he loops his sitting cast, music pauses for the disappear sound, he fades
      // out over 2 and then music resumes.
      Script.FrameScene(theKing, false);
      while (Script.Wait(1.5f)) {
        yield return 0;
      }
      theKing.PlayAnimation(TheKingTemplate.sitCastF.anim, LoopMode.Loop);

      Sound.PauseMusic();
      Sound.Play(TheKingTemplate.disappearSound);
      while (Script.Wait(1)) {
        yield return 0;
      }

      theKing.FadeOut(2f);
      while (!theKing.IsFadingComplete) {
        yield return 0;
      }
      Sound.ResumeMusic();

      Script.FrameScene(thePrincess, false);
      Dialog.SayAndContinue(thePrincess, "Father!!!");
      Sound.Play(ThePrincessTemplate.surpriseSound);
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Script.FrameScene(onija, false);
      Script.FrameScene(onija, false);
      Dialog.SayAndContinue(onija, "See how he abandons you?\nMen, lock up the Princess!");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }
      Script.FrameScene(player, false);
      Dialog.SayAndContinue(player, "I must stop them!");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }

      // Progress is set before the battle transition, so it is already MetOnija when the fight
      // starts.
      Winkali.AdvanceStory(Winkali.StoryProgress.MetOnija);

      // CleanupScene and StartFight wait until the transition fully covers the screen, so the
      // switch is hidden.
      ScreenTransition.DoBattleTransition();
      while (ScreenTransition.IsNotFullyObscured) {
        yield return 0;
      }

      Script.CleanupScene();
      FightGameState.StartFight(FightGameState.firstScenario, FightGameState.winkPreMagicParty);
    }
    /// <summary>
    /// Drops the player in from above at the Winkali spawn point, lands them and loads the house
    /// map after advancing the story to FellOutOfPalace.
    /// </summary>
    public static IEnumerable<int> FellDownHole() {
      Player player = Player.ThePlayer;
      Script.SetupScene();
      var fallPoint = Map.GetSpawnPoint(null, "Winkali");
      player.TeleportToRefPoint(fallPoint);

      // The resting height is saved so the fall can end exactly on it. The player starts 30 units
      // above it, flying and invisible.
      var holdHeight = player.Bouncy.height;
      player.isFlying = true;
      player.Bouncy.height += 30;
      player.CutToFadeValue(0f);
      player.PlayAnimation(WinkaliTemplate.dropFAnim.anim, LoopMode.Loop);

      var duration = WinkaliTemplate.fallingSound;
      var instance = Sound.PlayAndKeepInstance(duration, .1f, 0f, 0f, true);


      // The transition reveal, the player's fade-in and the 10-unit music fade-out all start
      // together.
      ScreenTransition.SignalGo();
      player.FadeIn(.5f);
      Sound.FadeOutAndStopMusic(10f);

      var vel = .5f;
      // Each frame lowers the height by vel times the frame time until it reaches or passes the
      // saved height. The last step can overshoot, so the height is then set back to holdHeight.
      while (player.Bouncy.height > holdHeight) {
        vel += 1 * Game.FrameDeltaTime;
        vel = Math.Max(vel, 10);
        player.Bouncy.height -= vel * Game.FrameDeltaTime;
        yield return 0;
      }
      player.Bouncy.height = holdHeight;
      player.isFlying = false;
      player.PlayAnimation(WinkaliTemplate.landFAnim.anim, LoopMode.NoLoop);
      // The falling loop is stopped only after the player is back on the ground.
      if (instance != null) {
        instance.Stop();
        Sound.StopAndRelease(ref instance);
      }

      var soundLocation = WinkaliTemplate.landingSound;
      Sound.Play(soundLocation);
      var soundLocation2 = WinkaliTemplate.poundingSound;
      Sound.Play(soundLocation2, .25f, -.5f);
      // The landing and pounding sounds get two units of Script.Wait before the player speaks.
      while (Script.Wait(2)) {
        yield return 0;
      }
      Dialog.SayAndContinue(player, "I am no match against that man.");
      while (Dialog.IsWaitingForContinue) {
        yield return 0;
      }


      Winkali.AdvanceStory(Winkali.StoryProgress.FellOutOfPalace);

      // CleanupScene and LoadMap wait until the standard transition fully covers the screen.
      ScreenTransition.DoStandardScriptTransition();
      while (ScreenTransition.IsNotFullyObscured) {
        yield return 0;
      }

      Script.CleanupScene();

      PlayGameState.Instance.LoadMap("house");
    }
    /// <summary>
    /// Like each of the five scenes after it, this one yields 0 once and finishes. It only reads
    /// Winkali.progress.
    /// </summary>
    public static IEnumerable<int> RescuePrincess() {
      var nextStep = Winkali.progress + 1;
      yield return 0;
    }
    public static IEnumerable<int> BoardShip() {
      var nextStep = Winkali.progress + 1;
      yield return 0;
    }
    public static IEnumerable<int> BattleOfTheDunes() {
      var nextStep = Winkali.progress + 1;
      yield return 0;
    }
    public static IEnumerable<int> KingsForge() {
      var nextStep = Winkali.progress + 1;
      yield return 0;
    }
    public static IEnumerable<int> ToTheMosque() {
      var nextStep = Winkali.progress + 1;
      yield return 0;
    }
    public static IEnumerable<int> FinalBattle() {
      var nextStep = Winkali.progress + 1;
      yield return 0;
    }
  }
}
