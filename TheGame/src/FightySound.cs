/*
 * Turns fight-turn previews into sound effects and plays them through a small queue with one slot
 * per sound code. Init sizes two arrays, one slot per Code value, and Load fills the sound slots,
 * so both must run before Play or Update use them; Unload releases what Load acquired. During a
 * frame, Update and any outside caller queue requests with Play, which keeps only the loudest
 * request for each code. At the end of Update every queued slot is played and emptied. Update
 * picks sounds by watching the preview clock cross two fixed animation times and reading each
 * fighter's start and end state for the displayed turn.
 */
using System.Collections.Generic;
using System.IO;
using Clunky;

namespace TheGame
{
    public static class FightySound
    {
        /// <summary>
        /// Each value doubles as an index into the sounds and pendingPlays arrays, so the values
        /// must stay contiguous from zero; None is index 0 and never gets a sound from Load.
        /// </summary>
        public enum Code
        {
            None,
            Rest,
            Step,
            BigHit,
            Block,
            Grab,
            KO,
            Leap,
            Parry,
            Slash,
            Throw,
            Cast,
            Summon,
            GoodMagic,
            BadMagic,
            FireWoosh,
            Shockwave,
            Commit,
            Defeat,
            Victory,
            TurnStart,
            Buzz,
        }

        /// <summary>
        /// One queued request for a code. A volume of zero, the default, marks an empty slot.
        /// </summary>
        private struct PendingPlay
        {
            public float volume;
            public float pitch;
            public float pan;
        }

        /// <summary>
        /// Indexed by (int)Code. Null until Init runs, and a slot stays null until Load fills it.
        /// </summary>
        private static SoundEffectContent[] sounds = null;

        /// <summary>
        /// Parallel to sounds, and holds at most one request per code between calls to Update.
        /// </summary>
        private static PendingPlay[] pendingPlays = null;

        /// <summary>
        /// The array length follows the enum, so adding a Code value needs no change here, only a
        /// matching line in Load.
        /// </summary>
        public static void Init()
        {
            int numCodes = typeof(Code).GetEnumValues().Length;
            sounds = new SoundEffectContent[numCodes];
            pendingPlays = new PendingPlay[numCodes];
        }

