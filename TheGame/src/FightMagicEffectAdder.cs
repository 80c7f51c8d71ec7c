/*
 * Defines fight effects that react while an attack is being resolved. Each overrides OnAttacking,
 * which runs for the attacker holding the effect, or OnAttacked, which runs for the target holding
 * it. The hooks read and change the shared FightMove.AttackEffect: they turn a parry into a hit,
 * shift damage by a fixed offset clamped at zero, or call Fighter.ChangeMeter on the attacker or
 * the target. The attacker's pose decides whether an attack counts as a strike or a throw. A hook
 * that acts sends one narration line to the holder and one to the other fighter, then applies any
 * meter change, while Description, IsGood and Tag are derived from the constructor's values.
 */
using System;

namespace TheGame
{
    public static partial class FightMagic
    {
        /// <summary>
        /// Extra effects that are not involved in simple meter management or hp/spirit damage 
        public partial class CannotBeParried : Effect
        {
            public override string Description { get { return "Effected fighter cannot be parried."; } }
            /// <summary>
            /// Runs on the attacker's side, and the narration names sourceState as the fighter
            /// under the effect. A parry shows up as atk.countered being set, so that flag is the
            /// only case the effect acts on.
            /// </summary>
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                if (atk.countered)
                {
                    // The first line goes to the holder through NarrateEffect, and the second goes
                    // through NarrateEffectToOther to the fighter passed in. Each line is built
                    // inside a delegate that reads inst.sourceTrigger for the effect's name and
                    // for the fighter who caused it.
                    NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + " prevents " + targetState.fighter.name + "'s attempt to parry because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return targetState.fighter.name + "'s attempt to parry is prevented because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // Setting hit and clearing countered together turns the parried attack into a
                    // plain hit for any code that reads these two flags after this hook.
                    atk.hit = true;
                    atk.countered = false;
                }
            }
            public override bool IsGood { get { return true; } }
            public override EffectTag Tag { get { return EffectTag.MoveUp; } } //Specifically because it prevents parrying.
        }


        /// <summary>
        /// Defender-side mirror of CannotBeParried. It runs in OnAttacked for the target that holds
        /// it and turns the holder's own parry into a hit, so it counts as harmful.
        /// </summary>
        public class CannotParry : Effect
        {
            /// <summary>
            /// Parameterless; the effect carries no settings.
            /// </summary>
            public CannotParry() { }
            public override string Description { get { return "Effected fighter cannot Parry."; } }
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                if (atk.countered)
                {
                    NarrateEffect(turnTransition, inst, () => { return targetState.fighter.name + " parry fails because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => { return sourceState.fighter.name + "'s attack is not parried because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // Same flag change as in CannotBeParried. If the attacker has CannotBeParried
                    // and the target has CannotParry, whichever hook runs second finds countered
                    // already false, so it neither narrates nor changes anything.
                    atk.hit = true;
                    atk.countered = false;
                }
            }
            public override bool IsGood { get { return false; } }
            public override EffectTag Tag { get { return EffectTag.MoveDown; } } //Specifically because it prevents parrying.
        }


