/*
 * Two coroutine cutscenes: in the first, Wanda gives the player the task of provoking Wayne; in
 * the second, the player confronts Wayne and gets punched. Each scene is an IEnumerable<int>
 * iterator that yields 0 and is resumed repeatedly while it waits on a screen transition, a dialog
 * continue prompt, a timer or a choice callback. Both scenes run their work between
 * Script.SetupScene and Script.CleanupScene. WandaMeetScene ends by advancing the story to
 * GotWayneTask, and TauntWayneScene ends by fading out, cleaning up and chaining into
 * TauntWayneCompleteScene.
 */
using System.Collections.Generic;
using System.Linq;

using Clunky;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace TheGame {

public static partial class TheJumbomart {

    /// <summary>
    /// Seats Wanda, puts the player on the office bench and frames the two of them. It then plays a
    /// fixed conversation with one three-way choice, turns Wanda back and records the story step.
    /// </summary>
    static IEnumerable<int> WandaMeetScene()
    {
        Player player = Player.ThePlayer;
        Dude wanda = AI.Get("Wanda");

        // SetupScene comes before any positioning so that the scene state exists before actors are
        // moved. CleanupScene at the end of the method is its matching call.
        Script.SetupScene();

        WandaSitLeft();
        
        // Teleporting before FrameScene means the framing call already sees the player at the
        // bench point.
        player.TeleportToRefPoint(Map.GetRefPoint("office", "BenchPoint1"));

        Script.FrameScene(player, wanda, true);

        // The dialog waits until the transition finishes, so the first line does not appear while
        // the screen is still changing.
        ScreenTransition.SignalGo();
        while(ScreenTransition.IsInTransition)
            yield return 0;
        
        // Every line follows this pattern: SayAndContinue sets a wait, and the loop yields until
        // the player continues. Without the loop, the next Say would be issued in the same step.
        Dialog.SayAndContinue(player, "I'm really thankful to have my job back.\nI have one request.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, "Uh huh.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(player, "I need an advance on my first paycheck.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, "You on drugs?");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(player, "No! Definitely not.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, "You must be on drugs to think I loan people money.\nGo to a bank.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(player, "I know. But my credit is bad.\nI need the money sooner than the next payday.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;

        // Plain Say leaves the question showing while the choices are offered. chosenIndex starts
        // at -1 as a sentinel, and the callback replaces it with 0, 1 or 2.
        Dialog.Say(wanda, "Why?");
        int chosenIndex = -1;
        Dialog.OfferChoices(new string[] {
            "I have overdue bills.",
            "I have... a family crisis.",
            "My mom went nuts and gave away her savings."
        }, delegate(int i) { chosenIndex = i; });
        // The first loop waits for a pick. The second waits out any continue prompt still pending
        // after the pick.
        while(chosenIndex == -1)
            yield return 0;
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        
        Dialog.SayAndContinue(wanda, "Uh huh.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, "You're desperate. That's good for me.\nI have some special tasks for you.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;

        Dialog.SayAndContinue(wanda, 
            "I'll give you the advance if you will do these tasks.\n"+
            "These are secret tasks. You tell anyone and you're fired."
        );
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(player, "...Uh huh.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, 
            "You know Wayne? He steals. I need to fire him.\n"+
            "You go pick a fight with Wayne so I can fire him for fighting."
        );
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(player, "...Why not just fire him for stealing?");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, 
            "Because we didn't see it on the security tape until today.\n"+
            "I submitted the inventory report yesterday."
        );
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, 
            "My report said nothing was stolen,\nbecause stolen merchandise means I'm fired."
        );
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, 
            "If I fire him for stealing now, then I admit my report was wrong\n"+
            "which means I'm fired."
        );
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.SayAndContinue(wanda, 
            "So you insult him. Maybe he'll punch you. Then come back here.\n"+
            "He should be in the back, in the stockroom."
        );
        while(Dialog.IsWaitingForContinue)
            yield return 0;

        // Script.Wait returns true until half a second has passed, which gives a short pause
        // before Wanda turns back.
        while(Script.Wait(0.5f))
            yield return 0;
        
        // Mirrors the WandaSitLeft call at the start of the scene.
        WandaSitRight();

        // The story is advanced before CleanupScene, while the scene is still active.
        Bravelix.AdvanceStory(Bravelix.StoryProgress.GotWayneTask);

        Script.CleanupScene();
    }


    /// <summary>
    /// The opening choice picks one of two branches, a bungled massage or three rounds of insults.
    /// Both branches end with Wayne punching the player, and both then reach the same fade-out and
    /// the hand-off to the next scene.
    /// </summary>
    public static IEnumerable<int> TauntWayneScene()
    {
        Player player = Player.ThePlayer;
        Dude wayne = AI.Get("Wayne");

        Script.SetupScene();
        
        Script.FrameScene(player, wayne, false);

        Dialog.SayAndContinue(player, "Hey, Wayne.");
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        Dialog.Say(wayne, "'Sup, Bravelix.");
        
        int chosenIndex = -1;
        Dialog.OfferChoices(new string[] {
            "I uh... so...",
            "You are a pile of human garbage."
        }, delegate(int i) { chosenIndex = i; });
        // Called after OfferChoices, so it applies to the list just offered. Index 1, the insult,
        // needs Motivation.Strong.
        Bravelix.SetChoiceMotivationRequirement(1, Motivation.Strong);
        while(chosenIndex == -1)
            yield return 0;
        while(Dialog.IsWaitingForContinue)
            yield return 0;
        
        switch(chosenIndex)
        {
            case 0:
                Dialog.SayAndContinue(player, "I... think you could use a massage.");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                Dialog.SayAndContinue(wayne, "From you? No thanks.");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                Dialog.SayAndContinue(player, 
                    "But I'm really good at it. I went to massage school.\n"+
                    "Trust me! I'm just gonna get in there for a sec."
                );
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                // The following exchange plays while the screen is covered. The loop waits until
                // the cover is complete, not until the transition ends.
                ScreenTransition.DoFadeInCutOutTransition();
                while(ScreenTransition.IsNotFullyObscured)
                    yield return 0;
                Dialog.SayAndContinue(wayne, "Really, no I-- Hey! NO!");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                Dialog.SayAndContinue(player, "Just... relax! Close your eyes... You're gonna feel... way better.");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                Dialog.SayAndContinue(wayne, "Ow-OUCH! That's not-- Bro! BRO! GET OFF ME!");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;

                // The punch sound starts while the screen is still covered. SignalGo then releases
                // the cover, and the single yield gives that one step before the punch itself.
                Sound.Play(WayneTemplate.punchSound, 1f, 0.5f, 0f);
                ScreenTransition.SignalGo();
                yield return 0;

                // flipX is true when the player stands left of Wayne. For example, with the player
                // at X 100 and Wayne at X 200, 100 < 200 flips him so the punch is aimed at the
                // player.
                wayne.PlayAnimation(WayneTemplate.punchAnimSet[0].anim, LoopMode.NoLoop);
                wayne.Wiggly.flipX = player.Position.X < wayne.Position.X;
                // The flash marks the hit, and the scene waits for it to end before the
                // half-second pause.
                ScreenTransition.DoFlashTransition();
                while(ScreenTransition.IsInTransition)
                    yield return 0;

                while(Script.Wait(0.5f))
                    yield return 0;
                
                Dialog.SayAndContinue(player, "Yowch!");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;

                // Clearing the flip and stopping the contextual animation returns Wayne to his
                // normal pose before the scene goes on.
                wayne.Wiggly.flipX = false;
                wayne.StopContextualAnimation();

                Dialog.SayAndContinue(player, 
                    "Ah. I was just trying to help. I-- I think I'm swelling up.\nOkay. Bye."
                );
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                break;
            case 1:
                Dialog.Say(wayne, "What?");
                
                // The sentinel must be reset before each new offer. Otherwise the index left by
                // the previous pick would pass the wait loop at once.
                chosenIndex = -1;
                Dialog.OfferChoices(new string[] {
                    "What a pathetic imbecile you are.",
                    "What a hideous disaster you are.",
                    "What a disgraceful slob you are."
                }, delegate(int i) { chosenIndex = i; });
                while(chosenIndex == -1)
                    yield return 0;
                while(Dialog.IsWaitingForContinue)
                    yield return 0;

                Dialog.Say(wayne, "Are you serious?");
                
                chosenIndex = -1;
                Dialog.OfferChoices(new string[] {
                    "How are you such a failure?",
                    "How are you still breathing?",
                    "How did your parents screw up this badly?"
                }, delegate(int i) { chosenIndex = i; });
                while(chosenIndex == -1)
                    yield return 0;
                while(Dialog.IsWaitingForContinue)
                    yield return 0;

                Dialog.Say(wayne, "Why would you say that?");
                
                chosenIndex = -1;
                Dialog.OfferChoices(new string[] {
                    "You belong in prison.",
                    "You belong in a coma.",
                    "You belong in a landfill."
                }, delegate(int i) { chosenIndex = i; });
                while(chosenIndex == -1)
                    yield return 0;
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                
                Dialog.SayAndContinue(wayne, "You know what? Nobody talks to me like that!");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;

                // Same punch as the other branch, but it plays without the cover transition, so
                // the screen stays visible.
                Sound.Play(WayneTemplate.punchSound, 1f, 0.5f, 0f);
                wayne.PlayAnimation(WayneTemplate.punchAnimSet[0].anim, LoopMode.NoLoop);
                wayne.Wiggly.flipX = player.Position.X < wayne.Position.X;
                ScreenTransition.DoFlashTransition();
                while(ScreenTransition.IsInTransition)
                    yield return 0;

                while(Script.Wait(0.5f))
                    yield return 0;

                Dialog.SayAndContinue(player, "Yowch!");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                
                wayne.Wiggly.flipX = false;
                wayne.StopContextualAnimation();

                Dialog.SayAndContinue(wayne, 
                    "You think you're funny? I have feelings, you know! I'm a person!"
                );
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                Dialog.SayAndContinue(player, "Whoa. Okay! Okay, I was... just kidding.\nI think I'm swelling up. I gotta go.");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                // The player loses one point of motivation, with a reason text. The wait loop
                // after it covers a continue prompt the call may raise.
                Bravelix.AddMotivation(-1, "from guilt.");
                while(Dialog.IsWaitingForContinue)
                    yield return 0;
                break;
        }
        
        // Both branches meet here. The screen is fully covered before CleanupScene, and the
        // follow-up scene is started only after cleanup.
        ScreenTransition.DoStandardScriptTransition();
        while(ScreenTransition.IsNotFullyObscured)
            yield return 0;

        Script.CleanupScene();
        Script.StartScript(TauntWayneCompleteScene());
    }
}
}
