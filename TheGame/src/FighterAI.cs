/*
 * Chooses the moves of computer-controlled fighters on a hex field. AssignAIMoves goes through
 * each living fighter not on team 0 and asks its Brain for a FightMove. It then filters that
 * choice by grab pose, stamina and the move's UI hooks and stores it in moveOrder. Fighters are
 * handled in list order, so any check that reads a teammate's moveOrder sees orders already set
 * earlier in the same pass. Each brain picks a target with GetClosestOpponent and writes it to
 * state.target, where CanTargetTryToPunchMe and the approach helpers read it. The brains then
 * combine shared helpers: DoApproachAndX to close in and act when adjacent, the A* FindPath family
 * for routing, and the step, dash and magic-prediction checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using TheGame;

namespace TheGame
{
    public static class FighterAI
    {
        public static int debugDrawStepControl = 0;
        /// <summary>
        /// When true, AssignAIMoves skips every brain, so each AI fighter is handled as if it had
        /// chosen no move.
        /// </summary>
        public static bool braindeadEnemies = false;

        /// <summary>
        /// Base for the per-enemy strategies. AssignAIMoves calls ChooseMove once per pass for each
        /// AI fighter. A null result means no move, and AssignAIMoves turns that into a cleared
        /// moveOrder when resting is allowed.
        /// </summary>
        public abstract class Brain
        {
            virtual public FightMove ChooseMove(Fighter f)
            {
                return null;
            }

            /// <summary>
            /// Hook for loading the art of any special moves a brain owns; the default owns none.
            /// </summary>
            virtual public void AcquireAssets()
            {

            }

        }

        /// <summary>
        /// Shape of the callback DoApproachAndX runs once the fighter stands next to its target; it
        /// may return null to do nothing that turn.
        /// </summary>
        public delegate FightMove ChooseMoveDelegate(Fighter f);

        /// <summary>
        /// Flame strategy. It keeps an ongoing flame alive, dashes off when an opponent can hit it,
        /// and fires at close range when no ally stands in the two hexes ahead. Otherwise it walks
        /// a FindPath route toward the target.
        /// </summary>
        public class FlameBrain : Brain
        {
            public SpecialMove flameMove;

            public FlameBrain()
            {
                // First throws if no special in allSpecials is named Flame, so that special has to
                // be registered before this brain is built.
                flameMove = FightMagic.allSpecials.First(sp => sp.Name == "Flame");
                flameMove.masterTrigger.isOwnTeamImmune = true;
            }

            public override void AcquireAssets()
            {
                FightMagic.AcquireAssetsForSpecial(flameMove);
            }

            public override FightMove ChooseMove(Fighter f)
            {
                // The result is stored on state.target because CanTargetTryToPunchMe and the later
                // helpers read the target from there.
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                // While the flame is already the current move, the brain only decides whether to
                // keep it going; returning null ends it.
                if (f.state.move == flameMove)
                {
                    // keep the flame going unless it would hit an ally
                    bool wouldHitSelf = false;
                    // The ally scan runs only at moveTurnIndex 1; at any other index the flame is
                    // continued without looking.
                    if (f.state.moveTurnIndex == 1)
                    {
                        IntVector2 flamePos = f.state.position + f.state.facing;
                        Predicate<Fighter> fighterIsInFlamePos = 
                            (Fighter otherF) =>
                            {
                                return otherF.team == f.team &&
                                    otherF.state.position == flamePos &&
                                    otherF.state.pose != Fighter.Pose.KOed;
                            };
                        // Scans the two hexes straight ahead along facing, not toward the target;
                        // a living teammate in either one stops the flame.
                        for (int i = 0; i < 2; ++i)
                        {
                            if (Fighty.theField.fighters.Exists(fighterIsInFlamePos))
                            {
                                wouldHitSelf = true;
                                break;
                            }
                            flamePos += f.state.facing;
                        }
                    }
                    if (wouldHitSelf)
                        return null;
                    return flameMove;
                }

                // Distance in hex steps. It serves both the adjacency test in the block fallback
                // and the three-step firing range.
                int curDistance = Hexy.GetDistanceInIncrements(f.state.position, target.state.position);

                // if multiple enemies, try moving to a spot that's not surrounded
                int howManyCanPunchMe = HowManyCanPunchMe(f);
                // Any opponent that passes HowManyCanPunchMe triggers a dash. If stamina can't pay
                // for the dash, the brain blocks only when it is adjacent to a target able to
                // swing; otherwise it falls through to the firing check.
                if (howManyCanPunchMe > 0)
                {
                    DashMove dm = new DashMove(f, FighterAI.ChooseDashDirectionSixth(f));
                    // The sum is the stamina left after the move. It must not go below zero, the
                    // same rule AssignAIMoves applies before accepting any move.
                    if (dm.GetStaminaChange() + f.state.stamina >= 0)
                        return dm;
                    else if (curDistance == 1 && FighterAI.CanTargetTryToPunchMe(f))
                        return BlockMove.inst;
                }

                // if there's a clear shot at the target, fire
                if (curDistance <= 3 && flameMove.GetStaminaChange() + f.state.stamina >= 0)
                {
                    // would it hit an ally instead?
                    bool wouldHitAlly = false;
                    // Same two-hex ally scan as for the running flame, starting at the hex in
                    // front. Facing, not the direction of the target, decides which hexes are
                    // checked.
                    IntVector2 flamePos = f.state.position + f.state.facing;
                    Predicate<Fighter> fighterIsInFlamePos =
                            (Fighter otherF) =>
                            {
                                return otherF.team == f.team &&
                                    otherF.state.position == flamePos &&
                                    otherF.state.pose != Fighter.Pose.KOed;
                            };
                    for (int i = 0; i < 2; ++i)
                    {
                        if (Fighty.theField.fighters.Exists(fighterIsInFlamePos))
                        {
                            wouldHitAlly = true;
                            break;
                        }
                        flamePos += f.state.facing;
                    }
                    if (!wouldHitAlly)
                        return flameMove;
                }

                // With stamina of one or less the brain rests rather than walk.
                if (f.state.stamina <= 1)
                    return null;
                // Gets the sixth of the first step on a route to the target's hex, or -1 when no
                // route is found or the fighter already stands there.
                int pathStepSixth = FighterAI.FindPath(f.state.position, target.state.position, false);
                if (pathStepSixth >= 0)
                {
                    StepMove sm = new StepMove(f, pathStepSixth);
                    if (sm.GetStaminaChange() + f.state.stamina >= 0)
                        return sm;
                }


                return null;
            }
        }

        /// <summary>
        /// Close-range strategy: punches or blocks when adjacent, and otherwise fires an instant
        /// six-way blast every turn.
        /// </summary>
        public class JangLaBrain : Brain
        {
            SpecialMove chokingBlastMove;

            public JangLaBrain()
            {
                // Only the master trigger of the looked-up special is kept. The next statement
                // rewraps it as an instant SixShot special, so the firing pattern and the charging
                // and recovery turns come from this brain.
                chokingBlastMove = FightMagic.allSpecials.First(sp => sp.Name == "Radial Choking Vortex");
                chokingBlastMove = SpecialMove.NewInstant(FightMagic.ShootCode.SixShot,
                    chokingBlastMove.masterTrigger, 0);
                chokingBlastMove.recoveryTurns = 0;
                chokingBlastMove.chargingTurns = 0; // always attack in the next available chargeable turn
            }

            public override void AcquireAssets()
            {
                FightMagic.AcquireAssetsForSpecial(chokingBlastMove);
            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                // When adjacent, the brain blocks if the target can swing now and jabs otherwise.
                bool isAdjacent = Hexy.IsAdjacent(f.state.position, f.state.target.state.position);
                if (isAdjacent)
                {
                    bool iAmPunchee = FighterAI.CanTargetTryToPunchMe(f);
                    if (iAmPunchee)
                        return BlockMove.inst;
                    return QuickPunchMove.inst;
                }
                else
                {
                    return chokingBlastMove;
                }
            }
        }

        /// <summary>
        /// Grappler that also defends and snares. It finishes throws, parries a lone attacker and
        /// dashes out when several can hit. It grabs when adjacent and no teammate is already
        /// grabbing the same target, snares when no snare is on the field, and otherwise
        /// approaches.
        /// </summary>
        public class GlugBrain2 : Brain
        {
            SpecialMove snareMove;

            public GlugBrain2()
            {
                snareMove = FightMagic.allSpecials.First(s => s.Name == "Snare");
            }

            public override FightMove ChooseMove(Fighter f)
            {
                // A held opponent is thrown as soon as ThrowMove allows it. Until then the brain
                // waits, and in this pose AssignAIMoves accepts only Rest, Step or Throw anyway.
                if (f.state.pose == Fighter.Pose.Holding)
                {
                    // finish the throw!
                    if (ThrowMove.TheUIHooks.GetDisabledReason(f) == null)
                        return ThrowMove.inst;
                    else
                        return null;
                }

                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                // Nothing is attempted at zero stamina.
                if (f.state.stamina == 0)
                    return null;

                // if multiple enemies, try moving to a spot that's not surrounded
                int howManyCanPunchMe = HowManyCanPunchMe(f);
                // A single attacker who is also the target gets parried. With several attackers a
                // dash away is tried, and block is the fallback when stamina can't cover the dash.
                if (howManyCanPunchMe == 1 && FighterAI.CanTargetTryToPunchMe(f))
                {
                    return ParryMove.inst;
                }
                else if (howManyCanPunchMe > 1) {
                    DashMove dm = new DashMove(f, FighterAI.ChooseDashDirectionSixth(f));
                    if (dm.GetStaminaChange() + f.state.stamina >= 0)
                        return dm;
                    return BlockMove.inst;
                }

                // try to grab
                bool isAdjacent = Hexy.IsAdjacent(f.state.position, f.state.target.state.position);
                // A grab needs GrabMove allowed, the target adjacent and not already Held, and no
                // teammate whose order is a grab on the same target. Teammates earlier in the
                // fighter list already hold this pass's order, so two grapplers don't both pick a
                // grab on one opponent.
                if (GrabMove.TheUIHooks.GetDisabledReason(f) == null && isAdjacent &&
                    f.state.target.state.pose != Fighter.Pose.Held &&
                    !Fighty.theField.fighters.Exists((Fighter otherF) => {
                        return otherF.team == f.team && otherF.moveOrder != null &&
                        otherF.moveOrder is GrabMove && otherF.state.target == f.state.target; }))
                    return GrabMove.inst;

                // try to snare
                if (!FightMagic.triggers.Exists(tr => tr.Name == "Snare") &&
                    snareMove.GetStaminaChange() + f.state.stamina >= 0 &&
                    !Fighty.theField.fighters.Exists((Fighter otherF) => {
                        return otherF.moveOrder == snareMove && otherF.state.target == f.state.target; }))
                {
                    return snareMove;
                }

                // otherwise, approach
                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    return BlockMove.inst;
                });
                if (mode != null)
                    return mode;
                else
                    return null;
            }

        }

        /// <summary>
        /// Simpler grappler: finishes throws, grabs under the same conditions as GlugBrain2, and
        /// otherwise approaches. Being adjacent without a grab gives no move.
        /// </summary>
        public class GlugBrain1 : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                if (f.state.pose == Fighter.Pose.Holding)
                {
                    // finish the throw!
                    if (ThrowMove.TheUIHooks.GetDisabledReason(f) == null)
                        return ThrowMove.inst;
                    else
                        return null;
                }

                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                if (f.state.stamina == 0)
                    return null;

                // try to grab
                bool isAdjacent = Hexy.IsAdjacent(f.state.position, f.state.target.state.position);
                if (GrabMove.TheUIHooks.GetDisabledReason(f) == null && isAdjacent &&
                    f.state.target.state.pose != Fighter.Pose.Held &&
                    !Fighty.theField.fighters.Exists((Fighter otherF) => {
                        return otherF.team == f.team && otherF.moveOrder != null &&
                        otherF.moveOrder is GrabMove && otherF.state.target == f.state.target; }))
                    return GrabMove.inst;

                // otherwise, approach
                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    return null;
                });
                if (mode != null)
                    return mode;
                else
                    return null;
            }
        }
        /// <summary>
        /// Ranged strategy. It walks to a hex lined up with the target along one of the six hex
        /// directions. It fires one of its specials when the first fighter along the line toward
        /// the target is an opponent.
        /// </summary>
        public class AlignAndShootBrain : Brain
        {
            public SpecialMove[] specials;
            public AlignAndShootBrain(SpecialMove[] s)
            {
                specials = s;
            }

            public override void AcquireAssets()
            {
                foreach (SpecialMove sp in specials)
                    FightMagic.AcquireAssetsForSpecial(sp);
            }

            public override FightMove ChooseMove(Fighter f)
            {
                // While a multi-turn move is in progress, the brain only restates its current
                // facing as the facing order and adds no new move.
                if (f.IsContinuingMove)
                {
                    f.facingOrder = Hexy.GetSixthFromIntVector2(f.state.facing);
                    return null;
                }

                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    // Low stamina stops the brain unless the target is adjacent; in that case the
                    // usual logic still runs.
                    if (f.state.stamina <= 1 && !Hexy.IsAdjacent(target.state.position, f.state.position))
                        return null;

                    IntVector2 pos;
                    // This also returns -1 when the fighter already stands on its shooting spot,
                    // because FindPath yields -1 when the start is a destination. So the else
                    // branch is where shots actually get fired.
                    int pathStepSixth = FighterAI.FindPathToGetAligned(f, target.state.position, out pos, false);
                    if (pathStepSixth >= 0)
                    {
                        IntVector2 incr = Hexy.GetIncrementFromSixth(pathStepSixth);
                        // velChange is relative to the current velocity, so the resulting step is
                        // exactly incr. IsAnAllyMovingThere predicts positions the same way, as
                        // position + velocity + velChange.
                        return new StepMove() { velChange = incr - f.state.velocity };
                    }
                    else
                    {
                        // eh, just zap it
                        bool valid = false;
                        // Walks hex by hex along the snapped direction toward the target until the
                        // environment stops it. The first fighter met decides: an opponent makes
                        // the shot valid, while a teammate, or reaching the environment first,
                        // leaves it invalid.
                        IntVector2 dir = Hexy.SnapIncrement(target.state.position - f.state.position);
                        IntVector2 flamePos = f.state.position + dir;
                        while (!Fighty.theField.DetectEnvironment(flamePos))
                        {
                            Fighter otherGuy = Fighty.theField.GetFighterAt(flamePos);
                            if (otherGuy != null)
                            {
                                valid = (otherGuy.team != f.team);
                                break;
                            }
                            flamePos += dir;
                        }
                        if (valid)
                            return specials[Fighty.rand.Next(specials.Length)];

                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps away by dashing from attackers. While any startUnspawned fighter is KOed, it
        /// summons into a free hex near the target; otherwise it tries to evade.
        /// </summary>
        public class SummonerBrain : Brain
        {
            public SummonerBrain()
            {

            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                int howManyCanPunchMe = HowManyCanPunchMe(f);
                if (howManyCanPunchMe >= 1)
                {
                    DashMove dm = new DashMove(f, FighterAI.ChooseDashDirectionSixth(f));
                    if (dm.GetStaminaChange() + f.state.stamina >= 0)
                        return dm;
                }

                if (f.state.stamina <= 1)
                    return null;

                bool anyUnspawned = Fighty.theField.fighters.Exists((Fighter otherF) =>
                {
                    // A KOed startUnspawned fighter marks an open summon slot. The check spans
                    // every fighter on the field, whatever its team.
                    return otherF.profile.startUnspawned && otherF.state.pose == Fighter.Pose.KOed;
                });

                if (anyUnspawned)
                {
                    // make a clone!
                    IntVector2 cp = target.state.position;
                    List<IntVector2> cloneCandidates = new List<IntVector2>();
                    // Builds eighteen candidates around the target's hex. For each of the six
                    // directions there are three: one step out, two steps out, and the hex reached
                    // by adding the increments for sixth i and sixth (i + 2) mod 6. For i = 0
                    // these are cp+d0, cp+2·d0 and cp+d0+d2.
                    for (int i = 0; i < 6; ++i)
                    {
                        IntVector2 dir = Hexy.GetIncrementFromSixth(i);
                        cloneCandidates.Add(cp + dir);
                        cloneCandidates.Add(cp + 2 * dir);
                        cloneCandidates.Add(cp + dir + Hexy.GetIncrementFromSixth((i + 2) % 6));
                    }
                    // Candidates on environment, or on any fighter's hex including KOed ones, are
                    // dropped.
                    IEnumerable<IntVector2> goodCands = cloneCandidates.Where((IntVector2 pos) =>
                    {
                        if (Fighty.theField.DetectEnvironment(pos))
                            return false;
                        if (Fighty.theField.fighters.Exists((Fighter someF) => { return someF.state.position == pos; }))
                            return false;
                        return true;
                    });

                    if (goodCands.Count() > 0)
                    {
                        int fighterIndex = Fighty.theField.fighters.IndexOf(f);
                        // Seeding with the turn count and this fighter's list index keeps the pick
                        // fixed across repeated calls in the same turn, while varying it between
                        // turns and between summoners.
                        Random random = new Random(Fighty.numTurns + fighterIndex + 3609);
                        IntVector2 pos = goodCands.ElementAt(random.Next(0, goodCands.Count() - 1));
                        SummonMove mode = new SummonMove();
                        mode.summonPos = pos;
                        return mode;
                    }
                }

                {
                    // With no slot to fill or no free hex, the summoner falls back to moving away
                    // from enemies.
                    FightMove evadeMove = FindEvasionMove(f);
                    if (evadeMove != null)
                        return evadeMove;
                }

                return null;
            }

        }

        /// <summary>
        /// While off the board this strategy sends chariots across the field. Once on the field it
        /// leaps with a cyclone landing, strong-punches adjacent targets that can't swing, and
        /// otherwise blocks, evades or approaches.
        /// </summary>
        public class SintravosBrain : Brain
        {
            FightMagic.Chariot masterChariotTrigger;
            FightMagic.Ball cycloneTrigger;

            public SintravosBrain()
            {
                FightMagic.Effect chariotEffect = new FightMagic.MultiEffect(
                    new FightMagic.Burn(1), new FightMagic.Shock());
                // The chariot prototype carries Burn(1) and Shock together and starts with 3
                // health. Health is read back later to decide whether another chariot may be sent.
                masterChariotTrigger = FightMagic.Chariot.CreatePrototype("Chariot", chariotEffect);
                masterChariotTrigger.health = 3;
                masterChariotTrigger.isOwnTeamImmune = true;

                // A static Whirl ball that passes through what it meets. It is handed to every
                // LeapMove this brain makes as the landing trigger.
                cycloneTrigger = FightMagic.Ball.CreatePrototype("Cyclone",
                    new FightMagic.Whirl(),
                    FightMagic.BallMotionCode.Static,
                    FightMagic.BallBounceCode.Through, 1, 3, FightMagic.MagicAnimSet.Whirlpool);
                cycloneTrigger.isOwnTeamImmune = true;
            }

            public override void AcquireAssets()
            {
                FightMagic.LoadChariot();
                FightMagic.LoadWhirlpool();
            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                bool chariotDestroyed = false;
                // Off the board the brain only sends chariots. It waits while one is active, and
                // once none is, it launches another unless the last one was worn down to zero
                // health.
                if (f.state.isOffBoard)
                {
                    // look for a special move instant for chariot
                    bool chariotExists = FightMagic.triggers.Exists(tr => tr.Name == "Chariot");
                    if (!chariotExists)
                    {
                        // do we need to restore the chariot's health?
                        FightMagic.Trigger trigger = masterChariotTrigger;
                        // The first transition in turnHistory order that carried a Chariot
                        // supplies the trigger, so its remaining health carries over. With none
                        // recorded, the prototype's health of 3 applies.
                        foreach (Fighty.TurnTransition transition in Fighty.turnHistory)
                        {
                            FightMagic.Trigger lastChariot = transition.magics.FirstOrDefault(
                                (FightMagic.Trigger tr) => { return tr.Name == "Chariot"; });
                            if (lastChariot != null)
                            {
                                trigger = lastChariot;
                                break;
                            }
                        }

                        if ((trigger as FightMagic.Chariot).health > 0)
                        {
                            SpecialMove sp = SpecialMove.NewInstant(FightMagic.ShootCode.ManualPosition, trigger, 0);
                            // If the instant special can't be used now, the brain waits rather
                            // than trying any other move.
                            if (sp.GetUIHooks().GetDisabledReason(f) != null)
                                return null;

                            // Seeded from the turn count, so repeated calls in one turn choose the
                            // same column.
                            Random random = new Random(Fighty.numTurns + 235);
                            int fieldWidth = Fighty.theField.hexMap.GetLength(0);

                            // The column is drawn from the middle two-thirds of the map width,
                            // with the upper bound excluded. For a width of 30 the range is 15−10
                            // = 5 up to 15+10−1 = 24.
                            sp.manualPosition.X = random.Next(fieldWidth / 2 - fieldWidth / 3,
                                fieldWidth / 2 + fieldWidth / 3);
                            // Row -5 is an index below zero, outside the hexMap array; the next
                            // line converts the pair to a world hex centre.
                            sp.manualPosition.Y = -5;
                            sp.manualPosition = Hexy.HexMapCoordsToHexCenter(sp.manualPosition);
                            IntVector2 bcenter = Hexy.GetHexMapWorldBounds().Center;
                            // The chariot heads toward the target along a snapped direction. If
                            // its spawn hex equals the target's hex, it heads toward the centre of
                            // the map bounds instead, which avoids snapping a zero offset.
                            sp.manualDirection = (target.state.position != sp.manualPosition) ?
                                Hexy.SnapIncrement(target.state.position - sp.manualPosition) :
                                Hexy.SnapIncrement(bcenter - sp.manualPosition);

                            return sp;
                        }
                        else
                            chariotDestroyed = true;
                    }
                    else
                        return null;
                }
                // NOT else -- a destroyed chariot falls through to the normal moves
                if (f.state.isOffBoard && !chariotDestroyed)
                {
                    return null;
                }

                // In the air with no move running, the brain lands on its own hex with the
                // cyclone; if a move is already running, it adds nothing.
                if (f.state.isInAir)
                {
                    if (f.state.move == null)
                        return new LeapMove(f, f.state.position, cycloneTrigger);
                    return null;
                }

                int howClose = Hexy.GetDistanceInIncrements(f.state.position, target.state.position);
                bool iAmPunchee = FighterAI.CanTargetTryToPunchMe(f);
                // When adjacent to a target that can't swing right now, a strong punch is
                // preferred over leaping.
                if (howClose == 1 && !iAmPunchee && StrongPunchMove.TheUIHooks.GetDisabledReason(f) == null)
                    return StrongPunchMove.inst;
                else
                {
                    // Leaping at the target comes next whenever LeapMove is allowed. The block,
                    // evasion and approach below run only when leaping is disabled.
                    if (LeapMove.TheUIHooks.GetDisabledReason(f) == null)
                        return new LeapMove(f, target.state.position, cycloneTrigger);
                    // special response if target could punch us and we're adjacent

                    if (howClose <= 1 && iAmPunchee)
                    {
                        // At 3 hp or less, an evasion is taken only if it is a dash; a plain step
                        // is passed over and the brain blocks.
                        if (f.state.hp <= 3)
                        {
                            FightMove evade = FindEvasionMove(f);
                            if (evade != null)
                            {
                                if (evade is DashMove)
                                    return evade;
                            }
                        }
                        return BlockMove.inst;
                    }

                    FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                    {
                        return StrongPunchMove.inst;
                    });
                    if (mode != null)
                        return mode;
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Approaches the closest opponent and jabs once adjacent.
        /// </summary>
        public class QuickStrikeBrain : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    return QuickPunchMove.inst;
                });
                if (mode != null)
                    return mode;
                else
                    return null;
            }
        }

        /// <summary>
        /// Closes long gaps with a dash and then approaches. When adjacent, it dashes away from a
        /// target able to swing unless a teammate is near that target, and jabs otherwise.
        /// </summary>
        public class EvadeOrQuickStrikeBrain : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    // At three or more stamina and three or more steps away, a clear dash straight
                    // at the target is taken. IsDashClear checks both hexes, fighters, teammates'
                    // planned moves and harmful magic.
                    if (f.state.stamina >= 3)
                    {
                        int iDist = Hexy.GetDistanceInIncrements(f.state.position, target.state.position);
                        if (iDist >= 3)
                        {
                            // dash toward!
                            int iSixth = Hexy.GetSixthFromIntVector2(target.state.position - f.state.position);
                            if (FighterAI.IsDashClear(f, iSixth))
                            {
                                return new DashMove(f, iSixth);
                            }
                        }
                    }
                    // fallthrough
                    FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                    {
                        // try to evade if punched and we're not surrounded!
                        if (FighterAI.CanTargetTryToPunchMe(f))
                        {
                            bool hasTeammate;
                            // IsTargetSurrounded reports a living teammate within two steps of the
                            // target, and it returns false when there are no teammates. So the
                            // dash is tried unless such a teammate is close.
                            if (!FighterAI.IsTargetSurrounded(f, out hasTeammate) || !hasTeammate)
                            {
                                DashMove dm = new DashMove(f, FighterAI.ChooseDashDirectionSixth(f));
                                if (dm.GetStaminaChange() + f.state.stamina >= 0)
                                    return dm;
                            }
                        }


                        // The jab is only thrown when FightField.HasCollision holds for the
                        // target's state; otherwise the adjacent action is nothing.
                        if (!FightField.HasCollision(target.state))
                            return null;
                        return QuickPunchMove.inst;
                    });

                    return mode;
                }
                return null;
            }
        }

        /// <summary>
        /// Sweeper. It sweeps when two or more opponents stand in the three hexes in front, dashes
        /// out when several can hit, and parries a lone attacker. It sweeps even a single opponent
        /// in front and otherwise approaches.
        /// </summary>
        public class BowJooinBrain : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                // isAdjacent also requires the target to be on the ground and SweepMove to be
                // allowed, so iInPath stays 0 unless a sweep is possible.
                bool isAdjacent = Hexy.IsAdjacent(target.state.position, f.state.position) &&
                    !target.state.isInAir &&
                    SweepMove.TheUIHooks.GetDisabledReason(f) == null;

                int iInPath = 0;
                if (isAdjacent)
                {
                    // The hexes checked are the facing sixth and its two neighbours. Facing 0
                    // gives sixths 5, 0 and 1; the +6 keeps the modulo non-negative.
                    int facingSixth = Hexy.GetSixthFromIntVector2(f.state.facing);
                    int sixth0 = (facingSixth - 1 + 6) % 6;
                    int sixth1 = (facingSixth + 1) % 6;

                    foreach (int iSixth in new int[] { sixth0, facingSixth, sixth1 })
                    {
                        // count opponents on the left, front and right
                        IntVector2 optPath = f.state.position + Hexy.GetIncrementFromSixth(iSixth);
                        Fighter optGuy = Fighty.theField.GetFighterAt(optPath);
                        if (optGuy != null && optGuy.team != f.team)
                            ++iInPath;
                    }

                    // Two or more opponents in the arc get a sweep before any defensive choice.
                    if (iInPath > 1)
                        return SweepMove.inst;
                }

                // With several attackers the brain dashes if DashMove is allowed and affordable,
                // and otherwise continues. A single attacker who is the target and can swing gets
                // parried when there is at least one stamina.
                int howManyCanPunchMe = HowManyCanPunchMe(f);
                if (howManyCanPunchMe > 1)
                {
                    if (DashMove.TheUIHooks.GetDisabledReason(f) == null)
                    {
                        DashMove dm = new DashMove(f, FighterAI.ChooseDashDirectionSixth(f));
                        if (dm.GetStaminaChange() + f.state.stamina >= 0)
                            return dm;
                    }
                }
                else if (howManyCanPunchMe == 1 && FighterAI.CanTargetTryToPunchMe(f) && f.state.stamina >= 1) {
                    return ParryMove.inst;
                }


                if (f.state.stamina <= 1)
                    return null;

                // A single opponent in the arc still gets a sweep, once the stamina guard has
                // passed.
                if (iInPath > 0 && (SweepMove.TheUIHooks.GetDisabledReason(f) == null))
                    return SweepMove.inst;

                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter me) =>
                {
                    return null;
                });
                if (mode != null)
                    return mode;
                else
                    return null;
            }
        }

        /// <summary>
        /// Ranged strategy that evades when an opponent is adjacent or shares its hex, and
        /// otherwise fires a random special.
        /// </summary>
        public class EvadeAndShootBrain : Brain
        {
            public SpecialMove[] specials;
            public EvadeAndShootBrain(SpecialMove[] s)
            {
                specials = s;
            }

            public override void AcquireAssets()
            {
                foreach (SpecialMove sp in specials)
                    FightMagic.AcquireAssetsForSpecial(sp);
            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                int iCurSteps = Hexy.GetDistanceInIncrements(f.state.position, target.state.position);
                // Distance 0 or 1 triggers evasion; when no evasion is found, the brain shoots
                // anyway.
                if (iCurSteps <= 1)
                {
                    FightMove evade = FindEvasionMove(f);
                    if (evade != null)
                        return evade;
                }

                return specials[Fighty.rand.Next(specials.Length)];
            }
        }

        /// <summary>
        /// Leaps at the target whenever it is in Ready pose, with a static Shock ball as the
        /// landing effect.
        /// </summary>
        public class LeapingSlamBrain : Brain
        {
            FightMagic.Ball landingTrigger;

            public LeapingSlamBrain()
            {
                // A static Shock ball that passes through what it meets. The two flags set below
                // turn off its application before the pre-move and after the move.
                landingTrigger = FightMagic.Ball.CreatePrototype("Leaping Slam", new FightMagic.Shock(),
                    FightMagic.BallMotionCode.Static, FightMagic.BallBounceCode.Through, 1, 1,
                    FightMagic.MagicAnimSet.Shockwave);
                landingTrigger.isOwnTeamImmune = true;
                landingTrigger.applyBeforePreMove = false;
                landingTrigger.applyAfterMove = false;
            }

            public override void AcquireAssets()
            {
                FightMagic.LoadShockwave();
            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                if (f.state.pose == Fighter.Pose.Ready)
                    return new LeapMove(f, target.state.position, landingTrigger);
                return null;
            }
        }

        /// <summary>
        /// Approaches, and once adjacent jabs if IsSafeToPunchTarget accepts the target's pose.
        /// Otherwise it picks jab or block on a coin flip from Fighty.rand.
        /// </summary>
        public class ApproachAndBlockOrPunchGuy : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    if (FighterAI.IsSafeToPunchTarget(fArg.state.target.state.pose))
                        return QuickPunchMove.inst;
                    else
                    {
                        if (Fighty.rand.Next(2) != 0)
                            return QuickPunchMove.inst;
                        else
                            return BlockMove.inst;
                    }
                });

                return mode;
            }
        }

        /// <summary>
        /// Same as ApproachAndBlockOrPunchGuy, but the coin flip picks between jab and parry.
        /// </summary>
        public class ApproachAndParryOrPunchGuy : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    if (FighterAI.IsSafeToPunchTarget(fArg.state.target.state.pose))
                        return QuickPunchMove.inst;
                    else
                    {
                        if (Fighty.rand.Next(2) != 0)
                            return QuickPunchMove.inst;
                        else
                            return ParryMove.inst;
                    }
                });

                return mode;
            }
        }

        /// <summary>
        /// Approaches, and once adjacent jabs only into a pose IsSafeToPunchTarget accepts;
        /// otherwise it parries.
        /// </summary>
        public class ApproachAndParryThenPunchGuy : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    if (FighterAI.IsSafeToPunchTarget(fArg.state.target.state.pose))
                        return QuickPunchMove.inst;
                    else
                        return ParryMove.inst;
                });

                return mode;
            }
        }

        /// <summary>
        /// Fires a random special every turn an opponent exists, and never moves.
        /// </summary>
        public class SpamAttackSpells : Brain
        {
            public SpecialMove[] specials;
            public SpamAttackSpells(SpecialMove[] s)
            {
                specials = s;
            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    return specials[Fighty.rand.Next(specials.Length)];
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps three to six steps from the nearest enemy. Once there, it drops a special toward
        /// the target when WantsToDropMineFromPosition approves the hex.
        /// </summary>
        public class AvoidAndDropTrapsGuy : Brain
        {
            public SpecialMove[] specials;
            public AvoidAndDropTrapsGuy(SpecialMove[] s)
            {
                specials = s;
            }
            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    if (f.state.stamina <= 1 && !Hexy.IsAdjacent(target.state.position, f.state.position))
                        return null;

                    IntVector2 pos;
                    // -1 means either the fighter already sits in the 3-to-6 band, since FindPath
                    // returns -1 when the start is a destination, or no route was found. In both
                    // cases the drop is considered.
                    int pathStepSixth = FighterAI.FindPathToAvoidEnemies(f, out pos, false);
                    if (pathStepSixth >= 0)
                    {
                        IntVector2 incr = Hexy.GetIncrementFromSixth(pathStepSixth);
                        return new StepMove() { velChange = incr - f.state.velocity };
                    }
                    else if (FighterAI.WantsToDropMineFromPosition(f, f.state.position))
                        return specials[Fighty.rand.Next(specials.Length)];

                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Throws whatever it holds; otherwise it approaches and lets GetTryGrabMove choose between
        /// grab and block once adjacent.
        /// </summary>
        public class ApproachAndGrabGuy : Brain
        {

            public override FightMove ChooseMove(Fighter f)
            {
                // if we're holding someone, SLAM!
                if (f.state.pose == Fighter.Pose.Holding)
                    return ThrowMove.inst;

                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                {
                    return FighterAI.GetTryGrabMove(fArg);
                });

                return mode;
            }
        }

        /// <summary>
        /// Same retreat-to-range logic as AvoidAndDropTrapsGuy, but it fires a random special
        /// whenever no step is chosen, with no check on a drop hex.
        /// </summary>
        public class AvoidAndCurseBrain : Brain
        {
            public SpecialMove[] specials;
            public AvoidAndCurseBrain(SpecialMove[] s)
            {
                specials = s;
            }
            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    if (f.state.stamina <= 1 && !Hexy.IsAdjacent(target.state.position, f.state.position))
                        return null;

                    IntVector2 pos;
                    int pathStepSixth = FighterAI.FindPathToAvoidEnemies(f, out pos, false);
                    if (pathStepSixth >= 0)
                    {
                        IntVector2 incr = Hexy.GetIncrementFromSixth(pathStepSixth);
                        return new StepMove() { velChange = incr - f.state.velocity };
                    }
                    return specials[Fighty.rand.Next(specials.Length)];
                }
                return null;
            }
        }

        /// <summary>
        /// Winds up while closing in and releases a strong punch on a later turn.
        /// </summary>
        public class StrongStrikeBrain : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    // Once wound up, the punch is released whatever the position.
                    if (f.state.pose == Fighter.Pose.WindingUp)
                    {
                        return StrongPunchMove.inst;
                    }
                    else
                    {
                        // The straight-line sixth is only a fallback; a FindPath step replaces it
                        // when a route exists.
                        IntVector2 targetVec = target.state.position - f.state.position;
                        int iSixth = Hexy.GetSixthFromVector2(targetVec.ToVector2());
                        int pathStepSixth = FighterAI.FindPath(f.state.position, target.state.position,
                            false);
                        if (pathStepSixth >= 0)
                            iSixth = pathStepSixth;

                        IntVector2 incr = Hexy.GetIncrementFromSixth(iSixth);
                        // If the chosen increment lands on the target's hex, the target is
                        // adjacent; a target able to swing is blocked against.
                        if (incr == targetVec && FighterAI.CanTargetTryToPunchMe(f))
                            return BlockMove.inst;

                        if (f.state.stamina <= 1)
                            return null;

                        int curDistance = Hexy.GetDistanceInIncrements(target.state.position, f.state.position);
                        // Two steps away, the fighter winds up while moving one increment toward
                        // the target, provided that hex has no environment and no fighter. One
                        // step away, it winds up with velChange aimed at the target.
                        if (curDistance == 2)
                        {
                            IntVector2 diagVec = target.state.position - f.state.position;
                            IntVector2 diagIncr = Hexy.GetIncrementFromDirection(diagVec.ToVector2());
                            IntVector2 pathPos = f.state.position + diagIncr;
                            if (!Fighty.theField.DetectEnvironment(pathPos) &&
                                    Fighty.theField.GetFighterAt(pathPos) == null)
                            {
                                return new WindUpMove() { velChange = diagIncr - f.state.velocity };
                            }
                        }
                        else if (curDistance == 1)
                        {
                            IntVector2 wuDir = Hexy.GetIncrementFromDirection((target.state.position - f.state.position).ToVector2());
                            return new WindUpMove() { velChange = wuDir - f.state.velocity };
                        }

                        // Otherwise it takes a plain step along the chosen sixth; velChange is
                        // relative to the current velocity.
                        return new StepMove() { velChange = incr - f.state.velocity };
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Mixed strategy. It dashes away from threats and strong-punches adjacent targets. It
        /// fires a heat ray when the target lies on a straight hex line, keeps one fireball volley
        /// on the field, and otherwise approaches.
        /// </summary>
        public class OnijaBrain : Brain
        {
            SpecialMove fireballMove;
            SpecialMove laserMove;
            public override void AcquireAssets()
            {
                FightMagic.AcquireAssetsForSpecial(fireballMove);
                FightMagic.AcquireAssetsForSpecial(laserMove);
            }

            public OnijaBrain()
            {
                // Both attacks share one MultiEffect of Burn(3) plus Shock.
                FightMagic.MultiEffect effect = new FightMagic.MultiEffect(
                        new FightMagic.Burn(3),
                        new FightMagic.Shock());
                // A linear ball limited to a speed of 1 and fired through ThreeShot. Its charging
                // and recovery turns are zeroed like the laser's.
                FightMagic.Ball fireballTrigger =
                    FightMagic.Ball.CreatePrototype("Ghostly Fireball", effect,
                    FightMagic.BallMotionCode.Linear, FightMagic.BallBounceCode.Through, 0, 4,
                    FightMagic.MagicAnimSet.Fireball);
                fireballTrigger.isOwnTeamImmune = true;
                fireballTrigger.maxSpeed = 1;
                fireballMove = new SpecialMove(FightMagic.ShootCode.ThreeShot,
                    fireballTrigger, 1);
                fireballMove.chargingTurns = 0;
                fireballMove.recoveryTurns = 0;

                FightMagic.Ray rayTrigger = FightMagic.Ray.CreatePrototype("Heat Ray",
                    effect, 30, 1, FightMagic.MagicAnimSet.HeatRay);
                laserMove = new SpecialMove(FightMagic.ShootCode.OneShot, rayTrigger, 1);
                laserMove.chargingTurns = 0;
                laserMove.recoveryTurns = 0;
            }

            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target == null)
                    return null;

                int curSteps = Hexy.GetDistanceInIncrements(f.state.position, target.state.position);

                // Dash when adjacent to a target that can swing, or when the target shares this
                // hex while in the air.
                bool shouldDash = (curSteps == 1 && FighterAI.CanTargetTryToPunchMe(f)) || 
                    (curSteps == 0 && target.state.isInAir);
                if (shouldDash && DashMove.TheUIHooks.GetDisabledReason(f) == null)
                {
                    int desiredSixth = FighterAI.ChooseDashDirectionSixth(f);
                    return new DashMove(f, desiredSixth);
                }

                // A strong punch needs the target adjacent, FightField.HasCollision(target) to
                // hold and StrongPunchMove to be allowed. If that fails while a dash was wanted
                // but not allowed, the brain blocks instead.
                if (curSteps == 1 && FightField.HasCollision(target) &&
                    StrongPunchMove.TheUIHooks.GetDisabledReason(f) == null)
                {
                    return StrongPunchMove.inst;
                }
                else if (shouldDash)
                    return BlockMove.inst;

                if (f.state.stamina <= 1)
                    return null;

                // For the laser check, the fighter steps along the target's snapped sixth while
                // the distance to the target does not grow, capped at 100 steps. It fires if the
                // distance reached 0. For a target 3 steps straight ahead the distances run 3, 2,
                // 1, 0, then 1 ends the loop with minDist 0; an off-line target bottoms out above
                // 0.
                int iDesired = Hexy.GetSixthFromIntVector2(target.state.position - f.state.position);
                if (laserMove.GetStaminaChange() + f.state.stamina >= 0)
                {
                    // will it hit?
                    int minDist = curSteps;
                    IntVector2 incr = Hexy.GetIncrementFromSixth(iDesired);
                    IntVector2 checkPos = f.state.position + incr;
                    int curDist = minDist;
                    for (int i = 0; minDist >= curDist && i < 100; ++i) {
                        minDist = curDist;
                        curDist = Hexy.GetDistanceInIncrements(checkPos, target.state.position);
                        checkPos += incr;
                    }

                    if (minDist <= 0)
                        return laserMove;
                }

                // The fireball is cast only when no active trigger bears its name, so at most one
                // volley from this check is out at a time.
                if (!FightMagic.triggers.Exists(
                    (FightMagic.Trigger tr) => { return tr.Name == fireballMove.masterTrigger.Name; }))
                    return fireballMove;

                FightMove mode = FighterAI.DoApproachAndX(f, (Fighter self) =>
                {
                    return null;
                });
                if (mode != null)
                    return mode;
                else
                    return null;
            }
        }

        /// <summary>
        /// Approaches, and once adjacent blocks a target able to swing. Otherwise it jabs, but only
        /// if FightField.HasCollision holds for the target's state.
        /// </summary>
        public class BlockOrJabBrain : Brain
        {
            public override FightMove ChooseMove(Fighter f)
            {
                Fighter target = FighterAI.GetClosestOpponent(f);
                f.state.target = target;
                if (target != null)
                {
                    FightMove mode = FighterAI.DoApproachAndX(f, (Fighter fArg) =>
                    {
                        if (FighterAI.CanTargetTryToPunchMe(f))
                            return BlockMove.inst;
                        else
                        {
                            if (!FightField.HasCollision(target.state))
                                return null;
                            return QuickPunchMove.inst;
                        }
                    });

                    return mode;
                }
                return null;
            }
        }

        /// <summary>
        /// Search node for FindPath. It holds a hex and the node it was reached from, which is
        /// walked back to recover the first step. It also holds the best known step count from the
        /// start and that count plus the estimate to a destination, which orders the open list.
        /// </summary>
        public class PathFindNode
        {
            public IntVector2 pos;
            public PathFindNode cameFrom;
            public int shortestKnownStepsFromStartToHere;
            public float estimatedTotalShortestSteps;
            public PathFindNode(IntVector2 p, PathFindNode cf, int stepsFromStart, float estTotalSteps)
            {
                pos = p;
                cameFrom = cf;
                shortestKnownStepsFromStartToHere = stepsFromStart;
                estimatedTotalShortestSteps = estTotalSteps;
            }
        }

        public delegate bool IsInDestinationDelegate(IntVector2 pos);

        public delegate float EstimateNumStepsDeleagate(IntVector2 pos);

        /// <summary>
        /// Orders nodes by estimated total steps. The difference is doubled before conversion to
        /// int, so a half-step gap such as 0.5 becomes 1 rather than collapsing to 0.
        /// </summary>
        public class PathFindNodeComparer : System.Collections.Generic.IComparer<PathFindNode>
        {
            /// <summary>
            /// Single comparer instance passed to List.BinarySearch when inserting into the open
            /// list.
            /// </summary>
            public static PathFindNodeComparer inst = new PathFindNodeComparer();

            public int Compare(PathFindNode a, PathFindNode b)
            {
                return TheMath.FloatToInt((a.estimatedTotalShortestSteps - b.estimatedTotalShortestSteps) * 2,
                    FloatToIntConversion.AlwaysGreater);
            }
        }

        /// <summary>
        /// Routes to a single hex. The estimate is the straight-line length divided by
        /// hexWidthTiles, scaling position units to roughly hex steps. Because the end hex is the
        /// destination, a fighter standing on it is not marked as an obstacle.
        /// </summary>
        public static int FindPath(IntVector2 startPos, IntVector2 endPos, bool debugDraw = false)
        {
            IntVector2 pathEndPos;
            return FindPath(startPos, (IntVector2 p) => { return p == endPos; },
                (IntVector2 p) =>
                {
                    return IntVector2.Length(endPos - p) / Hexy.hexWidthTiles;
                }, out pathEndPos, debugDraw);
        }

        /// <summary>
        /// Returns the sixth of the first step toward a hex lined up with targetPos and sets endPos
        /// to the hex reached. When no direction yields an alignment spot, it returns -1 with
        /// endPos at the fighter's own position.
        /// </summary>
        public static int FindPathToGetAligned(Fighter fighter, IntVector2 targetPos, out IntVector2 endPos, bool debugDraw = false)
        {
            // region of hexMap
            IntRectangle hexBounds = Hexy.GetHexMapBounds();

            /*
            1 means should get alignment here
            2 means shouldn't
            0 means don't know yet

            Pass 1, mark teammates as 2 and myself as 1
            Pass 2, repeat for 6 different directions:
                Move away from the target until we reach one of these:
                    (a) another one of my guys: reject this particular direction
                    (b) empty space: list it as a likely alignment space
                    (c) the edge of the map or an obstacle: stop
                Once we've passed a good spot, a teammate further on just ends the direction
                - when rejecting a direction, clear all the statuses back to the target
            Pass 3, choose the nearest valid alignment space that's not on target
            */

            const byte AlignDontKnow = 0;
            const byte AlignGoodSpot = 1;
            const byte AlignBadSpot = 2;
            // Indexed by hex-map coordinates from GetHexMapCoords, sized like the field's hexMap.
            // Every entry starts at zero, which is AlignDontKnow.
            byte[,] validHexMap = new byte[Fighty.theField.hexMap.GetLength(0),
                Fighty.theField.hexMap.GetLength(1)];

            // pass 1
            int myTeam = fighter.team;
            foreach (Fighter otherGuy in Fighty.theField.fighters)
            {
                if (otherGuy.team == myTeam)
                {
                    var ic = Hexy.GetHexMapCoords(otherGuy.state.position, hexBounds);
                    // The fighter's own hex is good, so a ray that reaches it is kept even if a
                    // teammate stands further out; teammates' hexes are bad.
                    validHexMap[ic.X, ic.Y] = (otherGuy == fighter ? AlignGoodSpot : AlignBadSpot);
                }
            }

            // target pos always gets to count as a good spot
            var tc = Hexy.GetHexMapCoords(targetPos, hexBounds);
            validHexMap[tc.X, tc.Y] = AlignGoodSpot;

            // pass 2
            bool foundAnywhere = false;
            for (int dir = 0; dir < 6; ++dir)
            {
                bool dirIsGood = false;
                IntVector2 dir6 = Hexy.GetIncrementFromSixth(dir);

                // Each ray starts one step out from the target and walks away until the map edge
                // or a non-Open tile stops it.
                IntVector2 curPos = targetPos + dir6;
                bool hitAGoodSpot = false;
                for (;;)
                {
                    var c = Hexy.GetHexMapCoords(curPos, hexBounds);

                    // stop if at border
                    if (c.X < 0 || c.X >= hexBounds.Width || c.Y < 0 || c.Y >= hexBounds.Height)
                        break;

                    // stop if there's an environment
                    if (Fighty.theField.hexMap[c.X, c.Y] != FightField.HexTile.Open)
                        break;

                    byte alignStatus = validHexMap[c.X, c.Y];

                    // Only a hex already marked good before this ray began sets hitAGoodSpot,
                    // which in practice is the fighter's own hex from pass 1. Hexes marked in the
                    // else branch below do not set it.
                    if (alignStatus == AlignGoodSpot)
                    {
                        hitAGoodSpot = true;
                        dirIsGood = true;
                    }
                    else if (alignStatus == AlignBadSpot)
                    {
                        // A teammate met after the fighter's own hex only ends the ray and keeps
                        // its marks. A teammate met before it resets the whole ray, back to the
                        // target, to unknown.
                        if (hitAGoodSpot) // a teammate further on doesn't spoil what we've found
                            break;

                        // bad spot means we can't go this way
                        dirIsGood = false;

                        // clear all to target and stop!
                        for (curPos -= dir6; curPos != targetPos; curPos -= dir6)
                        {
                            var ccc = Hexy.GetHexMapCoords(curPos, hexBounds);
                            validHexMap[ccc.X, ccc.Y] = AlignDontKnow;
                        }
                        break;
                    }
                    else
                    {
                        validHexMap[c.X, c.Y] = AlignGoodSpot;
                        dirIsGood = true;
                    }
                    curPos += dir6;
                }
                // A ray counts when its last recorded state was good; a ray that was reset, or
                // stopped at its first hex, does not.
                foundAnywhere = foundAnywhere || dirIsGood;
            }

            // AlignAndShootBrain reacts to -1 by checking for a direct shot instead of moving.
            if (!foundAnywhere)
            {
                endPos = fighter.state.position;
                return -1;
            }

            // pass 3
            int sixth = FighterAI.FindPath(fighter.state.position,
                (pos) => { return pos == GetPositionToShootFrom(pos, targetPos, validHexMap, hexBounds) && pos != targetPos; 
                },
                (pos) =>
                {
                    // The estimate is the straight-line hex distance to this hex's shooting spot,
                    // plus 1000 for any hex next to the target, so adjacent hexes sort far behind
                    // the rest. A hex is a destination when it is its own shooting spot and is not
                    // the target's hex.
                    return IntVector2.Length(GetPositionToShootFrom(pos, targetPos, validHexMap, hexBounds) - pos) / Hexy.hexWidthTiles + (Hexy.IsAdjacent(pos, targetPos) ? 1000 : 0);
                }, out endPos, debugDraw);
            return sixth;
        }

        /// <summary>
        /// For a hex pos, picks one ray from the target and a spot on it at least two steps out.
        /// Rays are tried in order of how closely they point at pos. Along a ray of good hexes
        /// (value 1), the spot is where the ray reaches pos's projection, or the ray's last good
        /// hex if it ends first. Rays with fewer than two good hexes are skipped, and targetPos
        /// comes back when none qualifies.
        /// </summary>
        public static IntVector2 GetPositionToShootFrom(IntVector2 pos, IntVector2 targetPos,
            byte[,] validMap, IntRectangle mapBounds)
        {
            // calc best increment to move forward!
            // why is this so complicated? Because there might be multiple alignment
            // lines from this space, but we should just pick one!
            IntVector2 dirFromTarget = pos - targetPos;
            int[] sixthPriorityKeys = new int[6];

            for (int dir = 0; dir < 6; ++dir)
            {
                // The dot product is negated so that the ray pointing most toward pos sorts first
                // under OrderBy's ascending order.
                sixthPriorityKeys[dir] = -IntVector2.Dot(Hexy.GetIncrementFromSixth(dir), dirFromTarget);
            }

            IOrderedEnumerable<int> dirsSortedByBestMove = new int[] { 0, 1, 2, 3, 4, 5 }.OrderBy(sixth =>
            {
                return sixthPriorityKeys[sixth];
            });

            int minSteps = 2;
            foreach (var dir in dirsSortedByBestMove)
            {
                var dir6 = Hexy.GetIncrementFromSixth(dir);
                var curPos = targetPos + dir6;
                int steps = 1;
                for (;;)
                {
                    var c = Hexy.GetHexMapCoords(curPos, mapBounds);

                    // stop if at border or past the alignment spaces
                    if (c.X < 0 || c.X >= mapBounds.Width || c.Y < 0 || c.Y >= mapBounds.Height ||
                        validMap[c.X, c.Y] != 1)
                    {
                        // A ray that ends within two steps has no usable spot, so the next
                        // direction is tried.
                        if (steps <= minSteps)
                            break; // on to the next direction immediately!
                        // move back one and return
                        return curPos - dir6;
                    }
                    // are we overshooting?
                    if (steps >= minSteps && IntVector2.Dot(pos - curPos, dir6) <= 0)
                    {
                        // Take pos three steps out along direction d from the target. At one and
                        // two steps the dot with d is positive. At three steps curPos equals pos,
                        // the dot is 0 and pos itself is returned, which makes it a pass-3
                        // destination.
                        return curPos;
                    }

                    curPos += dir6;
                    ++steps;
                }
            }
            return targetPos;
        }

        /// <summary>
        /// Searches for the nearest hex whose distance to the closest living enemy lies within
        /// [minStepsAway, maxStepsAway]. The estimate is how far that distance falls outside the
        /// band; an enemy 1 step away with a minimum of 3 estimates 2.
        /// </summary>
        public static int FindPathToAvoidEnemies(Fighter fighter, out IntVector2 pathEndPos,
            bool debugDraw = false, int minStepsAway = 3, int maxStepsAway = 6)
        {
            return FindPath(fighter.state.position,
                (pos) =>
                {
                    int distFromRange = GetDistanceToRange(GetDistanceInStepsToClosestEnemy(fighter, pos),
                        minStepsAway, maxStepsAway);
                    return distFromRange == 0;
                },
                (pos) =>
                {
                    int distFromRange = GetDistanceToRange(GetDistanceInStepsToClosestEnemy(fighter, pos),
                        minStepsAway, maxStepsAway);
                    return distFromRange;
                }, out pathEndPos, debugDraw
                );
        }

        /// <summary>
        /// Distance from x to the closed range [min, max], 0 inside it; x = 8 with range 3..6 gives
        /// 2.
        /// </summary>
        public static int GetDistanceToRange(int x, int min, int max)
        {
            if (x < min)
                return min - x;
            if (x > max)
                return x - max;
            return 0;
        }

        /// <summary>
        /// A* search over hexes from startPos until isInDestinationDelegate accepts a hex. It
        /// returns the sixth of the first step on the found route and sets pathEndPos to the hex
        /// reached. It returns -1 with pathEndPos = startPos when the start already qualifies, when
        /// the open list runs out, or after 10000 expansions.
        /// </summary>
        public static int FindPath(IntVector2 startPos, IsInDestinationDelegate isInDestinationDelegate,
            EstimateNumStepsDeleagate estimatorDelegate, out IntVector2 pathEndPos, bool debugDraw = false)
        {
            IntRectangle hexBounds = Hexy.GetHexMapBounds();

            // copy the map and mark as solid all the guys in the field
            // NOTE: This isn't fully correct -- teammates should count the same as they did on the
            // last turn before they start shifting. But since this is computer controlled, eh, fine.
            FightField.HexTile[,] checkMap = Fighty.theField.CreateMap();
            // Array.Copy on a 2-D array copies all elements in row-major order, so checkMap must
            // have the same dimensions as hexMap.
            Array.Copy(Fighty.theField.hexMap, checkMap,
                Fighty.theField.hexMap.Length);
            foreach (var f in Fighty.theField.fighters)
            {
                // Living fighters become Solid so routes go around them. Fighters standing on a
                // destination hex are skipped, which keeps a target's own hex reachable.
                if (f.state.pose != Fighter.Pose.KOed && !isInDestinationDelegate(f.state.position))
                {
                    var c = Hexy.GetHexMapCoords(f.state.position, hexBounds);
                    checkMap[c.X, c.Y] = FightField.HexTile.Solid;
                }
            }

            // Each active trigger paints its area onto checkMap, not onto the field's hexMap,
            // before the search begins.
            foreach (FightMagic.Trigger trigger in FightMagic.triggers)
            {
                trigger.PaintArea(checkMap, 0);
            }

            var firstKnownNode = new PathFindNode(startPos, null, 0, estimatorDelegate(startPos));

            // The open list, kept sorted by estimatedTotalShortestSteps through binary-search
            // inserts, so First() is the node with the lowest estimate.
            List<PathFindNode> dangerList = new List<PathFindNode>();
            dangerList.Add(firstKnownNode);

            PathFindNode closestNodeFound = null;
            
            int iGuard = 10000;
            while (dangerList.Count > 0)
            {
                PathFindNode testNode = dangerList.First();
                dangerList.Remove(testNode);

                if (isInDestinationDelegate(testNode.pos))
                {
                    closestNodeFound = testNode;
                    break;
                }
                else
                {
                    // move 'testNode' from open list to checked list
                    // (effectively; we don't actually use a checked list by itself)
                    var c = Hexy.GetHexMapCoords(testNode.pos, hexBounds);
                    // Expanded hexes are marked Solid and act as the closed set: DetectEnvironment
                    // then rejects them as neighbours, so no hex is expanded twice.
                    checkMap[c.X, c.Y] = FightField.HexTile.Solid;

                    // add all neighbors
                    for (int i = 0; i < 6; ++i)
                    {
                        // adjacentPos is adjacent to a space that's now in the closed list
                        IntVector2 adjacentPos = testNode.pos + Hexy.GetIncrementFromSixth(i);

                        // Neighbours are tested against checkMap, which by now holds terrain,
                        // living fighters, painted trigger areas and closed hexes.
                        bool shouldExpand = (!FightField.DetectEnvironment(adjacentPos, checkMap));

                        if (shouldExpand)
                        {
                            int stepFromHereDist = testNode.shortestKnownStepsFromStartToHere + 1;
                            int idxAlreadyInExpandList = dangerList.FindIndex((PathFindNode n) =>
                            {
                                return n.pos == adjacentPos;
                            });

                            if (idxAlreadyInExpandList != -1)
                            {
                                PathFindNode previouslyKnownNode =
                                dangerList.ElementAt(idxAlreadyInExpandList);

                                // A shorter route to a hex already in the open list replaces its
                                // step count and parent, while the total keeps its heuristic part.
                                // For example, a total of 7 with 5 steps becomes 5 when a 3-step
                                // route appears. The node is removed and reinserted so the list
                                // stays sorted.
                                if (previouslyKnownNode.shortestKnownStepsFromStartToHere > stepFromHereDist)
                                {
                                    // better route! use it instead
                                    float newEstTotalShortestSteps = previouslyKnownNode.estimatedTotalShortestSteps -
                                        previouslyKnownNode.shortestKnownStepsFromStartToHere + stepFromHereDist;

                                    dangerList.RemoveAt(idxAlreadyInExpandList);
                                    previouslyKnownNode.estimatedTotalShortestSteps = newEstTotalShortestSteps;
                                    previouslyKnownNode.shortestKnownStepsFromStartToHere = stepFromHereDist;
                                    previouslyKnownNode.cameFrom = testNode;

                                    int indexToInsert = dangerList.BinarySearch(previouslyKnownNode,
                                        PathFindNodeComparer.inst);
                                    // BinarySearch returns the bitwise complement of the insertion
                                    // point when no equal element exists; ~ turns it back into an
                                    // index.
                                    if (indexToInsert < 0)
                                        indexToInsert = ~indexToInsert;
                                    dangerList.Insert(indexToInsert, previouslyKnownNode);
                                }
                            }
                            else
                            {
                                PathFindNode newNode = new PathFindNode(adjacentPos, testNode, stepFromHereDist,
                                    stepFromHereDist + estimatorDelegate(adjacentPos));

                                int indexToInsert = dangerList.BinarySearch(newNode,
                                        PathFindNodeComparer.inst);
                                if (indexToInsert < 0)
                                    indexToInsert = ~indexToInsert;
                                dangerList.Insert(indexToInsert, newNode);
                            }
                        }
                    }

                    // Expansion cap: after 10000 expanded nodes the search stops with no
                    // destination, and the method returns -1.
                    --iGuard;
                    if (iGuard <= 0)
                        break;
                }
            }

            if (closestNodeFound != null && closestNodeFound != firstKnownNode)
            {
                var foundNodeBackToMe = closestNodeFound;
                // Follows parent links back to the node whose parent is the start; its offset from
                // the start is the first step. For a route A→B→C ending at C, the walk stops at B
                // and the result is the sixth of B−A.
                while (foundNodeBackToMe.cameFrom != firstKnownNode)
                {
                    foundNodeBackToMe = foundNodeBackToMe.cameFrom;
                }

                pathEndPos = closestNodeFound.pos;
                return Hexy.GetSixthFromIntVector2(foundNodeBackToMe.pos - firstKnownNode.pos);
            }

            pathEndPos = startPos;
            return -1;
        }

        /// <summary>
        /// Debug view of a search map. It outlines hexes that are Solid in the given map but not in
        /// the field's own hexMap, such as fighters, trigger areas and closed nodes added during a
        /// search. Odd rows are shifted left by half a hex width to match the staggered layout.
        /// </summary>
        public static void DebugDrawHexMap(FightField.HexTile[,] hexMap, Color color, float scale)
        {
            for (int j = 0; j < hexMap.GetLength(1); ++j)
                for (int i = 0; i < hexMap.GetLength(0); ++i)
                {
                    if (hexMap[i, j] == FightField.HexTile.Solid &&
                        Fighty.theField.hexMap[i, j] != FightField.HexTile.Solid)
                    {
                        int iMoved = (j % 2 == 1) ? -Hexy.hexWidthTiles / 2 : 0;
                        Hexy.DrawScaledOutlineInWorld(new Vector3(i * Hexy.hexWidthTiles + iMoved,
                            j * Hexy.hexRowHeightTiles, 0),
                            color, 2, 0.2f, scale);
                    }
                }
        }

        /// <summary>
        /// Outlines each non-zero cell of a byte map in colour valueColors[value - 1], so value 1
        /// uses the first colour. The array needs an entry for every value that appears.
        /// </summary>
        public static void DebugDrawHexMap(byte[,] hexMap, Color[] valueColors, float scale)
        {
            for (int j = 0; j < hexMap.GetLength(1); ++j)
                for (int i = 0; i < hexMap.GetLength(0); ++i)
                {
                    var tileVal = hexMap[i, j];
                    if (hexMap[i, j] > 0)
                    {
                        int iMoved = (j % 2 == 1) ? -Hexy.hexWidthTiles / 2 : 0;
                        Hexy.DrawScaledOutlineInWorld(new Vector3(i * Hexy.hexWidthTiles + iMoved,
                            j * Hexy.hexRowHeightTiles, 0),
                            valueColors[tileVal - 1], 2, 0.2f, scale);
                    }
                }
        }

        /// <summary>
        /// Shared approach step for brains. It re-targets the closest opponent and picks the first
        /// step of a FindPath route, or the straight-line sixth when there is none. If the fighter
        /// can't move and standing still would run into harmful magic, it takes a random clear
        /// step. Otherwise it calls onAdjacent when that step would land on the target, or takes
        /// the step.
        /// </summary>
        public static FightMove DoApproachAndX(Fighter f, FighterAI.ChooseMoveDelegate onAdjacent)
        {
            Fighter target = FighterAI.GetClosestOpponent(f);
            f.state.target = target;
            if (target != null)
            {
                // simple approach
                IntVector2 targetVec = target.state.position - f.state.position;
                int iSixth = Hexy.GetSixthFromVector2(targetVec.ToVector2());

                int pathStepSixth = FighterAI.FindPath(f.state.position, target.state.position,
                    false);
                if (pathStepSixth >= 0)
                    iSixth = pathStepSixth;

                IntVector2 incr = Hexy.GetIncrementFromSixth(iSixth);
                // The fighter is adjacent exactly when the chosen increment equals the offset to
                // the target.
                bool isAdjacentNow = (incr == targetVec);

                // Moving needs stamina above 1 and IsStepClear, which covers terrain, fighters,
                // teammates' planned moves and harmful magic.
                bool couldMove = !isAdjacentNow && f.state.stamina > 1 && FighterAI.IsStepClear(f, iSixth);

                // Escaping harmful magic comes before the adjacent action: a random clear step is
                // taken first when one exists.
                if (!couldMove && FighterAI.WouldStationaryMoveRunIntoBadMagic(f))
                {
                    int iRisklessDirection = FighterAI.TryGetSafeMoveDirectionSixth(f);
                    if (iRisklessDirection >= 0)
                    {
                        return new StepMove()
                        {
                            velChange = Hexy.GetIncrementFromSixth(iRisklessDirection) - f.state.velocity
                        };
                    }
                }

                if (isAdjacentNow)
                {
                    return onAdjacent(f);
                }
                else if (couldMove)
                {
                    return new StepMove()
                    {
                        velChange = incr - f.state.velocity
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Runs over the field to fill moveOrder for each living fighter not on team 0. Nothing is
        /// assigned while FightyNet is on or while enemies are under manual control.
        /// </summary>
        public static void AssignAIMoves()
        {
            if (FightyNet.IsOn || Fighty.canControlEnemies)
                return;

            foreach (Fighter f in Fighty.theField.fighters)
            {
                if (f.team != 0 && f.state.pose != Fighter.Pose.KOed)
                {
                    // Staggering fighters get StaggerMove without consulting the brain.
                    if (f.state.pose == Fighter.Pose.Staggering)
                    {
                        f.moveOrder = StaggerMove.inst;
                        continue;
                    }

                    // Brains overwrite state.target. In grab poses the old target is restored
                    // below, so a grapple isn't redirected to a different opponent.
                    Fighter oldTarget = f.state.target;
                    FightMove mode = (f.brain != null && !braindeadEnemies) ? f.brain.ChooseMove(f) : null;

                    if (f.state.pose == Fighter.Pose.Holding || f.state.pose == Fighter.Pose.Held)
                    {
                        // grabbing and being grabbed eliminates bad options
                        f.state.target = oldTarget;
                        if (mode != null)
                        {
                            bool valid = false;
                            // While Holding or Held, only Rest, Step and Throw survive; any other
                            // choice becomes null.
                            switch (mode.CodeValue)
                            {
                                case FightMove.Code.Rest:
                                    valid = true;
                                    break;
                                case FightMove.Code.Step:
                                    valid = true;
                                    break;
                                case FightMove.Code.Throw:
                                    valid = true;
                                    break;
                            }
                            if (!valid)
                                mode = null;
                        }
                    }

                    if (mode != null)
                    {
                        // A move is accepted only when stamina stays at zero or above and the
                        // move's UI hooks give no disabled reason; otherwise the order is cleared.
                        if (f.state.stamina + mode.GetStaminaChange() >= 0 &&
                            mode.GetUIHooks().GetDisabledReason(f) == null)
                            f.moveOrder = mode;
                        else
                            f.moveOrder = null;
                    }
                    else
                    {
                        // A null choice clears moveOrder only when resting is allowed; otherwise
                        // the previous moveOrder stays in place.
                        if (FightMove.TheRestUIHooks.GetDisabledReason(f) == null)
                            f.moveOrder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Heads for a hex 3 to 6 steps from the nearest enemy. It dashes along the first step when
        /// the hex two steps along has no environment and stamina allows, and steps otherwise. It
        /// returns null when already in the band, when no route starts, or when stamina covers
        /// neither move.
        /// </summary>
        public static FightMove FindEvasionMove(Fighter f)
        {
            IntVector2 endPos;
            int desiredDir =
                FighterAI.FindPathToAvoidEnemies(f, out endPos, false, 3, 6);

            if (desiredDir >= 0)
            {
                IntVector2 desiredVec = Hexy.GetIncrementFromSixth(desiredDir);

                if (!Fighty.theField.DetectEnvironment(f.state.position + desiredVec + desiredVec))
                {
                    DashMove dm = new DashMove(f, desiredDir);
                    if (dm.GetStaminaChange() + f.state.stamina >= 0)
                        return dm;
                }

                StepMove mode0 = new StepMove();
                mode0.velChange = desiredVec - f.state.velocity;
                if (mode0.GetStaminaChange() + f.state.stamina >= 0)
                    return mode0;
            }

            return null;
        }

        /// <summary>
        /// WindingUp counts without any stamina, while the other listed poses need at least one
        /// stamina. KOed and every unlisted pose return false, which keeps KOed opponents out of
        /// HowManyCanPunchMe.
        /// </summary>
        public static bool CanAttack(Fighter f)
        {
            if (f.state.pose == Fighter.Pose.WindingUp)
                return true;
            if (f.state.stamina >= 1)
            {
                switch (f.state.pose)
                {
                    case Fighter.Pose.Ready:
                    case Fighter.Pose.Blocking:
                    case Fighter.Pose.Parrying:
                    case Fighter.Pose.StrongPunching:
                    case Fighter.Pose.Sweeping:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts opponents whose offset from me equals its own SnapIncrement result and who pass
        /// CanAttack.
        /// </summary>
        public static int HowManyCanPunchMe(Fighter me)
        {
            int sum = 0;
            foreach (Fighter otherF in Fighty.theField.fighters)
            {
                if (otherF.team != me.team)
                {
                    IntVector2 diff = otherF.state.position - me.state.position;
                    if (diff == Hexy.SnapIncrement(diff) && FighterAI.CanAttack(otherF))
                        sum++;
                }
            }
            return sum;
        }

        /// <summary>
        /// Same offset test as HowManyCanPunchMe, but only opponents in WindingUp pose count.
        /// </summary>
        public static int HowManyCanStrongPunchMe(Fighter me)
        {
            int sum = 0;
            foreach (Fighter otherF in Fighty.theField.fighters)
            {
                if (otherF.team != me.team)
                {
                    IntVector2 diff = otherF.state.position - me.state.position;
                    if (diff == Hexy.SnapIncrement(diff) && otherF.state.pose == Fighter.Pose.WindingUp)
                        sum++;
                }
            }
            return sum;
        }

        /// <summary>
        /// Reads me.state.target, so callers set the target first, as the brains do through
        /// GetClosestOpponent. WindingUp and Leaping count even at zero stamina, and Jabbing counts
        /// only for profiles that can strong punch. The other listed poses need stamina of at least
        /// 1.
        /// </summary>
        public static bool CanTargetTryToPunchMe(Fighter me)
        {
            Fighter target = me.state.target;
            if (target == null)
                return false;

            if (target.state.pose == Fighter.Pose.WindingUp || target.state.pose == Fighter.Pose.Leaping)
                return true;
            if (target.state.stamina < 1)
                return false;

            switch (target.state.pose)
            {
                case Fighter.Pose.Ready:
                case Fighter.Pose.Blocking:
                case Fighter.Pose.Parrying:
                case Fighter.Pose.StrongPunching: // only really true in mid-windup
                    return true;
                case Fighter.Pose.Jabbing: // only really true in mid-recover
                    return target.profile.canStrongPunch;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The listed poses, from jabbing and staggering to grappling, throwing and casting, count
        /// as safe to punch into. GetTryGrabMove grabs on the same list.
        /// </summary>
        public static bool IsSafeToPunchTarget(Fighter.Pose targetPose)
        {
            switch (targetPose)
            {
                case Fighter.Pose.Jabbing:
                case Fighter.Pose.Staggering:
                case Fighter.Pose.Winded:
                case Fighter.Pose.Grabbing:
                case Fighter.Pose.Holding:
                case Fighter.Pose.Throwing:
                case Fighter.Pose.Casting:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when a living teammate other than f is within two steps of f's target. hasTeammate
        /// is set before any early return, so it correctly reports whether any living teammate
        /// exists; it stays false when there is no target.
        /// </summary>
        public static bool IsTargetSurrounded(Fighter f, out bool hasTeammate)
        {
            hasTeammate = false;
            if (f.state.target == null)
                return false;

            Fighter otherGuy = f.state.target;
            IntVector2 pos = otherGuy.state.position;

            int myTeam = f.team;
            foreach (Fighter friendly in Fighty.theField.fighters)
            {
                if (friendly.state.pose != Fighter.Pose.KOed && friendly != f && friendly.team == myTeam)
                {
                    hasTeammate = true;
                    if (Hexy.GetDistanceInIncrements(friendly.state.position, pos) <= 2)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when living teammates exist but none is within two steps of the target yet.
        /// </summary>
        public static bool CouldWaitForHelp(Fighter f)
        {
            bool hasTeammate = false;
            bool isSurrounded = FighterAI.IsTargetSurrounded(f, out hasTeammate);
            return (hasTeammate && !isSurrounded);
        }

        /// <summary>
        /// Decides whether one trigger threatens a move from startPosition to endPosition. Good
        /// effects and Auras never do, nor do own-team-immune triggers whose source is on team 1.
        /// Balls use their own collision prediction. Any other trigger is painted onto a scratch
        /// map with 0, then, after clearing, with 1, and each painting is tested at startPosition
        /// only.
        /// </summary>
        public static bool WouldMoveRunIntoBadMagicTrigger(IntVector2 startPosition, IntVector2 endPosition,
            FightMagic.Trigger trigger)
        {
            if (trigger.masterEffect.IsGood || (trigger as FightMagic.Aura) != null)
                return false;
            if (trigger.isOwnTeamImmune && trigger.sourceFighter.team == 1)
                return false;

            var ball = trigger as FightMagic.Ball;
            if (ball != null)
            {
                return ball.PredictCollisionWithFighter(startPosition, endPosition);
            }
            else
            {
                var hexMap = Fighty.theField.CreateMap();
                trigger.PaintArea(hexMap, 0);
                bool found;
                if (FightField.DetectEnvironment(startPosition, hexMap, out found) && !found)
                    return true;

                Array.Clear(hexMap, 0, hexMap.Length);
                trigger.PaintArea(hexMap, 1);
                if (FightField.DetectEnvironment(startPosition, hexMap, out found) && !found)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the active triggers, then the triggers that fighters' current moves would create
        /// this turn. Those are gathered by CreateMagics into a local scratch list.
        /// </summary>
        public static bool WouldMoveRunIntoBadMagic(IntVector2 startPosition, IntVector2 endPosition)
        {
            foreach (FightMagic.Trigger trigger in FightMagic.triggers)
            {
                if (FighterAI.WouldMoveRunIntoBadMagicTrigger(startPosition, endPosition, trigger))
                    return true;
            }

            // include also predictions for extra magics guys will create this turn as a result of their moves
            List<FightMagic.Trigger> visitors = new List<FightMagic.Trigger>();
            foreach (Fighter fighter in Fighty.theField.fighters)
            {
                if (fighter.state.pose != Fighter.Pose.KOed && fighter.state.move != null)
                {
                    fighter.state.move.CreateMagics(fighter.state, visitors);
                }
            }

            foreach (FightMagic.Trigger trigger in visitors)
            {
                if (FighterAI.WouldMoveRunIntoBadMagicTrigger(startPosition, endPosition, trigger))
                    return true;
            }
            return false;
        }

        public static bool WouldStationaryMoveRunIntoBadMagic(Fighter f)
        {
            return FighterAI.WouldStationaryMoveRunIntoBadMagic(f.state.position);
        }

        public static bool WouldStationaryMoveRunIntoBadMagic(IntVector2 fighterPos)
        {
            return FighterAI.WouldMoveRunIntoBadMagic(fighterPos, fighterPos);
        }

        public static bool WouldStepMoveRunIntoBadMagic(Fighter f, int sixth)
        {
            return WouldStepMoveRunIntoBadMagic(f.state.position, sixth);
        }
        /// <summary>
        /// If the destination hex is blocked, the step can't happen, so it is judged as standing
        /// still.
        /// </summary>
        public static bool WouldStepMoveRunIntoBadMagic(IntVector2 fighterPos, int sixth)
        {
            IntVector2 incr = Hexy.GetIncrementFromSixth(sixth);

            if (Fighty.theField.DetectEnvironment(fighterPos + incr))
            {
                return FighterAI.WouldStationaryMoveRunIntoBadMagic(fighterPos);
            }

            return FighterAI.WouldMoveRunIntoBadMagic(fighterPos, fighterPos + incr);
        }

        /// <summary>
        /// If the first hex is blocked, the dash is judged as standing still. Otherwise only the
        /// second leg is checked, as a step from the first hex one increment further.
        /// </summary>
        public static bool WouldDashMoveRunIntoBadMagic(Fighter f, int sixth)
        {
            IntVector2 incr = Hexy.GetIncrementFromSixth(sixth);
            IntVector2 pos0 = f.state.position;
            if (Fighty.theField.DetectEnvironment(pos0 + incr))
            {
                return FighterAI.WouldStationaryMoveRunIntoBadMagic(pos0);
            }

            return FighterAI.WouldStepMoveRunIntoBadMagic(pos0 + incr, sixth);
        }

        /// <summary>
        /// Returns null without a target or when not adjacent. It grabs a target in a vulnerable
        /// pose and does nothing when the target is already Held. It blocks while help could arrive
        /// per CouldWaitForHelp, and otherwise flips a coin between block and grab.
        /// </summary>
        public static FightMove GetTryGrabMove(Fighter grabbingFighter)
        {
            if (grabbingFighter.state.target == null)
                return null;

            IntVector2 targetPos = grabbingFighter.state.target.state.position;
            if (!Hexy.IsAdjacent(grabbingFighter.state.position, targetPos))
                return null;

            switch (grabbingFighter.state.target.state.pose)
            {
                case Fighter.Pose.Jabbing:
                case Fighter.Pose.Staggering:
                case Fighter.Pose.Winded:
                case Fighter.Pose.Grabbing:
                case Fighter.Pose.Holding:
                case Fighter.Pose.Throwing:
                case Fighter.Pose.Casting:
                    return GrabMove.inst;
                case Fighter.Pose.Held:
                    return null;
            }

            if (FighterAI.CouldWaitForHelp(grabbingFighter))
                return BlockMove.inst;

            if (Fighty.rand.Next(2) != 0)
                return BlockMove.inst;
            return GrabMove.inst;
        }

        /// <summary>
        /// Collects the living opponents at the smallest step distance, keeping ties together. If
        /// they are adjacent, it narrows to those CanAttack accepts when any do, then returns the
        /// one LinqUtil.FindMin picks by hp. Opponents more than 1000 steps away are ignored; null
        /// means no living opponent.
        /// </summary>
        public static Fighter GetClosestOpponent(Fighter f)
        {
            int minSteps = 1000;
            List<Fighter> closestList = new List<Fighter>();

            foreach (Fighter otherF in Fighty.theField.fighters)
            {
                if (otherF.team != f.team && otherF.state.pose != Fighter.Pose.KOed)
                {
                    int iStepsBtw = Hexy.GetDistanceInIncrements(otherF.state.position,
                        f.state.position);
                    if (iStepsBtw < minSteps)
                    {
                        minSteps = iStepsBtw;
                        closestList.Clear();
                        closestList.Add(otherF);
                    }
                    else if (iStepsBtw == minSteps)
                    {
                        closestList.Add(otherF);
                    }
                }
            }

            if (closestList.Count == 0)
                return null;

            // act more agitated for adjacent guys that are primed to hit you. This is not about
            // physical distance, it's just -- I'm currently INSIDE rogue's strike range so all
            // my turns are spent defending or retaliating.
            if (Hexy.IsAdjacent(closestList.First().state.position, f.state.position))
            {
                List<Fighter> primedList = closestList.FindAll((Fighter otherF) =>
                    {
                        return otherF.team != f.team &&
                            FighterAI.CanAttack(otherF);
                    });

                if (primedList.Count > 0)
                    closestList = primedList;
            }

            return LinqUtil.FindMin(closestList, otherF => otherF.state.hp);
        }

        /// <summary>
        /// A KOed fighter doesn't count as being in the way.
        /// </summary>
        public static bool IsAFighterInTheWay(IntVector2 pos)
        {
            return Fighty.theField.fighters.Exists(f => (f.state.position == pos && !(f.state.pose == Fighter.Pose.KOed)));
        }

        /// <summary>
        /// Predicts where each teammate with an order will be. A step ends at position + velocity +
        /// velChange, a dash adds twice velChange, and other orders keep the current position.
        /// Teammates without an order aren't counted, and orders set earlier in the same
        /// AssignAIMoves pass are seen.
        /// </summary>
        public static bool IsAnAllyMovingThere(Fighter me, IntVector2 pos)
        {
            foreach (Fighter f in Fighty.theField.fighters)
            {
                if (f.team == me.team && f != me)
                {
                    IntVector2 otherPos = f.state.position;
                    if (f.moveOrder != null)
                    {
                        switch (f.moveOrder.CodeValue)
                        {
                            case FightMove.Code.Step:
                                StepMove step = f.moveOrder as StepMove;
                                if (step != null)
                                    otherPos = f.state.position + f.state.velocity + step.velChange;
                                break;
                            case FightMove.Code.Dash:
                                DashMove dash = f.moveOrder as DashMove;
                                if (dash != null)
                                    otherPos = f.state.position + f.state.velocity + dash.velChange * 2;
                                break;
                        }

                        if (otherPos == pos)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A step is clear when stamina allows it, the destination has no environment or living
        /// fighter, no teammate is headed there, and the step doesn't run into harmful magic.
        /// </summary>
        public static bool IsStepClear(Fighter f, int sixth)
        {
            IntVector2 pos = f.state.position;
            IntVector2 checkPos = pos + Hexy.GetIncrementFromSixth(sixth);
            return StepMove.HasStaminaForMove(f, sixth) && !Fighty.theField.DetectEnvironment(checkPos) &&
                !FighterAI.IsAFighterInTheWay(checkPos) && !FighterAI.IsAnAllyMovingThere(f, checkPos) &&
                !WouldStepMoveRunIntoBadMagic(pos, sixth);
        }

        /// <summary>
        /// Both hexes must be free of environment and living fighters, but only the landing hex is
        /// checked against teammates' planned moves. Magic is tested for the second leg, from the
        /// first hex.
        /// </summary>
        public static bool IsDashClear(Fighter f, int sixth)
        {
            IntVector2 pos = f.state.position;
            IntVector2 incr = Hexy.GetIncrementFromSixth(sixth);
            IntVector2 checkPos = pos + incr;
            IntVector2 checkPos2 = checkPos + incr;
            return DashMove.HasStaminaForMove(f, sixth) && !Fighty.theField.DetectEnvironment(checkPos)
                && !Fighty.theField.DetectEnvironment(checkPos2) && !FighterAI.IsAFighterInTheWay(checkPos)
                && !FighterAI.IsAFighterInTheWay(checkPos2) && !FighterAI.IsAnAllyMovingThere(f, checkPos2) &&
                !WouldStepMoveRunIntoBadMagic(checkPos, sixth);
        }

        /// <summary>
        /// Starts at a random sixth and rotates through all six, returning the first clear one; a
        /// start of 4 checks 4, 5, 0, 1, 2, 3. Returns -1 when none is clear.
        /// </summary>
        public static int TryGetSafeMoveDirectionSixth(Fighter f)
        {
            int sixth = Fighty.rand.Next(6);
            for (int i = 0; i < 6; ++i)
            {
                int checkSixth = (sixth + i) % 6;
                if (FighterAI.IsStepClear(f, checkSixth))
                    return checkSixth;
            }
            return -1;
        }

        public static int TryGetSafeDashDirectionSixth(Fighter f)
        {
            int sixth = Fighty.rand.Next(6);
            for (int i = 0; i < 6; ++i)
            {
                int checkSixth = (sixth + i) % 6;
                if (FighterAI.IsDashClear(f, checkSixth))
                    return checkSixth;
            }
            return -1;
        }

        /// <summary>
        /// Falls back to a random sixth even when no dash is clear, so callers always get a
        /// direction; the stamina checks callers make afterward are what can reject it.
        /// </summary>
        public static int ChooseDashDirectionSixth(Fighter f)
        {
            int iSafe = TryGetSafeDashDirectionSixth(f);
            if (iSafe >= 0)
                return iSafe;
            return Fighty.rand.Next(6);
        }

        /// <summary>
        /// Returns 10000 when there is no living enemy. Then no hex lands inside
        /// FindPathToAvoidEnemies' default band.
        /// </summary>
        public static int GetDistanceInStepsToClosestEnemy(Fighter fighter, IntVector2 fromPos)
        {
            bool foundAny = false;
            int iMin = 10000;
            int myTeam = fighter.team;
            foreach (Fighter otherF in Fighty.theField.fighters)
            {
                if (otherF.team != myTeam && otherF.state.pose != Fighter.Pose.KOed)
                {
                    int iDist = Hexy.GetDistanceInIncrements(fromPos, otherF.state.position);
                    if (!foundAny || iDist < iMin)
                    {
                        iMin = iDist;
                        foundAny = true;
                    }
                }
            }
            return iMin;
        }

        /// <summary>
        /// The drop hex is one snapped step from pos toward the target, so fighter.state.target
        /// must be set. The hex is rejected on environment, on a teammate's hex, or where any
        /// trigger already sits at that exact position.
        /// </summary>
        public static bool WantsToDropMineFromPosition(Fighter fighter, IntVector2 pos)
        {
            IntVector2 dropPos =
                pos + Hexy.SnapIncrement(fighter.state.target.state.position - pos);

            if (Fighty.theField.DetectEnvironment(dropPos))
                return false;

            int myTeam = fighter.team;
            if (Fighty.theField.fighters.Exists((Fighter f) =>
            {
                return f.team == myTeam && f != fighter && f.state.position == dropPos;
            }))
                return false;

            foreach (FightMagic.Trigger magic in FightMagic.triggers)
            {
                if (magic.position == dropPos)
                    return false;
            }

            return true;
        }
    }
}
