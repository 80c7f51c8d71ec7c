/*
 * Holds the palace level's scripted conversations and the two story-state steps run after a saved
 * game loads. Each conversation is an iterator coroutine: it opens a scene with Script.SetupScene,
 * forwards every frame of each Script.SayWait line by yielding 0, and closes with
 * Script.CleanupScene, so the caller must keep stepping it to the end or the scene is never
 * cleaned up. LloydBanquetConvo2 adds a repeating choice menu that gets its answer back through
 * Script.chooseIndex and the cached delegate acb, and it keeps lloydExplainsHimself set across
 * runs. Both Kamal forest talks branch on whether the garden holds a Firethorn. The load steps
 * read Winkali.progress to place, show or hide characters, toggle map events and placements, and
 * start at most one follow-up script each.
 */
using System;
using System.Collections.Generic;
using Clunky;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace TheGame {
  public static partial class ThePalaceLevel {
    #region Guard conversations

    /// <summary>
    /// The values SayWait yields are discarded; the inner foreach yields 0 once for each of them,
    /// so a line takes as many frames as SayWait's enumeration does, and the next line starts only
    /// after that enumeration ends.
    /// </summary>
    public static IEnumerable<int> GuardConvo1(Player wink, Dude d) {
      // SetupScene takes the player and the speaker. CleanupScene is the last statement, so if the
      // caller stops enumerating before the end, the cleanup never runs.
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Welcome to the Royal Guard, friend.")) yield return 0;
      foreach (int n in Script.SayWait(d, "The King chooses the best men of the wild to serve.")) yield return 0;
      foreach (int n in Script.SayWait(d, "You should be very proud.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Same shape as GuardConvo1: setup, three lines from the guard in order, then cleanup.
    /// </summary>
    public static IEnumerable<int> GuardConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Remember you are no longer a wildman.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Today you join the Royal Guard.")) yield return 0;
      foreach (int n in Script.SayWait(d, "You should be like a rock, unwavering.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Two lines only. Otherwise this follows the same setup, line and cleanup pattern as the other
    /// guard conversations.
    /// </summary>
    public static IEnumerable<int> GuardConvo3(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "You may feel excitement on this day, but hold back.")) yield return 0;
      foreach (int n in Script.SayWait(d, "You are now a gentleman of honor and discipline.")) yield return 0;
      Script.CleanupScene();
    }
    #endregion

    /// <summary>
    /// Each conversation is a coroutine: every yield return 0 hands control back for one frame, and
    /// SetupScene must be paired with CleanupScene at the end.
    /// </summary>
    public static IEnumerable<int> KingBanquetConvo(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Winkali, my friend.")) yield return 0;
      // The \n puts a line break inside the spoken text, so this single SayWait call covers both
      // halves of the sentence.
      foreach (int n in Script.SayWait(d, "This court may seem like an odd mix,\nbut we are a family.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Today you will swear an oath to serve.")) yield return 0;
      foreach (int n in Script.SayWait(d, "This should not be taken lightly.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// A short two-line greeting that follows the same pattern as the banquet talks around it.
    /// </summary>
    public static IEnumerable<int> KamalBanquetConvo(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Welcome, Winkali.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Thank you for joining our table.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Plain two-line greeting. It touches no story flags, so it can be replayed any number of
    /// times.
    /// </summary>
    public static IEnumerable<int> LloydBanquetConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Welcome, Winkali.")) yield return 0;
      foreach (int n in Script.SayWait(d, "I may not look like much,\nbut I eat a lot.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Shared by every run of LloydBanquetConvo2. It stays null until the first menu is built. The
    /// lambda it holds only writes Script.chooseIndex, so one instance serves all runs.
    /// </summary>
    private static Dialog.OnChoiceDelegate acb;

    /// <summary>
    /// Unlike the fixed talks, this one loops over a four-option menu until the player leaves, and
    /// it reads and writes the static lloydExplainsHimself so the fourth option changes once Lloyd
    /// has introduced himself.
    /// </summary>
    public static IEnumerable<int> LloydBanquetConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "So you made it back. Well done.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Onija is upstairs with the Beacon,\nand the Judge is coming.")) yield return 0;
      bool isDone = false;

      // Loops until the player picks the fourth option after lloydExplainsHimself is set; options
      // 0 to 2 can be asked any number of times.
      while (!isDone) {
        // Say is used instead of SayWait, so the prompt stays up while the choices are offered,
        // without waiting here for a continue.
        Dialog.Say(d, "Anything else you want to know?");
        // Must be reset before OfferChoices, since a stale index would skip the wait loop below
        // and replay the previous answer.
        Script.chooseIndex = -1;
        string[] choices = {
          "What is the Beacon?",
          "What is the Judge?",
          "Who is the King?",
          lloydExplainsHimself ? "I must go." : "Who are you?"
        };
        // The delegate is created once and cached in acb, so each pass of the menu reuses the same
        // instance instead of allocating a new one.
        if (acb == null) {
          // The lambda captures no locals and only writes a static field, which is why a single
          // cached instance can be reused across passes and runs.
          acb = new Dialog.OnChoiceDelegate((int i) => {
            Script.chooseIndex = i;
          });
        }
        // The choice strings and the callback go in together; the callback's index matches the
        // position in choices, 0 to 3.
        Dialog.OfferChoices(choices, acb);
        // The choice delegate sets chooseIndex to the picked index; -1 is the "no answer yet"
        // marker, so reset it before every menu or the last answer would be reused.
        while (Script.chooseIndex == -1)
          yield return 0;
        // Waits for the player to dismiss the choice text before the answer lines start, so they
        // do not overlap.
        while (Dialog.IsWaitingForContinue)
          yield return 0;
        // Each index plays the answer for the option at the same position in choices. Any other
        // value matches no branch and the loop shows the menu again.
        if (Script.chooseIndex == 0) {
          foreach (int n in Script.SayWait(d, "The Beacon is a device formed of vegetation by the King's magic.")) yield return 0;
          foreach (int n in Script.SayWait(d, "The roots of the Beacon snake through time and space,\nand through its lense we may peer upon distant worlds.")) yield return 0;
          foreach (int n in Script.SayWait(d, "But it is also an alarm to call forth the Judge,\nas Onija has foolishly done.")) yield return 0;
        }
        else if (Script.chooseIndex == 1) {
          foreach (int n in Script.SayWait(d, "The Judge is a being of monsterous power. It roams the heavens, keeping watch from afar.")) yield return 0;
          foreach (int n in Script.SayWait(d, "When the King's works are ready to be judged,\nthe Beacon calls forth Judgement.")) yield return 0;
          foreach (int n in Script.SayWait(d, "The one who holds the power of the Spear shall represent the Earth.\nThat is you, Winkali.")) yield return 0;
          foreach (int n in Script.SayWait(d, "If you do not pass the Judge's trial, then\nall we know shall be annihilated.")) yield return 0;
        }
        else if (Script.chooseIndex == 2) {
          foreach (int n in Script.SayWait(d, "The King is an ancient being from another realm.\nHe was long ago banished to our world for his sins.")) yield return 0;
          foreach (int n in Script.SayWait(d, "And so he is trapped here until the Judge allows him to leave.\nHe toys with life, bending it to his will.")) yield return 0;
          foreach (int n in Script.SayWait(d, "Through the ages he has created and guided many peoples,\nlike ourselves.")) yield return 0;
          foreach (int n in Script.SayWait(d, "Only when his works satisfy the Judge, may the King go free.")) yield return 0;
        }
        else if (Script.chooseIndex == 3) {
          // The same flag that picked the fourth label picks the branch here, so the label shown
          // and the answer played always agree within a pass.
          if (!lloydExplainsHimself) {
            foreach (int n in Script.SayWait(d, "I am Lloyd Floyd, the King's accountant.")) yield return 0;
            // The player character speaks here: SayWait accepts wink as well as a Dude, so the
            // scene can switch speakers between lines.
            foreach (int n in Script.SayWait(wink, "Accountant?")) yield return 0;
            foreach (int n in Script.SayWait(d, "I count things. Or rather, I maintain the living machinery\nwhich is keeping count of all sorts of things.")) yield return 0;
            foreach (int n in Script.SayWait(d, "This Arbolisk itself is a great counting machine.\nIts roots spread across the land, absorbing and manipulating information.")) yield return 0;
            foreach (int n in Script.SayWait(d, "The King's magic works in strange ways.")) yield return 0;
            foreach (int n in Script.SayWait(d, "Few others know so many of the King's secrets,\nso Onija has chosen not to dispatch me yet.")) yield return 0;
            // Stored outside the method, so the flag survives this scene and the "Who are you?"
            // answer plays only once.
            lloydExplainsHimself = true;
          }
          else {
            foreach (int n in Script.SayWait(d, "Winkali, if you succeed then I will see to it\nthat you become a legend.")) yield return 0;
            foreach (int n in Script.SayWait(d, "I will use the King's machinery to capture your story\nand entwine it with the lives of your descendants for generations to come.")) yield return 0;
            foreach (int n in Script.SayWait(d, "This shall be my gift to you.")) yield return 0;
            // This is the only exit from the loop. Options 0 to 2 never set it.
            isDone = true;
          }
        }
      }
      // Reached only after isDone is set, so every run that completes leaves the scene cleaned up.
      Script.CleanupScene();
    }

    /// <summary>
    /// A single-line talk; it has the same setup and cleanup pairing as the longer scripts.
    /// </summary>
    public static IEnumerable<int> LabalabaBanquetConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Get your own seat!")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Single line. The text uses \n to break the reply across two lines.
    /// </summary>
    public static IEnumerable<int> LabalabaBanquetConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "You think I will wait for you?\nI am eating NOW!")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Two lines from the same speaker, then cleanup.
    /// </summary>
    public static IEnumerable<int> GwayBanquetConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Rumors and secrets are swirling.\nBut I will not speak of them.")) yield return 0;
      foreach (int n in Script.SayWait(d, "I fear that something bad is coming.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Three lines from the same speaker, then cleanup. Nothing here depends on story progress.
    /// </summary>
    public static IEnumerable<int> GwayBanquetConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "I have served the King since I hatched.")) yield return 0;
      foreach (int n in Script.SayWait(d, "We traveled far together,\nand settled in this land.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Be thankful for this bounty.\nIt may not last.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Two fixed lines from the same speaker, then cleanup.
    /// </summary>
    public static IEnumerable<int> AvenBanquetConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "I have given all I have for the King's court.")) yield return 0;
      foreach (int n in Script.SayWait(d, "May the sun shine on this land until our judgement day.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Two fixed lines from the same speaker, then cleanup.
    /// </summary>
    public static IEnumerable<int> AvenBanquetConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "We have reached great heights under the King's rule.")) yield return 0;
      foreach (int n in Script.SayWait(d, "And greater heights await us.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Two fixed lines from the same speaker, then cleanup.
    /// </summary>
    public static IEnumerable<int> HermitisBanquetConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "I never feel right at parties.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Would anyone care if I hid in my shell?")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// Two fixed lines from the same speaker, then cleanup.
    /// </summary>
    public static IEnumerable<int> HermitisBanquetConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Everyone thinks the King is such a big deal.")) yield return 0;
      foreach (int n in Script.SayWait(d, "I guess he is a big deal to us...\nBut what do we know.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// The speaker switches between d and wink line by line. The order of the foreach statements is
    /// the order of the exchange.
    /// </summary>
    public static IEnumerable<int> Labalaba1ForestConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "YOU were supposed to protect us! YOU are WEAK!")) yield return 0;
      foreach (int n in Script.SayWait(wink, "I... am sorry.\nHow did you all escape?")) yield return 0;
      foreach (int n in Script.SayWait(d, "See these wings, genius?\nWe saved Lady Kamal.")) yield return 0;
      foreach (int n in Script.SayWait(d, "That is more than YOU did.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// A three-line exchange: d, then wink, then d.
    /// </summary>
    public static IEnumerable<int> Labalaba2ForestConvo1(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "That bald FREAK almost got Lady Kamal!\nBut we fluttered her out of there.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "But... you are bald.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Labalabas are SUPPOSED to be bald.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// A longer exchange that alternates speakers. It has no branches, so every run plays the same
    /// lines in the same order.
    /// </summary>
    public static IEnumerable<int> Labalaba1ForestConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "You came back!")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Do you understand me finally?")) yield return 0;
      foreach (int n in Script.SayWait(d, "No! The King...")) yield return 0;
      foreach (int n in Script.SayWait(d, "The King is where your fairytales tell you he is.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Onija did not take him.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Onija stays at the palace all the time! It is true!")) yield return 0;
      foreach (int n in Script.SayWait(d, "She has eyes and hands everywhere too.")) yield return 0;
      foreach (int n in Script.SayWait(d, "There are bugs watching us everywhere!")) yield return 0;
      foreach (int n in Script.SayWait(wink, "What do you mean?\nWhat are these 'bugs'?")) yield return 0;
      foreach (int n in Script.SayWait(d, "They crawl on the trees, in the dirt, flying in the sky...\nThey are everywhere.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "We did not see any bugs.")) yield return 0;
      foreach (int n in Script.SayWait(d, "Not like these. You cannot see them easily.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// A fixed dialogue that alternates between d and wink. It changes no state beyond the scene
    /// setup and cleanup.
    /// </summary>
    public static IEnumerable<int> Labalaba2ForestConvo2(Player wink, Dude d) {
      Script.SetupScene(wink, d);
      foreach (int n in Script.SayWait(d, "Hello Winkali.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Hello.")) yield return 0;
      foreach (int n in Script.SayWait(d, "I was at the palace once.")) yield return 0;
      foreach (int n in Script.SayWait(d, "There was a meeting of peace for the hills.")) yield return 0;
      foreach (int n in Script.SayWait(d, "But Onija asked to see me alone.")) yield return 0;
      foreach (int n in Script.SayWait(d, "When I met her, there were other people there too.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "People? People like us?")) yield return 0;
      foreach (int n in Script.SayWait(d, "Yes, they wore swords and fought for her.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Do you know their name?")) yield return 0;
      foreach (int n in Script.SayWait(d, "One was called Guthrum.")) yield return 0;
      foreach (int n in Script.SayWait(d, "He said they have waited for centuries to find Winkali.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Me?")) yield return 0;
      foreach (int n in Script.SayWait(d, "I am sorry, but it is true!")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// The speaker is named kamal here. Several lines pass an avatar callback that draws one of
    /// Onija's faces, and the block after the shared lines switches those faces off again.
    /// </summary>
    public static IEnumerable<int> KamalForestConvo1(Player wink, Dude kamal) {
      Script.SetupScene(wink, kamal);
      foreach (int n in Script.SayWait(kamal, "Hello again.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Hello.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "You have found a way to fight Onija. Excellent.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "I don't know... yet.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "No matter. The Labalabas can hold her off while you search.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Can she be expected to listen to them?")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "I should hope so. She was the broodmother they were laid to.")) yield return 0;

      foreach (int n in Script.SayWait(wink, "These Labalabas have been saying the strangest things!\nThat the plants are shifting across time and space.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "See this trinket?\nThey say it was dropped by a traveler from another world.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "I see.")) yield return 0;
      foreach (int n in Script.SayWait(wink, "They also say that Onija is Aji, by some kind of operation.\nThat the king did this to control her until \"judgement day\".")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Is it true?")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "I am not certain. I have heard such stories before, but...")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "The Labalabas heard such things?\nThrough the plants?")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "That is unexpected.")) yield return 0;
      // The avatar lambda gets a frame number n from SayWait and passes it through, so the face
      // can animate while the line is shown. onOff: true switches that face on.
      foreach (int n in Script.SayWait(kamal, "Onija clouds many of her true feelings from others.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking0, onOff: true, frame: n))) yield return 0;
      foreach (int n in Script.SayWait(kamal, "Although anger and fear seem to cloud this moment clearly.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.CrushedFear0, onOff: true, frame: n))) yield return 0;
      // The extra block plays only when the garden already holds a Firethorn; without one the talk
      // goes straight to the closing lines at the end.
      if (TheGarden.HasFlower(GardenFlower.Species.Firethorn)) {
        foreach (int n in Script.SayWait(kamal, "You seem to have purchased your first drug since leaving the lowlands.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking0, onOff: true, frame: n))) yield return 0;
        foreach (int n in Script.SayWait(wink, "Yes, and it was only given to me with the promise that\nI would talk to the Judge about the Earth.")) yield return 0;
        foreach (int n in Script.SayWait(kamal, "I see.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking1, onOff: true, frame: n))) yield return 0;
        foreach (int n in Script.SayWait(kamal, "I hope your quest may succeed.")) yield return 0;
        foreach (int n in Script.SayWait(kamal, "But remember, visiting the realm of the plants brings you one step closer to them.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking2, onOff: true, frame: n))) yield return 0;
        foreach (int n in Script.SayWait(wink, "How long do they stay here among the living?")) yield return 0;
        foreach (int n in Script.SayWait(kamal, "It is hard to say. A few weeks usually, maybe a month at most.")) yield return 0;
        foreach (int n in Script.SayWait(kamal, "But your body will begin to change as it gets addicted to them.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking4, onOff: true, frame: n))) yield return 0;
        foreach (int n in Script.SayWait(wink, "What is happening to me?!")) yield return 0;
        foreach (int n in Script.SayWait(kamal, "Ah. The plants are returning you to our world.\nI expect this is only due to contact with them.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking0, onOff: true, frame: n))) yield return 0;
        foreach (int n in Script.SayWait(kamal, "But often, when plants cast people away...\nthey send their \"own\" to replace them.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking4, onOff: true, frame: n))) yield return 0;
        foreach (int n in Script.SayWait(wink, "So they will send another Winkali to walk the Earth?!")) yield return 0;
        foreach (int n in Script.SayWait(kamal, "I would not worry too much about that unless you begin to transform\ninto a plant while you are still here.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking5, onOff: true, frame: n))) yield return 0;
        // This avatar call passes no frame, so the face is drawn with RenderFace's default frame
        // argument rather than the one SayWait supplies.
        foreach (int n in Script.SayWait(wink, "BY THE BUSHES! STOP IT!", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Alarmed, onOff: true))) yield return 0;
        foreach (int n in Script.SayWait(kamal, "Of course you might...", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Alarmed, onOff: true, frame: n))) yield return 0;
      }
      // These three closing lines play whether or not the Firethorn block ran.
      foreach (int n in Script.SayWait(kamal, "Visiting the Heaven of the Plants does things to living bodies.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking3, onOff: true, frame: n))) yield return 0;
      // Like the alarmed face above, this one leaves frame at its default.
      foreach (int n in Script.SayWait(kamal, "Some alterations may be temporary,\nbut your body only really adjusts to that environment.", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking4, onOff: true))) yield return 0;
      foreach (int n in Script.SayWait(kamal, "But others may be permanent.\nWho knows how they might change your neck?", avatar: (n) => Onija.inst.RenderFace(Onija.FaceReaction.Thinking5, onOff: true, frame: n))) yield return 0;

      // Faces were switched on with onOff: true during the lines above; they are switched off here
      // so they do not stay on screen after the scene.
      Onija.inst.RenderFace(Onija.FaceReaction.Happy0, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking6, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking0, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.CrushedFear0, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking1, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking2, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking3, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking4, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Thinking5, onOff: false);
      Onija.inst.RenderFace(Onija.FaceReaction.Alarmed, onOff: false);

      // Runs after the faces are switched off, so the scene ends without leftover face overlays.
      Script.CleanupScene();
    }

    /// <summary>
    /// A short check-in. On the first run without a Firethorn it also grants the flower and waits
    /// for its sprout display to finish.
    /// </summary>
    public static IEnumerable<int> KamalForestConvo2(Player wink, Dude kamal) {
      Script.SetupScene(wink, kamal);
      foreach (int n in Script.SayWait(kamal, "You have returned! That is good news.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "My Labalabas are restless. I am not sure how\nmuch longer I can quell their anger.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "Have you found the King? Or a way to defeat Onija?")) yield return 0;
      foreach (int n in Script.SayWait(wink, "Not yet.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "Please, keep trying.")) yield return 0;

      // The Firethorn is granted only once; if the garden already holds it, the blessing and
      // sprout are skipped.
      if (!TheGarden.HasFlower(GardenFlower.Species.Firethorn)) {
        foreach (int n in Script.SayWait(kamal, "May the Spirit of the Firethorn be with you on your journey.")) yield return 0;
        // The Firethorn is added through the sprout display, so once this branch has run, the
        // HasFlower test above fails on later runs.
        ShowFlowerState.MagicSprout(GardenFlower.Species.Firethorn, false);
        // One frame is yielded so the sprout state can get onto the stack before IsOnStack is
        // polled; polling at once could see it absent and end the wait early.
        yield return 0;
        while (ShowFlowerState.inst.IsOnStack) yield return 0;
      }
      // Reached after the sprout display leaves the stack, or at once if the flower was already
      // held.
      Script.CleanupScene();
    }

    /// <summary>
    /// Three fixed lines from kamal, then cleanup.
    /// </summary>
    public static IEnumerable<int> KamalForestConvo3(Player wink, Dude kamal) {
      Script.SetupScene(wink, kamal);
      foreach (int n in Script.SayWait(kamal, "The Labalabas finally attacked one another\nand flew off crying.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "It was inevitable, I suppose.")) yield return 0;
      foreach (int n in Script.SayWait(kamal, "It takes hard work and faith to hold a family together.\nBut sometimes even that is not enough.")) yield return 0;
      Script.CleanupScene();
    }

    /// <summary>
    /// The speaker stands up, turns to the player, glances toward its destination and back, and
    /// then finishes its lines.
    /// </summary>
    public static IEnumerable<int> IgarosWaterfallConvo1(Player wink, Dude igaros) {
      Script.SetupScene(wink, igaros);
      foreach (int n in Script.SayWait(igaros, "Hello.")) yield return 0;
      igaros.isSitting = false;
      // One frame lets the change to isSitting take effect before facing the player.
      yield return 0;
      // Turns toward the player's current position, read at this frame.
      igaros.FacePosition(wink.Position);
      foreach (int n in Script.SayWait(igaros, "Wait.")) yield return 0;
      // The speaker glances back toward where it was heading, then turns to the player again for
      // the next line.
      igaros.FacePosition(Clunky.Vector3.FromXyAndZ(igaros.destination, 0));
      foreach (int n in Script.SayWait(igaros, "I... I know you!")) yield return 0;
      igaros.FacePosition(wink.Position);
      foreach (int n in Script.SayWait(igaros, "How can that be?!?")) yield return 0;
      foreach (int n in Script.SayWait(igaros, "I know you are our chief Onija,\nbut I do not recall you from before...")) yield return 0;
      foreach (int n in Script.SayWait(igaros, "Did I doze off in my meditations?")) yield return 0;
      Script.CleanupScene();
      yield break;
    }

    /// <summary>
    /// Same sequence as IgarosWaterfallConvo1 with a different speaker, including the stand-up, the
    /// one-frame yield and the glance toward the destination.
    /// </summary>
    public static IEnumerable<int> GlioveseWaterfallConvo1(Player wink, Dude gliovese) {
      Script.SetupScene(wink, gliovese);
      foreach (int n in Script.SayWait(gliovese, "Hello.")) yield return 0;
      gliovese.isSitting = false;
      // As in the Igaros scene, one frame passes after isSitting is cleared before FacePosition is
      // called.
      yield return 0;
      gliovese.FacePosition(wink.Position);
      foreach (int n in Script.SayWait(gliovese, "Wait.")) yield return 0;
      // FromXyAndZ builds a 3D point from the 2D destination with z set to 0, which is what
      // FacePosition takes here.
      gliovese.FacePosition(Clunky.Vector3.FromXyAndZ(gliovese.destination, 0));
      foreach (int n in Script.SayWait(gliovese, "I... I know you!")) yield return 0;
      gliovese.FacePosition(wink.Position);
      foreach (int n in Script.SayWait(gliovese, "How can that be?!?")) yield return 0;
      foreach (int n in Script.SayWait(gliovese, "I know you are our chief Onija,\nbut I do not recall you from before...")) yield return 0;
      foreach (int n in Script.SayWait(gliovese, "Did I doze off in my meditations?")) yield return 0;
      Script.CleanupScene();
      yield break;
    }

    /// <summary>
    /// Runs after a saved game loads; every character state is set from Winkali.progress alone, so
    /// each branch must give the right result for any saved progress value.
    /// </summary>
    public static IEnumerable<int> SetupStoryStateAfterLoad(object playerObject) {
      // Both exits from the banquet are opened only once the second King fight is finished.
      Map.SetEnableEvent("BanquetToTelescope", Winkali.progress >= Winkali.StoryProgress.OpenedPalaceDoor);
      // Uses the same condition as the event above, so the two banquet events are always on or off
      // together.
      Map.SetEnableEvent("BanquetToPalaceHallsScript", Winkali.progress >= Winkali.StoryProgress.OpenedPalaceDoor);

      // set up everyone's states
      Dude d = AI.Get("The Princess");
      // The null check skips a map that has no Princess. When present, she is moved to
      // PrincessSeat whenever progress is at least None.
      if (Winkali.progress >= Winkali.StoryProgress.None && d != null) {
        d.TeleportToRefPoint(Map.GetRefPoint(null, "PrincessSeat"));
      }

      // Every AI.Get result below is null-checked, so a map that lacks a character simply skips
      // that character's setup.
      Dude dudeAgridge = AI.Get("Agridge");
      if (dudeAgridge != null) {
        // Fade 1 shows the character and 0 hides it; Agridge stays visible only before the first
        // Onija fight.
        dudeAgridge.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.FinishedOnijaFight1 ? 1 : 0);
      }

      // This variable holds the character fetched as "Ipo"; the seat and fade below use the same
      // progress cutoff as Agridge.
      Dude dudeGreyhair = AI.Get("Ipo");
      if (dudeGreyhair != null) {
        // Ipo is seated only between None and the first Princess banquet; after that he keeps his
        // loaded position.
        if (Winkali.progress >= Winkali.StoryProgress.None && Winkali.progress < Winkali.StoryProgress.FinishedOnijaFight1) {
          dudeGreyhair.TeleportToRefPoint(Map.GetRefPoint(null, "IpoSeat"));
        }
        // The fade is set even when the teleport above was skipped, so Ipo is hidden from
        // FinishedOnijaFight1 on.
        dudeGreyhair.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.FinishedOnijaFight1 ? 1 : 0);
      }


      // King doesn't render in front of his throne
      Dude dudeKing = AI.Get("The King");
      if (dudeKing != null) {
        // The custom draw plane is set whatever the progress, even when the fade below hides the
        // King.
        dudeKing.SetCustomDrawPlaneInFrontOf(null, "throne");
        // The King is shown only until the first Princess banquet is finished.
        dudeKing.CutToFadeValue(Winkali.progress < Winkali.StoryProgress.FinishedOnijaFight1 ? 1f : 0f);
      }

      // No progress check here, so Onija starts hidden on every load.
      Dude dudeOnija = AI.Get("Onija");
      if (dudeOnija != null) {
        // Onija is always hidden on load; scenes that need her must fade her in themselves.
        dudeOnija.CutToFadeValue(0);
      }

      // After the first Onija fight every non-player character except Lloyd is hidden, overriding
      // the fades set above.
      if (Winkali.progress >= Winkali.StoryProgress.FinishedOnijaFight1) {
        // The match is on templateID, not on the display name, so any character built from the
        // "Lloyd" template stays as it was.
        foreach (Dude npc in AI.nonPlayerDudes) {
          if (npc.templateID != "Lloyd") {
            npc.CutToFadeValue(0f);
          }
        }
      }

      // Progress None means a new game, so the intro starts instead of a resume scene.
      if (Winkali.progress == Winkali.StoryProgress.None) {
        // StartScript hands the intro to the script runner. This method does not wait for it; it
        // carries on to yield break.
        Script.StartScript(WinkaliIntro());
      }
      // No frame is yielded, so the whole setup runs during the first step of the enumeration.
      yield break;
    }

    /// <summary>
    /// Second load step; it casts playerObject to Player, so it must be given the player.
    /// </summary>
    public static IEnumerable<int> SetupStoryStateAfterLoad2(object playerObject) {
      // A non-Player argument makes this cast throw InvalidCastException before any setup runs.
      Player wink = (Player)playerObject;

      // mages etc
      Dude mage1 = AI.Get("Aji Mage 1");
      // All three mages are hidden on every load, whatever the progress.
      Dude mage2 = AI.Get("Aji Mage 2");
      Dude mage3 = AI.Get("Aji Mage 3");
      if (mage1 != null) mage1.CutToFadeValue(0);
      if (mage2 != null) mage2.CutToFadeValue(0);
      if (mage3 != null) mage3.CutToFadeValue(0);


      // The princess is dead at the end
      Dude dudePrincess = AI.Get("The Princess");
      if (dudePrincess != null) {
        // Records whether the dead pose was applied, so the hide below runs only when it was not.
        bool isHandled = false;

        // From the second Princess guard fight on, the Princess is posed dead and seated holding
        // the last frame; at any earlier progress she is hidden.
        if (Winkali.progress >= Winkali.StoryProgress.FinishedPrincessGuardFight2) {
          // NoLoop plays the dead animation once and leaves it on its last frame, which together
          // with isSitting gives the seated pose.
          dudePrincess.PlayAnimation(ThePrincessTemplate.deadAnim.anim, LoopMode.NoLoop);
          dudePrincess.isSitting = true;
          isHandled = true;
        }
        if (!isHandled) {
          dudePrincess.CutToFadeValue(0);
        }
      }

      // hide llama plant
      if (Winkali.progress >= Winkali.StoryProgress.OpenedPalaceDoor) {
        // This method only ever hides the placement; at lower progress it is left as the map
        // loaded it.
        Map.SetPlacementVisible(null, "treeDooRightModel", false);
      }
      // The branches are checked in order and at most one scene starts. The first two tests only
      // match exactly FinishedOnijaFight1 and FinishedPrincessGuardFight2.
      if (Winkali.progress == Winkali.StoryProgress.FinishedOnijaFight1) {
        // Example: at exactly FinishedPrincessGuardFight2 the second branch wins. The third branch
        // would also match that value, but the else-if order means it only handles progress after
        // FinishedPrincessGuardFight2 and before DefeatedOnija. Any other value starts nothing.
        Script.StartScript(FallFromPalaceScene());
      }
      else if (Winkali.progress == Winkali.StoryProgress.FinishedPrincessGuardFight2) {
        Script.StartScript(IpoLastScene());
      }
      else if (Winkali.progress >= Winkali.StoryProgress.FinishedPrincessGuardFight2 && Winkali.progress < Winkali.StoryProgress.DefeatedOnija) {
        // Started here only when neither exact match above applied, so one load never starts two
        // of these scenes.
        Script.StartScript(ApproachTreeEntryScene());
      }
      yield break;
    }

    /// <summary>
    /// Matches only the ambient sound at location "ambientBanquet1".
    /// </summary>
    static bool FirstLevelAmbientSoundFilter(AmbientSound amb) {
      // String == is an ordinal, case-sensitive comparison, so the location must match exactly.
      return amb.soundEffectLocation == "ambientBanquet1";
    }

    /// <summary>
    /// Matches only characters named "Dragonfly".
    /// </summary>
    static bool FirstLevelVegFilter(Dude d) {
      // Compares the character's name, which is not the templateID used in the hide loop above,
      // and the match is exact and case-sensitive.
      return d.name == "Dragonfly";
    }
  }
}
