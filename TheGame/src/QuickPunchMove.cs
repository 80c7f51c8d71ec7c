/*
 * The Jab attack move. On the move's first turn it stops the fighter, spends 1 SP, sets the
 * Jabbing pose and adds one AttackEffect on the cell in front of where the fighter started the
 * turn. The strike-position helpers here are public and static, and Strong Punch uses them too.
 * The nested UI hooks give the menu text, the reasons Jab is disabled, and the adjacent-enemy
 * targeting mode, and they order a new Jab when chosen.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
    public class QuickPunchMove : FightMove
    {
        protected QuickPunchMove()
        {
        }

        public override string Name
        {
            get
            {
                return "Jab";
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
            return QuickPunchMove.theUI;
        }

        /// <summary>
        /// Looks up this fighter's state in the transition's initial states, so the strike starts
        /// where the fighter stood when the turn began. It falls back to the current state's
        /// position if the fighter has no initial state.
        /// </summary>
        public static IntVector2 GetStrikeSourcePosition(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
            Fighter.TurnState actingState = turnTransition.initialStates.FirstOrDefault((s => s.fighter == state.fighter));
            if (actingState != null)
            {
                return actingState.position;
            }
            else
            {
                return state.position;
            }
        }

        public static IntVector2 GetStrikePosition(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
            // Example: a fighter that began the turn at (2,3) facing (1,0) strikes (3,3).
            return GetStrikeSourcePosition(state, turnTransition) + state.facing;
        }

        public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
        {
            // Velocity is cleared on every turn of the move, not just the first, so the fighter
            // stays put while jabbing.
            state.velocity = IntVector2.Zero;

            // Stamina, pose and the attack apply only on turn 0, so a later call adds no second
            // strike or SP cost.
            if (state.moveTurnIndex == 0)
            {
                Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);

                Fighter.ChangePose(state, Fighter.Pose.Jabbing, turnTransition);

                AttackEffect attack = new AttackEffect();
                attack.source = state.fighter;
                attack.position = GetStrikePosition(state, turnTransition);
                attack.direction = state.facing;
                attack.damage = damage;
                attacks.Add(attack);
            }
        }

        public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        public override int GetStaminaChange()
        {
            return -1;
        }


        public static QuickPunchMove inst = new QuickPunchMove();

        /// <summary>
        /// Read both by ApplyPreMove and by the description text, so changing it changes the damage
        /// and the tooltip together.
        /// </summary>
        public static int damage = 1;

        private static TheseUIHooks theUI = new TheseUIHooks();
        private class TheseUIHooks : UIHooks
        {
            public override Code CodeValue
            {
                get
                {
                    return Code.QuickPunch;
                }
            }

            public override string Label
            {
                get
                {
                    return "Jab";
                }
            }

            public override string Description
            {
                get
                {
                    return "Jab (-1 SP)\n\nStrike enemy for "+QuickPunchMove.damage+" damage. Stagger enemy upon hit.";
                }
            }

            public override void OnChoose()
            {
                // Orders a new instance, not the shared inst. The nested class can reach the
                // protected constructor.
                Fighty.GiveOrder(new QuickPunchMove(), false);
                FightyUI.theTargetTool.Start(true);
            }

            /// <summary>
            /// The checks run in order and the first match wins. A Staggering fighter with 0 SP
            /// therefore gets the stagger message, not "Not enough SP.".
            /// </summary>
            public override string GetDisabledReason(Fighter f)
            {
                if (f.state.pose == Fighter.Pose.Staggering)
                {
                    return WaitingOnStaggerMessage(this.Label);
                }
                else if (f.state.pose == Fighter.Pose.Held)
                {
                    return "Cannot Jab while being held.";
                }
                else if (f.state.move != null)
                {
                    return WaitingOnMoveMessage(this.Label, f.state.move, f.state);
                }
                else if (f.state.pose == Fighter.Pose.Jabbing || f.state.pose == Fighter.Pose.WindingUp)
                {
                    return "Cannot Jab from this stance.";
                }
                else if (f.state.stamina <= 0)
                {
                    return "Not enough SP.";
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

            public override Fighter.TargetMode TargetMode
            {
                get
                {
                    return Fighter.TargetMode.AdjacentEnemyOnly;
                }
            }
        }
    }
}
