/*
 * The Strong Punch attack move. Each time ApplyPreMove runs, it stops the fighter, spends 1 SP,
 * sets the StrongPunching pose and adds an AttackEffect worth 3 damage with a push of 1. It
 * strikes the cell Jab would hit, through QuickPunchMove.GetStrikePosition. The UI hooks allow it
 * only from the Winding Up or Jabbing pose, apart from two fighters named in the check, and they
 * order a new Strong Punch with adjacent-enemy targeting.
 */
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public class StrongPunchMove : FightMove
    {
        protected StrongPunchMove()
        {
        }

        public override string Name
        {
            get
            {
                return "Strong Punch";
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
            return StrongPunchMove.theUI;
        }

        /// <summary>
        /// Unlike Jab, this does not check moveTurnIndex, so every call charges SP and adds another
        /// attack.
        /// </summary>
        public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
        {
            state.velocity = IntVector2.Zero;
            Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);

            Fighter.ChangePose(state, Fighter.Pose.StrongPunching, turnTransition);

            AttackEffect attack = new AttackEffect();
            attack.source = state.fighter;
            // Uses Jab's helper, so the strike lands one cell ahead of the fighter's position at
            // the start of the turn.
            attack.position = QuickPunchMove.GetStrikePosition(state, turnTransition);
            attack.direction = state.facing;
            // A push of 1 gives the knock-back promised in the description.
            attack.push = 1;
            attack.damage = StrongPunchMove.damage;
            attacks.Add(attack);
        }

        public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
        {
        }

        public override int GetStaminaChange()
        {
            return -1;
        }

        public static StrongPunchMove inst = new StrongPunchMove();

        /// <summary>
        /// Readonly, unlike Jab's damage, so the 3 in the description cannot change at run time.
        /// </summary>
        public static readonly int damage = 3;

        private static TheseUIHooks theUI = new TheseUIHooks();
        private class TheseUIHooks : UIHooks
        {
            public override Code CodeValue
            {
                get
                {
                    return Code.StrongPunch;
                }
            }

            public override string Label
            {
                get
                {
                    return "Strong Punch";
                }
            }

            public override string Description
            {
                get
                {
                    return "Strong Punch (-1 SP)\n\nStrike enemy for " + StrongPunchMove.damage +" damage. Stagger and knock back enemy upon hit.";
                }
            }

            public override void OnChoose()
            {
                Fighty.GiveOrder(new StrongPunchMove(), false);
                FightyUI.theTargetTool.Start(true);
            }

            /// <summary>
            /// Only two checks are made, pose or name, then stamina. So the first failing one is
            /// the reason shown.
            /// </summary>
            public override string GetDisabledReason(Fighter f)
            {
                // Fighters named "Sintravos" or "Onija" skip the pose requirement, but they still
                // need SP above 0.
                if (f.state.pose != Fighter.Pose.WindingUp &&
                    f.state.pose != Fighter.Pose.Jabbing &&
                    f.name != "Sintravos" && f.name != "Onija")
                {
                    return "Cannot Strong Punch unless in the Winding Up or Jabbing stance.";
                }
                else if (f.state.stamina <= 0)
                {
                    return "Not enough SP.";
                }

                return null;
            }

            public override Fighter.TargetMode TargetMode
            {
                get 
                {
                    return Fighter.TargetMode.AdjacentEnemyOnly;
                }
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
