/*
 * Handles a ball trigger's turn: moving it, detecting collisions, bouncing or ending it,
 * describing it and drawing it. It also defines the effect hooks that fighters receive from
 * triggers. Collision times are fractions of the ball's velocity for the turn: 0 is the start, 1
 * is the full move, and 2.0 means nothing was hit. StepTurn calls DetectCollisionsPostMove, which
 * seeds its earliest hit with DetectWallCollisionTime and then tests each fighter's path. Fighter
 * results are indices into the turn's state sequences, so initialStates and finalStates must list
 * the same fighters in the same order. Effect defines no-op hooks, and MultiEffect forwards each
 * hook to its children in list order.
 */
#region using statements

using System;
using System.Linq;
using System.Collections.Generic;
using Clunky;

#endregion

namespace TheGame
{
    public static partial class FightMagic
    {
        public partial class Ball : Trigger
        {
            //
            //  DATA -----------------------------------------------------------------------------
            //
            public struct PathPoint
            {
                /// <summary>
                /// One recorded point on the ball's drawn path, holding the world position as a
                /// float vector.
                /// </summary>
                public Vector2 point;
                /// <summary>
                /// Fraction of the turn at which the ball is at this point. StepTurn records the
                /// start at 0 and a bounce point at the ratio of hex increments travelled.
                /// </summary>
                public float time;

                public PathPoint(Vector2 p, float t)
                {
                    point = p;
                    time = t;
                }
            }