        /// <summary>
        /// Adds a fixed signed offset to the damage of the holder's attacks made from any pose
        /// other than Throwing.
        /// </summary>
        public class ModStrikingDamage : Effect
        {
            /// <summary>
            /// Signed amount added to atk.damage; it is read each time the hook runs, so changing
            /// this public field affects later attacks.
            /// </summary>
            public int offset = 0;
            /// <summary>
            /// o is stored unchanged; no range is enforced, and the zero clamp on damage is the
            /// only limit applied.
            /// </summary>
            public ModStrikingDamage(int o) { offset = o; }
            /// <summary>
            /// An offset of 0 takes the first branch and reads as "0 less damage". Negative offsets
            /// are negated for display, so -2 reads as "2 less damage".
            /// </summary>
            public override string Description { get { if (offset <= 0) return "Effected fighter's strikes deal " + (-offset) + " less damage."; else return "Effected fighter's strikes deal " + offset + " more damage."; } }
            /// <summary>
            /// Any pose other than Throwing counts as a strike. The null check skips attacks with
            /// no target, because the narration reads targetState.fighter.
            /// </summary>
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Only change striking damage.
                if (sourceState.pose != Fighter.Pose.Throwing)
                {
                    //Only if there is a target.
                    if (targetState != null)
                    {
                        //Modify damage.
                        int oldDamage = atk.damage;
                        // Damage is clamped at zero after the shift, so a negative offset cannot
                        // go below zero. For example, damage 3 with offset -5 gives -2, which is
                        // stored as 0, and the narration reads "0 instead of 3".
                        atk.damage += offset;
                        if (atk.damage < 0) atk.damage = 0;
                        // oldDamage and newDamage are copied into locals that the delegates
                        // capture. This keeps the narrated numbers fixed at this step even if
                        // atk.damage is changed again before a delegate is invoked.
                        int newDamage = atk.damage;

                        NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + "'s attack damage is " + newDamage + " instead of " + oldDamage + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                        NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return targetState.fighter.name + " is dealt " + newDamage + " instead of " + oldDamage + " because attacker " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    }
                }
            }
            /// <summary>
            /// Good for the attacker only when it adds damage; an offset of 0 counts as not good.
            /// </summary>
            public override bool IsGood { get { return offset > 0; } }
            /// <summary>
            /// The tag describes the struck fighter's HP. A positive offset means more damage,
            /// giving HpDown, while zero or a negative offset gives HpUp.
            /// </summary>
            public override EffectTag Tag { get { if (offset <= 0) return EffectTag.HpUp; else return EffectTag.HpDown; } }
        }


        /// <summary>
        /// Target-side counterpart of ModStrikingDamage. The offset changes the damage the holder
        /// takes from attacks not made from the Throwing pose, so a negative offset protects the
        /// holder.
        /// </summary>
        public class ModStrikingDamageReceived : Effect
        {
            public int offset = 0;
            public ModStrikingDamageReceived(int o) { offset = o; }
            public override string Description { get { if (offset <= 0) return "Effected fighter receives " + (-offset) + " less damage from strikes."; else return "Effected fighter receives " + offset + " more damage from strikes."; } }
            /// <summary>
            /// The holder here is targetState. The pose tested is the attacker's, because the
            /// attack type is decided by whoever attacks.
            /// </summary>
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Only change if not throwing.
                if (sourceState.pose != Fighter.Pose.Throwing)
                {
                    //Modify damage.
                    int oldDamage = atk.damage;
                    atk.damage += offset;
                    // Same clamp as in ModStrikingDamage. When both effects apply, the result
                    // depends on which hook runs first. With damage 4, attacker +2 then target -7
                    // gives 6 and then 0, but target -7 first gives 0 and then 2.
                    if (atk.damage < 0) atk.damage = 0;
                    int newDamage = atk.damage;
                    
                    NarrateEffect(turnTransition, inst, () => { return targetState.fighter.name + " is dealt " + newDamage + " instead of " + oldDamage + " damage by " + sourceState.fighter.name + "'s attack because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => { return sourceState.fighter.name + "'s attack damage is " + newDamage + " instead of " + oldDamage + " because target " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                }
            }
            /// <summary>
            /// Good for the holder when it lowers incoming damage, that is, when the offset is
            /// negative.
            /// </summary>
            public override bool IsGood { get { return offset < 0; } }
            public override EffectTag Tag { get { if (offset <= 0) return EffectTag.HpUp; else return EffectTag.HpDown; } }
        }


        /// <summary>
        /// Adds offset only when the holder attacks from the Throwing pose. This is the exact
        /// complement of ModStrikingDamage's pose test, so any one attack is adjusted by at most
        /// one of the two.
        /// </summary>
        public class ModThrowingDamage : Effect
        {
            public int offset = 0;
            public ModThrowingDamage(int o) { offset = o; }
            public override string Description { get { if (offset <= 0) return "Effected fighter's throws deal " + (-offset) + " less damage."; else return "Effected fighter's throws deal " + offset + " more damage."; } }
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Only change damage if throwing.
                if (sourceState.pose == Fighter.Pose.Throwing)
                {
                    int oldDamage = atk.damage;
                    atk.damage += offset;
                    // Same zero clamp as the strike effects; damage 2 with offset -3 becomes 0,
                    // not -1.
                    if (atk.damage < 0) atk.damage = 0;
                    int newDamage = atk.damage;
                    NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + "'s throw attack damage is " + newDamage + " instead of " + oldDamage + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return targetState.fighter.name + " is dealt " + newDamage + " instead of " + oldDamage + " damage by a throw attack because attacker " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                }
            }
            /// <summary>
            /// Good for the thrower only when the offset raises throw damage.
            /// </summary>
            public override bool IsGood { get { return offset > 0; } }
            /// <summary>
            /// As with strikes, the tag follows the thrown fighter's HP: a positive offset gives
            /// HpDown.
            /// </summary>
            public override EffectTag Tag { get { if (offset <= 0) return EffectTag.HpUp; else return EffectTag.HpDown; } }
        }


