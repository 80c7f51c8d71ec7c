/*
 * Defines the Throw fight move: a shared instance plus UI hooks that allow it only while holding
 * an opponent, with no pending move and at least 2 stamina. Before movement it stops the thrower,
 * spends stamina from GetStaminaChange, switches to the Throwing pose and queues one attack with
 * damage 4 and push 1. The attack lands at the strike position computed by QuickPunchMove.
 */
using System.Collections.Generic;

using Clunky;

namespace TheGame
{
	public class ThrowMove : FightMove
	{
		public static readonly int damage = 4;
		public static new ThrowMove inst = new ThrowMove();

		protected ThrowMove()
			: base()
		{
		}
		
		public override string Name
		{
			get
			{
				return "Throw";
			}
		}
		
		private class TheseUIHooks : FightMove.UIHooks
		{
			public override FightMove.Code CodeValue { get { return Code.Throw; } }
			
			public TheseUIHooks()
				: base()
			{
			}
			
			public override string Label
			{
				get { return "Throw"; }
			}
			
			public override string Description
			{
				// Damage comes from the field, but the "-2 SP" text is literal and matches SPCost
				// and GetStaminaChange by hand.
				get { return "Throw (-2 SP)\n\nThrow held target forward.\nDeals "+ThrowMove.damage+" damage, staggers, and knocks back target."; }
			}
			
			public override void OnChoose()
			{
				Fighty.GiveOrder( new ThrowMove(), true );
			}
			
			public override string GetDisabledReason(Fighter f)
			{
				// Checks run in order and the first failure's reason is returned; null enables the
				// move.
				if (f.state.pose != Fighter.Pose.Holding)
				{
					return "Cannot Throw unless you have grabbed an opponent.";
				}
				else if (f.state.move != null)
				{
					return WaitingOnMoveMessage( "Throw", f.state.move, f.state );
				}
				else if (f.state.stamina < 2)
				{
					return "Not enough SP.";
				}
			
				return null;
			}
			
			public override string SPCost { get { return "-2"; } }
		}
		private static TheseUIHooks theUI = new TheseUIHooks();
		public static FightMove.UIHooks TheUIHooks { get { return theUI; } }
		
		public override FightMove.UIHooks GetUIHooks() { return theUI; }

		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			// Zeroed velocity keeps the thrower in place for this turn.
			state.velocity = IntVector2.Zero;
			Fighter.ChangeMeter( state, Fighter.StateMeter.Stamina, this.GetStaminaChange(), turnTransition );
			Fighter.ChangePose( state, Fighter.Pose.Throwing, turnTransition );
			
			FightMove.AttackEffect attackEffect = new FightMove.AttackEffect();
			
			attackEffect.source = state.fighter;
			attackEffect.direction = state.facing;
			attackEffect.position = QuickPunchMove.GetStrikePosition( state, turnTransition );
			attackEffect.push = 1;
			attackEffect.damage = ThrowMove.damage;
			
			attacks.Add( attackEffect );
		}
		
		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
			// nothing
		}

		public override int GetStaminaChange()
		{
			return -2;
		}
	}
}
