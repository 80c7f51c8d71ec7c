/*
 * Holds a hex grid of open and solid tiles plus the list of fighters on it, and works out where
 * fighters end up when their moves for a turn run into terrain or each other. Positions,
 * velocities and priorities are passed as parallel arrays indexed the same way as the fighters
 * list. The resolvers write final positions and velocities back into those arrays and append
 * FighterCollideInfo records giving each fighter's start and end. ResolveAllCollisions orders
 * fighters by priority and speed, with turn parity breaking ties, then drives the recursive
 * TryPush chain that moves, displaces or stalls each fighter. Init must run before Randomize or
 * the instance DetectEnvironment, since both read hexMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Clunky;
using Microsoft.Xna.Framework.Graphics;

using TheGame;

namespace TheGame
{
	public class FightField
	{
		/// <summary>
		/// Open is the first member and so the default value, which means a freshly allocated map
		/// (from Init or CreateMap) is all open until Randomize fills it.
		/// </summary>
		public enum HexTile
		{
			Open,
			Solid,
		}

		public enum MovePhase
		{
			Fast,
			Standard,
			FastAndStandard,
		}

		/// <summary>
		/// Orders fighter indices by ascending priority, then ascending speed; both arrays are
		/// indexed by fighter index. Example: with equal priorities and speeds 3 and 1, Compare
		/// returns 3 - 1 = 2, so the faster fighter sorts later. Equal priority and speed return 0,
		/// leaving their order to the caller's sort.
		/// </summary>
		public class FighterPriorityComparer : System.Collections.Generic.IComparer<int>
		{
			public int[] priorities;
			public int[] speeds;

			public FighterPriorityComparer(int[] ps, int[] ss)
			{
				priorities = ps;
				speeds = ss;
			}

			public virtual int Compare(int x, int y)
			{
				int p1 = priorities[x];
				int p2 = priorities[y];

				if (p1 == p2)
				{
					return speeds[x] - speeds[y];
				}

				return p1 - p2;
			}
		}

		/// <summary>
		/// Indexed [column, row] counted from the map bounds' corner, not by world position;
		/// IsInBounds does that conversion. Null until Init runs.
		/// </summary>
		public HexTile[,] hexMap;

		/// <summary>
		/// Order matters: the position, velocity and priority arrays given to the resolvers are
		/// indexed by a fighter's place in this list.
		/// </summary>
		public List<Fighter> fighters = new List<Fighter>();

		/// <summary>
		/// Sizes the map from Hexy's bounds with every tile Open; Randomize places solid tiles
		/// afterwards.
		/// </summary>
		public void Init()
		{
			IntRectangle hexMapBounds = Hexy.GetHexMapBounds();

			hexMap = new HexTile[hexMapBounds.Width, hexMapBounds.Height];
		}

		/// <summary>
		/// A seed of -1 clears the map to all open. Any other seed makes each tile solid with a
		/// one-in-seven chance, drawn from a fresh Random seeded with column² + row² + seed. The
		/// same seed therefore rebuilds the same map, and each tile's result doesn't depend on any
		/// other tile. Because that seed is symmetric in column and row, tiles (a, b) and (b, a)
		/// always match when both exist.
		/// </summary>
		public void Randomize(int seed)
		{
			Func<int, int> Squared = delegate(int n)
			{
				return n * n;
			};

			if (seed == -1)
			{
				for (int i = 0; i < hexMap.GetLength(1); ++i)
				{
					for (int j = 0; j < hexMap.GetLength(0); ++j)
					{
						hexMap[j, i] = HexTile.Open;
					}
				}
			}
			else
			{
				for (int i = 0; i < hexMap.GetLength(1); ++i)
				{
					for (int j = 0; j < hexMap.GetLength(0); ++j)
					{
						if (new Random(Squared(j) + Squared(i) + seed).Next(7) == 0)
						{
							hexMap[j, i] = HexTile.Solid;
						}
						else
						{
							hexMap[j, i] = HexTile.Open;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first fighter in list order at pos that takes part in collisions; KOed,
		/// airborne or off-board fighters are passed over, and null comes back if none match.
		/// </summary>
		public Fighter GetFighterAt(IntVector2 pos)
		{
			return fighters.Where(delegate(Fighter f) { return f.state.position == pos && HasCollision(f); }).FirstOrDefault();
		}

		/// <summary>
		/// Returns -1 both for null and for a fighter that is not in the list.
		/// </summary>
		public int GetFighterIndex(Fighter fighter)
		{
			if (fighter == null)
			{
				return -1;
			}

			return fighters.IndexOf(fighter);
		}

		public static bool ArePathsIntersecting(IntVector2 a, IntVector2 aMove, IntVector2 b, IntVector2 bMove)
		{
			float t = 0.0f;

			return ArePathsIntersecting(a, aMove, b, bMove, ref t);
		}

		/// <summary>
		/// Works on relative motion. With d = aMove - bMove, on each axis a reaches b's coordinate
		/// at t = (b - a)·sign(d) / |d|, which must lie in [0, 1]. An axis with d = 0 never closes
		/// the gap, so the coordinates must already be equal there. When both axes move, their t
		/// values must match, checked by cross-multiplying. Example: a at (0,0) moving (2,2), b at
		/// (1,1) still: d = (2,2), both numerators are 1, 1·2 == 1·2, so t = 0.5.
		/// </summary>
		public static bool ArePathsIntersecting(IntVector2 a, IntVector2 aMove, IntVector2 b, IntVector2 bMove, ref float t)
		{
			//We attempt to verify if the paths will intersect. If they intersect, provide when they intersect.
			IntVector2 velDifference = aMove - bMove;

			bool areXsParallel = false;
			int xIntersectNumerator = 0;
			if (velDifference.X != 0)
			{
				xIntersectNumerator = (b.X - a.X) * Math.Sign(velDifference.X);
				if (xIntersectNumerator < 0 || xIntersectNumerator > Math.Abs(velDifference.X))
				{
					return false;
				}
			}
			else
			{
				if (a.X != b.X)
				{
					return false;
				}

				areXsParallel = true;
			}

			bool areYsParallel = false;
			int yIntersectNumerator = 0;
			if (velDifference.Y != 0)
			{
				yIntersectNumerator = (b.Y - a.Y) * Math.Sign(velDifference.Y);
				if (yIntersectNumerator < 0 || yIntersectNumerator > Math.Abs(velDifference.Y))
				{
					return false;
				}
			}
			else
			{
				if (a.Y != b.Y)
				{
					return false;
				}

				areYsParallel = true;
			}

			// A static axis puts no limit on t, so t comes from the other axis; with both axes
			// static the two already share a cell, so t = 0.
			if (areXsParallel || areYsParallel)
			{
				if (areXsParallel && areYsParallel)
				{
					t = 0.0f;
				}
				else if (areXsParallel)
				{
					t = (float)yIntersectNumerator / (float)Math.Abs(velDifference.Y);
				}
				else
				{
					t = (float)xIntersectNumerator / (float)Math.Abs(velDifference.X);
				}

				return true;
			}
			else if (xIntersectNumerator * Math.Abs(velDifference.Y) == yIntersectNumerator * Math.Abs(velDifference.X))
			{
				t = (float)xIntersectNumerator / (float)Math.Abs(velDifference.X);
				return true;
			}

			return false;
		}

		/// <summary>
		/// hexPos is divided by one hex's width and row height in tiles to get grid coordinates,
		/// then shifted by the bounds' corner so the first array cell is (0,0). hexCoords is set
		/// even when the result is out of range, so callers must check the return value before
		/// indexing with it.
		/// </summary>
		public static bool IsInBounds(IntVector2 hexPos, HexTile[,] map, out IntVector2 hexCoords)
		{
			hexCoords = new IntVector2(TheMath.FloatToInt((float)hexPos.X / (float)Hexy.hexWidthTiles),
				TheMath.FloatToInt((float)hexPos.Y / (float)Hexy.hexRowHeightTiles));

			IntRectangle hexMapBounds = Hexy.GetHexMapBounds();
			hexCoords -= hexMapBounds.corner0;

			return hexCoords.X >= 0 && hexCoords.X < map.GetLength(0) &&
				hexCoords.Y >= 0 && hexCoords.Y < map.GetLength(1);
		}

		public static bool IsInBounds(IntVector2 hexPos, HexTile[,] map)
		{
			IntVector2 hexCoords;

			return IsInBounds(hexPos, map, out hexCoords);
		}

		/// <summary>
		/// True when the position is blocked: off the map or on any tile other than Open. The
		/// short-circuit keeps the array from being indexed with out-of-range coordinates.
		/// </summary>
		public static bool DetectEnvironment(IntVector2 hexPos, HexTile[,] useHexMap)
		{
			IntVector2 hexCoords;

			return !IsInBounds(hexPos, useHexMap, out hexCoords) || useHexMap[hexCoords.X, hexCoords.Y] != HexTile.Open;
		}

		/// <summary>
		/// Gives the same answer as the overload above, but isOutOfBounds tells a map-edge hit
		/// apart from a solid tile.
		/// </summary>
		public static bool DetectEnvironment(IntVector2 hexPos, HexTile[,] useHexMap, out bool isOutOfBounds)
		{
			IntVector2 hexCoords;
			isOutOfBounds = !IsInBounds(hexPos, useHexMap, out hexCoords);

			if (!isOutOfBounds)
			{
				return useHexMap[hexCoords.X, hexCoords.Y] != HexTile.Open;
			}

			return true;
		}

		public bool DetectEnvironment(IntVector2 hexPos)
		{
			return DetectEnvironment(hexPos, this.hexMap);
		}

		/// <summary>
		/// Checks whether the cell this fighter aims for (position + velocity) is held by another
		/// colliding fighter that still ends there once its own collision is resolved. Only the
		/// first such occupant in list order is examined. collideStack holds fighters already on
		/// the current chain; meeting one again stops the search and reports not stuck, instead of
		/// recursing forever.
		/// </summary>
		private bool IsFighterInDestinationStuck(int index, IntVector2[] positions, IntVector2[] velocities, List<FighterCollideInfo> collisions, System.Collections.Generic.Stack<Fighter> collideStack)
		{
			IntVector2 movePos = positions[index] + velocities[index];
			int i = 0;
			foreach (Fighter fighter in fighters)
			{
				if (i == index || !HasCollision(fighter))
				{
					++i;
					continue;
				}

				if (positions[i] == movePos)
				{
					if (collideStack.Contains(fighter))
					{
						break;
					}

					// This fighter goes on the stack before recursing so the occupant's own check
					// can spot a loop back to it; the Pop right after keeps the stack balanced for
					// the caller.
					collideStack.Push(fighters.ElementAt(index));

					List<FighterCollideInfo> otherCollision = ResolveCollisionInternal(i, positions, velocities, collisions, collideStack);
					
					collideStack.Pop();

					//If the other collision didn't move the fighter out of the way, return true. This is a collision.
					if (otherCollision != null && otherCollision.Last().posFinal == movePos)
					{
						return true;
					}

					break;
				}

				++i;
			}

			return false;
		}

		/// <summary>
		/// Builds the chain of collision records for one fighter from the precomputed collisions
		/// list. A stuck destination gives a single stay-in-place record. A fighter with no entry
		/// in collisions gives null, which IsFighterInDestinationStuck reads as not stuck.
		/// Otherwise the fighter's entry comes first, followed by a stay-in-place or bounce-back
		/// record when its resolved end cell turns out to be blocked.
		/// </summary>
		private List<FighterCollideInfo> ResolveCollisionInternal(int index, IntVector2[] positions, IntVector2[] velocities, List<FighterCollideInfo> collisions, Stack<Fighter> collideStack)
		{
			Fighter myFighter = fighters.ElementAt(index);

			List<FighterCollideInfo> ret = new List<FighterCollideInfo>();

			if (IsFighterInDestinationStuck(index, positions, velocities, collisions, collideStack))
			{
				FighterCollideInfo stuckCollision;
				stuckCollision.fighter = myFighter;
				stuckCollision.posInitial = positions[index];
				stuckCollision.posFinal = stuckCollision.posInitial;
				stuckCollision.velInitial = velocities[index];
				stuckCollision.velFinal = IntVector2.Zero;
				ret.Add(stuckCollision);

				return ret;
			}


			int collisionIndex = collisions.FindIndex(delegate(FighterCollideInfo c) { return c.fighter == myFighter; });

			if (collisionIndex == -1)
			{
				return null;
			}

			FighterCollideInfo myCollision = collisions.ElementAt(collisionIndex);

			ret.Add(myCollision);

			if (myCollision.posInitial != myCollision.posFinal)
			{
				// The stuck check reads velocities[index], so it is swapped for the resolved
				// displacement only for that one call and restored at once, because the array is
				// shared with every caller in the recursion.
				IntVector2 oldVel = velocities[index];
				velocities[index] = myCollision.posFinal - myCollision.posInitial;

				bool isStuck = IsFighterInDestinationStuck(index, positions, velocities, collisions, collideStack);

				velocities[index] = oldVel;

				if (isStuck)
				{
					FighterCollideInfo stuckCollision;
					stuckCollision.fighter = myFighter;
					stuckCollision.posInitial = positions[index];
					stuckCollision.posFinal = stuckCollision.posInitial;
					stuckCollision.velInitial = velocities[index];
					stuckCollision.velFinal = IntVector2.Zero;
					ret.Add(stuckCollision);

					return ret;
				}

				// The resolved end cell counts as stalled if it is blocked terrain, if another
				// colliding fighter's record also ends there, or, for fighters with no record, if
				// their plain position + velocity lands there.
				bool stalledCollision = false;

				if (DetectEnvironment(myCollision.posFinal))
				{
					stalledCollision = true;
				}
				else
				{
					int i = 0;
					foreach (Fighter fighter in fighters)
					{
						if (i == index || !HasCollision(fighter))
						{
							++i;
							continue;
						}

						int otherCollisionIndex = collisions.FindIndex(delegate(FighterCollideInfo c) { return c.fighter == fighter; });
						if (otherCollisionIndex != -1)
						{
							FighterCollideInfo otherCollision = collisions.ElementAt(otherCollisionIndex);

							if (otherCollision.posFinal == myCollision.posFinal)
							{
								stalledCollision = true;
								break;
							}
						}
						else
						{
							if (positions[i] + velocities[i] == myCollision.posFinal)
							{
								stalledCollision = true;
								break;
							}
						}

						++i;
					}
				}

				// A stalled move gets a second record running from the resolved end cell back to
				// the start position with zero final velocity, so the last record in the list
				// holds where the fighter really stays.
				if (stalledCollision)
				{
					FighterCollideInfo stuckCollision;
					stuckCollision.fighter = myFighter;
					stuckCollision.posInitial = myCollision.posFinal;
					stuckCollision.posFinal = positions[index];
					stuckCollision.velInitial = myCollision.velFinal;
					stuckCollision.velFinal = IntVector2.Zero;
					ret.Add(stuckCollision);
				}
			}

			return ret;
		}

		/// <summary>
		/// Precomputes a record for every colliding fighter, then resolves the one at index against
		/// them. Moving into blocked terrain gives a stay-in-place record. Otherwise each other
		/// colliding fighter whose path crosses this one adds to an averaged velocity and is
		/// counted by whether it lies before or after this fighter in the list.
		/// </summary>
		public List<FighterCollideInfo> ResolveCollision_DEPRECATED(int index, IntVector2[] positions, IntVector2[] velocities)
		{
			List<FighterCollideInfo> detectedCollisions = new List<FighterCollideInfo>();

			int i = 0;
			foreach (Fighter fighter in fighters)
			{
				if (!HasCollision(fighter))
				{
					++i;
					continue;
				}

				int numCollideFighters = 0;
				IntVector2 avgFighterVel = IntVector2.Zero;

				IntVector2 startPos = positions[i];
				IntVector2 startVel = velocities[i];

				if (startVel != IntVector2.Zero && DetectEnvironment(startPos + startVel))
				{
					FighterCollideInfo environmentCollision;
					environmentCollision.fighter = fighter;
					environmentCollision.posInitial = startPos;
					environmentCollision.velInitial = startVel;
					environmentCollision.velFinal = IntVector2.Zero;
					environmentCollision.posFinal = startPos;
					detectedCollisions.Add(environmentCollision);
				}
				else
				{
					bool allAttemptFirsts = true;
					bool allAttemptSeconds = true;

					// Set once this fighter is reached in the list, so later crossings clear the
					// second flag and earlier ones clear the first.
					bool pathwayCrossed = false;

					int j = 0;
					foreach (Fighter fighter2 in fighters)
					{
						if (fighter2 == fighter)
						{
							pathwayCrossed = true;
							++j;
							continue;
						}

						if (!HasCollision(fighter2))
						{
							++j;
							continue;
						}

						IntVector2 otherFighterPos = positions[j];
						IntVector2 otherFighterVel = velocities[j];

						if (ArePathsIntersecting(startPos, startVel, otherFighterPos, otherFighterVel))
						{
							if (pathwayCrossed)
							{
								allAttemptSeconds = false;
							}
							else
							{
								allAttemptFirsts = false;
							}

							avgFighterVel += otherFighterVel;
							++numCollideFighters;
						}
						++j;
					}

					// Random is seeded with the turn count, so every fighter resolved in the same
					// turn gets the same pool choice. The chosen flag is true only when no
					// crossing fighter lay on that side of this fighter in the list.
					if (numCollideFighters > 0)
					{
						//Randomly choose whether the first or the second pool decides.
						bool useFirstPool = (new Random(Fighty.numTurns).Next(2) == 0 ? allAttemptFirsts : allAttemptSeconds);

						// Integer division truncates: other fighters moving (1,0) and (2,0) sum to
						// (3,0) and average to (1,0).
						avgFighterVel.X /= numCollideFighters;
						avgFighterVel.Y /= numCollideFighters;

						FighterCollideInfo allyCollision;

						allyCollision.fighter = fighter;
						allyCollision.posInitial = startPos;
						allyCollision.velInitial = startVel;
						allyCollision.velFinal = allyCollision.velInitial;

						// An axis takes the averaged component only when it opposes or zeroes this
						// fighter's own. Example: velInitial (2,1) against average (-1,1) gives
						// 2·-1 = -2 ≤ 0, so X becomes -1, while 1·1 > 0 keeps Y at 1, giving
						// (-1,1) before bounding.
						if (allyCollision.velInitial.X * avgFighterVel.X <= 0)
						{
							allyCollision.velFinal.X = avgFighterVel.X;
						}

						if (allyCollision.velInitial.Y * avgFighterVel.Y <= 0)
						{
							allyCollision.velFinal.Y = avgFighterVel.Y;
						}
						allyCollision.velFinal = fighter.stats.BoundVelocity(allyCollision.velFinal);

						// With the chosen flag true the fighter takes its own full step; otherwise
						// the averaged velocity, bounded by its stats, is added on top.
						if (useFirstPool)
						{
							allyCollision.posFinal = allyCollision.posInitial + allyCollision.velInitial;
						}
						else
						{
							IntVector2 boundVel = avgFighterVel;
							boundVel = fighter.stats.BoundVelocity(boundVel);
							allyCollision.posFinal = allyCollision.posInitial + allyCollision.velInitial + boundVel;
						}

						detectedCollisions.Add(allyCollision);
					}
				}

				++i;
			}
			return ResolveCollisionInternal(index, positions, velocities, detectedCollisions, new System.Collections.Generic.Stack<Fighter>());
		}

		/// <summary>
		/// Runs one resolution pass over all fighters and rewrites positions and velocities in
		/// place to their final values. The returned list holds every record appended along the
		/// way, possibly several per fighter. priorities sets the count, so its length must match
		/// the other arrays and the fighters list.
		/// </summary>
		public List<FighterCollideInfo> ResolveAllCollisions(IntVector2[] positions, IntVector2[] velocities, int[] priorities)
		{
			List<FighterCollideInfo> resolvedCollisions = new List<FighterCollideInfo>();

			int numFighters = priorities.Length;

			//Create list based on player turn priorities.
			int[] sortIndices = new int[numFighters];

			// OrderBy is a stable sort, so fighters tied on priority and speed keep this starting
			// order, and which tied fighter acts first swaps between even and odd turns.
			if (Fighty.numTurns % 2 == 0)
			{
				for (int i = 0; i < numFighters; ++i)
				{
					sortIndices[i] = i;
				}
			}
			else
			{
				for (int i = 0; i < numFighters; ++i)
				{
					sortIndices[i] = numFighters - 1 - i;
				}
			}

			// Speed for tie-breaking is each velocity's distance from zero in hex increments.
			int[] distAway = velocities.Select(delegate(IntVector2 v) { return Hexy.GetDistanceInIncrements(IntVector2.Zero, v); }).ToArray();
			var sortedIndices = sortIndices.OrderBy(delegate(int a) { return a; }, new FighterPriorityComparer(priorities, distAway));

			// Turns the sorted order into one rank per fighter, rising along the sort so the
			// highest-priority, fastest fighter gets the largest rank; negative priorities get -1
			// and use up no rank. TryPush compares these ranks rather than raw priorities, so no
			// two ranked fighters tie. Example: priorities {2, 0, -1} with equal speeds on an even
			// turn sort as 2, 1, 0, giving ranks {1, 0, -1}.
			int[] reverseSortedIndices = new int[numFighters];
			{
				int reverseIndex = 0;
				foreach (int index in sortedIndices)
				{
					//Reversed since it will be iterated in reverse.
					if (priorities[index] < 0)
					{
						reverseSortedIndices[index] = -1;
					}
					else
					{
						reverseSortedIndices[index] = reverseIndex;
						++reverseIndex;
					}
				}
			}

			// A fighter already moved by an earlier push chain is skipped at the top level.
			bool[] alreadyMoved = new bool[numFighters];

			List<int> pushStack = new List<int>();

			// Runs from highest rank down, so stronger and faster fighters act first and may shove
			// weaker ones; each starts with its own velocity as the push, and pushStack is emptied
			// between chains.
			foreach (int index in sortedIndices.Reverse())
			{
				if (!alreadyMoved[index])
				{
					TryPush(index, velocities[index], reverseSortedIndices[index], reverseSortedIndices, positions, velocities, pushStack, alreadyMoved, resolvedCollisions);
					pushStack.Clear();
				}
			}

			return resolvedCollisions;
		}

		/// <summary>
		/// Tries to move one fighter by pushVec and writes the outcome into positions, velocities
		/// and collisions. priorities here are the ranks from ResolveAllCollisions, and
		/// pushPriority is the rank of the fighter that began the push, carried down the chain so a
		/// shoved fighter can only displace fighters ranked below that pusher. pushStack lists the
		/// indices on the current chain and is popped on every exit. alreadyMoved is set at the
		/// end, or by the nested call that moved this fighter when the call returns early.
		/// </summary>
		private void TryPush(int index, IntVector2 pushVec, int pushPriority, int[] priorities, IntVector2[] positions, IntVector2[] velocities, List<int> pushStack, bool[] alreadyMoved, List<FighterCollideInfo> collisions)
		{
			IntVector2 startPos = positions[index];
			IntVector2 startVel = velocities[index];

			// A fighter that has not yet acted adds its own velocity to the push unless that would
			// turn the push around. Example: pushed (1,0) with own velocity (-2,0) gives (-1,0),
			// dot -1, so the push stays (1,0). At the top level pushVec equals the velocity, so a
			// moving fighter's push starts at twice its velocity.
			if (!alreadyMoved[index])
			{
				IntVector2 combinedVec = pushVec + startVel;

				if (IntVector2.Dot(combinedVec, pushVec) > 0)
				{
					pushVec = combinedVec;
				}
			}

			// Only non-zero pushes go through Hexy.SnapIncrement; the target cell below uses the
			// snapped vector.
			if (pushVec != IntVector2.Zero)
			{
				pushVec = Hexy.SnapIncrement(pushVec);
			}

			pushStack.Add(index);

			List<FighterCollideInfo> attemptedCollisions = new List<FighterCollideInfo>();

			IntVector2 pushPos = positions[index] + pushVec;
			bool stalledCollision = false;

			//First, check if we will hit the environment.

			if (DetectEnvironment(pushPos))
			{
				stalledCollision = true;
			}
			//Fighters with a negative priority cannot push each other.
			else if (priorities[index] >= 0)
			{
				//Next, check if we will hit fighters.
				List<int> pushPosIndices = new List<int>();
				// Negative-rank fighters skip this whole block, so only terrain can stop them, and
				// they are never counted as occupants of a target cell.
				for (int i = 0; i < priorities.Length; ++i)
				{
					if (positions[i] == pushPos)
					{
						if (i != index && priorities[i] >= 0)
						{
							pushPosIndices.Add(i);
						}
					}
				}

				// The fighter that began the chain may sit in the target cell without a stall only
				// if it is moving and not heading back along the push; it is then dropped from the
				// occupants. Any other occupant already on the chain means the push loops, so this
				// fighter stalls.
				int equalPriorityPushPosIndex = -1;
				bool avoidStackCollision = false;

				foreach (int i in pushPosIndices)
				{
					if (pushStack.Contains(i))
					{
						if (pushStack.First() == i && velocities[i] != IntVector2.Zero && pushVec != IntVector2.Zero && Hexy.GetSixthFromIntVector2(velocities[i]) != Hexy.GetSixthFromIntVector2(-pushVec))
						{
							equalPriorityPushPosIndex = i;
						}
						else
						{
							//We will hit a stack collision, so we stall.
							stalledCollision = true;
							avoidStackCollision = true;
							break;
						}
					}
				}

				if (!avoidStackCollision)
				{
					if (equalPriorityPushPosIndex != -1)
					{
						pushPosIndices.Remove(equalPriorityPushPosIndex);
					}

					//For all of our high priority guys, try to move them out of the way.
					bool tryMoveMore = false;

					// Occupants that have not acted move first with their own velocity and rank;
					// this can clear the cell, or move this fighter through the chain.
					foreach (int i in pushPosIndices)
					{
						if (!alreadyMoved[i])
						{
							TryPush(i, velocities[i], priorities[i], priorities, positions, velocities, pushStack, alreadyMoved, collisions);
							tryMoveMore = true;
						}
					}

					//If we already moved, just do a "return" and we will perform these checks again in another recursion step.
					if (tryMoveMore)
					{
						// A nested call already moved and marked this fighter, so this call only
						// pops its stack entry. Otherwise the occupants are gathered again, since
						// the nested moves may have changed who is in the target cell.
						if (positions[index] != startPos)
						{
							pushStack.RemoveAt(pushStack.Count - 1);
							return;
						}

						pushPosIndices.Clear();

						for (int i = 0; i < priorities.Length; ++i)
						{
							if (positions[i] == pushPos)
							{
								if (i != index && i != equalPriorityPushPosIndex && priorities[i] >= 0)
								{
									pushPosIndices.Add(i);
								}
							}
						}
					}

					if (pushPosIndices.Exists(delegate(int i) { return priorities[i] >= pushPriority; }))
					{
						//We will not be able to move into the space of a higher priority fighter, or a fighter of the same priority that the same speed.
						stalledCollision = true;
					}
					else
					{
						// Every remaining occupant ranks below the pusher, so each is shoved:
						// along pushVec when there is one, or, when this fighter isn't moving,
						// through up to six neighbour directions starting from an offset of its
						// index plus the turn count, stopping once an attempt moves it.
						foreach (int i in pushPosIndices)
						{
							IntVector2 otherInitPos = positions[i];
							if (otherInitPos != pushPos)
							{
								continue;
							}

							IntVector2 otherInitVel = velocities[i];

							List<FighterCollideInfo> otherAttemptedCollisions = new List<FighterCollideInfo>();

							if (pushVec != IntVector2.Zero)
							{
								//Pushing in the same direction, we may hit the guy head on, or shove pass. Either way, we'll try to displace them.
								TryPush(i, pushVec, pushPriority, priorities, positions, velocities, pushStack, alreadyMoved, otherAttemptedCollisions);
							}
							else
							{
								//Not moving ourselves... we check each of the 6 sides and try to displace them there, going around the various options until we get a success. (alltogether there are 6 options, hence 6 tries).
								for (int j = 0; j < 6; ++j)
								{
									IntVector2 tryVel = Hexy.GetIncrementFromSixth(i + Fighty.numTurns + (j % 6));

									TryPush(i, tryVel, pushPriority, priorities, positions, velocities, pushStack, alreadyMoved, otherAttemptedCollisions);

									if (positions[i] != otherInitPos)
									{
										break;
									}
								}
							}

							// The occupant's record takes its start from before the shove and its
							// end from the arrays afterwards. This fighter's pending record gets
							// its end only once it is known to move.
							FighterCollideInfo otherCollision;

							otherCollision.fighter = fighters.ElementAt(i);
							otherCollision.posInitial = otherInitPos;
							otherCollision.velInitial = otherInitVel;

							otherCollision.posFinal = positions[i];
							otherCollision.velFinal = velocities[i];

							collisions.Add(otherCollision);

							FighterCollideInfo attemptedCollision = default(FighterCollideInfo);

							attemptedCollision.fighter = fighters.ElementAt(index);
							attemptedCollision.posInitial = startPos;
							attemptedCollision.velInitial = startVel;

							attemptedCollisions.Add(attemptedCollision);

							collisions.AddRange(otherAttemptedCollisions);

							//If we've moved, we need to check again.
							if (positions[index] != startPos)
							{
								pushStack.RemoveAt(pushStack.Count - 1);
								return;
							}
						}

						//Finally, check to see if any other high priority fighters will stop us.
						for (int i = 0; i < priorities.Length; ++i)
						{
							if (positions[i] == pushPos)
							{
								if (i != index && i != equalPriorityPushPosIndex && priorities[i] >= 0)
								{
									stalledCollision = true;
								}
							}
						}
					}
				}
			}

			pushStack.RemoveAt(pushStack.Count - 1);

			// A stall keeps the fighter in place with zero velocity. Otherwise it moves to
			// pushPos, its velocity becomes the displacement actually made, and its pending
			// records take that as their end.
			if (stalledCollision)
			{
				FighterCollideInfo stalledCollision_;
				stalledCollision_.fighter = fighters.ElementAt(index);
				stalledCollision_.posInitial = startPos;
				stalledCollision_.velInitial = startVel;

				stalledCollision_.posFinal = startPos;
				stalledCollision_.velFinal = IntVector2.Zero;

				collisions.Add(stalledCollision_);
				
				velocities[index] = IntVector2.Zero;
			}
			else
			{
				IntVector2 addVel = pushPos - startPos;

				positions[index] = pushPos;
				velocities[index] = addVel;

				for (int i = 0; i < attemptedCollisions.Count; ++i)
				{
					FighterCollideInfo attemptedCollision = attemptedCollisions[i];
					attemptedCollision.posFinal = pushPos;
					attemptedCollision.velFinal = addVel;
					attemptedCollisions[i] = attemptedCollision;
				}

				collisions.AddRange(attemptedCollisions);
			}

			alreadyMoved[index] = true;
		}

		/// <summary>
		/// Works out the velocity a fighter should take given a fighter attached to it. It keeps
		/// its own velocity when the attached one moves away with exactly opposite velocity, when
		/// it moves and the other doesn't, or when both share moving state and it is Holding.
		/// Otherwise it aims for the attached fighter's next position, offset back by Hexy's
		/// increment for the direction between them.
		/// </summary>
		public static IntVector2 ComputeAttachedVelocity(Fighter.TurnState myTurnState, Fighter.TurnState attachedTurnState)
		{
			IntVector2 myVel = myTurnState.velocity;
			IntVector2 attachedVel = attachedTurnState.velocity;

			IntVector2 attachedAtMe = attachedTurnState.position - myTurnState.position;

			int attachDot = IntVector2.Dot(attachedVel, attachedAtMe);
			int myDot = IntVector2.Dot(myVel, attachedAtMe);

			// Example: attachedAtMe (2,0), attachedVel (1,0), myVel (-1,0) give attachDot = 2 > 0
			// and myVel == -attachedVel, so myVel is returned unchanged.
			if (attachDot <= 0 || myVel != -attachedVel)
			{
				attachedAtMe.ToVector2().GetNormalized();

				//We attempt to displace ourselves in the direction we would displace them... 
				int myMagSqr = (IntVector2.LengthSquared(myVel) > 0) ? 1 : 0;
				int attachMagSqr = (IntVector2.LengthSquared(attachedVel) > 0) ? 1 : 0;

				//The other guy moved into us... deal with this collision with the "attached" system.  Unless we're moving more.
				if (myMagSqr > attachMagSqr || (myMagSqr == attachMagSqr && myTurnState.pose == Fighter.Pose.Holding))
				{
					return myVel;
				}

				// Starts from where the attached fighter will be relative to this one after both
				// move; if that is zero the current offset is used instead, so the sixth lookup
				// gets a non-zero vector whenever the two hold different cells.
				IntVector2 displacementDir = (attachedAtMe + attachedVel - myVel);
				if (displacementDir == IntVector2.Zero)
				{
					displacementDir = attachedAtMe;
				}

				displacementDir = Hexy.GetIncrementFromSixth(Hexy.GetSixthFromVector2(displacementDir.ToVector2()));

				IntVector2 displacement = (attachedTurnState.position + attachedVel - displacementDir);

				IntVector2 pushVel = displacement - myTurnState.position;

				// Bounded by the attached fighter's stats. If bounding changes the result, a
				// second target that ignores this fighter's own velocity is tried, and it is
				// returned bounded in every case.
				IntVector2 pushVelBound = attachedTurnState.fighter.stats.BoundVelocity(pushVel);

				//If it can be displaced properly, that's what we'll do.
				if (pushVelBound == pushVel)
				{
					return pushVelBound;
				}

				displacementDir = attachedAtMe + attachedVel;
				displacementDir = Hexy.GetIncrementFromSixth(Hexy.GetSixthFromVector2(displacementDir.ToVector2()));

				displacement = (attachedTurnState.position + attachedVel - displacementDir);

				pushVel = displacement - myTurnState.position;

				return attachedTurnState.fighter.stats.BoundVelocity(pushVel);
			}

			return myVel;
		}

		public static bool HasCollision(Fighter f)
		{
			return HasCollision(f.state);
		}

		/// <summary>
		/// A fighter that is KOed, in the air or off the board is skipped by GetFighterAt and by
		/// the collision-record resolvers that call this.
		/// </summary>
		public static bool HasCollision(Fighter.TurnState state)
		{
			return state.pose != Fighter.Pose.KOed &&
				!state.isInAir &&
				!state.isOffBoard;
		}

		/// <summary>
		/// Returns a blank map the same size as hexMap, every tile Open because that is the enum's
		/// default value.
		/// </summary>
		public HexTile[,] CreateMap()
		{
			return new HexTile[hexMap.GetLength(0), hexMap.GetLength(1)];
		}
	}
}