        /// <summary>
        /// Changes the damage the holder receives from throws; positive offsets make throws hurt
        /// more and negative ones less.
        /// </summary>
        public class ModThrowingDamageReceived : Effect
        {
            public int offset = 0;
            public ModThrowingDamageReceived(int o) { offset = o; }
            public override string Description { get { if (offset <= 0) return "Effected fighter receives " + (-offset) + " less damage from thows."; else return "Effected fighter receives " + offset + " more damage from throws."; } }
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Only change if throwing.
                if (sourceState.pose == Fighter.Pose.Throwing)
                {
                    //Modify damage.
                    int oldDamage = atk.damage;
                    atk.damage += offset;
                    // Clamped at zero like the other damage effects, and newDamage is read after
                    // the clamp, so the narration never shows a negative amount.
                    if (atk.damage < 0) atk.damage = 0;
                    int newDamage = atk.damage;

                    NarrateEffect(turnTransition, inst, () => { return targetState.fighter.name + " is dealt " + newDamage + " instead of " + oldDamage + " damage by " + sourceState.fighter.name + "'s throw attack because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => { return sourceState.fighter.name + "'s throw attack damage is " + newDamage + " instead of " + oldDamage + " because target " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                }
            }
            /// <summary>
            /// Good for the holder when thrown damage is reduced, that is, when the offset is
            /// negative.
            /// </summary>
            public override bool IsGood { get { return offset < 0; } }
            public override EffectTag Tag { get { if (offset <= 0) return EffectTag.HpUp; else return EffectTag.HpDown; } }
        }


        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that the fighter with this effect gets or loses when their striking attack hits.
        public class MeterChangeOnStrikeHits : Effect
        {
            /// <summary>
            /// Signed amount passed to Fighter.ChangeMeter; positive values are described as gains
            /// and others as losses.
            /// </summary>
            public int diff = 0;
            /// <summary>
            /// Which meter diff applies to; every constructor shown overwrites this default.
            /// </summary>
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            public MeterChangeOnStrikeHits(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }

            public override string Description {
                get 
                {
                    // A diff of 0 takes the "loses" branch and reads as losing 0. For example,
                    // diff -3 gives "loses 3 " followed by the name Fighter.GetMeterName returns.
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    return "Effected fighter " + diffString + " when their strike hits.";
                }
            }


            /// <summary>
            /// Good for the holder only when their own meter goes up.
            /// </summary>
            public override bool IsGood { get { return diff > 0; } }
            /// <summary>
            /// Hp maps to HpUp or HpDown, and any other meter maps to SpUp or SpDown. A diff of 0
            /// yields a Down tag.
            /// </summary>
            public override EffectTag Tag { get { if (meter == Fighter.StateMeter.Hp) { if (diff > 0) return EffectTag.HpUp; else return EffectTag.HpDown; } else { if (diff > 0) return EffectTag.SpUp; else return EffectTag.SpDown; } } }


            /// <summary>
            /// Fires only on a strike that lands: hit is set, the attack was not countered, and the
            /// attacker is not in the Throwing pose. Because CannotBeParried and CannotParry clear
            /// countered, whether this fires can depend on whether those hooks ran earlier for the
            /// same attack.
            /// </summary>
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on striking hit.
                if (atk.hit && !atk.countered && sourceState.pose != Fighter.Pose.Throwing)
                {
                    // The sign is written apart from Math.Abs(diff), so diff -3 shows as "-3" and
                    // diff 0 as "-0".
                    NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " when their attack hits " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return "As " + targetState.fighter.name + " is hit, attacker " + sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // The change goes to sourceState, the attacker holding the effect, and is made
                    // after both narration lines are issued.
                    Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
                }
            }
        }


        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that the target gets or loses when the striking attack of the fighter with this effect hits.
        public class MeterChangeTargetOnStrikeHits : Effect
        {
            public int diff = 0;
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            /// <summary>
            /// Stores m and d unchanged; a diff of 0 is accepted and only affects the text and
            /// tags.
            /// </summary>
            public MeterChangeTargetOnStrikeHits(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }

