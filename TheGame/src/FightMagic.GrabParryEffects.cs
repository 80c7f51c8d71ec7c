/*
 * These effects react to throws, grabs, parries and blocks during a fight turn. Each one overrides
 * a single hook: OnAttacked, OnAttacking, OnGrabbing or OnGrabbed. The hook checks flags on the
 * AttackEffect and sometimes the attacker's pose, then narrates the event to both fighters. Meter
 * effects then call Fighter.ChangeMeter on sourceState (the attacker, grabber or thrower) or on
 * targetState. Block effects instead set atk.blocked to false. In the meter classes the sign of
 * diff picks the Description wording, IsGood and Tag.
 */
using System;

namespace TheGame
{
	public static partial class FightMagic
	{
		public partial class MeterChangeOnGotThrown : Effect
		{
			/// <summary>
			/// Stamina maps to the Hp tags and any other meter to the Sp tags, and a diff of zero
			/// counts as down. For example, Stamina with diff -5 gives HpDown, while another meter
			/// with diff 3 gives SpUp.
			/// </summary>
			public override EffectTag Tag { get { return meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp); } }
		}
		/// <summary>
		/// The effect sits on the fighter who gets thrown, but diff is applied to the thrower,
		/// which is sourceState in OnAttacked.
		/// </summary>
		public class MeterChangeSourceOnGotThrown : Effect
		{
			/// <summary>
			/// This is a signed amount: positive means a gain and zero or negative means a loss. A
			/// diff of 0 takes the "loses" branch in Description.
			/// </summary>
			public int diff;
			/// <summary>
			/// The Stamina initializer is always replaced, because the constructor below assigns
			/// meter.
			/// </summary>
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeSourceOnGotThrown(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			/// <summary>
			/// The loss branch negates diff so the text shows a positive count. For example, diff
			/// -4 reads "loses 4" and the Stamina meter name follows.
			/// </summary>
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "When effected fighter is thrown, the thrower " + diffDesc + "."; } }
			/// <summary>
			/// This runs while the effected fighter is being attacked. It fires only when the
			/// attack hit, a target exists and the attacker is in the Throwing pose. Any other
			/// pose, such as an ordinary hit, does nothing.
			/// </summary>
			public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				if (atk.hit && targetState != null)
				{
					if (sourceState.pose == Fighter.Pose.Throwing)
					{
						// The sign is written by hand and the magnitude comes from Math.Abs. So
						// diff -3 prints "-3", diff 7 prints "+7", and diff 0 prints "-0".
						FightMagic.NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " is thrown by " + sourceState.fighter.name + " who gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						// The second message goes to the thrower and names the thrown fighter as
						// the one carrying the effect.
						FightMagic.NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + " throws target " + targetState.fighter.name + " and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						// The thrower's meter changes here, not the meter of the fighter who holds
						// the effect.
						Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
					}
				}
			}
			/// <summary>
			/// This holds when the thrower loses, because the change lands on the opponent of the
			/// effect holder. It is the reverse of Tag: diff -5 gives IsGood true but Tag HpDown.
			/// </summary>
			public override bool IsGood { get { return diff < 0; } }
			/// <summary>
			/// Tag reports only the meter and the direction of the change. It ignores which fighter
			/// receives it, so Tag and IsGood can disagree.
			/// </summary>
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}

		/// <summary>
		/// The grabber carries this effect and applies diff to itself through OnGrabbing.
		/// </summary>
		public class MeterChangeOnGrab : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			/// <summary>
			/// No range check is made on d, so any sign or size is stored as given.
			/// </summary>
			public MeterChangeOnGrab(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			/// <summary>
			/// Example: diff 2 reads "Effected fighter gains 2 …", and diff 0 reads "loses 0 …".
			/// </summary>
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "Effected fighter " + diffDesc + " when grabbing an enemy."; } }
			public override void OnGrabbing(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				// Only a grab that hit does anything. A missed grab leaves every meter unchanged.
				if (atk.hit)
				{
					// Either grab pose counts here, the same as in MeterChangeTargetOnGrab, so the
					// two effects fire on the same grab phases.
					if (sourceState.pose == Fighter.Pose.Holding || sourceState.pose == Fighter.Pose.Grabbing)
					{
						// This message goes to the grabber and the next one to the grabbed
						// fighter. Both are built inside lambdas, so they read diff and the names
						// when invoked.
						FightMagic.NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " when grabbing " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						FightMagic.NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => "As " + targetState.fighter.name + " is grabbed, " + sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						// sourceState is the grabber, so the effect holder's own meter moves.
						Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
					}
				}
			}
			/// <summary>
			/// The change lands on the holder itself, so a positive diff is good. This matches
			/// Tag's direction, unlike the Source and Target variants.
			/// </summary>
			public override bool IsGood { get { return diff > 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}
		/// <summary>
		/// The grabber carries this effect, but diff is applied to the fighter being grabbed.
		/// </summary>
		public class MeterChangeTargetOnGrab : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeTargetOnGrab(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "When effected fighter grabs an enemy, that enemy " + diffDesc + "."; } }
			public override void OnGrabbing(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				// The narration lambdas read targetState.fighter, so a call without a target is
				// skipped before anything is narrated or changed.
				if (atk.hit && targetState != null)
				{
					// Both grab poses pass the check. The change is applied once for every
					// OnGrabbing call that passes, not once per whole grab.
					if (sourceState.pose == Fighter.Pose.Holding || sourceState.pose == Fighter.Pose.Grabbing)
					{
						FightMagic.NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + " grabs target " + targetState.fighter.name + " who gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						FightMagic.NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => targetState.fighter.name + " is grabbed and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						// targetState is the grabbed enemy, so the meter of the effect holder's
						// opponent changes.
						Fighter.ChangeMeter(targetState, meter, diff, turnTransition);

					}
				}
			}
			/// <summary>
			/// Because the opponent takes the change, a negative diff counts as good for the
			/// holder. For example, diff -3 on Stamina gives IsGood true and Tag HpDown.
			/// </summary>
			public override bool IsGood { get { return diff < 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}

		/// <summary>
		/// The fighter being grabbed carries this effect and applies diff to itself through the
		/// OnGrabbed hook.
		/// </summary>
		public class MeterChangeOnGrabbed : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeOnGrabbed(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "Effected fighter " + diffDesc + " when grabbed."; } }
			/// <summary>
			/// Here targetState is the effected fighter and sourceState is the grabber.
			/// </summary>
			public override void OnGrabbed(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				if (atk.hit && targetState != null)
				{
					// Only the Grabbing pose counts, unlike the OnGrabbing effects above, which
					// also accept Holding. A call made while the grabber is already Holding
					// changes nothing here.
					if (sourceState.pose == Fighter.Pose.Grabbing)
					{
						FightMagic.NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " is grabbed by " + sourceState.fighter.name + " and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						FightMagic.NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + " grabs target " + targetState.fighter.name + " who gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						// The grabbed fighter, the effect holder, gets the change.
						Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
					}
				}
			}
			/// <summary>
			/// The holder's own meter moves, so a gain is good.
			/// </summary>
			public override bool IsGood { get { return diff > 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}
		/// <summary>
		/// The grabbed fighter carries this effect, but diff is applied to the grabber.
		/// </summary>
		public class MeterChangeSourceOnGrabbed : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeSourceOnGrabbed(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "When effected fighter is grabbed, the grabber " + diffDesc + "."; } }
			public override void OnGrabbed(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				if (atk.hit && targetState != null)
				{
					// As with MeterChangeOnGrabbed, only the Grabbing pose triggers the change,
					// never Holding.
					if (sourceState.pose == Fighter.Pose.Grabbing)
					{
						FightMagic.NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " is grabbed by " + sourceState.fighter.name + " who gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						FightMagic.NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + " grabs target " + targetState.fighter.name + " and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
						// sourceState is the grabber, the opponent of the effect holder.
						Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
					}
				}
			}
			/// <summary>
			/// The opponent's meter is changed, so a loss counts as good for the holder.
			/// </summary>
			public override bool IsGood { get { return diff < 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}

		/// <summary>
		/// The defender carries this effect and it reacts to the countered flag, not to hit. No
		/// pose is checked, so every countered attack the holder receives applies diff once.
		/// </summary>
		public class MeterChangeOnParry : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeOnParry(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "Effected fighter " + diffDesc + " when parrying an attack."; } }
			public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				// Only countered matters. An attack that is countered and flagged as hit still
				// triggers the change.
				if (atk.countered && targetState != null)
				{
					// The wording "attempting to parry" matches a trigger that is the countered
					// flag alone.
					FightMagic.NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " when attempting to parry " + sourceState.fighter.name + "'s attack because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					FightMagic.NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => "As " + sourceState.fighter.name + "'s attack is parried, target " + targetState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// targetState is the defender, the effect holder, so its own meter changes.
					Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
				}
			}
			/// <summary>
			/// The holder's own meter moves, so a positive diff is good.
			/// </summary>
			public override bool IsGood { get { return diff > 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}
		/// <summary>
		/// The defender carries this effect, but when an attack is countered diff is applied to the
		/// attacker.
		/// </summary>
		public class MeterChangeAttackerOnParry : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeAttackerOnParry(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "When effected fighter parries an attack, the attacker " + diffDesc + "."; } }
			public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				// Unlike MeterChangeOnParry, no check on targetState is made before narrating or
				// changing the meter.
				if (atk.countered)
				{
					FightMagic.NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " attempts to parry and causes attacker " + sourceState.fighter.name + " to get " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					FightMagic.NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + " is parried and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because target " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// sourceState is the attacker whose attack was countered.
					Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
				}

			}
			/// <summary>
			/// The attacker is the holder's opponent, so a loss is good. For example, diff -2 on
			/// another meter gives IsGood true and Tag SpDown.
			/// </summary>
			public override bool IsGood { get { return diff < 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}

		/// <summary>
		/// The attacker carries this effect and uses OnAttacking to change its own meter when its
		/// attack is countered.
		/// </summary>
		public class MeterChangeOnParried : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeOnParried(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "Effected fighter " + diffDesc + " when his or her attack is parried."; } }
			/// <summary>
			/// In OnAttacking, sourceState is the effect holder, the attacker, and targetState is
			/// the defender.
			/// </summary>
			public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				if (atk.countered)
				{
					FightMagic.NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + " is parried by " + targetState.fighter.name + " and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					FightMagic.NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => "As " + targetState.fighter.name + " attempts to parry, attacker "+ sourceState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// The attacker, who is the holder, gets the change.
					Fighter.ChangeMeter(sourceState, meter, diff, turnTransition);
				}
			}
			/// <summary>
			/// The holder's own meter moves, so a positive diff is good.
			/// </summary>
			public override bool IsGood { get { return diff > 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}
		/// <summary>
		/// The attacker carries this effect, but diff is applied to the defender who countered.
		/// </summary>
		public class MeterChangeTargetOnParried : Effect
		{
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			public MeterChangeTargetOnParried(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "When effected fighter's attack is parried, the target " + diffDesc + "."; } }
			public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				// The target is checked for null here, because both the narration and the meter
				// change read targetState.
				if (atk.countered && targetState != null)
				{
					FightMagic.NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + "'s attack is parried, and target " + targetState.fighter.name + " gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					FightMagic.NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => targetState.fighter.name + " parries " + sourceState.fighter.name + "'s attack and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// targetState is the defender, the opponent of the effect holder.
					Fighter.ChangeMeter(targetState, meter, diff, turnTransition);

				}
			}
			/// <summary>
			/// The opponent takes the change, so a negative diff counts as good for the holder.
			/// </summary>
			public override bool IsGood { get { return diff < 0; } }
			public override EffectTag Tag { get { return (meter == Fighter.StateMeter.Stamina ? (diff <= 0 ? EffectTag.HpDown : EffectTag.HpUp) : (diff <= 0 ? EffectTag.SpDown : EffectTag.SpUp)); } }
		}

		/// <summary>
		/// The attacker carries this effect. When a block is flagged, it sets atk.blocked back to
		/// false and narrates that the block was prevented.
		/// </summary>
		public class CannotBeBlocked : Effect
		{
			public CannotBeBlocked()
			{
			}
			public override string Description { get { return "Effected fighter cannot be blocked."; } }
			/// <summary>
			/// This runs on the attacker's side and does nothing unless the attack was flagged as
			/// blocked. No narration is produced when there was no block to undo.
			/// </summary>
			public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				if (atk.blocked)
				{
					FightMagic.NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + " prevents " + targetState.fighter.name + "'s attempt to block because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					FightMagic.NarrateEffectToOther(targetState.fighter, turnTransition, inst, () => targetState.fighter.name + "'s attempt to block is prevented because " + sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// Only the blocked flag is rewritten. Hit, countered and the fighters' meters
					// are left as they are.
					atk.blocked = false;
				}
			}
			/// <summary>
			/// This effect helps its holder unconditionally, so IsGood is a constant and Tag is
			/// MoveUp.
			/// </summary>
			public override bool IsGood { get { return true; } }
			public override EffectTag Tag { get { return EffectTag.MoveUp; } }
		}
		/// <summary>
		/// This is the defender-side mirror of CannotBeBlocked. It hooks OnAttacked and clears a
		/// block on an attack against the fighter who holds it.
		/// </summary>
		public class CannotBlock : Effect
		{
			public CannotBlock()
			{
			}
			public override string Description { get { return "Effected fighter cannot Block."; } }
			/// <summary>
			/// Here targetState is the effect holder whose block fails, and sourceState is the
			/// attacker.
			/// </summary>
			public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition)
			{
				if (atk.blocked)
				{
					FightMagic.NarrateEffect(turnTransition, inst, () => targetState.fighter.name + " block fails because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					FightMagic.NarrateEffectToOther(sourceState.fighter, turnTransition, inst, () => sourceState.fighter.name + "'s attack is not blocked because " + targetState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// The flag is cleared only when it was set, so the narration appears only for
					// a block that actually happened.
					atk.blocked = false;
				}
			}
			/// <summary>
			/// Losing the ability to block always hurts the holder, hence IsGood is false and Tag
			/// is MoveDown.
			/// </summary>
			public override bool IsGood { get { return false; } }
			public override EffectTag Tag { get { return EffectTag.MoveDown; } }
		}
		public partial class MeterChangeTargetOnBlocked : Effect
		{
			/// <summary>
			/// This is a signed amount for the blocked-attack case, following the same sign rules
			/// as the other meter effects.
			/// </summary>
			public int diff;
			public Fighter.StateMeter meter = Fighter.StateMeter.Stamina;
			/// <summary>
			/// The constructor assigns both fields, so the Stamina default on meter never survives
			/// construction.
			/// </summary>
			public MeterChangeTargetOnBlocked(Fighter.StateMeter m, int d)
			{
				meter = m;
				diff = d;
			}
			/// <summary>
			/// The attacker carries this effect and the text describes a change to the target. For
			/// example, diff -6 reads "the target loses 6 …".
			/// </summary>
			public override string Description { get { string diffDesc = diff > 0 ? "gains " + diff + " " + Fighter.GetMeterName(meter) : "loses " + -diff + " " + Fighter.GetMeterName(meter); return "When effected fighter's attack is blocked, the target " + diffDesc + "."; } }
		}
	}
}
