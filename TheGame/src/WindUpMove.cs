/*
 * The Wind Up move, a first step toward Strong Punch. On its first turn it spends 1 SP, enters the
 * WindingUp pose and adds the move's velChange to the fighter's velocity. On any later turn it
 * stops the fighter and returns it to Ready. Choosing it in the UI starts the step tool, not an
 * order given here. The disabled check asks for at least 2 SP, enough for the wind-up and the
 * Strong Punch that needs the WindingUp pose.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public class WindUpMove : FightMove
    {
        public WindUpMove()
        {
        }

        public override string Name
        {
            get
            {
                return "Wind Up";
            }
        }

        public static UIHooks TheUIHooks
        {
            get
            {
                return theUI;
            }
        }

        public override UIHooks GetUIHooks()
        {
            return WindUpMove.theUI;
        }

        public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
        {
            // Only turn 0 charges SP and applies the movement, so repeated calls do not charge
            // again.
            if (state.moveTurnIndex == 0)
            {
                Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
                Fighter.ChangePose(state, Fighter.Pose.WindingUp, turnTransition);
                // Added to the current velocity, not assigned. With the default zero velChange the
                // velocity is unchanged.
                state.velocity += velChange;
            }
            else
            {
                state.velocity = IntVector2.Zero;
                Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
            }
        }

        public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        public override int GetStaminaChange()
        {
            return -1;
        }

        /// <summary>
        /// Per instance and public, so each Wind Up can carry its own step. It starts at zero.
        /// </summary>
        public IntVector2 velChange = IntVector2.Zero;

        private static TheseUIHooks theUI = new TheseUIHooks();
        private class TheseUIHooks : UIHooks
        {
            public override Code CodeValue
            {
                get
                {
                    return Code.WindUp;
                }
            }

            public override string Label
            {
                get
                {
                    return "Wind Up";
                }
            }

            public override string Description
            {
                get
                {
                    return "Wind Up (-1 SP)\n\nMove one space and wind up for a Strong Punch.";
                }
            }

            public override void OnChoose()
            {
                // Unlike Jab and Strong Punch, no move is created or ordered here. That is left to
                // the step tool.
                FightyUI.theStepTool.Start(false, true);
            }

            public override string GetDisabledReason(Fighter f)
            {
                if (f.state.pose == Fighter.Pose.Staggering)
                {
                    return WaitingOnStaggerMessage(this.Label);
                }
                else if (f.state.pose == Fighter.Pose.Held)
                {
                    return "Cannot Wind Up while being held.";
                }
                else if (f.state.move != null)
                {
                    return WaitingOnMoveMessage(this.Label, f.state.move, f.state);
                }
                else if (f.state.stamina <= 0)
                {
                    return "Not enough SP.";
                }
                else if (f.state.stamina <= 1)
                {
                    return "Not enough SP to follow through with Strong Punch.";
                }

                return null;
            }

            public override string SPCost
            {
                get 
                {
                    return "-1";
                }
            }
        }
    }
}
