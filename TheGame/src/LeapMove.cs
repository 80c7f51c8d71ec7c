/*
 * Implements a two-turn leap for a fighter. On turn 0 ApplyPreMoveFast spends stamina and switches
 * to the Leaping pose; if that pose took, it records the start hex, marks the fighter airborne and
 * moves it straight to endPos. On turn 1 ApplyPreMove adds one unparryable 4-damage attack on the
 * landing hex. With a landing trigger, CreateMagics drops it there and the fighter casts; without
 * one it returns to Ready. Read and Write store endPos as two bytes.
 */
using System.Collections.Generic;
using System.IO;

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
	// Leap move implementation
	public class LeapMove : FightMove
	{
		/// <summary>
		/// Optional magic dropped where the fighter lands; null means a plain landing.
		/// </summary>
		public FightMagic.Trigger landingTrigger;

		/// <summary>
		/// Landing hex; the fighter is placed here on the first turn, and Write keeps one byte per
		/// coordinate.
		/// </summary>
		public IntVector2 endPos = IntVector2.Zero;

		public LeapMove()
		{
		}
		public LeapMove(Fighter f, IntVector2 pos)
		{
			this.endPos = pos;
		}
		public LeapMove(Fighter f, IntVector2 pos, FightMagic.Trigger trig)
		{
			this.endPos = pos;
			this.landingTrigger = trig;
		}

		public override string Name => "Leap";

		private static TheseUIHooks theUI = new TheseUIHooks();
		private class TheseUIHooks : UIHooks
		{
			public override Code CodeValue { get => Code.Leap; }
			public override string Label => "Leap";
			public override string Description => "Leap (-3 SP)\n\nLeap into air. Land at target position.\nDeals 4 damage when landing on an enemy.\n2 turns (1 turn leap + 1 turn land).";
			public override void OnChoose()
			{
				FightyUI.theLeapTool.Start();
			}
			/// <summary>
			/// Returns null when Leap may be chosen, otherwise the first reason that applies,
			/// checked in order: staggering, being held, a move already under way, then stamina
			/// below the 3 it costs.
			/// </summary>
			public override string GetDisabledReason(Fighter f)
			{
				if (f.state.pose == Fighter.Pose.Staggering)
				{
					return WaitingOnStaggerMessage("Leap");
				}
				else if (f.state.pose == Fighter.Pose.Held)
				{
					return "Cannot Leap while being held.";
				}
				else if (f.state.move != null)
				{
					return WaitingOnMoveMessage("Leap", f.state.move, f.state);
				}
				else
				{
					if (f.state.stamina < 3)
					{
						return "Not enough stamina.";
					}
				}
				return null;
			}
			public override string SPCost => "-3";
		}

		public static UIHooks TheUIHooks => LeapMove.theUI;

		public override UIHooks GetUIHooks()
		{
			return LeapMove.theUI;
		}

		public override void ApplyPreMoveFast(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
			// A grounded fighter on its first turn zeroes velocity, then applies the pose and
			// stamina change through turnTransition.
			if (!state.isInAir)
			{
				if (state.moveTurnIndex == 0)
				{
					state.velocity = IntVector2.Zero;
					Fighter.ChangePose(state, Fighter.Pose.Leaping, turnTransition);
					Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, this.GetStaminaChange(), turnTransition);
					// Position and airborne state change only if the pose change actually left the
					// fighter Leaping.
					if (state.pose == Fighter.Pose.Leaping)
					{
						// Save start data
						state.leapStart = state.position;
						// Will become airborne
						state.isInAir = true;
						// Will immediately be put at destination for quick render effect
						state.position = endPos;
					}
				}
			}
			else
			{
				// Already airborne: after the pose and stamina change the turn index is forced to
				// 1, so later checks of moveTurnIndex see the landing turn.
				if (state.moveTurnIndex < 1)
				{
					Fighter.ChangePose(state, Fighter.Pose.Leaping, turnTransition);
					Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, this.GetStaminaChange(), turnTransition);
					state.moveTurnIndex = 1;		// skip the start-lift state since already done
				}
			}
		}
		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			// Runs only from turn 1 on; the attack is added only when the index equals 1, while
			// the pose change also applies on any later turn.
			if (state.moveTurnIndex > 0)
			{
				if (state.moveTurnIndex == 1)
				{
					// Total damage gets added together on the same hex. put there just once
					AttackEffect attack = new AttackEffect();
					attack.allowParry = false;
					// The 4 damage matches the figure in the Description text.
					attack.damage = 4;
					attack.direction = IntVector2.Zero;
					attack.position = state.position;
					attack.push = 0;
					attack.source = state.fighter;
					attacks.Add(attack);
				}
				// Drop the trigger if there is one
				if (landingTrigger != null)
				{
					Fighter.ChangePose(state, Fighter.Pose.Casting, turnTransition);
				}
				else
				{
					Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
				}
			}
		}
		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
		}

		public override void CreateMagics(Fighter.TurnState state, List<FightMagic.Trigger> spawningTriggers)
		{
			// Drop the trigger if there is one
			if (landingTrigger != null && state.moveTurnIndex == 1)
			{
				// Dropped at the fighter's current hex, which the turn-0 branch set to endPos.
				spawningTriggers.Add(FightMagic.DropTrigger(state.fighter, landingTrigger, state.position));
			}
		}

		public override int GetStaminaChange()
		{
			return -3;
		}
		public override int NumTurns => 2;

		public override void Read(Fighter f, System.IO.BinaryReader readey)
		{
			// Each coordinate is one byte, 0 to 255, and the result is snapped to a hex centre
			// before it is stored.
			int destTileX = (int)readey.ReadByte();
			int destTileY = (int)readey.ReadByte();
			this.endPos = Hexy.SnapToHexCenter(new IntVector2(destTileX, destTileY));
		}

		public override void Write(Fighter f, System.IO.BinaryWriter writey)
		{
			// Coordinates must lie in 0..255 to round-trip; the byte cast keeps only the low 8
			// bits, so 300 is written as 44.
			var yasdf = (byte)this.endPos.X;
			var yjk = (byte)this.endPos.Y;
			writey.Write(yasdf);
			writey.Write(yjk);
		}
	}
}
