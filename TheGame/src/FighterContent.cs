/*
 * Builds the fighter roster and loads and frees the assets one battle needs. Init fills the static
 * Profile fields with a display name, an optional brain, stats, auras, a portrait offset, a
 * content folder and an animNames table of file names indexed by pose and grapple layer.
 * StartLoading frees the previous battle through Unload, records the new party and scenario, and
 * gives AcquireAssets to AsyncLoad as its load delegate. AcquireAssets turns the names into
 * animations for each distinct profile in the battle and loads brain assets, the blocker image and
 * sound, and CompleteLoad then starts the fight. The calls must run in the order Init,
 * StartLoading, AcquireAssets, CompleteLoad, and loadedParty, loadedScenario and blockerImage
 * carry the state between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static TheGame.FighterAI;
using static TheGame.Fighty;
using Clunky;
using Profile = TheGame.Fighty.Profile;

namespace TheGame {
	/// <summary>
	/// Holds only static state, so one party and one scenario are loaded at a time, and each
	/// profile below is a single shared instance that every scenario naming it refers to.
	/// </summary>
	public static class FighterContent {

		/// <summary>
		/// Winkali's base profile; winkaliPreMagic, winkaliPreGrab and superWinkali are copied from
		/// it inside Init, so it has to be built first.
		/// </summary>
		public static Profile winkali;
		public static Profile agridge;
		public static Profile ipo;
		public static Profile superWinkali;
		public static Profile winkaliPreMagic;
		public static Profile winkaliPreGrab;
		public static Profile ipoPreGrab;
		public static Profile yagoon;
		public static Profile aroon;
		public static Profile aroon2;
		public static Profile omidan;
		public static Profile igaros;
		public static Profile superIgaros;
		public static Profile gliovese;
		public static Profile superGliovese;
		public static Profile tavros;
		public static Profile jangla;
		public static Profile zay;
		public static Profile turtleCrewman;
		public static Profile turtleSpirit;
		public static Profile wyyueen;
		public static Profile renja;
		public static Profile tooben;
		public static Profile shinshow;
		public static Profile osho;
		public static Profile aji;
		public static Profile bowjooin;
		public static Profile sintravos;
		public static Profile onija;

		/// <summary>
		/// Builds every fighter profile. It must run before any scenario or party refers to these
		/// fields, or they will hold null profiles. Slots left null have no animation and are
		/// skipped on load.
		/// </summary>
		public static void Init() {
			// Init reads numGrappleLayers, a static readonly field declared further down; it has
			// its initializer value by the time any static method runs, so the order of
			// declaration does not matter here.
			int numPoses = Enum.GetValues(typeof(Fighter.Pose)).Length;
			// animNames layout: first one slot per Fighter.Pose, then numGrappleLayers "held"
			// slots, then numGrappleLayers "holding" slots. With N poses and 4 layers that is N+8
			// entries, and AcquireAssets reads them at the same offsets, so both places must
			// agree.
			int numAnims = numPoses + numGrappleLayers*2;
			// Only a name is passed here, while most profiles further down also pass a brain
			// object; AcquireAssets calls brain.AcquireAssets only when brain is not null.
			winkali = new Profile("Winkali");
			winkali.contentFolder = "winkali";
			// A new array starts with every entry null, and AcquireAssets skips null entries, so
			// any pose or grapple slot not named below simply has no animation for this fighter.
			winkali.animNames = new string[numAnims];
			winkali.animNames[(int)Fighter.Pose.Ready] = "ready";
			winkali.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			// Winded reuses the stagger file; each slot gets its own AcquireAnim call on load, and
			// Unload releases each slot separately, so the two slots stay balanced.
			winkali.animNames[(int)Fighter.Pose.Winded] = "stagger";
			winkali.animNames[(int)Fighter.Pose.Stepping] = "step";
			winkali.animNames[(int)Fighter.Pose.Jabbing] = "jab";
			winkali.animNames[(int)Fighter.Pose.WindingUp] = "windup";
			winkali.animNames[(int)Fighter.Pose.StrongPunching] = "cross";
			winkali.animNames[(int)Fighter.Pose.QuickCasting] = "pray";
			winkali.animNames[(int)Fighter.Pose.Throwing] = "shove";
			winkali.animNames[(int)Fighter.Pose.Throwing] = "shove";
			winkali.animNames[(int)Fighter.Pose.Parrying] = "parry";
			winkali.animNames[(int)Fighter.Pose.Blocking] = "block";
			winkali.animNames[(int)Fighter.Pose.Leaping] = "leap";
			// Held slots start at numPoses, indexed by GrabLayer.
			winkali.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			winkali.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			winkali.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";
			// Holding slots start at numPoses+numGrappleLayers. Winkali has no holding animation
			// for Top or Bottom.
			winkali.animNames[numPoses+numGrappleLayers+(int)Fighter.GrabLayer.Under] = "holdingUnder";
			winkali.animNames[numPoses+numGrappleLayers+(int)Fighter.GrabLayer.Over] = "holdingOver";
			// Sweep and leap are off for the base profile, and the leap animation above is named
			// anyway; superWinkali turns canLeap back on.
			winkali.canSweep = false;
			winkali.canLeap = false;


			// The copy constructor starts from Winkali's settings; only the flags set after it
			// differ.
			winkaliPreMagic = new Profile(winkali);
			// Both special moves and grabbing are turned off in this variant.
			winkaliPreMagic.canSpecial = false;
			winkaliPreMagic.canGrab = false;

			winkaliPreGrab = new Profile(winkali);
			// Unlike winkaliPreMagic, this variant keeps canSpecial as Winkali has it and turns
			// off only grabbing.
			winkaliPreGrab.canGrab = false;

			superWinkali = new Profile(winkali);
			// Only leaping differs from the base profile.
			superWinkali.canLeap = true;

			agridge = new Profile("Agridge");
			// Nothing reads animNames or contentFolder until AcquireAssets, so it does not matter
			// that the array is set before the folder here.
			agridge.animNames = new string[numAnims];
			agridge.contentFolder = "agridge";
			agridge.animNames[(int)Fighter.Pose.Ready] = "ready";
			agridge.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			agridge.animNames[(int)Fighter.Pose.Winded] = "stagger";
			agridge.animNames[(int)Fighter.Pose.Stepping] = "step";
			agridge.animNames[(int)Fighter.Pose.Jabbing] = "jab";
			agridge.animNames[(int)Fighter.Pose.QuickCasting] = "pray";
			agridge.animNames[(int)Fighter.Pose.Parrying] = "parry";
			agridge.animNames[(int)Fighter.Pose.Blocking] = "block";
			agridge.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			agridge.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			// Agridge has no animation names for leap, sweep, strong punch or the grab poses, and
			// the matching abilities are turned off below.
			agridge.canLeap = false;
			agridge.canSweep = false;
			agridge.canStrongPunch = false;
			agridge.canGrab = false;
			agridge.canDash = false;


			ipo = new Profile("Ipo");
			ipo.animNames = new string[numAnims];
			ipo.contentFolder = "ipo";
			ipo.animNames[(int)Fighter.Pose.Ready] = "ready";
			ipo.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			ipo.animNames[(int)Fighter.Pose.Winded] = "stagger";
			ipo.animNames[(int)Fighter.Pose.Stepping] = "step";
			ipo.animNames[(int)Fighter.Pose.QuickCasting] = "pray";
			ipo.animNames[(int)Fighter.Pose.Throwing] = "shove";
			ipo.animNames[(int)Fighter.Pose.Throwing] = "shove";
			ipo.animNames[(int)Fighter.Pose.Parrying] = "parry";
			ipo.animNames[(int)Fighter.Pose.Blocking] = "block";
			// Ipo is the only profile whose Sweeping pose plays a file named "kick"; Renja uses
			// "kick" for StrongPunching.
			ipo.animNames[(int)Fighter.Pose.Sweeping] = "kick";
			ipo.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			// Ipo's Top layer reuses the "heldOver" animation file.
			ipo.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldOver";
			// A positive X, while most fighters below use a negative one.
			ipo.portraitOffset = new Vector2(0.034f, 0);

			ipo.canLeap = false;
			ipo.canStrongPunch = false;

			// Ipo also has no Jabbing animation name, which matches canJab being off.
			ipo.canJab = false;

			ipoPreGrab = new Profile(ipo);
			// Copied from ipo after all of ipo's settings are in place, then grabbing is turned
			// off.
			ipoPreGrab.canGrab = false;

			// The brain given to the constructor is later asked to acquire its own assets in
			// AcquireAssets.
			yagoon = new Profile("Yagoon Warrior", new StrongStrikeBrain());
			yagoon.contentFolder = "yagoon";
			yagoon.stats.maxHp = 2;
			yagoon.stats.maxStamina = 3;
			yagoon.animNames = new string[numAnims];
			yagoon.animNames[(int)Fighter.Pose.Ready] = "ready";
			yagoon.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			yagoon.animNames[(int)Fighter.Pose.Winded] = "stagger";
			yagoon.animNames[(int)Fighter.Pose.Stepping] = "step";
			yagoon.animNames[(int)Fighter.Pose.Blocking] = "block";
			yagoon.animNames[(int)Fighter.Pose.WindingUp] = "windup";
			yagoon.animNames[(int)Fighter.Pose.StrongPunching] = "pound";
			yagoon.portraitOffset = new Vector2(-0.04f, -0.014f);

			aroon = new Profile("Aroon Warrior", new QuickStrikeBrain());
			aroon.contentFolder = "aroon";
			aroon.stats.maxHp = 3;
			aroon.stats.maxStamina = 3;
			aroon.animNames = new string[numAnims];
			aroon.animNames[(int)Fighter.Pose.Ready] = "ready";
			aroon.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			aroon.animNames[(int)Fighter.Pose.Winded] = "stagger";
			aroon.animNames[(int)Fighter.Pose.Stepping] = "step";
			// Aroon's Jabbing pose plays an "uppercut" file, so the pose enum names the game
			// action, not the motion shown.
			aroon.animNames[(int)Fighter.Pose.Jabbing] = "uppercut";
			aroon.portraitOffset = new Vector2(-0.042f, -0.1f);

			// Same display name and folder as aroon, with 4 hp instead of 3 and two auras. If both
			// appear in one battle, GetLoadedProfiles lists them as separate profiles, so the
			// shared files are acquired once for each.
			aroon2 = new Profile("Aroon Warrior", new QuickStrikeBrain());
			aroon2.contentFolder = "aroon";
			aroon2.stats.maxHp = 4;
			aroon2.stats.maxStamina = 3;
			// Shares the same array instance as aroon, so a write to either one's animNames
			// changes both.
			aroon2.animNames = aroon.animNames;
			aroon2.portraitOffset = aroon.portraitOffset;
			// A duration of -1 is passed for every aura in this file.
			aroon2.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Slick", new FightMagic.CannotBeGrabbed(), -1),
				FightMagic.Aura.CreatePrototype("Fury", new FightMagic.ModStrikingDamage(1), -1)
			};

			// First throws if no special is named "Fireball", so FightMagic.allSpecials must
			// already hold it when Init runs.
			omidan = new Profile("Gbeen Mage", new AlignAndShootBrain(new SpecialMove[] {
				FightMagic.allSpecials.First(s => s.Name == "Fireball")
			}));
			// maxStamina 3 with maxHp 2 matches the Yagoon settings.
			omidan.contentFolder = "omidan";
			omidan.stats.maxHp = 2;
			omidan.stats.maxStamina = 3;
			// This value is overwritten further down; the later assignment is the one that stays.
			omidan.portraitOffset = new Vector2(-0.055f, -0.022f);
			omidan.animNames = new string[numAnims];
			omidan.animNames[(int)Fighter.Pose.Ready] = "ready";
			omidan.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			omidan.animNames[(int)Fighter.Pose.Winded] = "stagger";
			// Omidan moves with a "fly" animation in the Stepping slot and has no held or holding
			// slots.
			omidan.animNames[(int)Fighter.Pose.Stepping] = "fly";
			omidan.animNames[(int)Fighter.Pose.Charging] = "charge";
			omidan.animNames[(int)Fighter.Pose.Casting] = "release";
			omidan.portraitOffset = new Vector2(-0.043f, -0.043f);

			// Igaros is the only profile here that names a holding animation for the Bottom layer,
			// filling three of the four holding slots.
			igaros = new Profile("Igaros", new GlugBrain1());
			igaros.contentFolder = "glug";
			igaros.auras = new FightMagic.Aura[] { FightMagic.Aura.CreatePrototype("Poise", new FightMagic.CannotBeStaggered(), -1) };
			igaros.animNames = new string[numAnims];
			igaros.animNames[(int)Fighter.Pose.Ready] = "ready";
			igaros.animNames[(int)Fighter.Pose.Stepping] = "step";
			igaros.animNames[(int)Fighter.Pose.Blocking] = "block";
			igaros.animNames[(int)Fighter.Pose.Parrying] = "parry";
			igaros.animNames[(int)Fighter.Pose.QuickCasting] = "pray";
			igaros.animNames[(int)Fighter.Pose.Throwing] = "throw";
			igaros.animNames[(int)Fighter.Pose.Throwing] = "throw";
			igaros.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			igaros.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			igaros.animNames[numPoses+numGrappleLayers+(int)Fighter.GrabLayer.Bottom] = "holdingBottom";
			igaros.animNames[numPoses+numGrappleLayers+(int)Fighter.GrabLayer.Under] = "holdingUnder";
			igaros.animNames[numPoses+numGrappleLayers+(int)Fighter.GrabLayer.Over] = "holdingOver";
			igaros.portraitOffset = new Vector2(-0.1f, -0.125f);

			// A separate GlugBrain1 instance, so Igaros and Gliovese do not share brain state even
			// though they share assets.
			gliovese = new Profile("Gliovese", new GlugBrain1());
			gliovese.contentFolder = "glug";
			// Igaros and Gliovese share one aura array and one animNames array.
			gliovese.auras = igaros.auras;
			gliovese.animNames = igaros.animNames;
			gliovese.portraitOffset = igaros.portraitOffset;

			// Same name and folder as igaros, with a GlugBrain2 instead.
			superIgaros = new Profile("Igaros", new GlugBrain2());
			superIgaros.contentFolder = "glug";
			// A separate aura array from igaros; superGliovese shares this one.
			superIgaros.auras = new FightMagic.Aura[] { FightMagic.Aura.CreatePrototype("Poise", new FightMagic.CannotBeStaggered(), -1) };
			superIgaros.animNames = igaros.animNames;
			superIgaros.portraitOffset = igaros.portraitOffset;

			superGliovese = new Profile("Gliovese", new GlugBrain2());
			superGliovese.contentFolder = "glug";
			superGliovese.auras = superIgaros.auras;
			// gliovese.animNames is igaros.animNames, so all four glug profiles point at one
			// array.
			superGliovese.animNames = gliovese.animNames;
			superGliovese.portraitOffset = gliovese.portraitOffset;

			// Tavros names no Stepping animation and gets only the four pose slots set below.
			tavros = new Profile("Tavros", new LeapingSlamBrain());
			tavros.contentFolder = "tavros";
			tavros.stats.maxHp = 6;
			tavros.stats.maxStamina = 6;
			tavros.animNames = new string[numAnims];
			tavros.animNames[(int)Fighter.Pose.Ready] = "ready";
			tavros.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			tavros.animNames[(int)Fighter.Pose.Winded] = "stagger";
			tavros.animNames[(int)Fighter.Pose.Leaping] = "leap";
			tavros.portraitOffset = new Vector2(-0.14f, -0.17f);

			// Jang-La's portraitOffset is reused by Zay, Gway Merchant, Wy-Yueen, Renja,
			// Tooben-tee and Shinshow.
			jangla = new Profile("Jang-La", new JangLaBrain());
			jangla.contentFolder = "jangla";
			jangla.stats.maxHp = 4;
			jangla.stats.maxStamina = 5;
			jangla.portraitOffset = new Vector2(-0.166f, -0.016f);
			jangla.animNames = new string[numAnims];
			jangla.animNames[(int)Fighter.Pose.Ready] = "ready";
			jangla.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			jangla.animNames[(int)Fighter.Pose.Winded] = "stagger";
			jangla.animNames[(int)Fighter.Pose.Blocking] = "block";
			jangla.animNames[(int)Fighter.Pose.Jabbing] = "jab";
			jangla.animNames[(int)Fighter.Pose.QuickCasting] = "pray";
			// Casting and QuickCasting both play "pray".
			jangla.animNames[(int)Fighter.Pose.Casting] = "pray";

			zay = new Profile("Zay", new BlockOrJabBrain());
			zay.contentFolder = "zay";
			zay.portraitOffset = jangla.portraitOffset;
			// Sapping Fault applies MeterChangeTargetOnParried with the Stamina meter and -5; Fury
			// adds 1 through ModStrikingDamage.
			zay.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Sapping Fault", new FightMagic.MeterChangeTargetOnParried(Fighter.StateMeter.Stamina, -5), -1),
				FightMagic.Aura.CreatePrototype("Fury", new FightMagic.ModStrikingDamage(1), -1)
			};
			zay.animNames = new string[numAnims];
			zay.animNames[(int)Fighter.Pose.Ready] = "ready";
			zay.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			zay.animNames[(int)Fighter.Pose.Winded] = "stagger";
			zay.animNames[(int)Fighter.Pose.Blocking] = "block";
			zay.animNames[(int)Fighter.Pose.Stepping] = "step";
			zay.animNames[(int)Fighter.Pose.Jabbing] = "jab";
			zay.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			zay.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			zay.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";

			// Uses Zay's folder and animation array, but builds its own aura array with the same
			// two prototypes and sets lower-level stats than the defaults.
			turtleCrewman = new Profile("Gway Merchant", new BlockOrJabBrain());
			turtleCrewman.contentFolder = "zay";
			turtleCrewman.animNames = zay.animNames;
			turtleCrewman.portraitOffset = jangla.portraitOffset;
			turtleCrewman.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Sapping Fault", new FightMagic.MeterChangeTargetOnParried(Fighter.StateMeter.Stamina, -5), -1),
				FightMagic.Aura.CreatePrototype("Fury", new FightMagic.ModStrikingDamage(1), -1)
			};
			turtleCrewman.stats.maxHp = 2;
			turtleCrewman.stats.maxStamina = 4;

			// Loads from its own "turtle" folder and uses QuickStrikeBrain.
			turtleSpirit = new Profile("Gway Spirit", new QuickStrikeBrain());
			turtleSpirit.contentFolder = "turtle";
			turtleSpirit.stats.maxHp = 3;
			turtleSpirit.stats.maxStamina = 3;
			// This fighter begins the fight without being spawned.
			turtleSpirit.startUnspawned = true;
			turtleSpirit.portraitOffset = new Vector2(-0.153f, 0.041f);
			turtleSpirit.animNames = new string[numAnims];
			turtleSpirit.animNames[(int)Fighter.Pose.Ready] = "ready";
			turtleSpirit.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			turtleSpirit.animNames[(int)Fighter.Pose.Winded] = "stagger";
			turtleSpirit.animNames[(int)Fighter.Pose.Stepping] = "step";
			turtleSpirit.animNames[(int)Fighter.Pose.Jabbing] = "jab";
			turtleSpirit.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			turtleSpirit.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			turtleSpirit.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";

			// Wy-Yueen has no stats or auras set, so it keeps whatever the Profile constructor
			// gives.
			wyyueen = new Profile("Wy-Yueen", new SummonerBrain());
			wyyueen.contentFolder = "wyyueen";
			wyyueen.portraitOffset = jangla.portraitOffset;
			wyyueen.animNames = new string[numAnims];
			wyyueen.animNames[(int)Fighter.Pose.Ready] = "ready";
			wyyueen.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			wyyueen.animNames[(int)Fighter.Pose.Winded] = "stagger";
			wyyueen.animNames[(int)Fighter.Pose.Stepping] = "step";
			wyyueen.animNames[(int)Fighter.Pose.QuickCasting] = "pray";
			wyyueen.animNames[(int)Fighter.Pose.Casting] = "pray";
			wyyueen.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			wyyueen.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			wyyueen.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";

			// The "ninja" folder is shared by Renja, Tooben-tee and Shinshow.
			renja = new Profile("Renja", new StrongStrikeBrain());
			renja.contentFolder = "ninja";
			renja.portraitOffset = jangla.portraitOffset;
			renja.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Sapping Fault", new FightMagic.MeterChangeTargetOnParried(Fighter.StateMeter.Stamina, -5), -1),
				FightMagic.Aura.CreatePrototype("Fury", new FightMagic.ModStrikingDamage(1), -1)
			};
			renja.animNames = new string[numAnims];
			renja.animNames[(int)Fighter.Pose.Ready] = "ready";
			renja.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			renja.animNames[(int)Fighter.Pose.Winded] = "stagger";
			renja.animNames[(int)Fighter.Pose.Stepping] = "step";
			renja.animNames[(int)Fighter.Pose.WindingUp] = "windup";
			renja.animNames[(int)Fighter.Pose.StrongPunching] = "kick";
			renja.animNames[(int)Fighter.Pose.Blocking] = "block";
			renja.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			renja.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			renja.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";

			tooben = new Profile("Tooben-tee", new StrongStrikeBrain());
			// Tooben-tee sets no stats, so its maxHp and maxStamina stay at the constructor's
			// values.
			tooben.portraitOffset = jangla.portraitOffset;
			tooben.contentFolder = "ninja";
			// Tooben and Shinshow share Renja's aura and animation arrays.
			tooben.auras = renja.auras;
			tooben.animNames = renja.animNames;

			shinshow = new Profile("Shinshow", new StrongStrikeBrain());
			shinshow.portraitOffset = jangla.portraitOffset;
			shinshow.contentFolder = "ninja";
			shinshow.auras = renja.auras;
			shinshow.animNames = renja.animNames;

			// Only maxHp is changed for this profile.
			osho = new Profile("Osho Mage", new FlameBrain());
			osho.stats.maxHp = 3;
			// Fire Skin applies MeterChangeSourceOnGrabbed with the Hp meter and -3; Onija uses
			// the same kind of aura with -4.
			osho.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Fire Skin", new FightMagic.MeterChangeSourceOnGrabbed(Fighter.StateMeter.Hp, -3), -1)
			};
			// Loads from the "eena" folder.
			osho.contentFolder = "eena";
			osho.portraitOffset = new Vector2(-0.066f, -0.053f);
			osho.animNames = new string[numAnims];
			osho.animNames[(int)Fighter.Pose.Ready] = "ready";
			osho.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			osho.animNames[(int)Fighter.Pose.Winded] = "stagger";
			osho.animNames[(int)Fighter.Pose.Stepping] = "step";
			osho.animNames[(int)Fighter.Pose.Blocking] = "block";
			osho.animNames[(int)Fighter.Pose.Charging] = "charge";
			osho.animNames[(int)Fighter.Pose.Casting] = "release";
			osho.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			osho.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			osho.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";

			// First throws if no special named "Triple Ghostly Fireball" exists.
			aji = new Profile("Aji Mage", new EvadeAndShootBrain(new SpecialMove[] {
				FightMagic.allSpecials.First(s => s.Name == "Triple Ghostly Fireball")
			}));
			// Thorns applies MeterChangeSourceOnStrikeTaken with the Hp meter and -1; Poise
			// applies CannotBeStaggered.
			aji.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Thorns", new FightMagic.MeterChangeSourceOnStrikeTaken(Fighter.StateMeter.Hp, -1), -1),
				FightMagic.Aura.CreatePrototype("Poise", new FightMagic.CannotBeStaggered(), -1),
			};
			aji.contentFolder = "aji";
			aji.portraitOffset = new Vector2(-0.055f, -0.022f);
			aji.animNames = new string[numAnims];
			aji.animNames[(int)Fighter.Pose.Ready] = "ready";
			// Like Omidan, Aji names no stagger animations, so those slots stay null.
			aji.animNames[(int)Fighter.Pose.Stepping] = "fly";
			aji.animNames[(int)Fighter.Pose.Charging] = "charge";
			aji.animNames[(int)Fighter.Pose.Casting] = "release";
			aji.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			aji.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";
			aji.animNames[numPoses+(int)Fighter.GrabLayer.Top] = "heldTop";

			bowjooin = new Profile("Bow-Jooin", new BowJooinBrain());
			// Three auras: no grabs, -5 stamina through MeterChangeSourceOnStrikeTaken, and +1
			// striking damage.
			bowjooin.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Slick", new FightMagic.CannotBeGrabbed(), -1),
				FightMagic.Aura.CreatePrototype("Pitiful", new FightMagic.MeterChangeSourceOnStrikeTaken(Fighter.StateMeter.Stamina, -5), -1),
				FightMagic.Aura.CreatePrototype("Fury", new FightMagic.ModStrikingDamage(1), -1)
			};
			bowjooin.contentFolder = "bowjooin";
			bowjooin.portraitOffset = new Vector2(-0.222f, -0.046f);
			bowjooin.animNames = new string[numAnims];
			bowjooin.animNames[(int)Fighter.Pose.Ready] = "ready";
			bowjooin.animNames[(int)Fighter.Pose.Stepping] = "step";
			bowjooin.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			bowjooin.animNames[(int)Fighter.Pose.Winded] = "stagger";
			bowjooin.animNames[(int)Fighter.Pose.Parrying] = "parry";
			// Only Ipo and Bow-Jooin name a Sweeping animation.
			bowjooin.animNames[(int)Fighter.Pose.Sweeping] = "sweep";

			sintravos = new Profile("Sintravos", new SintravosBrain());
			// Tough applies ModLifeLoss(-1) next to Slick's CannotBeGrabbed.
			sintravos.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Slick", new FightMagic.CannotBeGrabbed(), -1),
				FightMagic.Aura.CreatePrototype("Tough", new FightMagic.ModLifeLoss(-1), -1)
			};
			// Sintravos begins the fight off the board.
			sintravos.startOffBoard = true;
			sintravos.contentFolder = "sintravos";
			sintravos.portraitOffset = new Vector2(0.0375f, -0.1075f);
			sintravos.animNames = new string[numAnims];
			sintravos.animNames[(int)Fighter.Pose.Ready] = "ready";
			sintravos.animNames[(int)Fighter.Pose.Stepping] = "step";
			sintravos.animNames[(int)Fighter.Pose.Staggering] = "stagger";
			sintravos.animNames[(int)Fighter.Pose.Winded] = "stagger";
			sintravos.animNames[(int)Fighter.Pose.Blocking] = "block";
			// Jabbing, StrongPunching and Throwing all play the same "grab" file, and Leaping
			// plays "charge".
			sintravos.animNames[(int)Fighter.Pose.Jabbing] = "grab";
			sintravos.animNames[(int)Fighter.Pose.StrongPunching] = "grab";
			sintravos.animNames[(int)Fighter.Pose.Throwing] = "grab";
			sintravos.animNames[(int)Fighter.Pose.Throwing] = "grab";
			sintravos.animNames[(int)Fighter.Pose.Leaping] = "charge";
			sintravos.animNames[(int)Fighter.Pose.Charging] = "charge";
			sintravos.animNames[(int)Fighter.Pose.Casting] = "slam";
			sintravos.animNames[(int)Fighter.Pose.QuickCasting] = "slam";

			onija = new Profile("Onija", new OnijaBrain());
			// Poise, Fire Skin with -4 Hp through MeterChangeSourceOnGrabbed, and Protect through
			// CannotBeBadMagicked.
			onija.auras = new FightMagic.Aura[] {
				FightMagic.Aura.CreatePrototype("Poise", new FightMagic.CannotBeStaggered(), -1),
				FightMagic.Aura.CreatePrototype("Fire Skin", new FightMagic.MeterChangeSourceOnGrabbed(Fighter.StateMeter.Hp, -4), -1),
				FightMagic.Aura.CreatePrototype("Protect", new FightMagic.CannotBeBadMagicked(), -1)
			};
			onija.contentFolder = "onija";
			// Only X is set; Y stays at whatever value the Profile constructor gives it.
			onija.portraitOffset.X = -0.01215f;
			// Onija names no stagger animations; jab and strong punch both play "strike", and both
			// cast poses play "release".
			onija.animNames = new string[numAnims];
			onija.animNames[(int)Fighter.Pose.Ready] = "ready";
			onija.animNames[(int)Fighter.Pose.Stepping] = "step";
			onija.animNames[(int)Fighter.Pose.Blocking] = "block";
			onija.animNames[(int)Fighter.Pose.Jabbing] = "strike";
			onija.animNames[(int)Fighter.Pose.StrongPunching] = "strike";
			onija.animNames[(int)Fighter.Pose.Charging] = "charge";
			onija.animNames[(int)Fighter.Pose.Casting] = "release";
			onija.animNames[(int)Fighter.Pose.QuickCasting] = "release";
			onija.animNames[numPoses+(int)Fighter.GrabLayer.Under] = "heldUnder";
			onija.animNames[numPoses+(int)Fighter.GrabLayer.Over] = "heldOver";

		}


		/// <summary>
		/// Sizes both grapple blocks in animNames; GrabLayer values have to stay below this.
		/// </summary>
		static public readonly int numGrappleLayers = 4;
		/// <summary>
		/// Set by StartLoading, read by GetLoadedProfiles, reset to null at the end of Unload.
		/// </summary>
		public static Party loadedParty = null;
		/// <summary>
		/// Unload uses null here to mean there are no profile animations to release.
		/// </summary>
		public static Scenario loadedScenario = null;
		/// <summary>
		/// Acquired in AcquireAssets only when the scenario gives a blockerImageLocation, and
		/// released in Unload.
		/// </summary>
		public static Image blockerImage = null;


		/// <summary>
		/// Frees the sound, the blocker image and magic assets every time it is called. Per-profile
		/// animations are freed only while a scenario is loaded, because GetLoadedProfiles reads
		/// loadedScenario and loadedParty.
		/// </summary>
		public static void Unload() {
			// Sound is unloaded whether or not a scenario was loaded.
			FightySound.Unload();
			if (blockerImage != null) {
				// The null check lets Unload run before any image was acquired, as on the first
				// StartLoading.
				ImageDepot.ReleaseImage(ref blockerImage);
			}
			FightMagic.UnloadAllAssets();
			// On the first StartLoading no scenario is loaded yet, so the call stops after the
			// shared assets, and loadedParty is left as it was.
			if (loadedScenario == null) {
				return;
			}
			// GetLoadedProfiles lists each profile once, so each AnimProfile's animations are
			// released once per Unload.
			foreach (Profile prof in GetLoadedProfiles()) {
				if (prof.animProfile != null) {
					foreach (Animation anim in prof.animProfile.poseAnims) {
						if(anim != null) {
							// A copy is passed by ref so the release call cannot change the
							// iteration variable.
							Animation unAnim = anim;
							AnimDepot.ReleaseAnim(ref unAnim);
						}
					}
					// Held and holding arrays are released the same way as the pose array,
					// skipping the slots that got no animation.
					foreach (Animation anim in prof.animProfile.heldAnims) {
						if(anim != null) {
							Animation unAnim = anim;
							AnimDepot.ReleaseAnim(ref unAnim);
						}
					}
					foreach (Animation anim in prof.animProfile.holdingAnims) {
						if(anim != null) {
							Animation unAnim = anim;
							AnimDepot.ReleaseAnim(ref unAnim);
						}
					}
					// Cleared so that a second Unload does not release these animations twice.
					prof.animProfile = null;
				}
			}
			// Clearing both fields makes the next Unload return early at the scenario check.
			loadedParty = null;
			loadedScenario = null;
		}

		/// <summary>
		/// Any previous battle's assets are freed before the new party and scenario are stored,
		/// because Unload needs the old ones. Assets themselves load later through AcquireAssets,
		/// called by AsyncLoad.
		/// </summary>
		public static void StartLoading(Party party, Scenario scenario) {
			// Must run before the fields below are overwritten, because it releases the old
			// profiles found through them.
			Unload();
			loadedParty = party;
			loadedScenario = scenario;

			// AcquireAssets is stored as the delegate before the map request is made.
			AsyncLoad.loadDelegate = AcquireAssets;
			// If the scenario has no battle map, whatever map is currently loaded gets unloaded.
			if (scenario.battleMap != null) {
				AsyncLoad.RequestMap(scenario.battleMap);
			} else {
				AsyncLoad.RequestUnloadMap();
			}
		}


		/// <summary>
		/// Enemies come first, then party members. A profile used twice, as in repeated enemies,
		/// appears once, so its assets are acquired and released only once. loadedScenario and
		/// loadedParty must both be non-null.
		/// </summary>
		public static List<Profile> GetLoadedProfiles() {
			// Example: enemies [yagoon, yagoon, omidan] and members [winkali] give [yagoon,
			// omidan, winkali].
			List<Profile> profs = new List<Profile>();
			foreach (Profile prof in loadedScenario.enemies) {
				// Contains is a linear scan; the lists here are short.
				if (!profs.Contains(prof)) {
					profs.Add(prof);
				}
			}
			foreach (Profile prof in loadedParty.members) {
				if (!profs.Contains(prof)) {
					profs.Add(prof);
				}
			}
			return profs;
		}

		/// <summary>
		/// Runs as the AsyncLoad delegate after StartLoading. Files are looked up under
		/// Velbedor/Image/characters/&lt;contentFolder&gt;/&lt;name&gt;.
		/// </summary>
		static void AcquireAssets() {
			// Each distinct profile gets one new AnimProfile for this battle.
			foreach (Profile prof in GetLoadedProfiles()) {
				// A profile with no animNames skips animation loading, but its brain still gets to
				// acquire assets below.
				if (prof.animNames != null) {
					// A fresh AnimProfile replaces any earlier one without releasing it.
					prof.animProfile = new AnimProfile();

					// This matches numPoses in Init, so the held block starts at this index and
					// the holding block numGrappleLayers later.
					int begin = Enum.GetValues(typeof(Fighter.Pose)).Length;
					for (int i = 0; i < begin; i++) {
						// animNames must have at least begin+2*numGrappleLayers entries; arrays
						// sized numAnims in Init do.
						string name = prof.animNames[i];
						if (name != null) {
							// For Winkali's Ready slot this combines the fixed folders with
							// "winkali" and "ready", using the platform's path separator.
							prof.animProfile.poseAnims[i] = AnimDepot.AcquireAnim(Path.Combine("Velbedor", "Image", "characters", prof.contentFolder, name));
						}
					}
					for (int i = 0; i < numGrappleLayers; i++) {
						string name = prof.animNames[begin+i];
						if(name != null) {
							// heldAnims is indexed by GrabLayer value, the same index used in Init
							// after subtracting begin.
							prof.animProfile.heldAnims[i] = AnimDepot.AcquireAnim(Path.Combine("Velbedor", "Image", "characters", prof.contentFolder, name));
							// Set if at least one held or holding animation exists.
							prof.animProfile.hasGrapplingAnims = true;
						}
					}
					for (int i = 0; i < numGrappleLayers; i++) {
						string name = prof.animNames[begin+numGrappleLayers+i];
						if(name != null) {
							// holdingAnims uses the same GrabLayer index, after subtracting
							// begin+numGrappleLayers.
							prof.animProfile.holdingAnims[i] = AnimDepot.AcquireAnim(Path.Combine("Velbedor", "Image", "characters", prof.contentFolder, name));
							prof.animProfile.hasGrapplingAnims = true;
						}
					}
				}
				if (prof.brain != null) {
					// Brains load their own assets here, inside the same asynchronous load as the
					// animations.
					prof.brain.AcquireAssets();
				}
			}
			// When the scenario gives no location, no blocker image is acquired for this battle.
			if (loadedScenario.blockerImageLocation != null) {
				// The new image is acquired before the old one is released, so an image used by
				// both scenarios is not dropped and then reloaded.
				Image unBlock = blockerImage;
				blockerImage = ImageDepot.AcquireImage(loadedScenario.blockerImageLocation);
				if (unBlock != null) {
					ImageDepot.ReleaseImage(ref unBlock);
				}
			}
			// Sound is loaded last, after all profiles and the blocker image.
			FightySound.Load();

		}

		/// <summary>
		/// Call only after AcquireAssets has finished.
		/// </summary>
		public static void CompleteLoad() {
			// Starts the fight; by then AcquireAssets has filled every loaded profile's
			// animProfile.
			Fighty.OnStartFight();
		}


	}


}
