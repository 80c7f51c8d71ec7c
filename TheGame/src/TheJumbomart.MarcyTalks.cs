/*
 * Runs Marcy's shop conversations as coroutines: each method yields ints, passes on every value
 * from Script.SayWait or Script.SayChoose, and reads Script.chooseIndex once a choice is made.
 * Each scene is bracketed by Script.SetupScene and Script.CleanupScene. The garden drives the
 * branching. The lavender offer uses shorter wording once a pansy exists. The third talk raises
 * the seeds only after a pansy or lavender has sprouted, then chains into a seed offer through
 * Script.StartScript while either flower is missing. The fields beenToldAboutSeeds and
 * finishedMarcyConvo3 carry state between calls.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Clunky;

namespace TheGame
{
    public static partial class TheJumbomart
    {
        public static IEnumerable<int> MarcyGiveLavenderSeedConvo(Player bravelix, Dude marcy)
        {
            // This returns before SetupScene, so no scene is set up and no CleanupScene is needed;
            // a player who already has lavender gets no conversation at all.
            if (TheGarden.HasFlower(GardenFlower.Species.Lavender))
                yield break;
            Script.SetupScene(bravelix, marcy);

            bool wantBuySeeds = false;
            // This is recomputed from the garden on every run, so owning a pansy counts as already
            // having heard the pitch and jumps straight to the short offer.
            beenToldAboutSeeds = TheGarden.HasFlower(GardenFlower.Species.Pansy);
            if (!beenToldAboutSeeds)
            {
                foreach (var i in Script.SayChoose(marcy, "So... You wanna buy some of the good stuff?", new string[] { "What?", "Uh, no thanks." }))
                    yield return i;

                // Index 0 is "What?". Picking "Uh, no thanks." here or at either later prompt
                // leaves wantBuySeeds false, so the talk ends with "Cool. Cool."
                if (Script.chooseIndex == 0)
                {
                    beenToldAboutSeeds = true;
                    foreach (var i in Script.SayChoose(marcy,
                        "Seeds, man. I've got a stash of premo seeds for growing your own bud.\nThat's the best way to do it. All natural.",
                        new string[] { "You're really doing this at work?", "Uh, no thanks." }))
                        yield return i;

                    if (Script.chooseIndex == 0)
                    {

                        foreach (var i in Script.SayChoose(marcy, "It's fine. Nobody cares. You buying or what?",
                            new string[] { "Sure.", "Uh, no thanks." }))
                            yield return i;
                        wantBuySeeds = (Script.chooseIndex == 0);
                    }
                }
            }
            else
            {
                foreach (var i in Script.SayChoose(marcy, "Got a fresh supply of the good stuff.\nThis is the new shit. You buying?",
                    new string[] { "Sure.", "Uh, no thanks." }))
                    yield return i;
                wantBuySeeds = (Script.chooseIndex == 0);
            }

            if (wantBuySeeds)
            {
                // The coroutine yields once before checking IsOnStack, then stays paused for as
                // long as the flower screen is on the state stack, so Marcy's follow-up line
                // appears only after that screen closes.
                ShowFlowerState.GiveSeed(GardenFlower.Species.Lavender);
                yield return 0;
                while (ShowFlowerState.inst.IsOnStack)
                    yield return 0;
                
                foreach (var i in Script.SayWait(marcy, "This one smells SO good. You're gonna love it."))
                    yield return i;
            }
            else
            {
                foreach (var i in Script.SayWait(marcy, "Cool. Cool."))
                    yield return i;
            }

            
            Script.CleanupScene();
        }

        public static IEnumerable<int> MarcyTalk3(Player bravelix, Dude marcy)
        {
            // Once the full talk has played, later calls get this single line; the seed chaining
            // at the end still runs after this branch.
            if (finishedMarcyConvo3)
            {
                Script.SetupScene();
                foreach (var i in Script.SayWait(marcy, "This place sucks."))
                    yield return i;
                Script.CleanupScene();
            }
            else
            {
                Script.SetupScene(bravelix, marcy);
                foreach (var i in Script.SayWait(marcy, "Hey, you hear Wayne got fired?"))
                    yield return i;

                foreach (var i in Script.SayWait(bravelix, "Oh?"))
                    yield return i;

                foreach (var i in Script.SayWait(marcy, "Wanda said he punched you."))
                    yield return i;

                foreach (var i in Script.SayWait(bravelix, "He did."))
                    yield return i;

                foreach (var i in Script.SayChoose(marcy, "That's messed up. I guess he deserved to be fired.", new string[] { "Yeah.", "I kind of started it." }))
                    yield return i;
                switch (Script.chooseIndex)
                {
                    case 1:
                        foreach (var i in Script.SayWait(marcy, "Really? Dude..."))
                            yield return i;
                        foreach (var i in Script.SayWait(marcy, "Don't tell Wanda. She'd probably fire you, too."))
                            yield return i;
                        break;
                }

                var pansy = TheGarden.GetFlower(GardenFlower.Species.Pansy);
                var lavender = TheGarden.GetFlower(GardenFlower.Species.Lavender);
                // Marcy's seeds count as proven to be flowers only once either pansy or lavender
                // has reached at least Sprout. Seeds that were planted but haven't sprouted
                // don't trigger the confrontation.
                bool seedsFromMarcy = (pansy != null && pansy.status >= GardenFlower.Status.Sprout)
                    || (lavender != null && lavender.status >= GardenFlower.Status.Sprout);

                if (seedsFromMarcy)
                {
                    foreach (var i in Script.SayWait(bravelix, "Hey, uh, you've been selling me flower seeds."))
                        yield return i;
                    foreach (var i in Script.SayWait(marcy, "Yeah?"))
                        yield return i;
                    foreach (var i in Script.SayWait(bravelix, "Yeah. You said these seeds were for growing \"premo bud\"."))
                        yield return i;

                    // The choice is built by hand instead of through SayChoose so that option 1
                    // can get a Strong motivation requirement. chooseIndex is reset to -1 as a
                    // sentinel that the callback overwrites; the code then waits for a pick and
                    // again until the dialog stops waiting for continue.
                    Dialog.Say(marcy, "Flower buds, man.");
                    Script.chooseIndex = -1;
                    Dialog.OfferChoices(new string[] { "Fine.", "You were fucking with me." }, i => { Script.chooseIndex = i; });
                    Bravelix.SetChoiceMotivationRequirement(1, Clunky.Motivation.Strong);

                    while (Script.chooseIndex == -1)
                        yield return 0;
                    while (Dialog.IsWaitingForContinue)
                        yield return 0;

                    switch (Script.chooseIndex)
                    {
                        case 0:
                            break;
                        case 1:
                            foreach (var i in Script.SayWait(marcy, "Yes, I was."))
                                yield return i;
                            break;
                    }
                }

                // Marks the long talk as done, so later calls take the one-line branch.
                finishedMarcyConvo3 = true;
                Script.CleanupScene();
            }

            // This runs after either branch. With no pansy, the first seed talk starts; otherwise,
            // with no lavender, the second starts; with both flowers, nothing follows.
            if (!TheGarden.HasFlower(GardenFlower.Species.Pansy))
                Script.StartScript(MarcyGiveSeed1Convo(bravelix, marcy));
            else if (!TheGarden.HasFlower(GardenFlower.Species.Lavender))
                Script.StartScript(MarcyGiveSeed2Convo(bravelix, marcy));
        }
    }
}
