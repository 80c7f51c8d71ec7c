using System.Collections.Generic;
using System.Linq;
using System.IO;
using Clunky;

namespace TheGame
{
    public static partial class TheHouseLevel
    {

        public static IEnumerable<int> DaveDialog()
        {
            Dialog.OnChoiceDelegate onChoice = null;

            Player pl = Player.ThePlayer;
            Dude dave = AI.Get("Dave");

            Script.SetupScene();
            Script.FrameScene(pl, false);

            while (Script.Wait(0.5f)) yield return 0;

            dave.FadeIn(0.5f);
            Sound.PlaySequence(TheGaryverse.enterStepsSequence);
            while ( ! dave.IsFadingComplete )
                yield return 0;

            Script.FrameScene(pl, dave, false);



            Dialog.Say(dave, "So... how did the talk with Megan go?");

            int chosenIndex = -1;
            Dialog.OfferChoices(new string[]{
                "We agreed to break up.", //0
                "She dumped me.",   //1
                "I don't want to talk about it.",   //2
            }, (i) => chosenIndex = i);

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.Say(dave,
                "Man, I'm really sorry. But you can't mope about it.\n" +
                "Come out. We'll have some fun, and you'll stop thinking about her.");

            chosenIndex = -1;
            Dialog.OfferChoices(new string[]{
                "Yeah, okay.",
                "I really don't want to right now.",
            }, (i) => chosenIndex = i);

            while (chosenIndex == -1)
                yield return 0;

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            if (chosenIndex == 1)
            {

                Dialog.SayAndContinue(dave,
                    "You don't want to!?\n" +
                    "You know, I don't want to do this, but you leave me no choice...");

                while (Dialog.IsWaitingForContinue)
                    yield return 0;

                SoundEffectInstance fartInst = null;

                do
                {
                    Dialog.Say(dave, "(Fart noises)");

                    if (fartInst != null)
                    {
                        fartInst.Stop();
                        Sound.StopAndRelease(ref fartInst);
                    }
                    fartInst = Sound.PlayAndKeepInstance(DaveTemplate.fartSound, 1.0f, 0, 0, false);

                    chosenIndex = -1;

                    if (onChoice == null)
                        onChoice = (i) => chosenIndex = i;

                    Dialog.OfferChoices(new string[]{
                        "Fine! I'll go.",
                        "Are you done?",
                    }, onChoice);

                    while (chosenIndex == -1)
                        yield return 0;

                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                } while (chosenIndex == 1);

                if (fartInst != null)
                {
                    fartInst.Stop();
                    Sound.StopAndRelease(ref fartInst);
                }

                Dialog.SayAndContinue(dave,
                    "Changed your mind, huh?");

                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            Script.CleanupScene();
            Bravelix.AdvanceStory(Bravelix.StoryProgress.DumpedByMegan);
            PlayGameState.Instance.LoadMap("daveCar");
        }

        public static IEnumerable<int> DreamDialog()
        {
            Player pl = Player.ThePlayer;
            Dude dad = AI.Get("Dad");

            Script.SetupScene();
            pl.TeleportToRefPoint(Map.GetRefPoint(null, "GardenPoint1"));
            pl.PlayAnimation(BravelixTemplate.youngStandBAnim.anim, LoopMode.Loop);
            dad.CutToFadeValue(1.0f);

            Script.FrameScene(pl, dad, true);

            ScreenTransition.SignalGo();
            while (ScreenTransition.IsInTransition)
                yield return 0;

            Sound.PlayNextMusic(false, 0.0f);

            while (Script.Wait(11.0f)) yield return 0;

            Dialog.Say(dad,
                "You might find you're not as nice as your mother says\n"+
                "But you're worth much more than you care to act");

            while (Script.Wait(9.0f)) yield return 0;

            Dialog.Say(dad,
                "You might find a reason\n"+
                "You might find yourself");

            while (Script.Wait(5.0f)) yield return 0;

            Dialog.Say(dad,
                "doo da doo da doo da...");

            while (Script.Wait(3.0f)) yield return 0;

            Dialog.SayAndContinue(pl, "Dad?" );

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(dad,
                "What's hangin', son?\nWhat've you got there?");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayByName("Bravelix", "It's my toy... from my Taco King kid's meal.", Color.Magenta);

            while (Script.Wait(0.5f)) yield return 0;
            Image img = ImageDepot.AcquireImage(Path.Combine("Image", "house", "kingToy"));
            if (img != null)
                ShowPocketItemState.Show(img);
            yield return 0;

            while (ShowPocketItemState.inst.IsOnStack)
                yield return 0;

            if (img != null)
                ImageDepot.ReleaseImage(ref img);

            while (Script.Wait(0.5f)) yield return 0;

            Dialog.SayAndContinue(dad,
                "Oh I see... it's the King.\nYou understand what it means to put him in our time capsule?");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(pl,
                "We're sending him to the future, right?");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(dad,
                "That's right. We'll bury our time capsule right here in the garden.\n" + 
                "When you see the King again, you'll be an adult like me.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(dad,
                "You should remember his name when you meet again.\n" + 
                "It's important to let your friends know that you never forgot them.");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(dad,
                "What is the King's name?");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            Dialog.SayAndContinue(pl,
                "I wrote it on him right here, see?\nHis name is--");

            while (Dialog.IsWaitingForContinue)
                yield return 0;

            ScreenTransition.DoStandardScriptTransition();
            while (ScreenTransition.IsNotFullyObscured)
                yield return 0;

            pl.StopContextualAnimation();
            Bravelix.AdvanceStory(Bravelix.StoryProgress.DreamedOfDad);
            Script.CleanupScene();
            PlayGameState.Instance.LoadMap("house");
        }

        #region Stuff for after the Flight Ride

        public static IEnumerable<int> EnterBedroom()
        {
            Player pl = Player.ThePlayer;

            SetupReturnFromGameScene();

            while (ScreenTransition.IsInTransition)
                yield return 0;

            BravelixDay gd = Bravelix.GetCurrentDay();
            if (gd != null && Winkali.progress >= gd.winkMax)
            {
                Dialog.SayAndContinue(pl, "I can't keep playing. It's too late.");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }
            else
            {

                int chosenIndex = -1;
                Dialog.Say(pl, "Man... this is a lot to deal with. I should stop for now.\nIt's back to work in the morning.");
                Dialog.OfferUnspokenChoices(new string[]{
                    "I'm done for tonight.",
                    "I can't stop now.",
                }, (i) => chosenIndex = i);

                while (chosenIndex == -1)
                    yield return 0;

                Dialog.Clear();

                if (chosenIndex == 1)
                {
                    ScreenTransition.DoStandardScriptTransition();
                    while (ScreenTransition.IsNotFullyObscured)
                        yield return 0;

                    ScreenTransition.SignalGo();
                    Bravelix.wentToBedOnTime = false;
                    Script.CleanupScene();
                    PlayGameState.Instance.LoadMap(Winkali.currentMap);
                    yield break;
                }
            }

            CleanupReturnFromGameScene();
        }

        public static IEnumerable<int> EnterBathroom()
        {
            Player pl = Player.ThePlayer;

            SetupReturnFromGameScene();

            while (ScreenTransition.IsInTransition)
                yield return 0;

            BravelixDay gd = Bravelix.GetCurrentDay();
            if (gd != null && Winkali.progress >= gd.winkMax)
            {
                Dialog.SayAndContinue(pl, "I can't keep playing. It's too late.");
                while (Dialog.IsWaitingForContinue)
                    yield return 0;
            }
            else
            {
                int chosenIndex = -1;
                Dialog.Say(pl, "I feel like I'm getting near the end. I'm afraid to keep going. It's late.");
                Dialog.OfferUnspokenChoices(new string[]{
                    "I'm done for tonight.",
                    "I can't stop now.",
                }, (i) => chosenIndex = i);

                while (chosenIndex == -1)
                    yield return 0;

                Dialog.Clear();

                if (chosenIndex == 1)
                {
                    ScreenTransition.DoStandardScriptTransition();
                    while (ScreenTransition.IsNotFullyObscured)
                        yield return 0;

                    ScreenTransition.SignalGo();
                    Bravelix.wentToBedOnTime = false;
                    Script.CleanupScene();
                    PlayGameState.Instance.LoadMap(Winkali.currentMap);
                    yield break;
                }
            }

            CleanupReturnFromGameScene();
        }

        #endregion

    }
}
