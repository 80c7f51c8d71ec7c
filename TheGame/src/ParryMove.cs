/*
 * Defines the parry move: a one-turn action that costs 1 stamina and puts the fighter in the
 * Parrying pose. Choosing it in the UI gives a fresh ParryMove order and starts the target tool,
 * whose TargetMode limits targets to adjacent enemies. GetDisabledReason decides when the option
 * is offered.
 */
using System.Collections.Generic;
using System.Linq;

using Color = Clunky.Color;
using RenderTarget2D = Clunky.RenderTarget2D;
using Image = Clunky.Image;
using Animation = Clunky.Animation;
using Texture2D = Clunky.Texture2D;
using Sound = Clunky.Sound;
using SpriteFont = Clunky.SpriteFont;
using SpriteBatch = Clunky.SpriteBatch;
using Map = Clunky.Map;
using Script = Clunky.Script;
using Song = Clunky.Song;

using Keyboard = Clunky.Keyboard;
using Mouse = Clunky.Mouse;

using TheMath = Clunky.TheMath;
using TheGraphics = Clunky.TheGraphics;
using Intersect = Clunky.Intersect;

using IntVector2 = Clunky.IntVector2;
using IntRectangle = Clunky.IntRectangle;

using Vector2 = Clunky.Vector2;
using Vector3 = Clunky.Vector3;
using FloatRectangle = Clunky.FloatRectangle;

using IGameState = Clunky.IGameState;
using AnimDepot = Clunky.AnimDepot;
using Background = Clunky.Background;
using Thing = Clunky.Thing;
using Dude = Clunky.Dude;

namespace TheGame
{
	public class ParryMove : FightMove
	{
		/// <summary>
		/// Shared instance; the protected constructor stops code outside the class hierarchy from
		/// creating more, while OnChoose builds a new one for each order.
		/// </summary>
		public static ParryMove inst = new ParryMove();

		protected ParryMove() { }

		public override string Name => "Parry";

		private static TheseUIHooks theUI = new TheseUIHooks();
		private class TheseUIHooks : UIHooks
		{
			public override Code CodeValue { get => Code.Parry; }
			public override string Label => "Parry";
			public override string Description => "Parry (-1 SP)\n\nParrying a strike will stagger the striker and switch your position with theirs.";
			public override void OnChoose()
			{
				Fighty.GiveOrder(new ParryMove(), false);
				FightyUI.theTargetTool.Start(true);
			}
			/// <summary>
			/// Checked in order, returning the first reason: staggering, held, a move under way,
			/// then, for any team other than 0, a pose other than Ready, Blocking or Parrying;
			/// after that, strong punching or jabbing, then stamina below 1. Null means Parry is
			/// allowed.
			/// </summary>
			public override string GetDisabledReason(Fighter f)
			{
				if (f.state.pose == Fighter.Pose.Staggering)
				{
					return WaitingOnStaggerMessage("Parry");
				}
				else if (f.state.pose == Fighter.Pose.Held)
				{
					return "Cannot Parry while being held.";
				}
				else if (f.state.move != null)
				{
					return WaitingOnMoveMessage("Parry", f.state.move, f.state);
				}
				else if (f.team != 0 && f.state.pose != Fighter.Pose.Ready && f.state.pose != Fighter.Pose.Blocking && f.state.pose != Fighter.Pose.Parrying)
				{
					return "This fighter cannot Parry from this stance.";
				}
				else
				{
					if (f.state.pose == Fighter.Pose.StrongPunching || f.state.pose == Fighter.Pose.Jabbing)
					{
						return "Cannot Parry from this stance.";
					}
					if (f.state.stamina < 1)
					{
						return "Not enough SP.";
					}
				}
				return null;
			}
			public override string SPCost => "-1";
			public override Fighter.TargetMode TargetMode => Fighter.TargetMode.AdjacentEnemyOnly;
		}

		public static UIHooks TheUIHooks => ParryMove.theUI;

		public override UIHooks GetUIHooks()
		{
			return ParryMove.theUI;
		}
		/// <summary>
		/// Zeroes velocity, then applies the Parrying pose and the stamina cost through
		/// turnTransition; no attack is added here.
		/// </summary>
		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			state.velocity = IntVector2.Zero;
			Fighter.ChangePose(state, Fighter.Pose.Parrying, turnTransition);
			Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, this.GetStaminaChange(), turnTransition);
		}
		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
		}
		/// <summary>
		/// Matches the -1 shown in SPCost and in the Description.
		/// </summary>
		public override int GetStaminaChange()
		{
			return -1;
		}
	}
}
