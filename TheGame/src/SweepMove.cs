/*
 * Defines a one-turn attack that costs 2 stamina and strikes the three hex tiles around the
 * fighter's facing. The nested UI hooks supply the label, cost, description and availability
 * checks. Choosing the move gives the order and starts the facing tool so the player can set the
 * direction. ApplyPreMove then, on move turn index 0, spends the stamina, sets the Sweeping pose
 * and adds three unparryable attacks that each deal damage and push 1.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace TheGame
{
    public class SweepMove : FightMove
    {
        /// <summary>
        /// Shared instance; OnChoose still creates a fresh SweepMove for each order it gives.
        /// </summary>
        public static SweepMove inst = new SweepMove();

        /// <summary>
        /// Used both by the attacks and in the description text, so the two stay in step.
        /// </summary>
        public static readonly int damage = 2;

        private static TheseUIHooks theUI = new TheseUIHooks();

        protected SweepMove()
        {
        }

        public override string Name
        {
            get { return "Sweep"; }
        }

        public static UIHooks TheUIHooks
        {
            get { return theUI; }
        }

        public override UIHooks GetUIHooks()
        {
            return theUI;
        }

        private class TheseUIHooks
        : UIHooks
        {
            public override Code CodeValue
            {
                get { return Code.Sweep; }
            }

            public TheseUIHooks()
            {
            }

            public override string Label
            {
                get { return "Sweep"; }
            }

            public override string Description
            {
                get { return "Sweep (-2 SP)\n\nStrike three adjacent tiles. Cannot be parried.\nUpon hit deals " + SweepMove.damage + " damage, staggers, and pushes target."; }
            }

            public override void OnChoose()
            {
                //  Start clock into facing adjustment phase.
                Fighty.GiveOrder(new SweepMove());
                FightyUI.theFacingTool.Start();
            }

            /// <summary>
            /// Checks run in order and the first match is the reason shown; null means Sweep can be
            /// chosen. The stamina threshold of 2 matches GetStaminaChange and SPCost.
            /// </summary>
            public override string GetDisabledReason(Fighter f)
            {
                if (f.state.pose == Fighter.Pose.Staggering) { return WaitingOnStaggerMessage("Sweep"); }
                if (f.state.pose == Fighter.Pose.Held) { return "Cannot Sweep while being held."; }
                if (f.state.move != null) { return WaitingOnMoveMessage("Sweep", f.state.move, f.state); }
                if (f.state.pose == Fighter.Pose.Sweeping) { return "Cannot Sweep from this stance."; }
                if (f.state.stamina < 2) { return "Not enough SP."; }
                return null;
            }

            public override string SPCost
            {
                get { return "-2"; }
            }

            public override Fighter.TargetMode TargetMode
            {
                get { return Fighter.TargetMode.ManualFacing; }
            }
        }

        public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
        {
            // Velocity is zeroed on every call, not just the first turn, so the fighter stays put
            // while sweeping.
            state.velocity = IntVector2.Zero;

            if (state.moveTurnIndex == 0)
            {
                Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
                Fighter.ChangePose(state, Fighter.Pose.Sweeping, turnTransition);

                // Hex directions are numbered 0 to 5. Adding 6 before the modulo keeps the left
                // index non-negative, because C# % keeps the sign of the dividend: facing 0 gives
                // left 5 and right 1, and facing 5 gives left 4 and right 0.
                int myFacingSixth = Hexy.GetSixthFromIntVector2(state.facing);
                int leftSixth = (myFacingSixth - 1 + 6) % 6;
                int rightSixth = (myFacingSixth + 1) % 6;

                // All three strikes start from the same source tile and land one step away from it
                // in their own direction.
                IntVector2 sourcePos = QuickPunchMove.GetStrikeSourcePosition(state, turnTransition);
                foreach (int sweepSixth in new int[] { leftSixth, myFacingSixth, rightSixth })
                {
                    AttackEffect attack = new AttackEffect();
                    attack.source = state.fighter;
                    attack.direction = Hexy.GetIncrementFromSixth(sweepSixth);
                    attack.position = sourcePos + attack.direction;
                    attack.damage = damage;
                    attack.push = 1;
                    attack.allowParry = false;
                    attacks.Add(attack);
                }
            }
        }

        /// <summary>
        /// Sweep does nothing after moving; all its work happens in ApplyPreMove.
        /// </summary>
        public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        public override int GetStaminaChange()
        {
            return -2;
        }

        public override int NumTurns
        {
            get { return 1; }
        }
    }
}
