/*
 * Defines the spell effects used in fights. Each effect is an Effect subclass that overrides
 * per-turn hooks for one fighter's TurnState. Movement effects set velocity to zero during the
 * move phases. Meter effects call Fighter.ChangeMeter on the affected state; transfers also call
 * it on the source fighter's state, which they find in turnTransition.finalStates. Modifier
 * effects override OnChangingMeter to rewrite or redirect a pending diff, and the Prevent effects
 * override AllowChangingMeter to veto one. Each effect reports a message through NarrateEffect
 * that names inst.sourceTrigger and its sourceFighter, and exposes Description, IsGood and an
 * EffectTag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using static TheGame.Fighty;

namespace TheGame
{
    public static partial class FightMagic
    {
        // EFFECTS

        public partial class Snare : Effect
        {
            /// <summary>
            /// Stops the affected fighter before the fast-move phase by setting velocity to
            /// IntVector2.Zero. The narration naming the trigger and its source fighter is sent
            /// from this hook only.
            /// </summary>
            public override void ApplyPreFastMove(
                EffectInstance inst,
                Fighter.TurnState state,
                List<Trigger> spawningTriggers,
                TurnTransition turnTransition)
            {
                // The message is built inside a lambda from the affected fighter's name, the
                // trigger name and the trigger's source fighter name.
                NarrateEffect(turnTransition, inst,
                    () => state.fighter.name + " is stopped by " +
                              inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                state.velocity = IntVector2.Zero;
            }

            /// <summary>
            /// Zeroes velocity again in the pre-move phase, this time without narration. Whatever
            /// velocity the state holds when this hook runs is cleared, including one assigned
            /// after the fast-move hook.
            /// </summary>
            public override void ApplyPreMove(EffectInstance inst, Fighter.TurnState state,
                List<Trigger> spawningTriggers, TurnTransition turnTransition)
            {
                state.velocity = IntVector2.Zero;
            }

            public override string Description
            {
                get { return "Prevents effected fighter from stepping or dashing."; }
            }

            public override EffectTag Tag
            {
                // Tagged MoveDown, the same tag that StaggerOnLifeGain reports.
                get { return EffectTag.MoveDown; }
            }
        }

        /// <summary>
        /// Base for flat changes to a single meter. Subclasses set meter and diff in their
        /// constructors, and the sign of diff decides gain or loss. The two Apply hooks test IsGood
        /// in opposite ways, so an instance changes its meter in exactly one of them: good effects
        /// act before the fast move, all others after the move.
        /// </summary>
        public abstract class MeterChange : Effect
        {
            /// <summary>
            /// Meter passed to Fighter.ChangeMeter and to Fighter.GetMeterName; the subclasses here
            /// use Hp or Stamina.
            /// </summary>
            public Fighter.StateMeter meter;
            /// <summary>
            /// Signed amount: negative removes points and positive adds them. For example, Burn(4)
            /// stores -4 and Heal(4) stores +4.
            /// </summary>
            public int diff;

            public override void ApplyPreFastMove(EffectInstance inst,
                Fighter.TurnState state,
                List<Trigger> spawningTriggers,
                TurnTransition turnTransition)
            {
                // Beneficial changes land in the pre-fast-move phase, earlier than the harmful
                // ones handled in ApplyPostMove.
                if (IsGood)
                {
                    // Sign and magnitude are printed separately, so a diff of 5 reads "+5" and a
                    // diff of -3 reads "-3".
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " +
                                  Fighter.GetMeterName(meter) + " from " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // No clamping is done at this level; the stored diff goes straight to
                    // Fighter.ChangeMeter together with turnTransition.
                    Fighter.ChangeMeter(state, meter, diff, turnTransition);
                }
            }

            public override void ApplyPostMove(
                EffectInstance inst,
                Fighter.TurnState state,
                List<Trigger> spawningTriggers,
                TurnTransition turnTransition)
            {
                // Any instance whose IsGood is false takes effect here, after movement, using the
                // same narration and ChangeMeter call as the good branch.
                if (!IsGood)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " +
                                  Fighter.GetMeterName(meter) + " from " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
                    Fighter.ChangeMeter(state, meter, diff, turnTransition);
                }
            }

            public override EffectTag Tag
            {
                get
                {
                    // HP effects map to HpDown or HpUp, and every other meter maps to SpDown or
                    // SpUp. A diff of 0 counts as a loss because the test is <= 0.
                    if (meter == Fighter.StateMeter.Hp)
                        return diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp;
                    else
                        return diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp;
                }
            }
        }

        /// <summary>
        /// Flat HP loss. The constructor negates amount, so Burn(3) stores diff -3.
        /// </summary>
        public class Burn : MeterChange
        {
            public Burn(int amount)
            {
                meter = Fighter.StateMeter.Hp;
                diff = -amount;
            }

            public override string Description
            {
                // Negating diff again turns the stored -3 back into 3, so the text reads "Inflicts
                // -3 HP".
                get { return "Inflicts -" + (-diff) + " HP on effected fighter."; }
            }
        }

        /// <summary>
        /// Flat HP gain. Because IsGood is true, it applies in the pre-fast-move phase.
        /// </summary>
        public class Heal : MeterChange
        {
            public Heal(int amount)
            {
                meter = Fighter.StateMeter.Hp;
                // amount is stored unchanged, so Heal(5) adds 5 HP through ChangeMeter.
                diff = amount;
            }

            public override string Description
            {
                get { return "Restores +" + diff + " HP to effected fighter."; }
            }

            public override bool IsGood
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Stamina counterpart of Burn. Drain(2) stores diff -2 on the Stamina meter.
        /// </summary>
        public class Drain : MeterChange
        {
            public Drain(int amount)
            {
                meter = Fighter.StateMeter.Stamina;
                diff = -amount;
            }

            public override string Description
            {
                get { return "Inflicts -" + (-diff) + " SP on effected fighter."; }
            }
        }

        /// <summary>
        /// Stamina counterpart of Heal. IsGood is true, so it applies in the pre-fast-move phase.
        /// </summary>
        public class Charge : MeterChange
        {
            public Charge(int amount)
            {
                meter = Fighter.StateMeter.Stamina;
                diff = amount;
            }

            public override string Description
            {
                get { return "Restores +" + diff + " SP to effected fighter."; }
            }

            public override bool IsGood
            {
                get { return true; }
            }
        }

        /// <summary>
        /// Base for moving meter points between the affected fighter and the fighter who caused the
        /// trigger. A positive diff gives the affected fighter points and takes the same amount
        /// from the source; a negative diff does the reverse. The amount is capped only against the
        /// affected fighter's floor and maximum. All of the work happens in the pre-fast-move
        /// phase, whatever the value of IsGood.
        /// </summary>
        public abstract class MeterTransfer : Effect
        {
            /// <summary>
            /// Meter being moved. Only Hp and Stamina get a range in the switch below.
            /// </summary>
            public Fighter.StateMeter meter;
            /// <summary>
            /// Signed amount as seen from the affected fighter, before capping.
            /// </summary>
            public int diff;

            public override void ApplyPreFastMove(EffectInstance inst,
                Fighter.TurnState state,
                List<Trigger> spawningTriggers,
                TurnTransition turnTransition)
            {
                // Without a source trigger or a source fighter there is no counterpart, so nothing
                // is applied or narrated.
                if (inst.sourceTrigger != null && inst.sourceTrigger.sourceFighter != null)
                {
                    // The source fighter's state is looked up in turnTransition.finalStates by
                    // fighter reference. FirstOrDefault returns null when that fighter has no
                    // entry, and the transfer is then skipped.
                    var otherState =
                        turnTransition.finalStates.FirstOrDefault(s => s.fighter == inst.sourceTrigger.sourceFighter);
                    if (otherState != null)
                    {
                        {
                            // casterMeterValue holds the affected fighter's meter. The maximum
                            // is always taken from the affected fighter's stats.
                            int casterMeterValue = 0, maxMeterValue = 0, minMeterValue = 0;

                            switch (meter)
                            {
                                case Fighter.StateMeter.Hp:
                                    casterMeterValue = state.hp;
                                    maxMeterValue = state.fighter.stats.maxHp;
                                    // HP has a floor of 1 and stamina a floor of 0, and the
                                    // negative branch clamps against this floor. For any other
                                    // meter value, all three numbers stay 0.
                                    minMeterValue = 1;
                                    break;
                                case Fighter.StateMeter.Stamina:
                                    casterMeterValue = state.stamina;
                                    maxMeterValue = state.fighter.stats.maxStamina;
                                    minMeterValue = 0;
                                    break;
                            }

                            // cappedDiff starts equal to diff, and it keeps that value when diff
                            // is 0, because neither branch below runs.
                            int cappedDiff = diff;
                            if (diff < 0)
                            {
                                // Caps the affected fighter's loss at its floor. Example: HP 3,
                                // diff -5 gives newCasterMeterValue max(3 - 5, 1) = 1, so
                                // cappedDiff = -2.
                                int newCasterMeterValue = Math.Max(casterMeterValue + diff, minMeterValue);
                                // Taking the minimum with 0 keeps the result non-positive even
                                // when the meter is already below its floor. Example: HP 0 with
                                // floor 1 and diff -2 gives newCasterMeterValue 1, and cappedDiff
                                // is 0 rather than +1.
                                cappedDiff = Math.Min(newCasterMeterValue - casterMeterValue, 0);
                            }
                            else if (diff > 0)
                            {
                                // Caps the gain at the affected fighter's maximum. Example: HP 8,
                                // max 10, diff 5 gives min(13, 10) = 10, so cappedDiff is 2 and
                                // the source loses 2.
                                int newCasterMeterValue = Math.Min(casterMeterValue + cappedDiff, maxMeterValue);
                                // Taking the maximum with 0 stops a meter that already sits above
                                // its maximum from turning a gain into a reverse transfer.
                                cappedDiff = Math.Max(0, newCasterMeterValue - casterMeterValue);
                            }

                            // A transfer capped to 0, because the meter is already at its floor or
                            // maximum, is neither narrated nor applied to either fighter.
                            if (cappedDiff != 0)
                            {
                                NarrateEffect(turnTransition, inst,
                                    () => state.fighter.name + " gets " + (cappedDiff > 0 ? "+" : "-") +
                                           Math.Abs(cappedDiff) + " " +
                                           Fighter.GetMeterName(meter) + " from " +
                                           inst.sourceTrigger.Name + " (caused by " +
                                           inst.sourceTrigger.sourceFighter.name + ").");
                                // The affected fighter receives cappedDiff and the source receives
                                // its negation, so both calls move the same amount. The source's
                                // own range is not checked here.
                                Fighter.ChangeMeter(state, meter, cappedDiff, turnTransition);
                                Fighter.ChangeMeter(otherState, meter, -cappedDiff, turnTransition);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Uses the same mapping as MeterChange.Tag, based on the uncapped diff.
            /// </summary>
            public override EffectTag Tag
            {
                get
                {
                    if (meter == Fighter.StateMeter.Hp)
                        return diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp;
                    else
                        return diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp;
                }
            }
        }

        /// <summary>
        /// HP transfer. A positive amount heals the target at the caster's expense, and a negative
        /// amount moves HP from the target to the caster.
        /// </summary>
        public class TransferHealth : MeterTransfer
        {
            public TransferHealth(int amount)
            {
                meter = Fighter.StateMeter.Hp;
                diff = amount;
            }

            public override string Description
            {
                get
                {
                    if (diff > 0)
                        return "Target ally gains up to " + diff + " HP and caster loses that much HP.";
                    return "Target enemy loses up to " + diff + " HP and caster gains that much HP.";
                }
            }

            /// <summary>
            /// Positive transfers count as good; zero and negative transfers count as bad.
            /// </summary>
            public override bool IsGood
            {
                get { return diff > 0; }
            }
        }

        /// <summary>
        /// Stamina version of TransferHealth, with the same sign rules and the same capping in the
        /// base class.
        /// </summary>
        public class TransferStamina : MeterTransfer
        {
            public TransferStamina(int amount)
            {
                meter = Fighter.StateMeter.Stamina;
                diff = amount;
            }

            public override string Description
            {
                get
                {
                    if (diff > 0)
                        return "Target ally gains up to " + diff + " SP and caster loses that much SP.";
                    return "Target enemy loses up to " + diff + " SP and caster gains that much SP.";
                }
            }

            public override bool IsGood
            {
                get { return diff > 0; }
            }
        }

        /// <summary>
        /// Adjusts HP losses by offset: a positive offset deepens a loss and a negative offset
        /// softens it. The effect acts on a pending change instead of applying one.
        /// </summary>
        public class ModLifeLoss : Effect
        {
            /// <summary>
            /// Signed adjustment to the size of a loss. An offset of 2 turns -5 into -7.
            /// </summary>
            public int offset;

            public ModLifeLoss(int o)
            {
                offset = o;
            }

            public override string Description
            {
                get
                {
                    if (offset <= 0)
                        return "Decrease any loss of HP by " + (-offset) + " for effected fighter.";
                    return "Increase any loss of HP by " + offset + " for effected fighter.";
                }
            }

            /// <summary>
            /// Returns the diff to use instead. Gains, stamina changes and a diff of 0 come back
            /// untouched.
            /// </summary>
            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Hp && diff < 0)
                {
                    // Narration happens before the arithmetic and prints Math.Abs(offset), so an
                    // offset of 0 still produces a message.
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " loses " + Math.Abs(offset) + (offset > 0 ? " more" : " less") +
                                  " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // Subtracting offset from a negative diff: an offset of -2 turns -5 into -3,
                    // and an offset of 3 turns -5 into -8.
                    diff += -offset;
                    // A softened loss is floored at 0 so it never becomes a gain. Example: offset
                    // -4 and diff -1 give +3, which is returned as 0.
                    if (diff > 0)
                    {
                        diff = 0;
                    }
                }
                return diff;
            }

            public override bool IsGood
            {
                // Only a negative offset, which softens losses, counts as good.
                get { return offset < 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    // An offset of 0 is tagged HpUp, which matches the <= test in Description.
                    if (offset <= 0)
                        return EffectTag.HpUp;
                    return EffectTag.HpDown;
                }
            }
        }

        /// <summary>
        /// Adjusts HP gains by offset: a positive offset enlarges a gain and a negative offset
        /// shrinks it.
        /// </summary>
        public class ModLifeGain : Effect
        {
            public int offset;

            public ModLifeGain(int o)
            {
                offset = o;
            }

            public override string Description
            {
                get
                {
                    if (offset <= 0)
                        return "Decrease any gain of HP by " + (-offset) + " for effected fighter.";
                    return "Increase any gain of HP by " + offset + " for effected fighter.";
                }
            }

            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                // Only positive HP diffs are changed; losses and stamina changes pass through as
                // they are.
                if (meter == Fighter.StateMeter.Hp && diff > 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gains " + Math.Abs(offset) + (offset > 0 ? " more" : " less") +
                                  " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // The offset is added directly, so an offset of 3 turns a gain of 4 into 7.
                    diff += offset;
                    // A reduced gain is floored at 0 so it never becomes a loss. Example: offset
                    // -5 and diff 2 give -3, which is returned as 0.
                    if (diff < 0)
                    {
                        diff = 0;
                    }
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return offset > 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    // An offset of 0 is tagged HpDown here, the opposite of ModLifeLoss.
                    if (offset <= 0)
                        return EffectTag.HpDown;
                    return EffectTag.HpUp;
                }
            }
        }

        /// <summary>
        /// Applies the arithmetic of ModLifeLoss to the Stamina meter.
        /// </summary>
        public class ModStaminaLoss : Effect
        {
            public int offset;

            public ModStaminaLoss(int o)
            {
                offset = o;
            }

            public override string Description
            {
                get
                {
                    if (offset <= 0)
                        return "Decrease any loss of SP by " + (-offset) + " for effected fighter.";
                    return "Increase any loss of SP by " + offset + " for effected fighter.";
                }
            }

            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina && diff < 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " loses " + Math.Abs(offset) + (offset > 0 ? " more" : " less") +
                                  " SP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // Example: an offset of 1 turns a stamina loss of -2 into -3.
                    diff += -offset;
                    // Floored at 0 so that a softened stamina loss never becomes a stamina gain.
                    if (diff > 0)
                    {
                        diff = 0;
                    }
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return offset < 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    if (offset <= 0)
                        return EffectTag.SpUp;
                    return EffectTag.SpDown;
                }
            }
        }

        /// <summary>
        /// Applies the arithmetic of ModLifeGain to the Stamina meter.
        /// </summary>
        public class ModStaminaGain : Effect
        {
            public int offset;

            public ModStaminaGain(int o)
            {
                offset = o;
            }

            public override string Description
            {
                get
                {
                    if (offset <= 0)
                        return "Decrease any gain of SP by " + (-offset) + " for effected fighter.";
                    return "Increase any gain of SP by " + offset + " for effected fighter.";
                }
            }

            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina && diff > 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gains " + Math.Abs(offset) + (offset > 0 ? " more" : " less") +
                                  " SP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // Example: an offset of -1 turns a stamina gain of 3 into 2.
                    diff += offset;
                    // Floored at 0 so that a reduced stamina gain never becomes a stamina loss.
                    if (diff < 0)
                    {
                        diff = 0;
                    }
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return offset > 0; }
            }

            public override EffectTag Tag
            {
                get
                {
                    if (offset <= 0)
                        return EffectTag.SpDown;
                    return EffectTag.SpUp;
                }
            }
        }

        /// <summary>
        /// Copies each HP change onto stamina and leaves the HP change itself in place.
        /// </summary>
        public class StaminaMirrorsLife : Effect
        {
            public StaminaMirrorsLife()
            {
            }

            public override string Description
            {
                get { return "Changes to HP are applied to SP as well for effected fighter."; }
            }

            /// <summary>
            /// For an HP change, this makes a separate Fighter.ChangeMeter call on Stamina with the
            /// same diff, then returns diff unchanged so the HP change still goes ahead. Example:
            /// -4 HP also requests -4 SP.
            /// </summary>
            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Hp)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) +
                                  " SP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // The stamina change is its own ChangeMeter call, separate from the HP change
                    // in progress.
                    Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, diff, turnTransition);
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return false; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.SpDown; }
            }
        }

        /// <summary>
        /// Mirror image of StaminaMirrorsLife: each stamina change also requests the same change to
        /// HP.
        /// </summary>
        public class LifeMirrorsStamina : Effect
        {
            public LifeMirrorsStamina()
            {
            }

            public override string Description
            {
                get { return "Changes to SP are applied to HP as well for effected fighter."; }
            }

            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) +
                                  " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    // Requests the same diff on HP, then returns the stamina diff unchanged so
                    // both meters move.
                    Fighter.ChangeMeter(state, Fighter.StateMeter.Hp, diff, turnTransition);
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return false; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.HpDown; }
            }
        }

        /// <summary>
        /// Redirects HP changes to stamina; stamina changes pass through unchanged.
        /// </summary>
        public class StaminaInsteadOfLife : Effect
        {
            public StaminaInsteadOfLife()
            {
            }

            public override string Description
            {
                get { return "Changes to HP are applied to SP instead for effected fighter."; }
            }

            /// <summary>
            /// Only HP changes are redirected. Example: -6 HP becomes a separate -6 SP call, and
            /// the HP diff returned is 0.
            /// </summary>
            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Hp)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) +
                                  " SP instead of " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, diff, turnTransition);
                    // Returning 0 leaves HP unchanged once the full amount has been sent to
                    // stamina.
                    return 0;
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return true; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.HpUp; }
            }
        }

        /// <summary>
        /// Redirects stamina changes to HP; HP changes pass through unchanged.
        /// </summary>
        public class LifeInsteadOfStamina : Effect
        {
            public LifeInsteadOfStamina()
            {
            }

            public override string Description
            {
                get { return "Changes to SP are applied to HP instead for effected fighter.."; }
            }

            /// <summary>
            /// Only stamina changes are redirected. Example: +3 SP becomes a separate +3 HP call,
            /// and the stamina diff returned is 0.
            /// </summary>
            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) +
                                  " HP instead of " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " SP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    Fighter.ChangeMeter(state, Fighter.StateMeter.Hp, diff, turnTransition);
                    // Returning 0 leaves stamina unchanged once the amount has been sent to HP.
                    return 0;
                }
                return diff;
            }

            public override bool IsGood
            {
                get { return false; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.HpDown; }
            }
        }

        /// <summary>
        /// Reacts to HP gains by setting the fighter's pose to Staggering through
        /// Fighter.ChangePose; the gain itself is returned unchanged.
        /// </summary>
        public class StaggerOnLifeGain : Effect
        {
            public StaggerOnLifeGain()
            {
            }

            public override string Description
            {
                get { return "Gaining life causes effected fighter to stagger."; }
            }

            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                // Only positive HP diffs trigger the stagger; losses and stamina changes are
                // ignored.
                if (meter == Fighter.StateMeter.Hp && diff > 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " staggers when gaining " + diff + " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    Fighter.ChangePose(state, Fighter.Pose.Staggering, turnTransition);
                }
                return diff;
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
        /// Vetoes HP losses through AllowChangingMeter instead of rewriting their amount.
        /// </summary>
        public class PreventLifeLoss : Effect
        {
            public PreventLifeLoss()
            {
            }

            public override string Description
            {
                get { return "Prevent any loss of HP for effected fighter."; }
            }

            /// <summary>
            /// Returns false to block the change and true to let it through. Only negative HP diffs
            /// are blocked, and each block is narrated.
            /// </summary>
            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Hp && diff < 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " is prevented from losing " + (-diff) + " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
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
                get { return EffectTag.HpUp; }
            }
        }

        /// <summary>
        /// Vetoes HP gains. Its IsGood is false, the reverse of PreventLifeLoss.
        /// </summary>
        public class PreventLifeGain : Effect
        {
            public PreventLifeGain()
            {
            }

            public override string Description
            {
                get { return "Prevent any gain of HP for effected fighter."; }
            }

            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                // Only positive HP diffs are blocked; losses and stamina changes are allowed.
                if (meter == Fighter.StateMeter.Hp && diff > 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " is prevented from gaining " + diff + " HP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    return false;
                }
                return true;
            }

            public override bool IsGood
            {
                get { return false; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.HpDown; }
            }
        }

        /// <summary>
        /// Blocks every HP change, whatever its sign, and narrates each block.
        /// </summary>
        public class PreventLifeChange : Effect
        {
            public PreventLifeChange()
            {
            }

            public override string Description
            {
                get { return "Prevent any change in HP for effected fighter."; }
            }

            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Hp)
                {
                    // A diff of 0 falls to the else branch and is narrated as losing 0 HP.
                    if (diff > 0)
                    {
                        NarrateEffect(turnTransition, inst,
                            () => state.fighter.name + " is prevented from gaining " + diff + " HP because of " +
                                      inst.sourceTrigger.Name + " (caused by " +
                                      inst.sourceTrigger.sourceFighter.name + ").");
                    }
                    else
                    {
                        NarrateEffect(turnTransition, inst,
                            () => state.fighter.name + " is prevented from losing " + (-diff) + " HP because of " +
                                      inst.sourceTrigger.Name + " (caused by " +
                                      inst.sourceTrigger.sourceFighter.name + ").");
                    }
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
                get { return EffectTag.HpUp; }
            }
        }

        /// <summary>
        /// Vetoes stamina losses; stamina gains and HP changes pass.
        /// </summary>
        public class PreventStaminaLoss : Effect
        {
            public PreventStaminaLoss()
            {
            }

            public override string Description
            {
                get { return "Prevent any loss of SP for effected fighter."; }
            }

            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina && diff < 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " is prevented from losing " + (-diff) + " SP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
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
                get { return EffectTag.SpUp; }
            }
        }

        /// <summary>
        /// Vetoes stamina gains; stamina losses and HP changes pass.
        /// </summary>
        public class PreventStaminaGain : Effect
        {
            public PreventStaminaGain()
            {
            }

            public override string Description
            {
                get { return "Prevent any gain of SP for effected fighter."; }
            }

            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina && diff > 0)
                {
                    NarrateEffect(turnTransition, inst,
                        () => state.fighter.name + " is prevented from gaining " + diff + " SP because of " +
                                  inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name +
                                  ").");
                    return false;
                }
                return true;
            }

            public override bool IsGood
            {
                get { return false; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.SpDown; }
            }
        }

        /// <summary>
        /// Blocks every stamina change, whatever its sign. The narration branches the same way as
        /// in PreventLifeChange.
        /// </summary>
        public class PreventStaminaChange : Effect
        {
            public PreventStaminaChange()
            {
            }

            public override string Description
            {
                get { return "Prevent any change in SP for effected fighter."; }
            }

            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff,
                Fighter.StateMeter meter,
                TurnTransition turnTransition)
            {
                if (meter == Fighter.StateMeter.Stamina)
                {
                    // A diff of 0 is narrated through the losing branch, as in PreventLifeChange.
                    if (diff > 0)
                    {
                        NarrateEffect(turnTransition, inst,
                            () => state.fighter.name + " is prevented from gaining " + diff + " SP because of " +
                                      inst.sourceTrigger.Name + " (caused by " +
                                      inst.sourceTrigger.sourceFighter.name + ").");
                    }
                    else
                    {
                        NarrateEffect(turnTransition, inst,
                            () => state.fighter.name + " is prevented from losing " + (-diff) + " SP because of " +
                                      inst.sourceTrigger.Name + " (caused by " +
                                      inst.sourceTrigger.sourceFighter.name + ").");
                    }
                    return false;
                }
                return true;
            }

            public override bool IsGood
            {
                get { return false; }
            }

            public override EffectTag Tag
            {
                get { return EffectTag.SpDown; }
            }
        }

        public partial class CannotBeStaggered : Effect
        {
            /// <summary>
            /// Empty parameterless constructor, like the other effects here that take no amount.
            /// </summary>
            public CannotBeStaggered()
            {
            }

            public override string Description
            {
                get { return "Effected fighter cannot be staggered."; }
            }
        }
    }
}
