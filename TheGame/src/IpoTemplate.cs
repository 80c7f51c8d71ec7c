/*
 * Defines the non-player character Ipo: its static animation and sound assets, which of them get
 * loaded for the current story stage, how it is set up when spawned, and the dialogue scripts
 * started when the player talks to it. AcquireAssets and SetupForSpawn both read Winkali.progress,
 * so the shroud visuals exist only before the IpoToBedroom stage. Talk.OnInteract compares
 * progress against ordered StoryProgress stages and starts at most one conversation coroutine.
 * Each conversation is an iterator, bracketed by Script.SetupScene and Script.CleanupScene, that
 * yields 0 while a dialogue line or choice is still pending so the script runner can resume it
 * later.
 */
namespace TheGame {
public class IpoTemplate : Clunky.NonPlayerDudeTemplate {
    /// <summary>
    /// Default four-direction standing set passed to the base constructor. The FrontRight entry
    /// reuses the left-facing sheet with the third constructor flag set to true, unlike the
    /// FrontLeft entry.
    /// </summary>
    public static Clunky.Locomotion.DirectionalAnim[] standAnims = {
	new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "standFAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false),
	new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "standLAnim"),
	    Clunky.Locomotion.AnimDirection.FrontLeft, false, false),
	new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "standLAnim"),
	    Clunky.Locomotion.AnimDirection.FrontRight, true, false),
	new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "standBAnim"),
	    Clunky.Locomotion.AnimDirection.Back, false, false)
    };
    /// <summary>
    /// Single-frame-set replacement for the whole standing set, installed by SetupForSpawn before
    /// the IpoToBedroom stage.
    /// </summary>
    public static Clunky.Locomotion.DirectionalAnim shroudF
	= new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "shroudStandFAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false);
    /// <summary>
    /// Only acquired when progress is at least IpoMissing but still below IpoToBedroom.
    /// </summary>
    public static Clunky.Locomotion.DirectionalAnim shroudDisperse
	= new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "shroudDisperseAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false);
    /// <summary>
    /// Loaded from the "megan" folder, not "ipo", and acquired only when progress equals
    /// FinishedPrincessGuardFight1 exactly.
    /// </summary>
    public static Clunky.Locomotion.DirectionalAnim meganStandF
	= new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("megan", "standFAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false);
    public static Clunky.Locomotion.DirectionalAnim meganGoStraightAnim
	= new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "meganGoStraightAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false);
    public static Clunky.Locomotion.DirectionalAnim meganGoBack
	= new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "meganGoBackAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false);
    public static Clunky.Locomotion.DirectionalAnim singAnim
	= new Clunky.Locomotion.DirectionalAnim(
	    System.IO.Path.Combine("ipo", "singAnim"),
	    Clunky.Locomotion.AnimDirection.Front, false, false);
    /// <summary>
    /// Stays null until AcquireAssets loads it under the name "ipoReveal1".
    /// </summary>
    public static Clunky.SoundEffectContent revealSound = null;

    public override void AcquireAssets() {
	base.AcquireAssets();
	// The palace scenes play these at any stage, so they are loaded with the template.
	base.Acquire(ref IpoTemplate.meganGoStraightAnim);
	base.Acquire(ref IpoTemplate.meganGoBack);
	base.Acquire(ref IpoTemplate.singAnim);
	// Example: at IpoMissing both tests pass, so shroudF, shroudDisperse and revealSound are all
	// loaded; at IpoToBedroom or later, none of the three are loaded.
	if(Winkali.progress < Winkali.StoryProgress.IpoToBedroom) {
	    base.Acquire(ref IpoTemplate.shroudF);

	    if(Winkali.progress >= Winkali.StoryProgress.IpoMissing) {
		base.Acquire(ref IpoTemplate.shroudDisperse);
		base.Acquire(ref IpoTemplate.revealSound, "ipoReveal1");
	    }
	}
	// An equality test, so meganStandF is loaded for that single stage only, not from that stage
	// onward.
	if(Winkali.progress == Winkali.StoryProgress.FinishedPrincessGuardFight1) {
	    base.Acquire(ref IpoTemplate.meganStandF);
	}
    }
    /// <summary>
    /// Every optional asset is released whatever the current progress, in exact reverse of the
    /// acquire order. The base class is released last, mirroring AcquireAssets, which calls the
    /// base first.
    /// </summary>
    public override void ReleaseAssets() {
	base.Release(ref IpoTemplate.meganStandF);

	base.Release(ref IpoTemplate.revealSound);
	base.Release(ref IpoTemplate.shroudDisperse);
	base.Release(ref IpoTemplate.shroudF);
	base.Release(ref IpoTemplate.singAnim);
	base.Release(ref IpoTemplate.meganGoBack);
	base.Release(ref IpoTemplate.meganGoStraightAnim);
	base.ReleaseAssets();
    }

    /// <summary>
    /// Interaction handler attached to each spawned Ipo by SetupForSpawn; it maps the story stage
    /// to a conversation.
    /// </summary>
    public class Talk : Clunky.Talky {
	public override void OnInteract(Clunky.Player player) {
	    // The interaction is ended before any script starts; the branches below only queue a
	    // coroutine with Script.StartScript.
	    this.dude.EndInteract();

	    // Progress from PrincessGuardFound up to, but not including, IpoToBedroom matches neither
	    // outer branch, so talking in that range starts nothing.
	    if(Winkali.progress < Winkali.StoryProgress.PrincessGuardFound) {
		Clunky.Script.StartScript(IpoTemplate.BanquetConvo(player,
		    this.dude));
	    }
	    else if(Winkali.progress >= Winkali.StoryProgress.IpoToBedroom) {
		// Each test is an upper bound, checked in order, so the first stage the progress has not
		// yet reached selects the script. Example: at exactly GotBangle2 the SpaceMines,
		// DonatedSoulSphere and GotBangle2 tests all fail, and the GotJadeUrn test starts
		// AfterTavrosConvo. The ranges [DonatedSoulSphere, GotBangle2) and [DiscoveredTraitor,
		// DefeatingBowJooin) have empty branches and start nothing.
		if(Winkali.progress < Winkali.StoryProgress.SpaceMines) {
		    Clunky.Script.StartScript(IpoTemplate.BeforeLyreConvo(
			player, this.dude));
		}
		else if(Winkali.progress
			< Winkali.StoryProgress.DonatedSoulSphere) {
		    Clunky.Script.StartScript(IpoTemplate.AfterLyreConvo(
			player, this.dude));
		}
		else if(Winkali.progress < Winkali.StoryProgress.GotBangle2) {

		} else if(Winkali.progress < Winkali.StoryProgress.GotJadeUrn) {
		    Clunky.Script.StartScript(IpoTemplate.AfterTavrosConvo(
			player, this.dude));
		}
		else if(Winkali.progress < Winkali.StoryProgress.PreClaw) {
		    Clunky.Script.StartScript(IpoTemplate.PreJangLaConvo(player,
			    this.dude));
		}
		else if(Winkali.progress < Winkali.StoryProgress.SawTortoise) {
		    Clunky.Script.StartScript(IpoTemplate.PreZayConvo(player,
			this.dude));
		}
		else if(Winkali.progress
			< Winkali.StoryProgress.DefeatedWyYueen) {
		    Clunky.Script.StartScript(IpoTemplate.PreWyYueenConvo(player,
			this.dude));
		}
		else if(Winkali.progress
			< Winkali.StoryProgress.DiscoveredTraitor) {
		    Clunky.Script.StartScript(IpoTemplate.PreTraitorConvo(
			player, this.dude));
		}
		else if(Winkali.progress < Winkali.StoryProgress.DefeatingBowJooin)
		{

		} else {
		    // From DefeatingBowJooin onward, a script is started only while the "market2" map is
		    // loaded.
		    if(Clunky.Map.IsLoaded("market2")) {
			if(Winkali.progress
				< Winkali.StoryProgress.StartedReturnToPalace2) {
			    // Until StartedReturnToPalace2 is reached, the market level's own return scene
			    // runs in place of a conversation with Ipo.
			    Clunky.Script.StartScript(
				TheMarketLevel.ReturnToPalaceScene());
			} else {
			    Clunky.Script.StartScript(
				IpoTemplate.DefeatedBowJooinConvo(player,
				    this.dude));
			}
		    }
		}
	    }
	}
    }

    /// <summary>
    /// Registers the name "Ipo" with the default standing set; the two other arguments are passed
    /// as null.
    /// </summary>
    public IpoTemplate()
	    : base("Ipo", null, IpoTemplate.standAnims, null) { }
    public override void SetupForSpawn(Clunky.Dude dude) {
	base.SetupForSpawn(dude);
	// Turns off per-direction animation selection, so the single-entry shroud set below is enough
	// for every facing.
	dude.isAnimDirectional = false;

	// A fresh Talk is created for each spawned dude, and its OnInteract works through this.dude.
	dude.myTalky = new IpoTemplate.Talk();

	dude.CutToFadeValue(0);
	dude.color = Clunky.Color.Yellow;

	// Replaces the walker's standing set rather than the template's static standAnims, so only
	// this spawned dude shows the shroud.
	if(Winkali.progress < Winkali.StoryProgress.IpoToBedroom) {
	    dude.myWalky.standAnims = new Clunky.Locomotion.DirectionalAnim[] {
		IpoTemplate.shroudF
	    };
	}
    }

    /// <summary>
    /// Coroutine for the early story stage. Each foreach discards the inner values and yields 0 for
    /// every step, so control returns to the script runner until SayWait finishes.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<int> BanquetConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);

	foreach(var r in Clunky.Script.SayWait(ipo,
		    "Are you really worthy of joining the Royal Guard?", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(ipo, "We will see.", null))
	    yield return 0;

	Clunky.Script.CleanupScene();
    }
    public static System.Collections.Generic.IEnumerable<int> BeforeLyreConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "I think these Glugs know something,\nbut they will not say.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "They are creatures of Netherwater,\nthe realm of primordial waters.", null))
	    yield return 0;
	// Not waited on, so this line is still showing when the choice menu below opens.
	Clunky.Dialog.Say(ipo,
		"I have a hunch our attackers emerged from Netherwater.",
		null);

	// The menu repeats after every answer; only "Okay." (index 3) sets isDone and ends the loop.
	bool isDone = false;
	for(; !isDone; ) {
	    foreach(var r in Clunky.Script.Choose(new string[] {
			"What should we do?",
			"How did you get here?",
			"You left the Princess behind?",
			"Okay."
		    }))
		yield return 0;
	    // Script.chooseIndex is read only after the Choose enumeration has finished, when it holds
	    // the picked option.
	    switch(Clunky.Script.chooseIndex) {
	    case 0:
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "Those men who attacked us, lead by the one called Onija...\nthey are too powerful for us.", null))
		    yield return 0;
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "We need the King's help, but he disappeared.\nI do not know why. He seemed to know Onija.", null))
		    yield return 0;
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "We must learn more about this Onija and find the King.", null))
		    yield return 0;
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "I think these Glugs can tell us more,\nif only they would cooperate.", null))
		    yield return 0;
		break;
	    case 1:
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "I used my feather cape to glide down from the banquet room.", null))
		    yield return 0;
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "I am of the Aven Tribe,\nand I have trained with their aerial scouts.",
			    null))
		    yield return 0;
		break;
	    case 2:
		foreach(var r in Clunky.Script.SayWait(
			    wink, "As her bodyguard, you must not leave her!", null))
		    yield return 0;
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "I-- I had no choice!\nI was no match for those warriors.", null))
		    yield return 0;
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "And neither were you!", null))
		    yield return 0;
		// This nested choice overwrites Script.chooseIndex. That is harmless here, because the
		// outer loop calls Choose again before its next read.
		foreach(var r in Clunky.Script.SayChoose(ipo,
			"But... you are right. I should not have fled.\nThe King would be ashamed of me.",
			"We both failed.", "We must work together."))
		    yield return 0;
		// There is no default case, so any index other than 0 or 1 adds no reply.
		switch(Clunky.Script.chooseIndex) {
		case 0:
		    foreach(var r in Clunky.Script.SayWait(
				ipo, "Yes. But now you must help me save her.", null))
			yield return 0;
		    break;
		case 1:
		    foreach(var r in Clunky.Script.SayWait(
				ipo, "Yes. We both failed.\nBut now we must save her.", null))
			yield return 0;
		    break;
		}
		break;
	    case 3:
		foreach(var r in Clunky.Script.SayWait(
			    ipo, "I hate Glugs.", null))
		    yield return 0;
		isDone = true;
		break;
	    }
	}

	Clunky.Script.CleanupScene();
    }
    public static System.Collections.Generic.IEnumerable<int> AfterLyreConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);

	foreach(var r in Clunky.Script.SayWait(
		    ipo, "Yugh. That elixir tasted like pure salt.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "But, we defeated the Glugs!\nThank you, Winkali.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "You are worthy of the Royal Guard after all.", null))
	    yield return 0;
	Clunky.Script.CleanupScene();
    }
    public static System.Collections.Generic.IEnumerable<int> AfterTavrosConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "Why are we back here?\nWe should make our way through Netherwater!", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "The Princess is depending on us!", null))
	    yield return 0;

	Clunky.Script.CleanupScene();
    }

    public static System.Collections.Generic.IEnumerable<int> PreJangLaConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);

	foreach(var r in Clunky.Script.SayWait(
		    ipo, "This market is incredible!\nBut we must not be deterred.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "Sintravos said that Onija and his men entered Netherwater\nfrom around here.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "This Captain Bow-Jooin must know something.", null))
	    yield return 0;

	Clunky.Script.CleanupScene();
    }
    public static System.Collections.Generic.IEnumerable<int> PreZayConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);

	foreach(var r in Clunky.Script.SayWait(
		    ipo,
		    "I have learned the Jade Dragon Society operates\nnot only this market, but several more.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo,
		    "They are each saddled atop gargantuan creatures,\nstomping along great rivers to trade with local folk.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "But their customers have dwindled over the years.", null))
	    yield return 0;

	Clunky.Script.CleanupScene();
    }
    public static System.Collections.Generic.IEnumerable<int> PreWyYueenConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);

	// Index 0 is "Please, tell me."; index 1, "Not right now.", skips straight to cleanup.
	foreach(var r in Clunky.Script.SayChoose(ipo,
		"I have learned more about the Jade Dragon Society.",
		"Please, tell me.", "Not right now.")) {
	    yield return 0;
	}

	// Only the first option plays the lore lines.
	if(Clunky.Script.chooseIndex == 0) {
	    foreach(var r in Clunky.Script.SayWait(
			ipo,
			"The reptilian people of the Jade Dragon Society are few in number,\nbut they were once a vast empire.", null))
		yield return 0;
	    foreach(var r in Clunky.Script.SayWait(
			ipo,
			"A mysterious cataclysm demolished their civilization long ago.", null))
		yield return 0;
	    foreach(var r in Clunky.Script.SayWait(
			ipo,
			"These merchants are the survivors. On the brink of extinction,\nthey still cling to their traditions.", null))
		yield return 0;
	}

	Clunky.Script.CleanupScene();
    }
    public static System.Collections.Generic.IEnumerable<int> PreTraitorConvo(
	    Clunky.Player wink, Clunky.Dude ipo) {
	Clunky.Script.SetupScene(wink, ipo);

	foreach(var r in Clunky.Script.SayWait(
		    ipo,
		    "Bow-Jooin claims the King ruled over the Jade Dragon empire,\nlong ago.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "But he abandoned them, just as he\nseems to have abandoned us.", null))
	    yield return 0;
	foreach(var r in Clunky.Script.SayWait(
		    ipo, "Can this really be true?", null))
	    yield return 0;

	Clunky.Script.CleanupScene();
    }
    /// <summary>
    /// Final conversation; it can move the player to Netherwater.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<int> DefeatedBowJooinConvo(Clunky.Player wink,
	    Clunky.Dude ipo) {
       Clunky.Script.SetupScene(wink, ipo);

	foreach(var r in Clunky.Script.SayWait(
		    ipo, "You were stabbed! Yet there is no wound.\nI do not understand the Spear's magic.",
		    null))
	    yield return 0;
	// Index 0 is "Yes." and index 1 is "Not yet."
	foreach(var r in Clunky.Script.SayChoose(ipo,
		    "But I am happy you are not hurt. Let us not forget our quest.\nAre you ready to return?",
		    "Yes.", "Not yet.")) {
	    yield return 0;
	}

	if(Clunky.Script.chooseIndex == 0) {
	    // The transition is started, then the coroutine yields until the screen is fully covered,
	    // so the level swap is never seen.
	    Clunky.ScreenTransition.DoStandardScriptTransition();
	    while(Clunky.ScreenTransition.IsNotFullyObscured) {
		yield return 0;
	    }
    	    // The scene is cleaned up before the Netherwater load, while the screen is still
    	    // covered.
    	    Clunky.Script.CleanupScene();

	    TheMarketLevel.LoadNetherwaterFromMarket();
	} else {
    	    // Declining only ends the scene; the same question comes back the next time the player
    	    // talks to Ipo under these conditions.
    	    Clunky.Script.CleanupScene();
	}
    }
}
}
