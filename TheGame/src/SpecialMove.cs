/*
 * Models a special power that charges for chargingTurns turns, releases masterTrigger on the turn
 * whose index equals chargingTurns, then recovers for recoveryTurns turns before the fighter
 * returns to ready. shootCode decides how the trigger is released. CreateTurnStartMagics casts
 * auras on one or several fighters, while CreateMagics drops or shoots trigger projectiles along
 * hex directions. The nested SpecialUIHooks reads the same fields live to build the menu label,
 * description, SP cost and target mode, and opens the targeting or facing tool once the order is
 * given. The stamina cost grows with tier and is deducted once, on the first turn of the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace TheGame
{
    public class SpecialMove : FightMove
    {
        /// <summary>
        /// Template trigger whose name, description and effect drive both the text shown for the
        /// move and what it spawns. Name, the descriptions and spawning all dereference it, so it
        /// must be set before any of them is used.
        /// </summary>
        public FightMagic.Trigger masterTrigger;
        public FightMagic.ShootCode shootCode = FightMagic.ShootCode.OneShot;
        /// <summary>
        /// Charging and recovery both default to 1, giving NumTurns 3. NewInstant sets both to 0
        /// for a move that resolves in one turn.
        /// </summary>
        public int chargingTurns = 1;
        public int recoveryTurns = 1;
        /// <summary>
        /// Only feeds GetStaminaChange, so higher tiers cost more SP.
        /// </summary>
        public int tier;
        /// <summary>
        /// Used only by ManualPosition, which shoots from this cell along manualDirection instead
        /// of from the fighter's own position and facing.
        /// </summary>
        public Clunky.IntVector2 manualPosition;
        public Clunky.IntVector2 manualDirection;

        /// <summary>
        /// Decorates the trigger name by shoot code. For a trigger named "Bolt", ThreeShot gives
        /// "Triple Bolt", SixShot gives "Radial Bolt" and TargetAllFighters gives "Bolt All". Every
        /// other code keeps the trigger name unchanged.
        /// </summary>
        public override string Name
        {
            get
            {
                string name = masterTrigger.Name;
                switch (shootCode)
                {
                    case FightMagic.ShootCode.ThreeShot: name = "Triple " + name; break;
                    case FightMagic.ShootCode.SixShot: name = "Radial " + name; break;
                    case FightMagic.ShootCode.TargetAllFighters: name = name + " All"; break;
                }

                return name;
            }
        }

        /// <summary>
        /// Presents a SpecialMove in the fight menu. Every property reads the wrapped special when
        /// it is accessed, so changes to the move show up on the next read.
        /// </summary>
        public class SpecialUIHooks : FightMove.UIHooks
        {
            public override string Label
            {
                get
                {
                    return special.Name;
                }
            }

            /// <summary>
            /// Builds the text as a header line "Label (SPCost SP)", a blank line, a sentence about
            /// how the trigger is released, the trigger's own description, and a turn breakdown for
            /// multi-turn moves.
            /// </summary>
            public override string Description
            {
                get
                {
                    string desc = special.masterTrigger.Description;

                    // The trigger's own expiry sentence is stripped so it does not appear in the
                    // move's text.
                    desc = desc.Replace("\nExpires at the end of this turn.", "");

                    string triggerName = special.masterTrigger.Name;
                    switch (special.shootCode)
                    {
                        case FightMagic.ShootCode.Drop:
                            desc = "Drop a " + triggerName + " at your position.\n" + desc;
                            break;
                        case FightMagic.ShootCode.OneShot:
                            desc = "Launch a " + triggerName + " forward.\n" + desc;
                            break;
                        case FightMagic.ShootCode.ThreeShot:
                            desc = "Launch a " + triggerName + " in three foreward directions.\n" + desc;
                            break;
                        case FightMagic.ShootCode.SixShot:
                            desc = "Launch a " + triggerName + " in every direction.\n" + desc;
                            break;
                        case FightMagic.ShootCode.TargetFighter:
                            // Aura descriptions use the generic phrase "effected fighter", which
                            // is rewritten to ally or enemy wording according to whether the
                            // effect is good. Replace is case-sensitive, so the lower-case and
                            // capitalised forms are each replaced separately.
                            if (special.IsEffectGood)
                            {
                                desc = desc.Replace("effected fighter", "target ally");
                                desc = desc.Replace("Effected fighter", "Target ally");
                            }
                            else
                            {
                                desc = desc.Replace("effected fighter", "target enemy");
                                desc = desc.Replace("Effected fighter", "Target enemy");
                            }
                            break;
                        case FightMagic.ShootCode.TargetAllFighters:
                            if (special.IsEffectGood)
                            {
                                desc = desc.Replace("effected fighter", "all allies");
                                desc = desc.Replace("Effected fighter", "All allies");
                            }
                            else
                            {
                                desc = desc.Replace("effected fighter", "all enemies");
                                desc = desc.Replace("Effected fighter", "All enemies");
                            }
                            break;
                        case FightMagic.ShootCode.ManualPosition:
                            desc = "Create a " + triggerName + " at any position.\n" + desc;
                            break;
                    }

                    // Uses the same formula as NumTurns. For example, chargingTurns 2 and
                    // recoveryTurns 1 append "2 turns charge + 1 turn release + 1 turn recovery (4
                    // turns).". An instant move (0 and 0) totals 1 turn and gets no line.
                    int numTurns = special.chargingTurns + 1 + special.recoveryTurns;
                    if (numTurns > 1)
                    {
                        string turnString = "";

                        if(special.chargingTurns > 1)
                        {
                            turnString = turnString + special.chargingTurns + " turns charge + 1 turn release";
                        }
                        else if(special.chargingTurns == 1)
                        {
                            turnString = turnString + "1 turn charge + 1 turn release";
                        }
                        if(special.recoveryTurns > 1)
                        {
                            turnString = turnString + " + " + special.recoveryTurns + " turns recovery";
                        }
                        else if(special.recoveryTurns == 1)
                        {
                            turnString = turnString + " + 1 turn recovery";
                        }

                        turnString = turnString + " (" + numTurns + " turns).";

                        desc = desc + "\n" + turnString;
                    }
                    return Label + " (" + SPCost + " SP)\n\n" + desc;
                }
            }

            /// <summary>
            /// Issues the order first. The second argument is true only when the move needs no
            /// target. Fighter-targeting modes then open the target tool, ManualFacing opens the
            /// facing tool, and NoOne opens neither.
            /// </summary>
            public override void OnChoose()
            {
                Fighty.GiveOrder(special, TargetMode == Fighter.TargetMode.NoOne);
                switch (TargetMode)
                {
                    case Fighter.TargetMode.AllyOnly:
                    case Fighter.TargetMode.EnemyOnly:
                    case Fighter.TargetMode.AdjacentEnemyOnly:
                    case Fighter.TargetMode.Anyone:
                        FightyUI.theTargetTool.Start(true);
                        break;
                    case Fighter.TargetMode.ManualFacing:
                        FightyUI.theFacingTool.Start(true);
                        break;
                }
            }

            /// <summary>
            /// Returns null when the move can be chosen; otherwise it returns the first failing
            /// reason, checked in the order held, staggering, busy with another move, then SP. For
            /// example, at tier 2 the cost is -3, so a fighter with 2 stamina gets "Not enough
            /// SP.", while one with exactly 3 may proceed.
            /// </summary>
            public override string GetDisabledReason(Fighter f)
            {
                if (f.state.pose == Fighter.Pose.Held)
                {
                    return "Cannot perform a Special Power while being held.";
                }
                if (f.state.pose == Fighter.Pose.Staggering)
                {
                    return "Cannot perform a Special Power while staggering.";
                }
                if (f.state.move != null)
                {
                    return FightMove.WaitingOnMoveMessage("perform a Special Power", f.state.move, f.state);
                }
                int staminaChange = special.GetStaminaChange();
                if (staminaChange < 0 && f.state.stamina + staminaChange < 0)
                {
                    return "Not enough SP.";
                }
                return null;
            }

            /// <summary>
            /// Aura triggers target a fighter unless the decorated name carries the " All" suffix,
            /// in which case no target is picked. Harmful auras target enemies and helpful ones
            /// target allies. Every non-aura trigger is aimed by choosing a facing.
            /// </summary>
            public override Fighter.TargetMode TargetMode
            {
                get
                {
                    if (special.masterTrigger is FightMagic.Aura)
                    {
                        if (special.Name.Contains(" All"))
                        {
                            return Fighter.TargetMode.NoOne;
                        }
                        else if (!special.masterTrigger.masterEffect.IsGood)
                        {
                            return Fighter.TargetMode.EnemyOnly;
                        }
                        else
                        {
                            return Fighter.TargetMode.AllyOnly;
                        }
                    }
                    else
                    {
                        return Fighter.TargetMode.ManualFacing;
                    }
                }
            }

            public override string SPCost
            {
                get
                {
                    int staminaChange = special.GetStaminaChange();
                    // Math.Abs drops the sign, so it is written back explicitly; a change of -3
                    // shows as "-3".
                    return (staminaChange > 0 ? "+" : "-") + Math.Abs(staminaChange);
                }
            }

            public override FightMove.Code CodeValue { get { return FightMove.Code.Special; } }

            public SpecialMove special;

            public SpecialUIHooks(SpecialMove s)
            {
                special = s;
            }
        }

        public override FightMove.UIHooks GetUIHooks()
        {
            return new SpecialUIHooks(this);
        }

        public SpecialMove()
        {
        }

        public SpecialMove(FightMagic.ShootCode shootCode, FightMagic.Trigger masterTrigger, int tier)
        {
            this.tier = tier;
            this.shootCode = shootCode;
            this.masterTrigger = masterTrigger;
        }

        /// <summary>
        /// With both turn counts at 0, the release happens at moveTurnIndex 0 and NumTurns is 1.
        /// </summary>
        public static SpecialMove NewInstant(FightMagic.ShootCode shootCode, FightMagic.Trigger masterTrigger, int tier)
        {
            return new SpecialMove(shootCode, masterTrigger, tier)
                { chargingTurns = 0, recoveryTurns = 0 };
        }

        /// <summary>
        /// Cost is tier + 1, capped at 5: tier 0 gives -1, tier 2 gives -3, and tier 4 or above
        /// gives -5.
        /// </summary>
        public override int GetStaminaChange()
        {
            return Math.Max(-5, -tier - 1);
        }

        public override void ApplyPreMoveFast(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        /// <summary>
        /// Runs on each turn of the move with the current moveTurnIndex. Trace with charging 1 and
        /// recovery 1: index 0 is Charging and stamina is paid, index 1 (release) is Casting, and
        /// index 2 is Ready. An instant move goes straight to Ready at index 0.
        /// </summary>
        public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
        {
            // Zeroing velocity keeps the fighter in place for every turn of the move.
            state.velocity = IntVector2.Zero;

            if (state.moveTurnIndex < chargingTurns)
            {
                Fighter.ChangePose(state, Fighter.Pose.Charging, turnTransition);
            }
            // Stamina is charged only on the first turn, so a multi-turn move pays once.
            if (state.moveTurnIndex == 0)
            {
                Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
            }
            if (state.moveTurnIndex >= chargingTurns + recoveryTurns)
            {
                Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
            }
            else if (state.moveTurnIndex >= chargingTurns)
            {
                Fighter.ChangePose(state, Fighter.Pose.Casting, turnTransition);
            }
        }

        public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        /// <summary>
        /// Handles the aura shoot codes on the release turn; the projectile codes are handled by
        /// CreateMagics on the same turn index. TargetFighter casts on state.target.
        /// TargetAllFighters casts one aura per fighter on the field: on fighters sharing the
        /// caster's team for a good effect, and on every other team for a harmful one.
        /// </summary>
        public override void CreateTurnStartMagics(Fighter.TurnState state, List<FightMagic.Trigger> spawningTriggers)
        {
            if (state.moveTurnIndex == chargingTurns)
            {
                switch (shootCode)
                {
                    case FightMagic.ShootCode.TargetFighter:
                        spawningTriggers.Add(FightMagic.CastAura(state.fighter, masterTrigger, state.target));
                        break;
                    case FightMagic.ShootCode.TargetAllFighters:
                        if (this.IsEffectGood)
                        {
                            foreach (Fighter f in Fighty.theField.fighters)
                            {
                                if (f.team == state.fighter.team)
                                {
                                    spawningTriggers.Add(FightMagic.CastAura(state.fighter, masterTrigger, f));
                                }
                            }
                        }
                        else
                        {
                            foreach (Fighter f in Fighty.theField.fighters)
                            {
                                if (f.team != state.fighter.team)
                                {
                                    spawningTriggers.Add(FightMagic.CastAura(state.fighter, masterTrigger, f));
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Spawns the projectile-style triggers on the release turn. Drop places the trigger at the
        /// fighter's cell, and OneShot fires along the current facing.
        /// </summary>
        public override void CreateMagics(Fighter.TurnState state, List<FightMagic.Trigger> spawningTriggers)
        {
            if (state.moveTurnIndex == chargingTurns)
            {
                switch (shootCode)
                {
                    case FightMagic.ShootCode.Drop:
                        spawningTriggers.Add(FightMagic.DropTrigger(state.fighter, masterTrigger, state.position));
                        break;
                    case FightMagic.ShootCode.OneShot:
                        spawningTriggers.Add(FightMagic.ShootTrigger(state.fighter, masterTrigger, state.position, state.facing));
                        break;
                    case FightMagic.ShootCode.ThreeShot:
                        spawningTriggers.Add(FightMagic.ShootTrigger(state.fighter, masterTrigger, state.position, state.facing));
                        // The facing is converted to its hex sixth, and two more shots go one
                        // sixth either side of it, making a forward fan of three.
                        int sixth = Hexy.GetSixthFromIntVector2(state.facing);
                        spawningTriggers.Add(FightMagic.ShootTrigger(state.fighter, masterTrigger, state.position, Hexy.GetIncrementFromSixth(sixth - 1)));
                        spawningTriggers.Add(FightMagic.ShootTrigger(state.fighter, masterTrigger, state.position, Hexy.GetIncrementFromSixth(sixth + 1)));
                        break;
                    case FightMagic.ShootCode.SixShot:
                        // One shot goes along each of the six hex directions from the fighter's
                        // cell.
                        for (int i = 0; i < 6; ++i)
                        {
                            spawningTriggers.Add(FightMagic.ShootTrigger(state.fighter, masterTrigger, state.position, Hexy.GetIncrementFromSixth(i)));
                        }
                        break;
                    case FightMagic.ShootCode.ManualPosition:
                        spawningTriggers.Add(FightMagic.ShootTrigger(state.fighter, masterTrigger, manualPosition, manualDirection));
                        break;
                    
                }
            }
        }

        public override int NumTurns
        {
            // Charging turns, one release turn, then recovery turns.
            get { return chargingTurns + 1 + recoveryTurns; }
        }

        public override void Read(Fighter f, BinaryReader readey)
        {
        }

        public override void Write(Fighter f, BinaryWriter writey)
        {
        }

        /// <summary>
        /// Virtual, and used to pick ally or enemy wording in the description and which teams
        /// TargetAllFighters hits.
        /// </summary>
        public virtual bool IsEffectGood
        {
            get
            {
                return masterTrigger.masterEffect.IsGood;
            }
        }
    }
}