            //
            //  INTERFACE ------------------------------------------------------------------------
            //
            public override int GetShootSpawnDistance()
            {
                // Spawns one step past the ball's size: size 0 gives 1, and size 2 gives 3.
                return size + 1;
            }
            /// <summary>
            /// Only a Linear ball with nonzero velocity counts as moving. Static balls, and Linear
            /// balls with zero velocity, are treated as stationary by the wall and path checks.
            /// </summary>
            public bool IsMoving
            {
                get
                {
                    if (motionCode == BallMotionCode.Linear && velocity != IntVector2.Zero)
                    {
                        return true;
                    }
                    return false;
                }
            }
            /// <summary>
            /// Walks the velocity one hex increment at a time from the current position. It returns
            /// the fraction of the move completed before the first step that enters the
            /// environment, or 2.0 if no wall is found. For example, with velocity of four
            /// increments and a wall found on the third step, it backs off to two clear increments
            /// and returns 2/4 = 0.5. A wall on the very first step returns 0.
            /// </summary>
            public float DetectWallCollisionTime()
            {
                float earliestWallHit = 2.0f;
                if (IsMoving)
                {
                    IntVector2 signedIncrement = Hexy.SnapIncrement(velocity);
                    int numIncrements = Hexy.GetDistanceInIncrements(IntVector2.Zero, velocity);
                    // Stepping only happens when the velocity is an exact whole multiple of one
                    // snapped hex direction. Any other velocity skips the wall test and keeps 2.0.
                    if (signedIncrement * numIncrements == velocity)
                    {
                        IntVector2 incPosition = position;
                        for (int incrementTimes = 0; incrementTimes < numIncrements; incrementTimes++)
                        {
                            incPosition += signedIncrement;
                            if (Fighty.theField.DetectEnvironment(incPosition))
                            {
                                // Steps back out of the wall so the distance counts only clear
                                // cells the ball can actually occupy.
                                incPosition -= signedIncrement;
                                int incrementsToIncPosition = Hexy.GetDistanceInIncrements(position, incPosition);
                                float testEaliestHit = ((float)(incrementsToIncPosition)) / ((float)numIncrements);
                                if (testEaliestHit < earliestWallHit)
                                {
                                    earliestWallHit = testEaliestHit;
                                }


                                // Stops at the first blocking cell. Later cells cannot give an
                                // earlier time.
                                break;
                            }
                        }
                    }
                }
                return earliestWallHit;
            }
            /// <summary>
            /// Collects the indices of fighters touching the ball at its current position before
            /// anyone moves. It does this only when the ball has nonzero size and applyBeforeMove
            /// or applyBeforePreMove is set. Fighters whose initial state has no collision are
            /// skipped, as are those whose final state is in the air or moving fast. Indices are
            /// positions in initialStates, and finalStates is read at the same position through
            /// ElementAt. Both sequences must therefore be aligned, with finalStates at least as
            /// long.
            /// </summary>
            public void DetectCollisionsPreMove(IEnumerable<Fighter.TurnState> initialStates, IEnumerable<Fighter.TurnState> finalStates, out List<int> effectedFighters)
            {
                bool isMoving = IsMoving;
                effectedFighters = new List<int>();
                int fighterCounter = 0;
                if (size > 0)
                {
                    if (applyBeforeMove || applyBeforePreMove)
                    {
                        fighterCounter = 0;
                        foreach (Fighter.TurnState state in initialStates)
                        {
                            Fighter.TurnState endState;
                            if (!FightField.HasCollision(state))
                            {
                                // The counter advances on every skip so the index stays equal to
                                // the fighter's position in the sequences.
                                fighterCounter++;
                                continue;
                            }
                            endState = finalStates.ElementAt(fighterCounter);
                            if (endState.isInAir || endState.isMovingFast)
                            {
                                fighterCounter++;
                                continue;
                            }
                            if (IsTouchingBallAtPosition(state.position, this.position))
                            {
                                effectedFighters.Add(fighterCounter);
                            }
                            fighterCounter++;
                        }
                    }
                }
            }
            /// <summary>
            /// Works out where the ball ends this turn and which fighter indices it affects. The
            /// wall time seeds the earliest collision. Each fighter that is not KOed, and not
            /// airborne or fast at the end, has its path tested against the ball's path. Through
            /// balls collect every intersecting fighter. Other balls keep only the earliest hits,
            /// and then stop at a whole number of hex increments at that time. Fighters touching
            /// the ball at its final position are then added if applyAfterMove is set. Finally the
            /// list is deduplicated and sorted.
            /// </summary>
            public void DetectCollisionsPostMove(IEnumerable<Fighter.TurnState> initialStates, IEnumerable<Fighter.TurnState> finalStates, out List<int> effectedFighters, out IntVector2 finalPos)
            {
                bool isMoving = IsMoving;
                // Defaults to the full move, or to the current spot for a non-moving ball. The
                // wall and hit checks below may shorten it.
                finalPos = isMoving ? position + velocity : position;
                effectedFighters = new List<int>();
                float earliestCollisionTime = 2.0f;
                int fighterCounter = 0;
                if (earliestCollisionTime > 0.0f)
                {
                    // Because the wall time is the starting minimum, a non-Through ball ignores
                    // fighters met after the wall. For example, with a wall at 0.5, a fighter hit
                    // at 0.75 is never added.
                    earliestCollisionTime = DetectWallCollisionTime();
                }
                fighterCounter = 0;
                foreach (Fighter.TurnState state in initialStates)
                {
                    // The KO check reads the fighter's state at the start of the turn, not at the
                    // end.
                    if (state.pose == Fighter.Pose.KOed)
                    {
                        fighterCounter++;
                        continue;
                    }
                    Fighter.TurnState endState = finalStates.ElementAt(fighterCounter);
                    if (endState.isInAir || endState.isMovingFast)
                    {
                        fighterCounter++;
                        continue;
                    }

                    float hitTime = 0.0f;
                    // hitTime receives the fraction of the turn at which the two paths meet. A
                    // fighter with no collision that meets the ball before 0.5 is skipped rather
                    // than hit.
                    if (FightField.ArePathsIntersecting(position, velocity,
                                                        state.position, endState.position - state.position,
                                                        ref hitTime))
                    {
                        //non-solid fighters close enough to collide always intersect
                        if (!FightField.HasCollision(state) && hitTime < 0.5f)
                        {
                            fighterCounter++;
                            continue;
                        }

                        // A Through ball affects every fighter on its path. It still records the
                        // earliest time, but the position truncation below excludes Through balls,
                        // so that time does not move it.
                        if (bounceCode == BallBounceCode.Through)
                        {
                            effectedFighters.Add(fighterCounter);

                            if (hitTime < earliestCollisionTime)
                            {
                                earliestCollisionTime = hitTime;
                            }
                        }
                        else if (System.Math.Abs(hitTime - earliestCollisionTime) < 0.0001f)
                        {
                            // A hit within 0.0001 of the current earliest time is treated as
                            // simultaneous and shares the hit. This includes a fighter hit at the
                            // same moment as a wall.
                            effectedFighters.Add(fighterCounter);
                        }
                        else if (hitTime < earliestCollisionTime)
                        {
                            // A strictly earlier hit discards everyone found so far, so only the
                            // first fighters the ball meets are affected. For example, A at 0.6
                            // and then B at 0.3 leaves just B.
                            earliestCollisionTime = hitTime;
                            effectedFighters.Clear();
                            effectedFighters.Add(fighterCounter);
                        }
                    }
                    fighterCounter++;
                }

                //check for walls now!
                if (isMoving && bounceCode != BallBounceCode.Through && earliestCollisionTime < 2.0f)
                {
                    //we can't move in tiny fractional increments!
                    IntVector2 signedIncrement = Hexy.SnapIncrement(IntVector2.FromVector2(velocity.ToVector2() * earliestCollisionTime, FloatToIntConversion.Truncate));
                    // The velocity is scaled by the earliest time and truncated toward zero to
                    // integers. It is then split into a snapped direction and a count of
                    // increments, so the ball stops on a whole hex. For example, four increments
                    // of velocity with a hit at 0.5 truncates to two increments, so the ball stops
                    // two steps along. A hit at time 0 gives zero increments and leaves the ball
                    // where it is.
                    int numIncrements = Hexy.GetDistanceInIncrements(IntVector2.Zero, IntVector2.FromVector2(velocity.ToVector2() * earliestCollisionTime, FloatToIntConversion.Truncate));
                    IntVector2 distIncrements = signedIncrement * numIncrements;
                    finalPos = position + distIncrements;
                }
                //check for fighters now!
                if (size > 0 && applyAfterMove)
                {
                    // This touch test reads only final states. Airborne fighters are skipped, but
                    // fast-moving ones are included. The index is the fighter's position in
                    // finalStates.
                    fighterCounter = 0;
                    foreach (Fighter.TurnState state in finalStates)
                    {
                        if (state.isInAir)
                        {
                            fighterCounter++;
                            continue;
                        }
                        if (IsTouchingBallAtPosition(state.position, finalPos))
                        {
                            effectedFighters.Add(fighterCounter);
                        }
                        fighterCounter++;
                    }
                }
                {
                    //remove any duplicates
                    bool[] effectedIndices = new bool[initialStates.Count()];
                    // Every collected index must be below the initialStates count, or the flag
                    // array indexing throws. A fighter found by both the path and the touch tests
                    // is flagged once.
                    foreach (int index in effectedFighters)
                    {
                        effectedIndices[index] = true;
                    }
                    effectedFighters.Clear();
                    fighterCounter = 0;
                    // Rebuilds the list in ascending index order without duplicates. For example,
                    // [3, 1, 3] becomes [1, 3].
                    for (fighterCounter = 0; fighterCounter < effectedIndices.Length; fighterCounter++)
                    {
                        if (effectedIndices[fighterCounter])
                        {
                            effectedFighters.Add(fighterCounter);
                        }
                    }
                }
            }
            /// <summary>
            /// Predicts, for one hypothetical fighter path, whether this ball would hit it. It
            /// returns true if the fighter starts touching a sized ball. It also returns true if
            /// the paths meet before the wall, or at any time for a Through ball. Finally it
            /// returns true if the fighter ends touching the ball at its wall-truncated stop point.
            /// Unlike DetectCollisionsPostMove, it does not consider other fighters, poses,
            /// airborne or fast states, or the apply flags.
            /// </summary>
            public bool PredictCollisionWithFighter(IntVector2 fighterInitialPos, IntVector2 fighterFinalPos)
            {
                bool isMoving = IsMoving;
                IntVector2 finalPos = isMoving ? position + velocity : position;

                if (size > 0 && IsTouchingBallAtPosition(fighterInitialPos, position))
                {
                    return true;
                }

                float wallHit = DetectWallCollisionTime();

                //detect fighter paths intersecting
                float hitTime = 0.0f;
                if (FightField.ArePathsIntersecting(position, velocity, fighterInitialPos, (fighterFinalPos - fighterInitialPos), ref hitTime))
                {
                    // The 0.0001 allowance lets a hit at the same moment as the wall count. With
                    // no wall, the time is 2.0, so every intersection counts.
                    if (bounceCode == BallBounceCode.Through || hitTime < (wallHit + 0.0001f))
                    {
                        return true;
                    }
                }

                // Uses the same whole-increment truncation as DetectCollisionsPostMove, but at the
                // wall time only, since no other fighter is considered.
                if (isMoving && bounceCode != BallBounceCode.Through && wallHit < 2.0f)
                {
                    //we can't move in tiny fractional increments!
                    IntVector2 signedIncrement = Hexy.SnapIncrement(IntVector2.FromVector2(velocity.ToVector2() * wallHit, FloatToIntConversion.Truncate));
                    int numIncrements = Hexy.GetDistanceInIncrements(IntVector2.Zero, IntVector2.FromVector2(velocity.ToVector2() * wallHit, FloatToIntConversion.Truncate));
                    IntVector2 distIncrements = signedIncrement * numIncrements;
                    finalPos = position + distIncrements;
                }
                //check for fighters now!
                if (size > 0 && IsTouchingBallAtPosition(fighterFinalPos, finalPos))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Runs one turn for the ball and returns true when the ball should be removed. It
            /// resets the drawn path, then resolves collisions for a moving Linear ball that is not
            /// Through by bouncing or dying. It checks map bounds, moves the ball, and finally
            /// combines the base trigger's result with its own.
            /// </summary>
            public override bool StepTurn(Fighty.TurnTransition turnTransition)
            {
                // The path is rebuilt every turn, starting at the pre-move position at time 0.
                // Drawing reads these points.
                pathPoints.Clear();
                pathPoints.Add(new PathPoint(position.ToVector2(), 0.0f));

                bool alreadyMoved = false;
                bool destroyFire = false;
                // Through balls and stationary balls skip collision resolution entirely. A Through
                // Linear ball always moves its full velocity.
                if (motionCode == BallMotionCode.Linear && velocity != IntVector2.Zero && bounceCode != BallBounceCode.Through)
                {
                    List<int> effectedFighters;
                    IntVector2 newPos;
                    DetectCollisionsPostMove(turnTransition.initialStates, turnTransition.finalStates, out effectedFighters, out newPos);
                    // The ball counts as displaced if it stopped short or affected anyone, even
                    // when it reached the full distance.
                    bool displacedByPath = (newPos != position + velocity || effectedFighters.Count > 0);
                    if (displacedByPath)
                    {
                        switch (bounceCode)
                        {
                            case BallBounceCode.Through:
                                break;
                            // Records the stop point on the path at the fraction of increments
                            // travelled. It then places the ball one step back from that point
                            // along its old direction and reverses the velocity. For example,
                            // stopping two of four increments out gives a path time of 0.5 and
                            // leaves the ball one increment from its start.
                            case BallBounceCode.Bounce:
                                //substep charging to stop right at bounce location
                                int totalIncrements = Hexy.GetDistanceInIncrements(position, newPos);
                                int maxIncrements = Hexy.GetDistanceInIncrements(IntVector2.Zero, velocity);
                                float bouncePointRatio = ((float)totalIncrements) / ((float)maxIncrements);
                                pathPoints.Add(new PathPoint(newPos.ToVector2(), bouncePointRatio));
                                position = newPos - Hexy.SnapIncrement(velocity);
                                velocity = -velocity;
                                // alreadyMoved keeps the Linear case below from adding velocity
                                // again after the bounce or death has placed the ball.
                                alreadyMoved = true;
                                break;
                            case BallBounceCode.Die:
                                // The ball moves to its stop point and is flagged for removal.
                                // Only the start is recorded on the path.
                                position = newPos;
                                destroyFire = true;
                                alreadyMoved = true;
                                break;
                        }
                    }
                }
                //detect world bounds
                IntRectangle bounds = Hexy.GetHexMapWorldBounds();
                // The bounds test runs before the plain linear move below. A ball that steps
                // outside during this turn's move is caught at the start of its next StepTurn; a
                // bounce or death position is tested now.
                if (!Intersect.PointRectangle(position, bounds))
                {
                    destroyFire = true;
                }

                // Static balls have their velocity zeroed every turn. Linear balls add their
                // velocity unless a bounce or death already set the position.
                switch (motionCode)
                {
                    case BallMotionCode.Static:
                        velocity = IntVector2.Zero;
                        break;
                    case BallMotionCode.Linear:
                        if (!alreadyMoved)
                        {
                            position += velocity;
                        }
                        break;
                }

                // The base trigger steps after the ball has moved. If it reports the end of the
                // trigger, that also removes the ball.
                bool normalDie = base.StepTurn(turnTransition);

                if (normalDie)
                {
                    destroyFire = true;
                }

                return destroyFire;
            }

            /// <summary>
            /// Builds the tooltip text: a fixed first line, then the base description, then phrases
            /// for motion and bounce behaviour. Each phrase ends with a space. The pass-through
            /// phrase only appears for balls that are not static.
            /// </summary>
            public override string Description
            {
                get
                {
                    string s = "Effects fighters on contact.\n";
                    s += base.Description;
                    s += "\n";

                    switch (motionCode)
                    {
                        case BallMotionCode.Static:
                            break;
                        case BallMotionCode.Linear:
                            s += "Moves forward. ";
                            break;
                    }

                    switch (bounceCode)
                    {
                        case BallBounceCode.Through:
                            if (motionCode != BallMotionCode.Static)
                            {
                                s += "Passes through solid objects. ";
                            }
                            break;
                        case BallBounceCode.Bounce:
                            s += "Bounces on contact. ";
                            break;
                        case BallBounceCode.Die:
                            s += "Expires on contact. ";
                            break;
                    }

                    return s;
                }
            }

            /// <summary>
            /// Draws a size-0 ball as a rotated fireball sprite; larger sizes draw nothing here. t
            /// is the animation progress through the turn, drawPos is where the sprite appears, and
            /// collideT decides when a dying ball's end animation begins. The depth point uses the
            /// start position in the first half of the turn and finalPos in the second. The sprite
            /// itself is lifted 5 units above the ground.
            /// </summary>
            public void DrawFireball(float t, float collideT, bool isDyingOnHit, IntVector2 finalPos, Vector2 drawPos, Vector2 drawVelocity)
            {
                Vector3 drawWorld = Vector3.FromXyAndZ(t < 0.5f ? position.ToVector2() : finalPos.ToVector2(), 0.0f);
                Vector3 flamePos = Vector3.FromXyAndZ(drawPos, 5.0f);
                Vector2 fireballDrawPos = Camera.WorldToPixel(flamePos);

                Vector3 drawPosWorld = drawWorld;
                // The depth point is nudged by 0.01 in Y and raised to fighter draw height. The
                // larger of its depth and the depth half a velocity behind it is used for sorting.
                drawPosWorld.Y += 0.01f;
                drawPosWorld.Z = FightyDraw.fighterDrawDepthHeight;
                float drawDepth = Camera.WorldToDrawDepth(drawPosWorld);

                Vector3 characterOffset = Vector3.FromXyAndZ(-0.5f * drawVelocity, 0.0f);
                float characterDrawDepth = Camera.WorldToDrawDepth(drawPosWorld + characterOffset);
                drawDepth = Math.Max(drawDepth, characterDrawDepth);

                if (size == 0)
                {
                    float scale = 0.5f * Camera.Zoom;
                    float opacity = 1.0f;
                    Vector2 rotCenter = fireballDrawPos;
                    // While the mouse is over this ball, the sprite is dimmed to 75% and its hex
                    // is outlined in red.
                    if (this == FightyUI.mouseOverTrigger)
                    {
                        opacity *= 0.75f;
                        Hexy.DrawInWorldFromCenter(Vector3.FromXyAndZ(drawPos, 0.01f), Color.Red);
                    }

                    Vector2 drawVelToView = Camera.WorldOffsetToViewNoZoom(Vector3.FromXyAndZ(drawVelocity, 0.0f));
                    // Measures the angle of the on-screen velocity and adds PI, turning it half a
                    // revolution.
                    float drawVelRot = (float)(System.Math.PI + System.Math.Atan2((double)drawVelToView.Y, (double)drawVelToView.X));

                    Color selectColor;
                    // The tint follows the master effect's tag: MoveDown is blue, SpDown is green,
                    // and anything else is white.
                    switch (masterEffect.Tag)
                    {
                        case EffectTag.MoveDown:
                            selectColor = Color.Blue;
                            break;
                        case EffectTag.SpDown:
                            selectColor = Color.Green;
                            break;
                        default:
                            selectColor = Color.White;
                            break;
                    }

                    // A dying ball's end animation normally begins at t 0.5. If the collision
                    // comes after 0.51, it begins at 0.9 instead. For example, with collideT 0.8
                    // the end animation plays over t 0.9 to 1.0, using frame ratio (t - 0.9) /
                    // 0.1.
                    float fadeInEndTime = 0.5f;
                    if (collideT > fadeInEndTime + 0.01f)
                    {
                        fadeInEndTime = 0.9f;
                    }
                    // On the ball's first turn, the start animation fills the first half, mapped
                    // by t / 0.5. It takes priority over the end animation, and both return early
                    // without drawing the loop.
                    if (numTurns == 0 && t < 0.5f)
                    {
                        int startFrame = fireballStart.RatioToFrame(t / 0.5f);
                        fireballStart.DrawFrameRotated(World.spriteBatch, startFrame, fireballDrawPos, drawDepth, new Vector2(scale, scale), selectColor, opacity, rotCenter, drawVelRot);
                        FightyUI.TestMouseOverTrigger(fireballStart, startFrame, fireballDrawPos, drawDepth, scale, rotCenter, drawVelRot, this);
                        return;
                    }
                    else if (isDyingOnHit && t > fadeInEndTime)
                    {
                        int endFrame = fireballEnd.RatioToFrame((t - fadeInEndTime) / (1.0f - fadeInEndTime));
                        fireballEnd.DrawFrameRotated(World.spriteBatch, endFrame, fireballDrawPos, drawDepth, new Vector2(scale, scale), selectColor, opacity, rotCenter, drawVelRot);
                        FightyUI.TestMouseOverTrigger(fireballEnd, endFrame, fireballDrawPos, drawDepth, scale, rotCenter, drawVelRot, this);
                        return;
                    }
                    else if (numTurnsRemaining == 0)
                    {
                        // On the last remaining turn, opacity falls linearly. For example, t 0.75
                        // gives 0.25.
                        opacity *= (1.0f - t); //fade out on last frame
                    }
                    int frame = fireballAnim.RatioToFrame(t);
                    fireballAnim.DrawFrameRotated(World.spriteBatch, frame, fireballDrawPos, drawDepth, new Vector2(scale, scale), selectColor, opacity, rotCenter, drawVelRot);
                    // Hover detection is skipped once the sprite is faded to 0.25 or below.
                    if (opacity > 0.25f)
                    {
                        FightyUI.TestMouseOverTrigger(fireballAnim, frame, fireballDrawPos, drawDepth, scale, rotCenter, drawVelRot, this);
                    }
                }
            }
            /// <summary>
            /// Draws the shockwave on the ground at low depth, choosing a frame ratio from the turn
            /// count. A trigger that lasts one turn plays the full animation. A longer one plays
            /// the first half on its first turn, holds the middle frame on middle turns, and plays
            /// the second half on its last turn. The two draw calls differ only in the first of the
            /// three trailing flags.
            /// </summary>
            public void DrawShockwave(float t, Vector2 drawPos)
            {
                Vector3 drawWorld = Vector3.FromXyAndZ(drawPos, 0.0f);
                Vector2 drawPixel = Camera.WorldToPixel(drawWorld);
                float scale = 0.5f * Camera.Zoom;
                Vector2 drawScale = new Vector2(scale, scale);
                float drawDepth = 0.01f;
                Color drawColor = Color.White;
                float opacity = 1.0f;

                float frameTime = 0.0f;
                if (numTurns == 0)
                {
                    if (numTurnsRemaining <= 1)
                    {
                        frameTime = t;
                    }
                    else
                    {
                        frameTime = t * 0.5f;
                    }
                }
                else if (numTurnsRemaining <= 1)
                {
                    frameTime = t * 0.5f + 0.5f;
                }
                else
                {
                    frameTime = 0.5f;
                }

                int frame = shockwaveAnim.RatioToFrame(frameTime);

                shockwaveAnim.DrawFrameInWorld(frame, drawPixel, drawScale, drawColor, opacity, Vector3.UnitZ, drawDepth, false, false, false);
                shockwaveAnim.DrawFrameInWorld(frame, drawPixel, drawScale, drawColor, opacity, Vector3.UnitZ, drawDepth, true, false, false);
            }

            /// <summary>
            /// Draws the whirlpool looping once per turn, at a depth just above the shockwave. It
            /// fades in over the first quarter of its first turn and fades out over the last
            /// quarter of its final turn. For example, t 0.1 on the first turn gives 0.4 opacity,
            /// and t 0.875 on the final turn gives 0.5.
            /// </summary>
            public void DrawWhirlpool(float t, Vector2 drawPos)
            {
                Vector3 drawWorld = Vector3.FromXyAndZ(drawPos, 0.0f);
                Vector2 drawPixel = Camera.WorldToPixel(drawWorld);
                float scale = 0.5f * Camera.Zoom;
                Vector2 drawScale = new Vector2(scale, scale);
                float drawDepth = 0.015f;
                Color drawColor = Color.White;

                float frameTime = t;

                float fadeInRatio = numTurns == 0 ? 0.25f : 0.0f;
                float fadeOutRatio = numTurnsRemaining <= 1 ? 0.75f : 1.0f;

                float opacity = 1.0f;
                if (fadeInRatio > float.Epsilon)
                {
                    opacity *= TheMath.Limit(t / fadeInRatio, 0.0f, 1.0f);
                }
                if (fadeOutRatio < 1.0f)
                {
                    opacity *= (1.0f - TheMath.Limit((t - fadeOutRatio) / (1.0f - fadeOutRatio), 0.0f, 1.0f));
                }

                int frame = whirlpoolAnim.RatioToFrame(frameTime);

                whirlpoolAnim.DrawFrameInWorld(frame, drawPixel, drawScale, drawColor, opacity, Vector3.UnitZ, drawDepth, false, false, false);
            }
        }
        /// <summary>
        /// Base for effects applied to fighters by triggers. Every hook has a neutral default: it
        /// applies nothing, allows every change, passes values through unchanged and permits fast
        /// moves. Subclasses override only the hooks they need.
        /// </summary>
        public abstract class Effect
        {
            #region INTERFACE
            /// <summary>
            /// By default the same effect object is reused for every hit. Effects that need per-hit
            /// data, such as Knockback and Whirl, return a fresh copy.
            /// </summary>
            public virtual Effect Spawn(Trigger trigger, Fighter.TurnState targetState)
            {
                return this;
            }
            public virtual void ApplyPreFastMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
            }
            public virtual void ApplyPreMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
            }
            public virtual void ApplyPostMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
            }
            /// <summary>
            /// Returning false vetoes the meter change.
            /// </summary>
            public virtual bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff, Fighter.StateMeter meter, Fighty.TurnTransition turnTransition)
            {
                return true;
            }
            public virtual bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                return true;
            }
            /// <summary>
            /// Returns the meter change to use in place of diff.
            /// </summary>
            public virtual int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff, Fighter.StateMeter meter, Fighty.TurnTransition turnTranstion)
            {
                return diff;
            }
            public virtual Fighter.Pose OnChangingPose(EffectInstance inst, Fighter.TurnState state, Fighter.Pose pose, Fighty.TurnTransition turnTranstion)
            {
                return pose;
            }
            public virtual void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTranstion)
            {
            }
            public virtual bool OnTryFastMove(EffectInstance inst, Fighter.TurnState state, Fighty.TurnTransition turnTranstion)
            {
                return true;
            }
            public virtual void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
            }
            public virtual void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
            }
            public virtual void OnGrabbing(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
            }
            public virtual void OnGrabbed(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
            }

            public abstract string Description { get; }
            /// <summary>
            /// Effects are treated as not good unless a subclass says otherwise.
            /// </summary>
            public virtual bool IsGood { get { return false; } }
            public abstract EffectTag Tag { get; }
            #endregion
        }
        /// <summary>
        /// Combines several effects into one, forwarding every hook to the child effects in list
        /// order.
        /// </summary>
        public class MultiEffect : Effect
        {
            #region DATA
            public List<Effect> childEffects = new List<Effect>();
            /// <summary>
            /// Starts with no children. Spawn uses it to fill the list with spawned copies.
            /// </summary>
            protected MultiEffect()
            {
            }
            public MultiEffect(Effect a, Effect b)
            {
                childEffects.Add(a);
                childEffects.Add(b);
            }
            public MultiEffect(Effect a, Effect b, Effect c)
            {
                childEffects.Add(a);
                childEffects.Add(b);
                childEffects.Add(c);
            }
            public MultiEffect(Effect a, Effect b, Effect c, Effect d)
            {
                childEffects.Add(a);
                childEffects.Add(b);
                childEffects.Add(c);
                childEffects.Add(d);
            }
            #endregion
            #region INTERFACE
            /// <summary>
            /// Spawns each child for this hit and collects the results in a new MultiEffect. The
            /// original's child list is left unchanged.
            /// </summary>
            public override Effect Spawn(Trigger trigger, Fighter.TurnState targetState)
            {
                MultiEffect me = new MultiEffect();
                me.childEffects.AddRange(childEffects.Select((Effect e) => { return e.Spawn(trigger, targetState); }));
                return me;
            }
            public override void ApplyPreFastMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                foreach (Effect e in childEffects)
                {
                    e.ApplyPreFastMove(inst, state, spawningTriggers, turnTransition);
                }
            }
            public override void ApplyPreMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                foreach (Effect e in childEffects)
                {
                    e.ApplyPreMove(inst, state, spawningTriggers, turnTransition);
                }
            }
            public override void ApplyPostMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                foreach (Effect e in childEffects)
                {
                    e.ApplyPostMove(inst, state, spawningTriggers, turnTransition);
                }
            }
            public override bool AllowChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff, Fighter.StateMeter meter, Fighty.TurnTransition turnTransition)
            {
                // Vetoes if any child vetoes. Exists stops at the first refusal, so later children
                // are not asked. An empty list allows the change.
                return !childEffects.Exists((Effect e) => { return !e.AllowChangingMeter(inst, state, diff, meter, turnTransition); });
            }
            public override bool AllowOtherEffect(EffectInstance inst, Fighter.TurnState state, EffectInstance effect, Fighty.TurnTransition turnTransition)
            {
                return !childEffects.Exists((Effect e) => { return !e.AllowOtherEffect(inst, state, effect, turnTransition); });
            }
            /// <summary>
            /// Chains the children: each child's adjusted diff becomes the next child's input, and
            /// the last result is returned.
            /// </summary>
            public override int OnChangingMeter(EffectInstance inst, Fighter.TurnState state, int diff, Fighter.StateMeter meter, Fighty.TurnTransition turnTranstion)
            {
                int retMeter = diff;
                foreach (Effect e in childEffects)
                {
                    retMeter = e.OnChangingMeter(inst, state, retMeter, meter, turnTranstion);
                }
                return retMeter;
            }
            /// <summary>
            /// Pose changes chain the same way, so later children see earlier children's pose.
            /// </summary>
            public override Fighter.Pose OnChangingPose(EffectInstance inst, Fighter.TurnState state, Fighter.Pose pose, Fighty.TurnTransition turnTranstion)
            {
                Fighter.Pose retPose = pose;
                foreach (Effect e in childEffects)
                {
                    retPose = e.OnChangingPose(inst, state, retPose, turnTranstion);
                }
                return retPose;
            }
            public override void OnOtherEffectTriggered(EffectInstance inst, Fighter.TurnState state, EffectInstance effectInst, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeringEffects, Fighty.TurnTransition turnTranstion)
            {
                foreach (Effect e in childEffects)
                {
                    e.OnOtherEffectTriggered(inst, state, effectInst, triggeringEffects, turnTranstion);
                }
            }
            /// <summary>
            /// Every child is asked, even after one refuses, so each child's side effects still
            /// run. Any refusal makes the result false.
            /// </summary>
            public override bool OnTryFastMove(EffectInstance inst, Fighter.TurnState state, Fighty.TurnTransition turnTranstion)
            {
                bool retVal = true;
                foreach (Effect e in childEffects)
                {
                    if (!e.OnTryFastMove(inst, state, turnTranstion))
                    {
                        retVal = false;
                    }
                }
                return retVal;
            }
            public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
                foreach (Effect e in childEffects)
                {
                    e.OnAttacking(inst, atk, sourceState, targetState, turnTranstion);
                }
            }
            public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
                foreach (Effect e in childEffects)
                {
                    e.OnAttacked(inst, atk, sourceState, targetState, turnTranstion);
                }
            }
            public override void OnGrabbing(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
                foreach (Effect e in childEffects)
                {
                    e.OnGrabbing(inst, atk, sourceState, targetState, turnTranstion);
                }
            }
            public override void OnGrabbed(EffectInstance inst, FightMove.AttackEffect atk, Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTranstion)
            {
                foreach (Effect e in childEffects)
                {
                    e.OnGrabbed(inst, atk, sourceState, targetState, turnTranstion);
                }
            }

            /// <summary>
            /// Joins the child descriptions with newlines, without a trailing newline.
            /// </summary>
            public override string Description
            {
                get
                {
                    string desc = "";
                    int listCounter = 0;
                    foreach (Effect effect in childEffects)
                    {
                        desc += effect.Description;
                        if (listCounter != childEffects.Count - 1)
                        {
                            desc += "\n";
                        }
                        listCounter++;
                    }
                    return desc;
                }
            }
            public override bool IsGood
            {
                get
                {
                    // Only the first child decides, and an empty child list makes First throw.
                    return childEffects.First().IsGood;
                }
            }
            public override EffectTag Tag
            {
                get
                {
                    // The tag also comes from the first child alone, with the same empty-list
                    // rule.
                    return childEffects.First().Tag;
                }
            }
            #endregion
        }
        /// <summary>
        /// Binds one effect to the trigger that applied it and the fighter it targets. Effect hooks
        /// receive this object to reach the source trigger and its fighter.
        /// </summary>
        public class EffectInstance
        {
            #region DATA
            public Effect effect;
            public Trigger sourceTrigger;
            public Fighter targetFighter;
            public bool isSuppressed = false;
            #endregion
            #region INTERFACE
            public EffectInstance(Effect eff, Trigger trig, Fighter target)
            {
                effect = eff;
                sourceTrigger = trig;
                targetFighter = target;
            }
            #endregion
        }
        /// <summary>
        /// Stops the fighter from fast-moving and staggers it both before and after the move. Each
        /// time it narrates only if the fighter is not already staggering.
        /// </summary>
        public class Shock : Effect
        {
            public override bool OnTryFastMove(EffectInstance inst, Fighter.TurnState state, Fighty.TurnTransition turnTransition)
            {
                return false; //stop that!
            }

            public override void ApplyPreMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                if (state.pose != Fighter.Pose.Staggering)
                {
                    // The narration text is handed over as a delegate rather than a built string.
                    FightMagic.NarrateEffect(turnTransition, inst, delegate()
                    {
                        return state.fighter.name + " is staggered by " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").";
                    });
                    Fighter.ChangePose(state, Fighter.Pose.Staggering, turnTransition);
                }
            }
            public override void ApplyPostMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                if (state.pose != Fighter.Pose.Staggering)
                {
                    FightMagic.NarrateEffect(turnTransition, inst, delegate()
                    {
                        return state.fighter.name + " is staggered by " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").";
                    });
                    Fighter.ChangePose(state, Fighter.Pose.Staggering, turnTransition);
                }
            }

            public override string Description { get { return "Staggers effected fighter."; } }
            public override EffectTag Tag { get { return EffectTag.MoveDown; } }
        }
        /// <summary>
        /// Pushes a fighter away from the point where the trigger was when the effect was spawned,
        /// and staggers it.
        /// </summary>
        public class Knockback : Effect
        {
            public IntVector2 velocity = IntVector2.Zero;
            public IntVector2 position = IntVector2.Zero;
            public override Effect Spawn(Trigger trigger, Fighter.TurnState targetState)
            {
                // Captures the trigger's velocity and position at hit time on a new copy, so later
                // moves of the trigger do not change this push.
                return new Knockback()
                {
                    velocity = trigger.velocity,
                    position = trigger.position
                };
            }
            public override void ApplyPreMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                // The fighter that caused the trigger is not pushed by its own knockback.
                if (state.fighter == inst.sourceTrigger.sourceFighter)
                {
                    return;
                }
                FightMagic.NarrateEffect(turnTransition, inst, delegate()
                {
                    return state.fighter.name + " is staggered and pushed by " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").";
                });
                // The push direction is the fighter's offset from the captured trigger position,
                // limited by the fighter's own BoundVelocity. For example, an offset of (2, 0)
                // asks for a push of (2, 0). A fighter exactly on that point is pushed along the
                // trigger's velocity instead.
                IntVector2 deltaPos = state.position - this.position;
                if (deltaPos != IntVector2.Zero)
                {
                    state.velocity = state.fighter.stats.BoundVelocity(deltaPos);
                }
                else
                {
                    state.velocity = state.fighter.stats.BoundVelocity(this.velocity);
                }
                Fighter.ChangePose(state, Fighter.Pose.Staggering, turnTransition);
            }
            public override string Description { get { return "Staggers and pushes effected fighter away."; } }
            public override EffectTag Tag { get { return EffectTag.MoveUp; } }
        }
        /// <summary>
        /// Pushes a fighter sideways around the point where the trigger was when the effect was
        /// spawned.
        /// </summary>
        public class Whirl : Effect
        {
            public IntVector2 position = IntVector2.Zero;
            public override Effect Spawn(Trigger trigger, Fighter.TurnState targetState)
            {
                return new Whirl()
                {
                    position = trigger.position
                };
            }
            public override void ApplyPreMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                FightMagic.NarrateEffect(turnTransition, inst, delegate()
                {
                    return state.fighter.name + " is staggered and pushed by " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").";
                });
                IntVector2 deltaPos = state.position - position;
                if (deltaPos != IntVector2.Zero)
                {
                    // The offset is reduced to one of six hex directions. The velocity is the
                    // difference between the unit step of the next direction (index + 1) and the
                    // unit step of the current one, which moves the fighter across to the
                    // neighbouring direction.
                    int sixthIndex = Hexy.GetSixthFromIntVector2(deltaPos);
                    IntVector2 currentHexPos = Hexy.GetIncrementFromSixth(sixthIndex);
                    IntVector2 nextHexPos = Hexy.GetIncrementFromSixth(sixthIndex + 1);
                    IntVector2 newState = nextHexPos - currentHexPos;
                    // A fighter exactly on the centre gets no new velocity and is not staggered
                    // before the move.
                    state.velocity = newState;
                    Fighter.ChangePose(state, Fighter.Pose.Staggering, turnTransition);
                }
            }
            public override void ApplyPostMove(EffectInstance inst, Fighter.TurnState state, List<Trigger> spawningTriggers, Fighty.TurnTransition turnTransition)
            {
                // After the move, any fighter not already staggering is staggered, including one
                // on the centre, without narration.
                if (state.pose != Fighter.Pose.Staggering)
                {
                    Fighter.ChangePose(state, Fighter.Pose.Staggering, turnTransition);
                }
            }
            public override string Description { get { return "Staggers and pushes fighter clockwise around center."; } }
            public override EffectTag Tag { get { return EffectTag.MoveDown; } }
        }
        public partial class Snare : Effect
        {
            /// <summary>
            /// A snared fighter is refused every fast move.
            /// </summary>
            public override bool OnTryFastMove(EffectInstance inst, Fighter.TurnState state, Fighty.TurnTransition turnTranstion)
            {
                return false;
            }
        }
    }
}
