/*
 * Builds the fight-magic catalog: Init creates named prototypes (auras, balls, one ray and one
 * chariot), each wrapping a single effect object. It then passes them to SpecialMove.NewInstant or
 * the SpecialMove constructor, together with a ShootCode and a trailing tier number between 0 and
 * 4, and adds each result to the shared allSpecials collection. Persistent effects go through
 * SetupPersistentEffect instead, each given a name, an effect object and two integers. Each
 * prototype is created just before the moves that use it, and one prototype usually backs several
 * moves that differ only in ShootCode and tier. Nothing in Init clears allSpecials or guards
 * against being called a second time.
 */
namespace TheGame
{
	public static partial class FightMagic
	{
		/// <summary>
		/// Runs straight through with no branches, so the order of the Add calls below is the order
		/// entries reach allSpecials; inserting, removing or moving a line changes the position of
		/// every later entry.
		/// </summary>
		public static void Init()
		{
			// Each numeric aura family follows a three-step ladder. The base prototype has effect
			// argument 1 and final argument 1; the Lasting one keeps the effect argument but
			// passes 3; the third triples the effect argument and keeps 1. Here that gives
			// Burn(1),1 then Burn(1),3 then Burn(3),1.
			Aura auraBurn=Aura.CreatePrototype("Sting",new Burn(1),1);
			Aura auraBurn2=Aura.CreatePrototype("Lasting Sting",new Burn(1),3);
			Aura auraBurn3=Aura.CreatePrototype("Burn",new Burn(3),1);
			// Every aura gets a TargetFighter and a TargetAllFighters move built from the same
			// prototype object. In this family the all-fighters move always sits one tier higher:
			// Sting 0 and 1, Lasting Sting 1 and 2, Burn 2 and 3.
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraBurn,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraBurn,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraBurn2,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraBurn2,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraBurn3,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraBurn3,3));
			// The Drain family copies the Burn layout exactly: the same 1/1, 1/3 and 3/1 arguments
			// and the same tier pairs 0-1, 1-2 and 2-3.
			Aura auraDrain=Aura.CreatePrototype("Choke",new Drain(1),1);
			Aura auraDrain2=Aura.CreatePrototype("Lasting Choke",new Drain(1),3);
			Aura auraDrain3=Aura.CreatePrototype("Squelch",new Drain(3),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraDrain,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraDrain,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraDrain2,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraDrain2,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraDrain3,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraDrain3,3));
			// The Heal family keeps the same argument ladder but shifts the tiers up. The base
			// pair is 0 and 2, a gap of two, and the other pairs are 2 and 3, then 3 and 4, which
			// reaches the highest tier any aura uses.
			Aura auraHeal=Aura.CreatePrototype("Heal",new Heal(1),1);
			Aura auraHeal2=Aura.CreatePrototype("Lasting Heal",new Heal(1),3);
			Aura auraHeal3=Aura.CreatePrototype("Cure",new Heal(3),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraHeal,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraHeal,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraHeal2,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraHeal2,3));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraHeal3,3));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraHeal3,4));
			// The Charge family uses effect arguments 2 and 5 instead of 1 and 3. Its tiers break
			// the one-step pattern: Renew and Rally sit at 0 for both ShootCodes, and only Lasting
			// Renew rises, to 1 and 2.
			Aura auraCharge=Aura.CreatePrototype("Renew",new Charge(2),1);
			Aura auraCharge2=Aura.CreatePrototype("Lasting Renew",new Charge(2),3);
			Aura auraCharge3=Aura.CreatePrototype("Rally",new Charge(5),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraCharge,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraCharge,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraCharge2,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraCharge2,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraCharge3,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraCharge3,0));
			// Motivate pairs the smallest Charge argument with a final argument of 6, larger than
			// any other non-Snare aura here. It gets only a single-target move, at tier 1.
			Aura auraCharge4=Aura.CreatePrototype("Motivate",new Charge(1),6);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraCharge4,1));
			// Nurture and Siphon use the same TransferHealth type with opposite signs. The +1
			// version sits at tier 0 and the -1 version at tier 3; both are single-target only and
			// pass 1 as the final argument.
			Aura auraTransfer=Aura.CreatePrototype("Nurture",new TransferHealth(+1),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraTransfer,0));
			Aura auraTransfer2=Aura.CreatePrototype("Siphon",new TransferHealth(-1),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraTransfer2,3));
			// TransferStamina entries are single-target only at tier 0, each with a final argument
			// of 1.
			Aura auraTransferStamina=Aura.CreatePrototype("Confide",new TransferStamina(+1),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraTransferStamina,0));
			Aura auraTransferStamina2=Aura.CreatePrototype("Gloat",new TransferStamina(+1),1);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraTransferStamina2,0));
			// Snare takes no constructor argument, and its prototypes pass 3 and 6 where the
			// numeric families pass 1 and 3. The tier pairs are 0-1 and 1-2.
			Aura auraSnare=Aura.CreatePrototype("Snare",new Snare(),3);
			Aura auraSnare2=Aura.CreatePrototype("Lasting Snare",new Snare(),6);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraSnare,0));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraSnare,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraSnare2,1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraSnare2,2));
			// Shock also takes no argument and uses the 1 and 3 final arguments. Its moves hold
			// the highest aura tiers after Heal: 2 and 3 for Shock, then 4 and 4 for Lasting
			// Shock.
			Aura auraShock=Aura.CreatePrototype("Shock",new Shock(),1);
			Aura auraShock2=Aura.CreatePrototype("Lasting Shock",new Shock(),3);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraShock,2));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraShock,3));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter,auraShock2,4));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters,auraShock2,4));
			// Each SetupPersistentEffect call gets a name, an effect object, a first integer that
			// is 0 or 2 and a second that is 6, except for Toughen, Constrict and Frail, which
			// pass 3. The calls are grouped by what the effect type acts on: life, stamina, meter
			// links, control immunities, magic, strikes, throws, grabs, parries and blocks.
			SetupPersistentEffect("Soften",new ModLifeLoss(1),0,6);
			SetupPersistentEffect("Toughen",new ModLifeLoss(-1),0,3);
			// Every Prevent* entry (Immortal, Antiheal, Sustain, Constrict) passes 2 as its first
			// integer, while the Mod* entries beside them pass 0.
			SetupPersistentEffect("Immortal",new PreventLifeLoss(),2,6);
			SetupPersistentEffect("Catalyze",new ModLifeGain(1),0,6);
			SetupPersistentEffect("Inhibit",new ModLifeGain(-1),0,6);
			SetupPersistentEffect("Antiheal",new PreventLifeGain(),2,6);
			// Tense passes 3 while its counterpart Calm passes -1. Every other Mod* pair in this
			// method uses +1 and -1.
			SetupPersistentEffect("Tense",new ModStaminaLoss(3),0,6);
			SetupPersistentEffect("Calm",new ModStaminaLoss(-1),0,6);
			SetupPersistentEffect("Sustain",new PreventStaminaLoss(),2,6);
			SetupPersistentEffect("Spry",new ModStaminaGain(1),0,6);
			SetupPersistentEffect("Fatigue",new ModStaminaGain(-1),0,6);
			SetupPersistentEffect("Constrict",new PreventStaminaGain(),2,3);
			// These four entries take no arguments and tie the Hp and stamina meters to each other
			// according to their type names. Only Mettle passes 2 as its first integer.
			SetupPersistentEffect("Sensitize",new StaminaMirrorsLife(),0,6);
			SetupPersistentEffect("Volatile",new LifeMirrorsStamina(),0,6);
			SetupPersistentEffect("Mettle",new StaminaInsteadOfLife(),2,6);
			SetupPersistentEffect("Adversity",new LifeInsteadOfStamina(),0,6);
			// These stagger, wind and push immunity entries take no arguments, and all pass 0 and
			// 6.
			SetupPersistentEffect("Aggrivate",new StaggerOnLifeGain(),0,6);
			SetupPersistentEffect("Poise",new CannotBeStaggered(),0,6);
			SetupPersistentEffect("Indefatigable",new CannotBeWinded(),0,6);
			SetupPersistentEffect("Heavyweight",new CannotBePushed(),0,6);
			SetupPersistentEffect("Featherweight",new CannotPush(),0,6);
			// Ward uses the broad CannotBeMagicked with 0, while the narrower CannotBeBadMagicked
			// and CannotBeGoodMagicked entries pass 2.
			SetupPersistentEffect("Ward",new CannotBeMagicked(),0,6);
			SetupPersistentEffect("Unbind",new CannotBeBadMagicked(),2,6);
			SetupPersistentEffect("Isolate",new CannotBeGoodMagicked(),2,6);
			// MeterChangeOnMagic takes a meter, a signed amount and a bool. Every Echo entry
			// passes false with first integer 0, and every Ward entry passes true with 2. Hp uses
			// ±1 for both; Stamina uses +2/-1 for Echo but +1/-1 for Ward.
			SetupPersistentEffect("Mending Echo",new MeterChangeOnMagic(Fighter.StateMeter.Hp,+1,false),0,6);
			SetupPersistentEffect("Mending Ward",new MeterChangeOnMagic(Fighter.StateMeter.Hp,+1,true ),2,6);
			SetupPersistentEffect("Stinging Echo",new MeterChangeOnMagic(Fighter.StateMeter.Hp,-1,false),0,6);
			SetupPersistentEffect("Stinging Ward",new MeterChangeOnMagic(Fighter.StateMeter.Hp,-1,true ),2,6);
			SetupPersistentEffect("Renewing Echo",new MeterChangeOnMagic(Fighter.StateMeter.Stamina,+2,false),0,6);
			SetupPersistentEffect("Renewing Ward",new MeterChangeOnMagic(Fighter.StateMeter.Stamina,+1,true ),2,6);
			SetupPersistentEffect("Choking Echo",new MeterChangeOnMagic(Fighter.StateMeter.Stamina,-1,false),0,6);
			SetupPersistentEffect("Choking Ward",new MeterChangeOnMagic(Fighter.StateMeter.Stamina,-1,true ),2,6);
			// These four magic-redirect types take no arguments. Reflecting Ward and Returning
			// Echo pass 0, and Linking Echo and Scattering Ward pass 2.
			SetupPersistentEffect("Reflecting Ward",new ReflectMagic(),0,6);
			SetupPersistentEffect("Returning Echo",new ShareMagicWithSource(),0,6);
			SetupPersistentEffect("Linking Echo",new ShareMagicWithAllies(),2,6);
			SetupPersistentEffect("Scattering Ward",new ReflectMagicToAllEnemies(),2,6);
			// The strike group runs from Clumsy through Pitiful and passes 0 and 6 throughout. The
			// MeterChange types in it name the fighter they act on as On, Target or Source, each
			// paired with a Fighter.StateMeter and a signed amount.
			SetupPersistentEffect("Clumsy",new CannotStrike(),0,6);
			SetupPersistentEffect("Swift",new CannotBeStruck(),0,6);
			// The striking-damage modifiers come in dealt and received pairs, each with +1 and -1.
			SetupPersistentEffect("Fury",new ModStrikingDamage(1),0,6);
			SetupPersistentEffect("Pacify",new ModStrikingDamage(-1),0,6);
			SetupPersistentEffect("Brittle",new ModStrikingDamageReceived(1),0,6);
			SetupPersistentEffect("Flexile",new ModStrikingDamageReceived(-1),0,6);
			// The OnStrikeHits entries use ±1 on Hp, but +2 and -1 on Stamina.
			SetupPersistentEffect("Pride",new MeterChangeOnStrikeHits(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Guilt",new MeterChangeOnStrikeHits(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Steady",new MeterChangeOnStrikeHits(Fighter.StateMeter.Stamina,+2),0,6);
			SetupPersistentEffect("Shaky",new MeterChangeOnStrikeHits(Fighter.StateMeter.Stamina,-1),0,6);
			// The TargetOnStrikeHits entries touch stamina only. Sap's -5 is the largest magnitude
			// among the persistent effects in this method.
			SetupPersistentEffect("Provoking Fist",new MeterChangeTargetOnStrikeHits(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Sap",new MeterChangeTargetOnStrikeHits(Fighter.StateMeter.Stamina,-5),0,6);
			SetupPersistentEffect("Balance",new MeterChangeOnStrikeTaken(Fighter.StateMeter.Stamina,+2),0,6);
			SetupPersistentEffect("Imbalance",new MeterChangeOnStrikeTaken(Fighter.StateMeter.Stamina,-2),0,6);
			// The SourceOnStrikeTaken entries use ±1 on Hp and ±3 on Stamina.
			SetupPersistentEffect("Mending Mark",new MeterChangeSourceOnStrikeTaken(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Firethorns",new MeterChangeSourceOnStrikeTaken(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Renewing Mark",new MeterChangeSourceOnStrikeTaken(Fighter.StateMeter.Stamina,+3),0,6);
			SetupPersistentEffect("Pitiful",new MeterChangeSourceOnStrikeTaken(Fighter.StateMeter.Stamina,-3),0,6);
			// The throw group mirrors the strike layout with On, Target, GotThrown and Source
			// variants. Every amount here is ±1, and all entries pass 0 and 6.
			SetupPersistentEffect("Stinging Throw",new ModThrowingDamage(1),0,6);
			SetupPersistentEffect("Forgiving Throw",new ModThrowingDamage(-1),0,6);
			SetupPersistentEffect("Hard Landing",new ModThrowingDamageReceived(1),0,6);
			SetupPersistentEffect("Soft Landing",new ModThrowingDamageReceived(-1),0,6);
			SetupPersistentEffect("Proud Throw",new MeterChangeOnThrow(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Guilty Throw",new MeterChangeOnThrow(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Provoking Throw",new MeterChangeTargetOnThrow(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Sapping Throw",new MeterChangeTargetOnThrow(Fighter.StateMeter.Stamina,-1),0,6);
			SetupPersistentEffect("Rolling Landing",new MeterChangeOnGotThrown(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Straining Landing",new MeterChangeOnGotThrown(Fighter.StateMeter.Stamina,-1),0,6);
			SetupPersistentEffect("Loose Mending Drop",new MeterChangeSourceOnGotThrown(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Loose Fire Mine",new MeterChangeSourceOnGotThrown(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Loose Renewing Drop",new MeterChangeSourceOnGotThrown(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Loose Choking Mine",new MeterChangeSourceOnGotThrown(Fighter.StateMeter.Stamina,-1),0,6);
			// The grab group adds a CannotGrab/CannotBeGrabbed pair, then meter changes for the
			// grabber and the grabbed side. Hp amounts are ±1, and stamina amounts are ±1 except
			// the Source variants, which use ±3.
			SetupPersistentEffect("Butterfingers",new CannotGrab(),0,6);
			SetupPersistentEffect("Slick",new CannotBeGrabbed(),0,6);
			SetupPersistentEffect("Proud Grab",new MeterChangeOnGrab(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Guilty Grab",new MeterChangeOnGrab(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Forgiving Grab",new MeterChangeTargetOnGrab(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Prickle",new MeterChangeTargetOnGrab(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Provoking Grab",new MeterChangeTargetOnGrab(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Sapping Grab",new MeterChangeTargetOnGrab(Fighter.StateMeter.Stamina,-1),0,6);
			SetupPersistentEffect("Proud Struggle",new MeterChangeOnGrabbed(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Shameful Struggle",new MeterChangeOnGrabbed(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Steady Struggle",new MeterChangeOnGrabbed(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Shaky Struggle",new MeterChangeOnGrabbed(Fighter.StateMeter.Stamina,-1),0,6);
			SetupPersistentEffect("Mending Warmth",new MeterChangeSourceOnGrabbed(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Violent Struggle",new MeterChangeSourceOnGrabbed(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Renewing Warmth",new MeterChangeSourceOnGrabbed(Fighter.StateMeter.Stamina,+3),0,6);
			SetupPersistentEffect("Sapping Struggle",new MeterChangeSourceOnGrabbed(Fighter.StateMeter.Stamina,-3),0,6);
			// The parry group covers both sides: OnParry and AttackerOnParry for a successful
			// parry, and OnParried and TargetOnParried for the fighter who was parried. Stamina
			// amounts range from -3 to +3.
			SetupPersistentEffect("Distract",new CannotParry(),0,6);
			SetupPersistentEffect("Focus",new CannotBeParried(),0,6);
			SetupPersistentEffect("Grace",new MeterChangeOnParry(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Guilty Parry",new MeterChangeOnParry(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Steady Parry",new MeterChangeOnParry(Fighter.StateMeter.Stamina,+2),0,6);
			SetupPersistentEffect("Shaky Parry",new MeterChangeOnParry(Fighter.StateMeter.Stamina,-1),0,6);
			SetupPersistentEffect("Forgiving Parry",new MeterChangeAttackerOnParry(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Vindictive Parry",new MeterChangeAttackerOnParry(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Provoking Parry",new MeterChangeAttackerOnParry(Fighter.StateMeter.Stamina,+3),0,6);
			SetupPersistentEffect("Sapping Parry",new MeterChangeAttackerOnParry(Fighter.StateMeter.Stamina,-3),0,6);
			SetupPersistentEffect("Proud Fault",new MeterChangeOnParried(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Guilty Fault",new MeterChangeOnParried(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Steady Fault",new MeterChangeOnParried(Fighter.StateMeter.Stamina,+1),0,6);
			SetupPersistentEffect("Shaky Fault",new MeterChangeOnParried(Fighter.StateMeter.Stamina,-1),0,6);
			SetupPersistentEffect("Forgiving Fault",new MeterChangeTargetOnParried(Fighter.StateMeter.Hp,+1),0,6);
			SetupPersistentEffect("Vindictive Fault",new MeterChangeTargetOnParried(Fighter.StateMeter.Hp,-1),0,6);
			SetupPersistentEffect("Provoking Fault",new MeterChangeTargetOnParried(Fighter.StateMeter.Stamina,+3),0,6);
			SetupPersistentEffect("Sapping Fault",new MeterChangeTargetOnParried(Fighter.StateMeter.Stamina,-3),0,6);
			// The block pair ends the persistent effects. Frail passes 3 as its second integer,
			// while Force passes 6.
			SetupPersistentEffect("Frail",new CannotBlock(),0,3);
			SetupPersistentEffect("Force",new CannotBeBlocked(),0,6);
			// Ball prototypes take a name, an effect, a motion code, a bounce code, two integers
			// and an animation set. The first integer is 1 on every Massive ball and on Lightning
			// Storm, Blast and both cyclones, and 0 on all others. The second is -1 on every
			// Linear ball and every Static ball with Die, and 6, 3 or 1 on every Static ball with
			// Through. Every ball uses MagicAnimSet.Fireball whatever its effect.
			Ball fireball=Ball.CreatePrototype("Fireball",new Burn(3),BallMotionCode.Linear,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			// Most ball moves use the SpecialMove constructor rather than NewInstant, with
			// OneShot, ThreeShot and SixShot. For the basic Fireball the tier rises one per step:
			// 0, 1, 2.
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,fireball,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,fireball,2));
			// Each Massive linear ball switches to BallBounceCode.Through with first integer 1. It
			// gets only a OneShot move, at tier 3.
			Ball fireball2=Ball.CreatePrototype("Massive Fireball",new Burn(3),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball2,3));
			// The Bouncing Fireball keeps the base tiers 0, 1, 2. The Bouncing versions of the
			// drain, heal, charge, lightning and gust balls sit one higher, at 1, 2, 3.
			Ball fireball3=Ball.CreatePrototype("Bouncing Fireball",new Burn(3),BallMotionCode.Linear,BallBounceCode.Bounce,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball3,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,fireball3,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,fireball3,2));
			// Ghostly prototypes share motion and bounce codes with Massive but pass 0 as the
			// first integer. All three Ghostly Fireball moves sit at tier 0.
			Ball fireball4=Ball.CreatePrototype("Ghostly Fireball",new Burn(3),BallMotionCode.Linear,BallBounceCode.Through,0,-1,MagicAnimSet.Fireball);
			// The flag is set on the prototype before any SpecialMove is built from it. No other
			// prototype in this method assigns isOwnTeamImmune.
			fireball4.isOwnTeamImmune=true;
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball4,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,fireball4,0));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,fireball4,0));
			// Mines are Static with Die and -1. The fire, choking and shock mines get OneShot and
			// ThreeShot only, while the mending and renewing drops also get SixShot.
			Ball fireball5=Ball.CreatePrototype("Fire Mine",new Burn(3),BallMotionCode.Static,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball5,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,fireball5,1));
			// Pits, clouds, mists, geysers, traps and rods are Static with Through and carry a
			// positive second integer: 6 here.
			Ball fireball6=Ball.CreatePrototype("Fire Pit",new Burn(3),BallMotionCode.Static,BallBounceCode.Through,0,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball6,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,fireball6,2));
			Ball fireball7=Ball.CreatePrototype("Massive Fire Pit",new Burn(3),BallMotionCode.Static,BallBounceCode.Through,1,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,fireball7,2));
			// Drain balls pass 5 to Drain, where the auras passed 1 or 3. The Choking Vortex puts
			// all three shot counts at tier 0.
			Ball drainball=Ball.CreatePrototype("Choking Vortex",new Drain(5),BallMotionCode.Linear,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,drainball,0));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,drainball,0));
			Ball drainball2=Ball.CreatePrototype("Massive Choking Vortex",new Drain(5),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball2,3));
			Ball drainball3=Ball.CreatePrototype("Bouncing Choking Vortex",new Drain(5),BallMotionCode.Linear,BallBounceCode.Bounce,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball3,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,drainball3,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,drainball3,3));
			Ball drainball4=Ball.CreatePrototype("Ghostly Choking Vortex",new Drain(5),BallMotionCode.Linear,BallBounceCode.Through,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball4,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,drainball4,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,drainball4,3));
			Ball drainball5=Ball.CreatePrototype("Choking Mine",new Drain(5),BallMotionCode.Static,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball5,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,drainball5,1));
			// The Choking Cloud passes 6, but the Massive Choking Cloud passes only 3 and sits at
			// tier 4.
			Ball drainball6=Ball.CreatePrototype("Choking Cloud",new Drain(5),BallMotionCode.Static,BallBounceCode.Through,0,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball6,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,drainball6,2));
			Ball drainball7=Ball.CreatePrototype("Massive Choking Cloud",new Drain(5),BallMotionCode.Static,BallBounceCode.Through,1,3,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,drainball7,4));
			// Heal and Charge balls pass 1 to their effect, where the fire balls pass Burn(3).
			// Otherwise they follow the fire layout, and their drop and mist versions also get
			// SixShot.
			Ball healball=Ball.CreatePrototype("Mending Splash",new Heal(1),BallMotionCode.Linear,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,healball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,healball,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,healball,2));
			Ball healball2=Ball.CreatePrototype("Massive Mending Splash",new Heal(1),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,healball2,3));
			Ball healball3=Ball.CreatePrototype("Bouncing Mending Splash",new Heal(1),BallMotionCode.Linear,BallBounceCode.Bounce,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,healball3,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,healball3,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,healball3,3));
			Ball healball4=Ball.CreatePrototype("Ghostly Mending Splash",new Heal(1),BallMotionCode.Linear,BallBounceCode.Through,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,healball4,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,healball4,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,healball4,3));
			Ball healball5=Ball.CreatePrototype("Mending Drop",new Heal(1),BallMotionCode.Static,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,healball5,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,healball5,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,healball5,2));
			Ball healball6=Ball.CreatePrototype("Mending Mist",new Heal(1),BallMotionCode.Static,BallBounceCode.Through,0,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,healball6,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,healball6,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,healball6,3));
			// Massive Mending Mist, like Massive Renewing Geyser below, gets only a ShootCode.Drop
			// move built with the constructor, at tier 4.
			Ball healball7=Ball.CreatePrototype("Massive Mending Mist",new Heal(1),BallMotionCode.Static,BallBounceCode.Through,1,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.Drop,healball7,4));
			Ball chargeball=Ball.CreatePrototype("Renewing Breath",new Charge(1),BallMotionCode.Linear,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,chargeball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,chargeball,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,chargeball,2));
			Ball chargeball2=Ball.CreatePrototype("Massive Renewing Breath",new Charge(1),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,chargeball2,3));
			Ball chargeball3=Ball.CreatePrototype("Bouncing Renewing Breath",new Charge(1),BallMotionCode.Linear,BallBounceCode.Bounce,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,chargeball3,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,chargeball3,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,chargeball3,3));
			Ball chargeball4=Ball.CreatePrototype("Ghostly Renewing Breath",new Charge(1),BallMotionCode.Linear,BallBounceCode.Through,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,chargeball4,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,chargeball4,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,chargeball4,3));
			Ball chargeball5=Ball.CreatePrototype("Renewing Drop",new Charge(1),BallMotionCode.Static,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,chargeball5,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,chargeball5,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,chargeball5,2));
			Ball chargeball6=Ball.CreatePrototype("Renewing Geyser",new Charge(1),BallMotionCode.Static,BallBounceCode.Through,0,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,chargeball6,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,chargeball6,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,chargeball6,3));
			Ball chargeball7=Ball.CreatePrototype("Massive Renewing Geyser",new Charge(1),BallMotionCode.Static,BallBounceCode.Through,1,6,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.Drop,chargeball7,4));
			// Snare exists only as Static Through traps with 3. The Massive Snare Trap jumps
			// straight to tier 4.
			Ball snareball=Ball.CreatePrototype("Snare Trap",new Snare(),BallMotionCode.Static,BallBounceCode.Through,0,3,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,snareball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,snareball,1));
			Ball snareball2=Ball.CreatePrototype("Massive Snare Trap",new Snare(),BallMotionCode.Static,BallBounceCode.Through,1,3,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,snareball2,4));
			// The lightning set copies the fire layout. The static Rod and Storm pass 3 instead of
			// the 6 used by the Fire Pit.
			Ball shockball=Ball.CreatePrototype("Lightning Ball",new Shock(),BallMotionCode.Linear,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,shockball,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,shockball,2));
			Ball shockball2=Ball.CreatePrototype("Massive Lightning Ball",new Shock(),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball2,3));
			Ball shockball3=Ball.CreatePrototype("Bouncing Lightning Ball",new Shock(),BallMotionCode.Linear,BallBounceCode.Bounce,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball3,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,shockball3,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,shockball3,3));
			Ball shockball4=Ball.CreatePrototype("Ghostly Lightning Ball",new Shock(),BallMotionCode.Linear,BallBounceCode.Through,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball4,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,shockball4,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,shockball4,3));
			Ball shockball5=Ball.CreatePrototype("Shock Mine",new Shock(),BallMotionCode.Static,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball5,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,shockball5,1));
			Ball shockball6=Ball.CreatePrototype("Lightning Rod",new Shock(),BallMotionCode.Static,BallBounceCode.Through,0,3,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball6,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,shockball6,2));
			Ball shockball7=Ball.CreatePrototype("Lightning Storm",new Shock(),BallMotionCode.Static,BallBounceCode.Through,1,3,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,shockball7,4));
			// The Gust set follows the same Linear ladder with Knockback and no effect argument:
			// base at 0-2, Massive at 3, Bouncing and Ghostly at 1-3.
			Ball knockbackball=Ball.CreatePrototype("Gust",new Knockback(),BallMotionCode.Linear,BallBounceCode.Die,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,knockbackball,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,knockbackball,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,knockbackball,2));
			Ball knockbackball2=Ball.CreatePrototype("Massive Gust",new Knockback(),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,knockbackball2,3));
			Ball knockback3=Ball.CreatePrototype("Bouncing Gust",new Knockback(),BallMotionCode.Linear,BallBounceCode.Bounce,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,knockback3,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,knockback3,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,knockback3,3));
			Ball knockback4=Ball.CreatePrototype("Ghostly Gust",new Knockback(),BallMotionCode.Linear,BallBounceCode.Through,0,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,knockback4,1));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,knockback4,2));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,knockback4,3));
			// Blast is Static Through with 1 for both integers, and it is the only ball passed to
			// SpecialMove.NewInstant, using ShootCode.Drop at tier 0.
			Ball knockball5=Ball.CreatePrototype("Blast",new Knockback(),BallMotionCode.Static,BallBounceCode.Through,1,1,MagicAnimSet.Fireball);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.Drop,knockball5,0));
			// Both Whirl balls pass 1 as the first integer and sit at tier 4. The roaming one is
			// Linear with -1 and uses OneShot; the Cyclone is Static with 3 and uses Drop.
			Ball whirlball=Ball.CreatePrototype("Roaming Cyclone",new Whirl(),BallMotionCode.Linear,BallBounceCode.Through,1,-1,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,whirlball,4));
			Ball whirlball2=Ball.CreatePrototype("Cyclone",new Whirl(),BallMotionCode.Static,BallBounceCode.Through,1,3,MagicAnimSet.Fireball);
			allSpecials.Add(new SpecialMove(ShootCode.Drop,whirlball2,4));
			// Flame is the only Ray. It passes Burn(3), two integers of 1 and MagicAnimSet.Scorch,
			// and gets one move per shot count at tiers 0, 1, 2.
			Ray flameray=Ray.CreatePrototype("Flame",new Burn(3),1,1,MagicAnimSet.Scorch);
			allSpecials.Add(new SpecialMove(ShootCode.OneShot,flameray,0));
			allSpecials.Add(new SpecialMove(ShootCode.ThreeShot,flameray,1));
			allSpecials.Add(new SpecialMove(ShootCode.SixShot,flameray,2));
			// The Chariot prototype takes only a name and Heal(1). It is registered through
			// NewInstant with OneShot at tier 0, and it is the last entry added to allSpecials.
			Chariot healchariot=Chariot.CreatePrototype("Chariot",new Heal(1));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.OneShot,healchariot,0));
		}
	}
}
