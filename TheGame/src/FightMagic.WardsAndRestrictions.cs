/*
 * Implements protective and restricting Special Power effects for the fight turn system, each a
 * subclass of Effect that overrides one or more hooks. Pose hooks (OnChangingPose, ApplyPostMove)
 * replace or react to a fighter's pose. AllowOtherEffect and OnOtherEffectTriggered let an effect
 * veto, charge for, redirect or copy another incoming EffectInstance. OnTryFastMove gates moves of
 * more than one space on foot, and the attack and grab hooks clear the hit flag on the
 * AttackEffect they are given. Redirecting effects spawn a fresh Effect, wrap it in a new
 * EffectInstance and add it both to the receiver's magicEffects and to the triggeringEffects list
 * handed in, so the caller's list grows during the hook. IsGood feeds the filters in
 * CannotBeBadMagicked and CannotBeGoodMagicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
    public static partial class FightMagic
    {
        public partial class CannotBeStaggered : Effect
        {
            /// <summary>
            /// Replaces a requested Staggering pose and passes every other requested pose through
            /// unchanged. The replacement depends on the current pose: current Holding or Held with
            /// Staggering requested gives Ready, while current Throwing with Staggering requested
            /// stays Throwing.
            /// </summary>
            public override Fighter.Pose OnChangingPose(EffectInstance inst, Fighter.TurnState state, Fighter.Pose pose, Fighty.TurnTransition turnTransition)
            {
                if (pose == Fighter.Pose.Staggering)
                {
                    // The message is passed as a lambda, so its text is built only if
                    // NarrateEffect invokes it; it names the protected fighter, this power's
                    // trigger and that trigger's caster.
                    NarrateEffect(turnTransition, inst, () => state.fighter.name + " is prevented from staggering because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");

                    // A fighter in either grab pose does not keep that pose and lands in Ready
                    // instead of Staggering; the other party's pose is not touched here.
                    if (state.pose == Fighter.Pose.Holding || state.pose == Fighter.Pose.Held)
                        return Fighter.Pose.Ready;
                    else
                        return state.pose;
                }
                return pose;
            }

            /// <summary>
            /// Counted as helpful, so CannotBeGoodMagicked on the target refuses this power and
            /// CannotBeBadMagicked lets it through.
            /// </summary>
            public override bool IsGood
            {
                get { return true; }
            }


            /// <summary>
            /// Classified as MoveUp rather than with an Hp or Sp tag.
            /// </summary>
            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        public class CannotBeWinded : Effect
        {
            public override string Description
            {
                get { return "Effected fighter cannot be winded."; }
            }

            /// <summary>
            /// Any requested Winded pose becomes Ready whatever the current pose. Unlike
            /// CannotBeStaggered, there is no fallback to the current pose, so a Holding fighter
            /// who would be winded also ends up Ready.
            /// </summary>
            public override Fighter.Pose OnChangingPose(EffectInstance inst, Fighter.TurnState state, Fighter.Pose pose, Fighty.TurnTransition turnTransition)
            {
                if (pose == Fighter.Pose.Winded)
                {
                    NarrateEffect(turnTransition, inst, () => state.fighter.name + " is prevented from becoming winded because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    return Fighter.Pose.Ready;
                }
                return pose;
            }

            public override bool IsGood
            {
                get { return true; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        /// <summary>
        /// Adds diff to one meter after a move whenever the fighter's resulting pose equals
        /// targetPose. The sign of diff decides the wording, IsGood and Tag, and a zero diff counts
        /// as a loss in all three.
        /// </summary>
        public class ChangeMeterOnPose : Effect
        {
            public Fighter.Pose targetPose;
            /// <summary>
            /// ChangeMeterOnPose is not partial and declares a single constructor, so this Stamina
            /// default is always overwritten by argument m.
            /// </summary>
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            /// <summary>
            /// Signed amount: positive adds to the meter, zero or negative takes away.
            /// </summary>
            public int diff;

            public ChangeMeterOnPose(Fighter.Pose p, Fighter.StateMeter m, int d)
            {
                targetPose = p;
                meter = m;
                diff = d;
            }

            public override string Description
            {
                get {
                    // A negative amount is printed as -diff, so diff = -2 reads as loses 2
                    // followed by the meter name and pose. A diff of 0 also takes this branch, as
                    // a loss of 0.
                    return diff > 0 ? "Effected fighter gains " + diff + " " + Fighter.GetMeterName(meter) + " when " + targetPose.ToString() + "." :
                        "Effected fighter loses " + -diff + " " + Fighter.GetMeterName(meter) + " when " + targetPose.ToString() + ".";
                }
            }

            /// <summary>
            /// Compares the pose after the move, so the change fires on each call in which the
            /// fighter is in targetPose, not only on the call where the pose first changed to it.
            /// </summary>
            public override void ApplyPostMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                if (state.pose == targetPose)
                {
                    // The sign is printed separately from Math.Abs(diff), so diff = -3 narrates as
                    // -3 and diff = 5 as +5. Narration is queued before the meter is changed.
                    NarrateEffect(turnTransition, inst, () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " when entering the " + state.pose.ToString() + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    // The meter update goes through Fighter.ChangeMeter with the raw signed diff.
                    Fighter.ChangeMeter(state, meter, diff, turnTransition);
                }
            }

            public override bool IsGood
            {
                // Helpful only for a positive diff, which decides the magic filters. A diff of -1
                // is refused by CannotBeBadMagicked, and a diff of 1 by CannotBeGoodMagicked.
                get { return diff > 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    // Only Hp maps to the Hp tags; every other meter, Stamina included, maps to
                    // SpDown or SpUp. A zero diff yields a Down tag.
                    if (diff <= 0)
                        return meter == Fighter.StateMeter.Hp ? EffectTag.HpDown : EffectTag.SpDown;
                    else
                        return meter == Fighter.StateMeter.Hp ? EffectTag.HpUp : EffectTag.SpUp;

                }
            }
        }

        /// <summary>
        /// Vetoes every other effect on the fighter, with no test of its kind or caster.
        /// </summary>
        public class CannotBeMagicked : Effect
        {
            public override string Description
            {
                get { return "Effected fighter cannot be effected by other Special Powers."; }
            }

            /// <summary>
            /// Narrates and returns false on every call, so each incoming power is refused and
            /// reported.
            /// </summary>
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                NarrateEffect(turnTransition, inst, () => state.fighter.name + " is uneffected by " + effect.sourceTrigger.Name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                return false;
            }

            /// <summary>
            /// Reported as not helpful, so CannotBeBadMagicked on the target refuses this power
            /// while CannotBeGoodMagicked lets it land.
            /// </summary>
            public override bool IsGood
            {
                get { return false; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        public class CannotBeBadMagicked : Effect
        {
            public override string Description
            {
                get { return "Effected fighter cannot be effected by harmful Special Powers."; }
            }

            /// <summary>
            /// Decides by the incoming instance's IsGood. A ChangeMeterOnPose with diff -2 is
            /// refused and narrated, while one with diff 2 passes without narration.
            /// </summary>
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                if (!effect.effect.IsGood)
                {
                    NarrateEffect(turnTransition, inst, () => state.fighter.name + " is uneffected by " + effect.sourceTrigger.Name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    return false;
                }

                return true;
            }

            public override bool IsGood
            {
                get { return true; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }
        public class CannotBeGoodMagicked : Effect
        {
            public override string Description
            {
                get { return "Effected fighter cannot be effected by helpful Special Powers."; }
            }

            /// <summary>
            /// Mirror of CannotBeBadMagicked. Helpful incoming effects, such as CannotBeStruck or a
            /// MeterChangeOnDash with positive diff, are refused, and harmful ones pass without
            /// narration.
            /// </summary>
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                if (effect.effect.IsGood)
                {
                    NarrateEffect(turnTransition, inst, () => state.fighter.name + " is uneffected by " + effect.sourceTrigger.Name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Counted as harmful and tagged MoveDown, the opposite of CannotBeBadMagicked's
            /// classification.
            /// </summary>
            public override bool IsGood
            {
                get { return false; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveDown; }
            }
        }

        /// <summary>
        /// Charges or pays a meter each time another effect is triggered on the fighter and, with
        /// preventMagic, also refuses those effects. The two hooks are independent:
        /// OnOtherEffectTriggered changes the meter, and AllowOtherEffect only returns the veto.
        /// </summary>
        public class MeterChangeOnMagic : Effect
        {
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            public int diff;
            /// <summary>
            /// When true, the incoming effect is vetoed; the meter change still comes from
            /// OnOtherEffectTriggered.
            /// </summary>
            public bool preventMagic;

            /// <summary>
            /// preventMagic defaults to false, so the two-argument form charges or pays without
            /// blocking anything.
            /// </summary>
            public MeterChangeOnMagic(Fighter.StateMeter m, int d, bool pm = false)
            {
                meter = m;
                diff = d;
                preventMagic = pm;
            }

            public override string Description
            {
                get
                {
                    // With diff = 3 and preventMagic set, the sentence ends with gain 3, the meter
                    // name and instead. With diff = -1 and preventMagic clear, it ends with lose 1
                    // and the meter name.
                    string s = diff > 0 ? "gain " + diff + " " + Fighter.GetMeterName(meter) : "lose " + -diff + " " + Fighter.GetMeterName(meter);
                    s += preventMagic ? " instead." : ".";
                    return "When effected fighter is effected by another Special Power, they " + s;
                }
            }

            public override void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTransition)
            {
                // The narration wording follows preventMagic, but the meter change below happens
                // in both modes.
                NarrateEffect(turnTransition, inst, () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + (preventMagic ? " instead of being effected by " : " when effected by ") + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                Fighter.ChangeMeter(state, meter, diff, turnTransition);
            }

            /// <summary>
            /// Returns false for every incoming effect when preventMagic is set and true otherwise.
            /// It neither narrates nor looks at the incoming effect.
            /// </summary>
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                if (preventMagic)
                    return false;
                return true;
            }

            public override bool IsGood
            {
                get { return diff > 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    if (diff <= 0)
                        return meter == Fighter.StateMeter.Hp ? EffectTag.HpDown : EffectTag.SpDown;
                    else
                        return meter == Fighter.StateMeter.Hp ? EffectTag.HpUp : EffectTag.SpUp;

                }
            }
        }

        /// <summary>
        /// Sends powers cast by another fighter back to their caster. AllowOtherEffect refuses
        /// them, and OnOtherEffectTriggered gives the caster a freshly spawned copy.
        /// </summary>
        public class ReflectMagic : Effect
        {
            public override string Description
            {
                get { return "When effected fighter is effected by another Special Power, the source of that power is effected instead."; }
            }

            public override void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTransition)
            {
                // An effect without a sourceTrigger has no caster to send it back to, so nothing
                // happens here.
                if (effectInst.sourceTrigger != null)
                {
                    Fighter sourceFighter = effectInst.sourceTrigger.sourceFighter;
                    // Self-cast effects are neither reflected nor refused, which matches the test
                    // in AllowOtherEffect below.
                    if (sourceFighter != state.fighter)
                    {
                        // Finds the caster's state among the turn's finalStates; FirstOrDefault
                        // yields null when the caster is not there.
                        Fighter.TurnState sourceState = turnTransition.finalStates.FirstOrDefault((s) => s.fighter == sourceFighter);
                        if (sourceState != null)
                        {
                            NarrateEffect(turnTransition, inst, () => state.fighter.name + " is uneffected by " + effectInst.sourceTrigger.Name + " and " + sourceFighter.name + " is effected instead because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                            // Spawn receives the caster's state, so the copy is built for its new
                            // holder. The new instance keeps the original sourceTrigger, so later
                            // narration still names the original power and caster.
                            Effect e = effectInst.effect.Spawn(effectInst.sourceTrigger, sourceState);
                            EffectInstance eInst = new EffectInstance(e, effectInst.sourceTrigger, sourceFighter);
                            sourceState.magicEffects.Add(eInst);
                            // Appending to triggeringEffects, the list the caller passed in, is
                            // what lets the copy count as newly triggered on the caster.
                            triggeringEffects.Add(new KeyValuePair<Fighter.TurnState, EffectInstance>(sourceState, eInst));
                            // This second message is attached to the new instance, eInst, rather
                            // than to inst.
                            NarrateEffect(turnTransition, eInst, () => sourceFighter.name + " is effected by " + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger + " on " + state.fighter.name + ".");
                        }
                        else
                        {
                            // The caster is not among finalStates, but AllowOtherEffect still
                            // refuses the power. The fighter is therefore only reported as
                            // unaffected, and nobody receives a copy.
                            NarrateEffect(turnTransition, inst, () => state.fighter.name + " is uneffected by " + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                        }
                    }
                }
            }

            /// <summary>
            /// A power cast by an opponent returns false and is blocked, while one cast by the
            /// effected fighter itself returns true and lands.
            /// </summary>
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                if (effect.sourceTrigger.sourceFighter != state.fighter)
                    return false;
                return true;
            }

            public override bool IsGood
            {
                get { return true; }
            }
            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        /// <summary>
        /// Uses the same copying path as ReflectMagic but does not override AllowOtherEffect. The
        /// original effect is therefore not vetoed here, and the caster receives a copy as well.
        /// </summary>
        public class ShareMagicWithSource : Effect
        {

            public override string Description
            {
                get { return "When effected fighter is effected by another Special Power, the source of that power is effected as well."; }
            }

            public override void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTransition)
            {
                if (effectInst.sourceTrigger != null)
                {
                    Fighter sourceFighter = effectInst.sourceTrigger.sourceFighter;
                    if (sourceFighter != state.fighter)
                    {
                        Fighter.TurnState sourceState = turnTransition.finalStates.FirstOrDefault((s) => s.fighter == sourceFighter);
                        // When the caster is not found, nothing is copied and nothing is narrated,
                        // unlike ReflectMagic.
                        if (sourceState != null)
                        {
                            NarrateEffect(turnTransition, inst, () => state.fighter.name + " causes " + sourceFighter.name + " to be effected by " + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                            // The copy is spawned for the caster's state and keeps the original
                            // sourceTrigger. The caster's magicEffects and the caller's
                            // triggeringEffects both receive it.
                            Effect e = effectInst.effect.Spawn(effectInst.sourceTrigger, sourceState);
                            EffectInstance eInst = new EffectInstance(e, effectInst.sourceTrigger, sourceFighter);
                            sourceState.magicEffects.Add(eInst);
                            triggeringEffects.Add(new KeyValuePair<Fighter.TurnState, EffectInstance>(sourceState, eInst));
                            NarrateEffect(turnTransition, eInst, () => sourceFighter.name + " is effected by " + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger + " on " + state.fighter.name + ".");
                        }
                    }
                }
            }

            public override bool IsGood
            {
                get { return true; }
            }
            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        /// <summary>
        /// Copies each incoming effect to every teammate found in finalStates, whoever cast it, and
        /// leaves the original on this fighter.
        /// </summary>
        public class ShareMagicWithAllies : Effect
        {
            public override string Description
            {
                get { return "When effected fighter is effected by another Special Power, each of his or her allies are effected as well."; }
            }

            public override void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTransition)
            {
                // Narrated once, before the loop, even when no ally qualifies.
                NarrateEffect(turnTransition, inst, () => state.fighter.name + "'s allies are effected by " + effectInst.sourceTrigger.Name + " as well because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                // Allies are the fighters with the same team value; the fighter itself is excluded
                // by reference in the test below.
                int team = state.fighter.team;

                // Each ally gets its own spawned copy. Every copy is added to triggeringEffects,
                // so allies holding ShareMagicWithAllies may share again; the original fighter is
                // skipped, and an ally that already holds this power is not given another copy.
                foreach (Fighter.TurnState allyState in turnTransition.finalStates)
                {
                    // Fighter X, allied with A and B who both hold this power, gets effect E; A
                    // and B each get a copy. A's copy then shares back, but X and B already hold
                    // an instance with E's trigger and type, so nothing more is added. The test
                    // matches sourceTrigger and runtime type, so a cast of the same power under a
                    // different trigger does reach them again.
                    if (allyState.fighter != state.fighter && allyState.fighter.team == team
                        && !allyState.magicEffects.Any((m) => m.sourceTrigger == effectInst.sourceTrigger && m.effect.GetType() == effectInst.effect.GetType()))
                    {
                        Effect e = effectInst.effect.Spawn(effectInst.sourceTrigger, allyState);
                        EffectInstance eInst = new EffectInstance(e, effectInst.sourceTrigger, allyState.fighter);
                        allyState.magicEffects.Add(eInst);
                        triggeringEffects.Add(new KeyValuePair<Fighter.TurnState, EffectInstance>(allyState, eInst));
                        NarrateEffect(turnTransition, eInst, () => allyState.fighter.name + " is effected by " + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger + " on " + state.fighter.name + ".");
                    }
                }
            }

            /// <summary>
            /// Counted as harmful, so CannotBeBadMagicked on the target refuses this power.
            /// </summary>
            public override bool IsGood
            {
                get { return false; }
            }
            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        /// <summary>
        /// Blocks every incoming effect and gives a spawned copy to each fighter on another team.
        /// </summary>
        public class ReflectMagicToAllEnemies : Effect
        {
            public override string Description
            {
                get { return "When effected fighter is effected by another Special Power, each of his or her enemies are effected instead."; }
            }

            public override void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTransition)
            {
                // Narrated before the loop, so it appears even when finalStates holds no enemy.
                NarrateEffect(turnTransition, inst, () => state.fighter.name + " is uneffected by " + effectInst.sourceTrigger.Name + " and all enemies are effected instead because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                int team = state.fighter.team;

                // There is no caster or duplicate test. Each fighter with a different team gets a
                // copy, including the caster when on the other side, and an enemy already holding
                // the same power gets another instance.
                foreach (Fighter.TurnState enemyState in turnTransition.finalStates)
                {
                    if (enemyState.fighter.team != team)
                    {
                        Effect e = effectInst.effect.Spawn(effectInst.sourceTrigger, enemyState);
                        EffectInstance eInst = new EffectInstance(e, effectInst.sourceTrigger, enemyState.fighter);
                        enemyState.magicEffects.Add(eInst);
                        triggeringEffects.Add(new KeyValuePair<Fighter.TurnState, EffectInstance>(enemyState, eInst));
                        NarrateEffect(turnTransition, eInst, () => enemyState.fighter.name + " is effected by " + effectInst.sourceTrigger.Name + " because of " + inst.sourceTrigger + " on " + state.fighter.name + ".");
                    }
                }
            }

            /// <summary>
            /// Unconditional veto that also covers self-cast effects, unlike ReflectMagic, which
            /// blocks only effects from other fighters.
            /// </summary>
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                return false;
            }

            public override bool IsGood
            {
                get { return true; }
            }
            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        /// <summary>
        /// Refuses every attempt to move more than one space on foot.
        /// </summary>
        public class CannotDash : Effect
        {
            public override string Description
            {
                get { return "Effected fighter's on-foot move distance is limited to one space."; }
            }

            /// <summary>
            /// Returning false turns the fast move down. The hook has no condition, so every
            /// attempt is narrated and refused.
            /// </summary>
            public override bool OnTryFastMove(EffectInstance inst, Fighter.TurnState state, Fighty.TurnTransition turnTransition)
            {
                NarrateEffect(turnTransition, inst, () => state.fighter.name + "'s on-foot move distance is limited to one space because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                return false;
            }


            public override bool IsGood
            {
                get { return false; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveDown; }
            }
        }

        /// <summary>
        /// Charges or pays a meter on each attempted fast move but still allows the move.
        /// </summary>
        public class MeterChangeOnDash : Effect
        {
            public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
            public int diff;

            public MeterChangeOnDash(Fighter.StateMeter m, int d)
            {
                meter = m;
                diff = d;
            }

            public override string Description
            {
                get
                {
                    // diff = -2 reads as loses 2 and the meter name, and diff = 4 as gains 4; zero
                    // is worded as a loss.
                    string s = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter);
                    return "Effected fighter " + s + " when dashing.";
                }
            }

            /// <summary>
            /// The meter is changed before true is returned, and nothing here undoes it, so the
            /// amount applies to the attempt itself.
            /// </summary>
            public override bool OnTryFastMove(EffectInstance inst, Fighter.TurnState state, Fighty.TurnTransition turnTransition)
            {
                NarrateEffect(turnTransition, inst, () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " when attempting to move more than one space on foot because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                Fighter.ChangeMeter(state, meter, diff, turnTransition);
                return true;
            }

            public override bool IsGood
            {
                get { return diff > 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    if (diff <= 0)
                        return meter == Fighter.StateMeter.Hp ? EffectTag.HpDown : EffectTag.SpDown;
                    else
                        return meter == Fighter.StateMeter.Hp ? EffectTag.HpUp : EffectTag.SpUp;

                }
            }
        }

        /// <summary>
        /// Turns the effected fighter's own landing strikes into misses by clearing the hit flag on
        /// the AttackEffect it is given.
        /// </summary>
        public class CannotStrike : Effect
        {
            public override string Description
            {
                get { return "Effected fighter's striking attacks always miss."; }
            }

            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                // Only hits are changed, and throws are exempt: an attack made while
                // sourceState.pose is Throwing keeps atk.hit true. Attacks that already missed
                // produce no narration.
                if (atk.hit && sourceState.pose != Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + "'s attack misses because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    // The second message goes to the target through NarrateEffectToOther, so both
                    // the attacker and the target are told why the attack missed.
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => targetState.fighter.name + " is missed by an attack because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    // atk is the object passed in, so clearing hit here changes the attack for any
                    // code that reads atk afterwards.
                    atk.hit = false;
                }
            }

            public override bool IsGood
            {
                get { return false; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveDown; }
            }
        }

        public class CannotBeStruck : Effect
        {
            public override string Description
            {
                get { return "Striking attacks always miss effected fighter."; }
            }

            /// <summary>
            /// Defender-side mirror of CannotStrike, run from OnAttacked. The same Throwing
            /// exemption applies, so throws still land on the effected fighter.
            /// </summary>
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                if (atk.hit && sourceState.pose != Fighter.Pose.Throwing)
                {
                    NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " is missed by " + sourceState.fighter.name + "'s attack because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + "'s attack misses because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    atk.hit = false;
                }
            }

            public override bool IsGood
            {
                get { return true; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        public class CannotGrab : Effect
        {
            public override string Description
            {
                get { return "Effected fighter's Grab attacks always miss."; }
            }

            /// <summary>
            /// Grab counterpart of CannotStrike with no pose exemption: any grab that would hit is
            /// turned into a miss.
            /// </summary>
            public override void OnGrabbing(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                if (atk.hit)
                {
                    NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + "'s attempt to grab misses because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => targetState.fighter.name + " is missed by a grab attempt because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    atk.hit = false;
                }
            }

            public override bool IsGood
            {
                get { return false; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveDown; }
            }
        }

        public class CannotBeGrabbed : Effect
        {
            public override string Description
            {
                get { return "Grab attacks always miss effected fighter."; }
            }

            /// <summary>
            /// Defender-side version of CannotGrab. The defender is told through NarrateEffect and
            /// the grabber through NarrateEffectToOther before hit is cleared.
            /// </summary>
            public override void OnGrabbed(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
            {
                if (atk.hit)
                {
                    NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " is missed by " + sourceState.fighter.name + "'s attempt to grab because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + "'s attempt to grab misses because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    atk.hit = false;
                }
            }

            /// <summary>
            /// Counted as helpful, so CannotBeGoodMagicked on the target refuses it and
            /// CannotBeBadMagicked does not.
            /// </summary>
            public override bool IsGood
            {
                get { return true; }
            }


            public override EffectTag Tag
            {
                get { return EffectTag.MoveUp; }
            }
        }

        public partial class CannotBeParried : Effect
        {
        }
    }
}
