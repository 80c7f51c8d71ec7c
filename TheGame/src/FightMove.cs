/*
 * Base type for combat moves, plus the shared UI hooks for continuing a move and for resting. Each
 * move gives its name, stamina change and a UIHooks object. Turn resolution calls ApplyPreMoveFast
 * and ApplyPreMove, which may add AttackEffect entries, then ApplyPostMove. Step reports
 * completion from the fighter's moveTurnIndex against NumTurns. The Code enum links a move to a
 * number. CreateByCode turns that number back into a move, using a shared instance or a new one
 * depending on the move, and Read/Write let moves add their own data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public abstract class FightMove
    {
        public abstract string Name
        {
            get;
        }

        public abstract UIHooks GetUIHooks();

        public static UIHooks TheContinueUIHooks
        {
            get
            {
                return continueUIHooks;
            }
        }

        public static UIHooks TheRestUIHooks
        {
            get
            {
                return restUIHooks;
            }
        }

        /// <summary>
        /// Empty by default. Each hook here is optional, so a move overrides only the phases it
        /// acts in.
        /// </summary>
        public virtual void ApplyPreMoveFast(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        public enum StepResult
        {
            InProgress,
            Cancel,
            Complete
        }
        /// <summary>
        /// Moves that strike add AttackEffect entries to attacks here. The list is shared by the
        /// whole turn transition.
        /// </summary>
        public virtual void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
        {
        }

        public virtual void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        /// <summary>
        /// With the default NumTurns of 1, moveTurnIndex 0 gives InProgress and 1 gives Complete.
        /// The base never returns Cancel.
        /// </summary>
        public virtual FightMove.StepResult Step(Fighter f, Fighty.TurnTransition turnTransition)
        {
            if (f.state.moveTurnIndex >= this.NumTurns)
            {
                return FightMove.StepResult.Complete;
            }
            else
            {
                return FightMove.StepResult.InProgress;
            }
        }

        public virtual void CreateTurnStartMagics(Fighter.TurnState state, List<FightMagic.Trigger> spawningTriggers)
        {
        }

        public virtual void CreateMagics(Fighter.TurnState state, List<FightMagic.Trigger> spawningTriggers)
        {
        }

        public abstract int GetStaminaChange();

        /// <summary>
        /// Sign and magnitude are built separately. For example, Rest's +5 gives "Rest (+5 SP)" and
        /// Jab's -1 gives "Jab (-1 SP)".
        /// </summary>
        public virtual string GetResolvedLabel()
        {
            int staminaChange = GetStaminaChange();
            string sym = staminaChange > 0 ? "+" : "-";
            return Name + " (" + sym + Math.Abs(staminaChange) + " SP)";
        }

        public virtual int NumTurns
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// For example, a one-turn move with moveTurnIndex 0 gives "0 of 1 turns completed".
        /// </summary>
        public virtual string GetCompletion(Fighter.TurnState state)
        {
            int total = NumTurns;
            return state.moveTurnIndex + " of " + total + " turns completed";
        }

        public static int NumCodes
        {
            get
            {
                return 12;
            }
        }
        /// <summary>
        /// The values are set explicitly so a code keeps its number when it is stored with Write
        /// and restored through CreateByCode.
        /// </summary>
        public enum Code
        {
            None = 0,
            Rest = 1,
            Step = 2,
            QuickPunch = 3,
            Throw = 4,
            Dash = 5,
            WindUp = 6,
            StrongPunch = 7,
            Block = 8,
            Grab = 9,
            Parry = 10,
            Special = 11,
            Stagger = 12,
            Leap = 13,
            Summon = 14,
            Sweep = 15,
        }

        /// <summary>
        /// Empty by default. Moves that carry per-use data can override these to store it alongside
        /// their code.
        /// </summary>
        public virtual void Read(Fighter f, BinaryReader readey)
        {
        }

        public virtual void Write(Fighter f, BinaryWriter writey)
        {
        }

        /// <summary>
        /// The code comes from the move's UIHooks, not from the move itself, so a move and its
        /// hooks must agree.
        /// </summary>
        public Code CodeValue
        {
            get
            {
                return GetUIHooks().CodeValue;
            }
        }

        /// <summary>
        /// Rest, QuickPunch, StrongPunch, Block, Grab, Throw, Parry and Stagger return one shared
        /// inst, so every fighter using one of them holds the same object. Step, Dash and Special
        /// get a fresh object per call. None and any code without a case give null.
        /// </summary>
        public static FightMove CreateByCode(Code code)
        {
            switch (code)
            {
                case FightMove.Code.None:
                    return null;
                case FightMove.Code.Rest:
                    return RestMove.inst;
                case FightMove.Code.Step:
                    return new StepMove();
                case FightMove.Code.Dash:
                    return new DashMove();
                case FightMove.Code.QuickPunch:
                    return QuickPunchMove.inst;
                case FightMove.Code.StrongPunch:
                    return StrongPunchMove.inst;
                case FightMove.Code.Block:
                    return BlockMove.inst;
                case FightMove.Code.Grab:
                    return GrabMove.inst;
                case FightMove.Code.Throw:
                    return ThrowMove.inst;
                case FightMove.Code.Parry:
                    return ParryMove.inst;
                case FightMove.Code.Special:
                    return new SpecialMove();
                case FightMove.Code.Stagger:
                    return StaggerMove.inst;
                default:
                    return null;
            }
        }

        protected static string WaitingOnStaggerMessage(string thisMoveName)
        {
            return "Cannot " + thisMoveName + " while Staggering.";
        }

        /// <summary>
        /// Example: a fighter partway through a one-turn Rest trying to Jab gets "Cannot Jab until
        /// Rest is complete (0 of 1 turns completed).".
        /// </summary>
        protected static string WaitingOnMoveMessage(string thisMoveName, FightMove otherMove, Fighter.TurnState state)
        {
            return "Cannot " + thisMoveName + " until " + otherMove.Name + " is complete (" + otherMove.GetCompletion(state) + ").";
        }

        private static ContinueUIHooks continueUIHooks = new ContinueUIHooks();
        private static RestUIHooks restUIHooks = new RestUIHooks();

        /// <summary>
        /// One strike resolved during a turn. The defaults are a strike at the origin pointing +X
        /// with damage 1, no push and parry allowed.
        /// </summary>
        public class AttackEffect
        {
            public Fighter source;
            public Fighter receiver;
            public IntVector2 position = IntVector2.Zero;
            public IntVector2 direction = IntVector2.UnitX;
            /// <summary>
            /// Cells of knock-back. Strong Punch sets 1 and Jab leaves it at 0.
            /// </summary>
            public int push;
            public bool allowParry = true;
            public int damage = 1;
            /// <summary>
            /// These outcome flags start false.
            /// </summary>
            public bool hit;
            public bool blocked;
            public bool countered;

            public bool tryGrab;
        }

        /// <summary>
        /// Supplies the menu side of a move: label, description, SP text, the disabled reason, the
        /// targeting mode, and what happens when the player picks it.
        /// </summary>
        public abstract class UIHooks
        {
            public abstract string Label
            {
                get;
            }
            public abstract string Description
            {
                get;
            }

            public virtual string ToolTip
            {
                get
                {
                    // With no selected fighter there is no reason to show. Otherwise a reason such
                    // as "Not enough SP." is put before the description, with a blank line between
                    // them.
                    string invalidReason = Fighty.selectedFighter != null ? GetDisabledReason(Fighty.selectedFighter) : null;
                    return (invalidReason != null ? (invalidReason + "\n\n") : "") + Description;
                }
            }

            public virtual string SPCost
            {
                get
                {
                    return null;
                }
            }

            public abstract void OnChoose();

            public abstract string GetDisabledReason(Fighter f);

            public abstract FightMove.Code CodeValue
            {
                get;
            }
            public virtual Fighter.TargetMode TargetMode
            {
                get
                {
                    return Fighter.TargetMode.NoOne;
                }
            }
        }

        /// <summary>
        /// Its code is None and it never reports a reason to disable it. Choosing it gives the
        /// selected fighter's current move again.
        /// </summary>
        private class ContinueUIHooks : UIHooks
        {
            public override FightMove.Code CodeValue
            {
                get
                {
                    return FightMove.Code.None;
                }
            }

            public override string Label
            {
                get
                {
                    // Returns an empty label when no fighter is selected or the fighter has no
                    // ongoing move.
                    if (Fighty.selectedFighter != null)
                    {
                        FightMove state = Fighty.selectedFighter.state.move;
                        if (state != null)
                        {
                            return "Continue " + state.Name;
                        }
                    }
                    return "";
                }
            }

            public override string Description
            {
                get
                {
                    if (Fighty.selectedFighter != null)
                    {
                        FightMove state = Fighty.selectedFighter.state.move;
                        if (state != null)
                        {
                            // The progress line, a blank line, then the ongoing move's own
                            // description.
                            return state.GetCompletion(Fighty.selectedFighter.state) + "\n\n" + state.GetUIHooks().Description;
                        }
                    }
                    return "";
                }
            }

            /// <summary>
            /// Overridden to the plain description, since GetDisabledReason here always returns
            /// null.
            /// </summary>
            public override string ToolTip
            {
                get
                {
                    return this.Description;
                }
            }

            public override void OnChoose()
            {
                if (Fighty.selectedFighter != null)
                {
                    // Passes the fighter's current move object itself, not a copy made from its
                    // code.
                    Fighty.GiveOrder(Fighty.selectedFighter.state.move, true);
                }
            }

            public override string GetDisabledReason(Fighter f)
            {
                return null;
            }

            public override Fighter.TargetMode TargetMode
            {
                get
                {
                    return Fighter.TargetMode.ManualFacing;
                }
            }
        }

        private class RestUIHooks : UIHooks
        {
            public override FightMove.Code CodeValue
            {
                get
                {
                    return FightMove.Code.Rest;
                }
            }

            public override string Label
            {
                get
                {
                    return "Rest";
                }
            }

            public override string Description
            {
                get
                {
                    return "Rest (+5 SP)\n\nStay at your position and recover SP.";
                }
            }

            public override void OnChoose()
            {
                Fighty.GiveOrder(RestMove.inst, true);
            }

            /// <summary>
            /// Rest is blocked only while another move is ongoing. Stamina is not checked because
            /// resting gains SP.
            /// </summary>
            public override string GetDisabledReason(Fighter f)
            {
                if (f.state.move != null)
                {
                    return WaitingOnMoveMessage(this.Label, f.state.move, f.state);
                }
                return null;
            }

            public override string SPCost
            {
                get
                {
                    return "+5";
                }
            }
        }

        /// <summary>
        /// The constructor is protected, so inst is the one RestMove; CreateByCode and RestUIHooks
        /// both hand it out.
        /// </summary>
        public class RestMove : FightMove
        {
            protected RestMove()
            {
            }

            public override string Name
            {
                get
                {
                    return "Rest";
                }
            }

            public override UIHooks GetUIHooks()
            {
                return FightMove.TheRestUIHooks;
            }

            public override int GetStaminaChange()
            {
                return 5;
            }

            public static FightMove.RestMove inst = new RestMove();
        }
    }
}
