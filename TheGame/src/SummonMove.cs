/*
 * Fight move that revives allied fighters marked to start unspawned and still KOed, up to
 * summonCount of them, on the move's spawn turn. Each one is placed at summonPos facing the
 * nearest enemy. It works by editing the turn transition's final states rather than the fighters
 * directly. Stamina is charged on the move's first turn, and the pose is set from moveTurnIndex
 * relative to a spawn index and a charge length.
 */
using System;
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
	/// <summary>
	/// A move that spawns one or more summons at the specified location.
	/// </summary>
	public class SummonMove : FightMove
	{
		/// <summary>
		/// Target hex shared by every summon of this move; all of them are placed on this same
		/// position.
		/// </summary>
		public IntVector2 summonPos = new IntVector2();
		public int summonCount = 1;
		public SummonMove()
		{
		}

		#region Nested types
		private class TheseUIHooks : UIHooks
		{
			public override Code CodeValue
			{
				get { return Code.Summon; }
			}

			public TheseUIHooks()
			{

			}

			public override string Label
			{
				get
				{
					return "Summon";
				}
			}

			public override string Description
			{
				get
				{
					return "Summon (-2 SP)\n\nSummon a spirit.";
				}
			}

			public override void OnChoose()
			{
				// Do nothing
			}

			/// <summary>
			/// The checks run in order and null means the move is allowed. The stamina threshold of
			/// 2 matches the cost returned by GetStaminaChange.
			/// </summary>
			public override string GetDisabledReason(Fighter f)
			{
				if (f.state.pose == Fighter.Pose.Held)
				{
					return "Cannot " + Label + " while being held.";
				}
				if (f.state.move != null)
				{
					return WaitingOnMoveMessage(Label, f.state.move, f.state);
				}
				if (f.state.stamina < 2)
				{
					return "Not enough SP";
				}
				return null;
			}

			public override Fighter.TargetMode TargetMode
			{
				get
				{
					return Fighter.TargetMode.NoOne;
				}
			}

			public override string SPCost
			{
				get
				{
					return "-2";
				}
			}
		}
		#endregion

		public override string Name
		{
			get
			{
				return "Summon";
			}
		}

		private static TheseUIHooks theUI = new TheseUIHooks();
		public static UIHooks TheUIHooks
		{
			get
			{
				return theUI;
			}
		}

		public override UIHooks GetUIHooks()
		{
			return theUI;
		}

		public override void ApplyPreMove(Fighter.TurnState state, List<AttackEffect> attacks, Fighty.TurnTransition turnTransition)
		{
			// The spawn index and the charge length are both zero, so turn 0 is the spawn turn.
			// Because 0 >= 0 + 0, turn 0 takes the Ready branch below, and the Charging and
			// Casting branches are not reached.
			int argSpawnIndex = 0, argChargeTurns = 0;

			// The summoner stands still for the turn.
			state.velocity = IntVector2.Zero;

			if (state.moveTurnIndex == 0)
			{
				Fighter.ChangeMeter(state, Fighter.StateMeter.Stamina, GetStaminaChange(), turnTransition);
			}
			if (state.moveTurnIndex < argSpawnIndex)
			{
				Fighter.ChangePose(state, Fighter.Pose.Charging, turnTransition);
			}
			else if (state.moveTurnIndex >= argSpawnIndex + argChargeTurns)
			{
				Fighter.ChangePose(state, Fighter.Pose.Ready, turnTransition);
			}
			else if (state.moveTurnIndex >= argSpawnIndex)
			{
				Fighter.ChangePose(state, Fighter.Pose.Casting, turnTransition);
			}

			if (state.moveTurnIndex == argSpawnIndex)
			{
				// Holds the final-state indices already used in this call, so the same fighter is
				// not picked twice.
				List<int> summonedList = new List<int>();
				for (int i = 0; i < summonCount; ++i)
				{
					// Find the first unspawned ally
					int summonFinI = 0;
					// summonFinI advances in step with initialStates but indexes finalStates, so
					// both arrays must list fighters in the same order.
					foreach (var theState in turnTransition.initialStates)
					{
						// Allied fighter with "unspawned" tag who is KOed (unspawned and never spawned before), won't come up twice, final state also KOed
						if (theState.fighter.profile.startUnspawned && theState.fighter.team == state.fighter.team
							&& theState.pose == Fighter.Pose.KOed && turnTransition.finalStates[summonFinI].pose == Fighter.Pose.KOed
							&& !summonedList.Contains(summonFinI))
						{
							break;
						}
						++summonFinI;
					}
					// When no candidate matches, the loop leaves summonFinI at the number of
					// initial states. That is past the end of finalStates when the two arrays are
					// the same length, and the remaining summons are skipped.
					if (summonFinI >= turnTransition.finalStates.Length)
					{
						// Tried to summon too many
						return;
					}

					var summonFinalState = turnTransition.finalStates[summonFinI];

					{
						// Outer set variables, applicable to all summons of this move
						int user = state.fighter.team;
						IntVector2 facing = -IntVector2.UnitX;
						// Face the nearest opponent
						{
							// Inner calculate variables, individual to each summon of this sort
							int bestDist = 10;
							IntVector2 bestPos = summonPos;
							foreach (var gaunt in Fighty.theField.fighters)
							{
								// Enemy
								if (gaunt.team != user)
								{
									var dist = Hexy.GetDistanceInIncrements(summonPos, gaunt.state.position);
									if (dist < bestDist)
									{
										bestDist = dist;
										bestPos = gaunt.state.position;
									}
								}
							}
							if (bestPos != summonPos)
							{
								// Snaps the offset to the nearest hex direction.
								facing = Hexy.SnapIncrement(bestPos - summonPos);
							}

							// Change Final state of unspawned fighter
							summonFinalState.position = summonPos;
							summonFinalState.pose = Fighter.Pose.Ready;
							summonFinalState.hp = summonFinalState.fighter.profile.stats.maxHp;
							summonFinalState.stamina = summonFinalState.fighter.profile.stats.maxStamina;
							summonFinalState.move = null;
							summonFinalState.moveTurnIndex = 0;
							summonFinalState.velocity = IntVector2.Zero;
							summonFinalState.target = null;
							summonFinalState.isInAir = false;
							summonFinalState.isMovingFast = false;
							summonFinalState.leapStart = IntVector2.Zero;
							summonFinalState.facing = facing;
							summonFinalState.isOffBoard = summonFinalState.fighter.profile.startOffBoard;
							summonFinalState.magicEffects.Clear();

							summonedList.Add(summonFinI);
						}
					}
				}
			}
		}

		public override void ApplyPostMove(Fighter.TurnState state, Fighty.TurnTransition turnTransition)
		{
		}

		/// <summary>
		/// The move lasts a single turn.
		/// </summary>
		public override int NumTurns
		{
			get
			{
				return 1;
			}
		}

		public override int GetStaminaChange()
		{
			return -2;
		}
	}
}