            public override string Description
            {
                get
                {
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    // Unlike the self-targeting effects, the text here describes what happens to
                    // the struck enemy, not to the holder.
                    return "When effected fighter's strike hits a target, that target " + diffString + ".";
                }
            }


            /// <summary>
            /// Good for the holder when it drains the target (diff below zero). Tag still follows
            /// the sign of diff, so a draining effect is tagged Down.
            /// </summary>
            public override bool IsGood { get { return diff < 0; } }
            public override EffectTag Tag { get { if (meter == Fighter.StateMeter.Hp) { if (diff > 0) return EffectTag.HpUp; else return EffectTag.HpDown; } else { if (diff > 0) return EffectTag.SpUp; else return EffectTag.SpDown; } } }


            /// <summary>
            /// Uses the same strike-hit test as MeterChangeOnStrikeHits, plus a targetState null
            /// check, because the meter changed here is the target's.
            /// </summary>
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on striking hit.
                if (atk.hit && targetState != null && !atk.countered && sourceState.pose != Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + "'s attack hits, and target " + targetState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +")."; });
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return targetState.fighter.name + " is hit and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because attacker " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +")."; });
                    // Applied to targetState, the struck enemy, not to the holder who carries the
                    // effect.
                    Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
                }
            }
        }


        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that the fighter with this effect gets or loses when they are dealt a striking attack.
        public class MeterChangeOnStrikeTaken : Effect
        {
            public int diff = 0;
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            /// <summary>
            /// Stores the meter and signed amount used when the holder is struck.
            /// </summary>
            public MeterChangeOnStrikeTaken(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }


            public override string Description
            {
                get
                {
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    return "Effected fighter " + diffString + " when hit by a strike.";
                }
            }


            /// <summary>
            /// Good for the holder when being struck gives them something (diff above zero).
            /// </summary>
            public override bool IsGood { get { return diff > 0; } }
            public override EffectTag Tag
            {
                get
                {
                    if (meter == Fighter.StateMeter.Hp)
                    {
                        if (diff > 0) return EffectTag.HpUp; else return EffectTag.HpDown;
                    }
                    else
                    {
                        if (diff > 0) return EffectTag.SpUp; else return EffectTag.SpDown;
                    }
                }
            }


            /// <summary>
            /// Runs for the struck holder. Its conditions match the attacker-side strike effects,
            /// so a parried attack or a throw leaves the meter alone.
            /// </summary>
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on striking hit.
                if (atk.hit && targetState != null && !atk.countered && sourceState.pose != Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => { return targetState.fighter.name + " is hit by " + sourceState.fighter.name + "'s attack and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => { return sourceState.fighter.name + "'s attack hits and target " + targetState.fighter.name + " gets" + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // Changes the holder's own meter, which in this hook is targetState.
                    Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
                }
            }
        }


        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that the fighter who dealt a striking attack to us with this effect gets or loses when they strike.
        public class MeterChangeSourceOnStrikeTaken : Effect
        {
            public int diff = 0;
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            public MeterChangeSourceOnStrikeTaken(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }


            public override string Description
            {
                get
                {
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    // The holder is the one struck, but the meter that changes belongs to the
                    // striker.
                    return "When effected fighter is hit by a strike, the striker " + diffString + ".";
                }
            }


            /// <summary>
            /// Good for the holder when the striker loses (diff below zero).
            /// </summary>
            public override bool IsGood { get { return diff < 0; } }
            public override EffectTag Tag
            {
                get
                {
                    if (meter == Fighter.StateMeter.Hp)
                    {
                        if (diff > 0) return EffectTag.HpUp; else return EffectTag.HpDown;
                    }
                    else
                    {
                        if (diff > 0) return EffectTag.SpUp; else return EffectTag.SpDown;
                    }
                }
            }


            /// <summary>
            /// Same strike-hit test as MeterChangeOnStrikeTaken, but the outcome is pushed back
            /// onto the attacker.
            /// </summary>
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on striking hit.
                if (atk.hit && targetState != null && !atk.countered && sourceState.pose != Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => { return targetState.fighter.name + " is hit and attacker " + sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => { return sourceState.fighter.name + " attacks and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because target " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // sourceState's meter changes even though the effect belongs to the target.
                    Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
                }
            }
        }


        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that the fighter with this effect gets or loses when they throw an enemy.
        public class MeterChangeOnThrow : Effect
        {
            public int diff = 0;
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            /// <summary>
            /// Stores the meter and signed amount applied to the holder whenever their throw hits.
            /// </summary>
            public MeterChangeOnThrow(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }


            public override string Description
            {
                get
                {
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    return "Effected fighter " + diffString + " when throwing an enemy.";
                }
            }


            /// <summary>
            /// Good for the thrower only when the throw gives them something (diff above zero).
            /// </summary>
            public override bool IsGood { get { return diff > 0; } }
            public override EffectTag Tag
            {
                get
                {
                    if (meter == Fighter.StateMeter.Hp)
                    {
                        if (diff > 0) return EffectTag.HpUp; else return EffectTag.HpDown;
                    }
                    else
                    {
                        if (diff > 0) return EffectTag.SpUp; else return EffectTag.SpDown;
                    }
                }
            }


            /// <summary>
            /// A throw counts when atk.hit is set and the attacker's pose is Throwing. Unlike the
            /// strike effects, countered is not tested here.
            /// </summary>
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on throwing hit.
                if (atk.hit && sourceState.pose == Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " when throwing " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return "As " + targetState.fighter.name + " is thrown, " + sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // Applied to the thrower, who holds the effect, after the narration lines.
                    Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
                }
            }
        }


        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that an enemy gets or loses when the fighter with this effect throws them.
        public class MeterChangeTargetOnThrow : Effect
        {
            public int diff = 0;
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            public MeterChangeTargetOnThrow(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }


            /// <summary>
            /// The text names the thrown enemy as the one affected, matching the target meter
            /// change below.
            /// </summary>
            public override string Description
            {
                get
                {
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    return "When effected fighter throws an enemy, that enemy " + diffString + ".";
                }
            }


            /// <summary>
            /// Good for the thrower when the thrown enemy loses (diff below zero).
            /// </summary>
            public override bool IsGood { get { return diff < 0; } }
            public override EffectTag Tag
            {
                get
                {
                    if (meter == Fighter.StateMeter.Hp)
                    {
                        if (diff > 0) return EffectTag.HpUp; else return EffectTag.HpDown;
                    }
                    else
                    {
                        if (diff > 0) return EffectTag.SpUp; else return EffectTag.SpDown;
                    }
                }
            }


            /// <summary>
            /// Needs a non-null target, because the target's meter is the one that changes.
            /// </summary>
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on throwing hit.
                if (atk.hit && targetState != null && sourceState.pose == Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => { return sourceState.fighter.name + " throws target " + targetState.fighter.name + " who gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +")."; });
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => { return targetState.fighter.name + " is thrown and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +")."; });
                    // Applied to targetState, the thrown enemy, not to the holder.
                    Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
                }
            }
        }



        /// <summary>
        /// Changes the amount of some meter (HP, stamina, or spirit) that the fighter with this effect gets or loses when they are thrown.
        public partial class MeterChangeOnGotThrown : Effect
        {
            public int diff = 0;
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            /// <summary>
            /// Stores the meter and signed amount applied to the holder whenever they are thrown.
            /// </summary>
            public MeterChangeOnGotThrown(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }


            public override string Description
            {
                get
                {
                    string diffString;
                    if (diff > 0) diffString = "gains " + diff + " " + Fighter.GetMeterName(meter);
                    else diffString = "loses " + (-diff) + " " + Fighter.GetMeterName(meter);
                    return "Effected fighter " + diffString + " when thrown.";
                }
            }


            /// <summary>
            /// Good when being thrown gives the holder something (diff above zero).
            /// </summary>
            public override bool IsGood { get { return diff > 0; } }


            /// <summary>
            /// Runs for the thrown holder. The attacker's Throwing pose, not the holder's pose,
            /// marks the hit as a throw.
            /// </summary>
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                //Activate on throwing hit.
                if (atk.hit && targetState != null && sourceState.pose == Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => { return targetState.fighter.name + " is thrown by " + sourceState.fighter.name + " and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => { return sourceState.fighter.name + " throws target " + targetState.fighter.name + " who gets" + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ")."; });
                    // Changes the holder's own meter, which in this hook is targetState.
                    Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
                }
            }
        }

    }
}