        /// <summary>
        /// GoodMagic reuses the same asset path as Cast. A code with no line here keeps a null
        /// sound.
        /// </summary>
        public static void Load()
        {
            sounds[(int)Code.Rest] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "breathe1"));
            sounds[(int)Code.Step] = SoundEffectDepot.AcquireSound(Path.Combine("step1"));
            sounds[(int)Code.BigHit] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "bigHit1"));
            sounds[(int)Code.Block] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "block1"));
            sounds[(int)Code.Grab] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "grab1"));
            sounds[(int)Code.KO] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "ko1"));
            sounds[(int)Code.Leap] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "leap1"));
            sounds[(int)Code.Parry] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "parry1"));
            sounds[(int)Code.Slash] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "slash1"));
            sounds[(int)Code.Throw] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "throw1"));
            sounds[(int)Code.Cast] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "cast1"));
            sounds[(int)Code.Summon] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "summon1"));
            sounds[(int)Code.GoodMagic] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "cast1"));
            sounds[(int)Code.BadMagic] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "badMagic1"));
            sounds[(int)Code.FireWoosh] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "ignite1"));
            sounds[(int)Code.Shockwave] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "slam1"));
            sounds[(int)Code.Commit] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "commit1"));
            sounds[(int)Code.Defeat] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "defeat1"));
            sounds[(int)Code.Victory] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "victory1"));
            sounds[(int)Code.TurnStart] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "turnStart1"));
            sounds[(int)Code.Buzz] = SoundEffectDepot.AcquireSound(Path.Combine("fight", "buzz1"));
        }

        /// <summary>
        /// Pending requests are dropped first so that a later Update cannot play a slot whose sound
        /// has been released.
        /// </summary>
        public static void Unload()
        {
            ClearPending();

            for (int i = 0; i < sounds.Length; i++)
            {
                SoundEffectContent sec = sounds[i];
                // Null slots are skipped, so a second Unload, or one after a partial Load,
                // releases nothing twice.
                if (null != sec)
                {
                    SoundEffectDepot.ReleaseSound(ref sec);
                    sounds[i] = null;
                }
            }
        }

        /// <summary>
        /// A trigger at time t fires on the frame where prevT &lt;= t &lt; currT, so it fires once
        /// as the clock moves forward past it. Because currT must exceed prevT, a paused or rewound
        /// clock fires nothing.
        /// </summary>
        public static void Update(Fighty.FightyClock clock)
        {
            float prevT = Fighty.prevFrameClock.animT;
            float currT = clock.animT;

            // Sounds are chosen only while a turn preview runs forward with no interrupt and the
            // fight screen on top. The flush at the end runs regardless, so requests queued by
            // other callers still play.
            if (currT > prevT
                && Fighty.IsTurnPreviewPlaying
                && !Fighty.HasInterrupt
                && FightGameState.Instance.IsTopState)
            {
                Fighty.TurnTransition turn = Fighty.GetCurrentlyDisplayedTurnTransition();

                // Example: with the pose time at 0.5, frames at 0.4 then 0.6 fire this block once,
                // and the next frame starting at 0.6 does not.
                if (prevT <= FightyDraw.earlyChangePoseTime && currT > FightyDraw.earlyChangePoseTime)
                {
                    // initialStates, finalStates and desiredVelocities are read with the same
                    // index, so each position in them must describe the same fighter.
                    for (int i = 0; i < turn.initialStates.Length; i++)
                    {
                        Fighter.TurnState initialState = turn.initialStates[i];
                        Fighter.TurnState finalState = turn.finalStates[i];

                        // A fighter is skipped only when it is off the board at both the start and
                        // the end of the turn.
                        if (!initialState.isOffBoard || !finalState.isOffBoard)
                        {
                            if (initialState.pose == Fighter.Pose.KOed && finalState.pose == Fighter.Pose.KOed)
                            {
                                //  Don't trigger already-KO'd sounds.
                                continue;
                            }
                            // Outside a replay or the end of a turn, fighters frozen in the
                            // preview make no sound.
                            if (!Fighty.isReplaying && !Fighty.isTurnEnding && Fighty.FreezeInPreview(initialState.fighter))
                            {
                                continue;
                            }

                            // A staggering fighter makes no sound at this point, even if it has a
                            // move.
                            if (initialState.pose == Fighter.Pose.Staggering)
                            {
                            }
                            else if ((initialState.move == null && initialState.moveTurnIndex == 0)
                            || (null != initialState.move && FightMove.Code.Rest == initialState.move.CodeValue))
                            {
                                // Rest plays both for an idle fighter on turn index 0 and for an
                                // explicit Rest move. The selected fighter is heard at full volume
                                // and every other fighter at a quarter.
                                float volume = (initialState.fighter == Fighty.selectedFighter) ? 1f : 0.25f;
                                Play(Code.Rest, volume);
                            }
                            else if (null != initialState.move)
                            {
                                float volume = (initialState.fighter == Fighty.selectedFighter) ? 1f : 0.25f;
                                // Example: an unselected fighter stepping queues Step at 0.5 ×
                                // 0.25 = 0.125.
                                switch (initialState.move.CodeValue)
                                {
                                    case FightMove.Code.Step:
                                        // Fighters with these two profiles buzz instead of
                                        // stepping.
                                        if (initialState.fighter.profile == FighterContent.omidan || initialState.fighter.profile == FighterContent.aji)
                                        {
                                            Play(Code.Buzz, volume);
                                        }
                                        else
                                        {
                                            Play(Code.Step, 0.5f * volume);
                                        }
                                        break;
                                    // Dash can queue Step, Leap and Buzz in one frame; each code
                                    // has its own slot, so all of them play.
                                    case FightMove.Code.Dash:
                                        Play(Code.Step, 0.5f * volume);
                                        Play(Code.Leap, volume);
                                        if (initialState.fighter.profile == FighterContent.omidan || initialState.fighter.profile == FighterContent.aji)
                                        {
                                            Play(Code.Buzz, volume);
                                        }
                                        break;
                                    case FightMove.Code.Leap:
                                        // A leap sounds only on its first turn index.
                                        if (initialState.moveTurnIndex == 0)
                                        {
                                            Play(Code.Leap, volume);
                                        }
                                        break;
                                    case FightMove.Code.WindUp:
                                        // A wind-up makes a step sound only when the fighter also
                                        // has a nonzero desired velocity.
                                        if (turn.desiredVelocities[i] != IntVector2.Zero)
                                        {
                                            Play(Code.Step, 0.5f * volume);
                                        }
                                        break;
                                    case FightMove.Code.QuickPunch:
                                    case FightMove.Code.Throw:
                                    case FightMove.Code.StrongPunch:
                                    case FightMove.Code.Grab:
                                        // These strikes all queue the parry sound at half volume
                                        // with pitch 0.5; their impact sounds are chosen later, at
                                        // hitAnimT.
                                        Play(Code.Parry, 0.5f * volume, 0.5f);
                                        break;
                                    case FightMove.Code.Summon:
                                        // Summon ignores selection and always plays at full
                                        // volume.
                                        Play(Code.Summon, 1f);
                                        break;
                                    case FightMove.Code.Special:
                                        // The cast expects every move with code Special to be a
                                        // SpecialMove. Only spells aimed at one or all fighters
                                        // sound here: good effects use Cast, others BadMagic.
                                        SpecialMove sm = (SpecialMove)initialState.move;
                                        if (FightMagic.ShootCode.TargetFighter == sm.shootCode || FightMagic.ShootCode.TargetAllFighters == sm.shootCode)
                                        {
                                            if (sm.IsEffectGood)
                                            {
                                                Play(Code.Cast, volume);
                                            }
                                            else
                                            {
                                                Play(Code.BadMagic, volume);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }

                // At hitAnimT the outcomes of the turn sound. If one frame spans both trigger
                // times, both blocks run and their requests merge in the queue.
                if (prevT <= FightyDraw.hitAnimT && currT > FightyDraw.hitAnimT)
                {
                    for (int i = 0; i < turn.initialStates.Length; i++)
                    {
                        Fighter.TurnState initialState = turn.initialStates[i];
                        Fighter.TurnState finalState = turn.finalStates[i];

                        if (!initialState.isOffBoard || !finalState.isOffBoard)
                        {
                            if (initialState.pose == Fighter.Pose.KOed && finalState.pose == Fighter.Pose.KOed)
                            {
                                //  Don't trigger already-KO'd sounds.
                                continue;
                            }

                            if (null != initialState.move)
                            {
                                float volume = (initialState.fighter == Fighty.selectedFighter) ? 1f : 0.25f;
                                FightMove.Code mtype = initialState.move.CodeValue;
                                if (FightMove.Code.Throw == mtype)
                                {
                                    Play(Code.Throw, volume);
                                }
                            }

                            // KO plays at full volume for any fighter, and only on the turn that
                            // fighter becomes KOed.
                            if (initialState.pose != Fighter.Pose.KOed && finalState.pose == Fighter.Pose.KOed)
                            {
                                Play(Code.KO);
                            }
                        }
                    }

                    // Each attack gives at most one sound: blocked takes precedence over
                    // countered, countered over a grab attempt, and a grab attempt over a plain
                    // hit.
                    foreach (FightMove.AttackEffect attack in turn.attacks)
                    {
                        bool isFocus = Fighty.selectedFighter != null && (attack.source == Fighty.selectedFighter || attack.receiver == Fighty.selectedFighter);
                        float volume = isFocus ? 1f : 0.25f;

                        if (attack.blocked)
                        {
                            Play(Code.Block, volume);
                        }
                        else if (attack.countered)
                        {
                            // A counter sounds as a parry only when both fighters are found on the
                            // field and the receiver ends the turn where it started. The field
                            // indices must match the positions in the turn state arrays.
                            int receiverIndex = Fighty.theField.GetFighterIndex(attack.receiver);
                            int sourceIndex = Fighty.theField.GetFighterIndex(attack.source);

                            if (receiverIndex >= 0 && sourceIndex >= 0)
                            {
                                Fighter.TurnState receiverInitialState = turn.initialStates[receiverIndex];
                                Fighter.TurnState receiverFinalState = turn.finalStates[receiverIndex];

                                if (receiverInitialState.position == receiverFinalState.position)
                                {
                                    Play(Code.Parry, volume);
                                }
                            }
                        }
                        else if (attack.tryGrab)
                        {
                            // A grab attempt that misses makes no sound.
                            if (attack.hit)
                            {
                                Play(Code.Grab, volume);
                            }
                        }
                        else if (attack.hit)
                        {
                            // Damage above 1 plays the big hit at half volume; lighter hits reuse
                            // it at a quarter volume and pitch 0.5. For the selected fighter, a
                            // 1-damage hit queues 0.25 and a 2-damage hit 0.5.
                            if (attack.damage > 1)
                            {
                                Play(Code.BigHit, 0.5f * volume);
                            }
                            else
                            {
                                Play(Code.BigHit, 0.25f * volume, 0.5f);
                            }
                        }
                    }

                    {
                        //  Magic.
                        if (Fighty.selectedFighter != null)
                        {
                            // Auras are considered only for the selected fighter, and always at
                            // full volume.
                            List<FightMagic.Aura> auras = Fighty.GetAurasTargetingFighterInPreview(Fighty.selectedFighter);
                            foreach (FightMagic.Aura aura in auras)
                            {
                                if (aura.masterEffect.IsGood)
                                {
                                    Play(Code.Cast, 1f);
                                }
                                else
                                {
                                    Play(Code.BadMagic, 1f);
                                }
                            }
                        }

                        foreach (FightMagic.Trigger trig in turn.magics)
                        {
                            // Only triggers whose numTurns is zero make a sound, and only for the
                            // anim sets listed; other sets are silent.
                            if (trig.numTurns == 0)
                            {
                                switch (trig.AnimSet)
                                {
                                    case FightMagic.MagicAnimSet.Fireball:
                                    case FightMagic.MagicAnimSet.Scorch:
                                        Play(Code.FireWoosh, 1f);
                                        break;
                                    case FightMagic.MagicAnimSet.Shockwave:
                                        Play(Code.Shockwave, 1f);
                                        break;
                                    case FightMagic.MagicAnimSet.HeatRay:
                                        Play(Code.BadMagic, 1f);
                                        break;
                                    case FightMagic.MagicAnimSet.Whirlpool:
                                        Play(Code.Summon, 1f);
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // Each non-empty slot plays once with its stored pitch and pan and is then reset.
            // Starting at 1 skips None, which Play never queues.
            PendingPlay nullPP = new PendingPlay();

            for (int c = 1; c < pendingPlays.Length; c++)
            {
                PendingPlay pp = pendingPlays[c];
                if (pp.volume > float.Epsilon)
                {
                    Sound.Play(sounds[c], pp.volume, pp.pitch, pp.pan);

                    pendingPlays[c] = nullPP;
                }
            }
        }

        /// <summary>
        /// Requests are merged by code until the next flush: a new request replaces the pending one
        /// only if it is louder by more than float.Epsilon, and it brings its own pitch and pan.
        /// Example: Step at 0.125 then at 0.5 leaves 0.5; a later request at an equal volume is
        /// dropped. A volume of zero or below never queues, since an empty slot already holds 0.
        /// </summary>
        public static void Play(Code code, float volume = 1f, float pitch = 0f, float pan = 0f)
        {
            if (Code.None != code)
            {
                int index = (int)code;
                if (volume > pendingPlays[index].volume + float.Epsilon)
                {
                    pendingPlays[index] = new PendingPlay()
                        {
                            volume = volume,
                            pitch = pitch,
                            pan = pan,
                        };
                }
            }
        }

        /// <summary>
        /// Empties every slot, index 0 included, so nothing queued before this call plays at the
        /// next Update.
        /// </summary>
        public static void ClearPending()
        {
            PendingPlay nullPP = new PendingPlay();
            for (int i = 0; i < pendingPlays.Length; i++)
            {
                pendingPlays[i] = nullPP;
            }
        }
    }
}
