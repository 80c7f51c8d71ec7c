/*
 * Runs the magic objects that sit on the hex battlefield (moving balls, chariots and auras) and
 * decides which fighters their effects reach during a turn. TestMagicTriggers is run once per
 * movement phase over a transition's trigger list. It applies ball collisions, then triggers bound
 * to a fighter, then the area each remaining trigger paints on a hex map, and finally prunes
 * effects that other effects forbid. StepTurn advances clones of those triggers and stores the
 * survivors in the shared static triggers list, while Draw renders the transition's triggers.
 * DropTrigger, ShootTrigger and CastAura each clone a prototype trigger and fill in its owner and
 * placement.
 */
using Clunky;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TheGame
{
	public static partial class FightMagic
	{
		#region Magic effect definitions

		/// <summary>
		/// Registry of special moves; SetupPersistentEffect appends two entries per call.
		/// </summary>
		public static List<SpecialMove> allSpecials = new List<SpecialMove>();

		#endregion Magic effect definitions

		/// <summary>
		/// Replaced wholesale by StepTurn with the clones that survive the step, so references held
		/// to the old list or to its triggers do not see later turns.
		/// </summary>
		public static List<Trigger> triggers = new List<Trigger>();

		#region Core Update/Draw

		public static void Update()
		{
		}

		/// <summary>
		/// Skips a trigger that has never stepped a turn while animT is still at or below zero, so
		/// a newly spawned trigger appears only once the turn animation starts.
		/// </summary>
		public static void Draw(Fighty.FightyClock clock, Fighty.TurnTransition turnTransition)
		{
			foreach (FightMagic.Trigger t in turnTransition.magics)
			{
				if (t.numTurns > 0 || clock.animT > 0f)
				{
					t.Draw(clock.animT, turnTransition);
				}
			}
		}

		/// <summary>
		/// Steps a clone rather than the trigger itself, so the objects in transition.magics keep
		/// their pre-step state for anything still reading the transition. A clone whose StepTurn
		/// returns true has expired and is dropped.
		/// </summary>
		public static void StepTurn(Fighty.TurnTransition transition)
		{
			var nextTriggers = new List<Trigger>();
			foreach (Trigger oldTrigger in transition.magics)
			{
				Trigger newTrigger = oldTrigger.Clone();
				bool remove = newTrigger.StepTurn(transition);
				if (!remove)
					nextTriggers.Add(newTrigger);
			}

			triggers = nextTriggers;
		}

		/// <summary>
		/// Both specials share one aura prototype. Casting it on a single fighter costs baseTier
		/// and on all fighters baseTier + 1; for example, baseTier 2 gives tiers 2 and 3. The aura
		/// lasts six turns unless numAuraTurns says otherwise.
		/// </summary>
		public static void SetupPersistentEffect(string name, Effect effect, int baseTier, int numAuraTurns = 6)
		{
			var aura = Aura.CreatePrototype(name, effect, numAuraTurns);
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetFighter, aura, baseTier));
			allSpecials.Add(SpecialMove.NewInstant(ShootCode.TargetAllFighters, aura, baseTier + 1));
		}

		/// <summary>
		/// Skips fighters on the caster's team when the trigger is own-team immune. A fighter that
		/// already holds an instance from this same trigger object reuses it, so repeated hits do
		/// not stack; the reused instance is still appended to triggeredEffects again. Only a newly
		/// spawned instance runs the reaction pass over the fighter's other effects.
		/// </summary>
		public static void ApplyTriggerEffectToFighter(Trigger trig, Fighter.TurnState fighterState, Fighty.TurnTransition turnTransition, List<KeyValuePair<Fighter.TurnState, EffectInstance>> triggeredEffects)
		{
			if (trig.isOwnTeamImmune && trig.sourceFighter != null && trig.sourceFighter.team == fighterState.fighter.team)
				return;

			// Find if effect already has same source
			EffectInstance existing = fighterState.magicEffects.FirstOrDefault((EffectInstance e) => ReferenceEquals(e.sourceTrigger, trig));

			// If it doesn't find one, create one
			EffectInstance inst = existing;
			if (existing == null)
			{
				// SpawnEffect may return null, in which case the fighter gets nothing and nothing
				// is queued.
				inst = trig.SpawnEffect(fighterState);
				if (inst != null)
				{
					fighterState.magicEffects.Add(inst);

					// Check to see if this new instance changes the currently active versions of other effects.
					// This kind of effect is called a 'reaction' or 'reactant'.
					foreach (EffectInstance other in fighterState.magicEffects)
					{
						if (ReferenceEquals(other, inst))
							continue;

						// Mark the other as suppressed while calling 'OnOtherEffectTriggered'. This prevents infinite recursion.
						if (other.isSuppressed)
							continue;

						// isSuppressed marks an effect whose OnOtherEffectTriggered is already
						// running. If that callback leads back into this method, the check above
						// skips the effect instead of re-entering it. The flag is cleared once the
						// callback returns.
						other.isSuppressed = true;
						other.effect.OnOtherEffectTriggered(other, fighterState, inst, triggeredEffects, turnTransition);
						other.isSuppressed = false;
					}
				}
			}

			// Add the effect instance to the triggered effects
			if (inst != null)
				triggeredEffects.Add(new KeyValuePair<Fighter.TurnState, EffectInstance>(fighterState, inst));
		}

		/// <summary>
		/// Uses a trigger's paint function to decide which fighters are hit by the trigger.
		/// Applies the corresponding effects that result from the trigger..
		/// </summary>
		public static List<KeyValuePair<Fighter.TurnState, EffectInstance>> TestMagicTriggers(Fighty.TurnTransition turnTransition, Fighty.MagicEffectPhase phase)
		{
			// Collects every (fighter state, effect instance) pair applied during this phase. The
			// pairs are queued in the order the passes below apply them.
			var ret = new List<KeyValuePair<Fighter.TurnState, EffectInstance>>();

			// Copy triggers
			var trigsToProcess = new List<Trigger>(turnTransition.magics);

			// Check for ball collisions
			if (phase == Fighty.MagicEffectPhase.PreMove)
			{
				// Check for collisions with initial positions

				foreach (Trigger trig in turnTransition.magics)
				{
					// Only Ball triggers collide in the PreMove and PostMove phases, and their
					// collisions ignore the per-phase apply flags. In any other phase, balls fall
					// through to the bound and area passes like any other trigger.
					Ball ball = trig as Ball;
					if (ball == null)
						continue;

					List<int> postCollisionIndices;
					// The returned indices are used as indexes into finalStates, so effects attach
					// to each fighter's end-of-turn state.
					ball.DetectCollisionsPreMove(turnTransition.initialStates, turnTransition.finalStates, out postCollisionIndices);

					foreach (int i in postCollisionIndices)
					{
						var fighterState = turnTransition.finalStates[i];
						ApplyTriggerEffectToFighter(trig, fighterState, turnTransition, ret);
					}

					// Removing the ball from the copy keeps it out of the area pass. This is safe
					// inside the loop because the loop walks transition.magics, not the copy.
					trigsToProcess.Remove(trig);
				}
			}
			else if (phase == Fighty.MagicEffectPhase.PostMove)
			{
				// Check for collisions after the move

				foreach (Trigger trig in turnTransition.magics)
				{
					Ball ball = trig as Ball;
					if (ball == null)
						continue;

					List<int> postCollisionIndices;
					IntVector2 ballHitPosition;
					ball.DetectCollisionsPostMove(turnTransition.initialStates, turnTransition.finalStates, out postCollisionIndices, out ballHitPosition);

					foreach (int i in postCollisionIndices)
					{
						var fighterState = turnTransition.finalStates[i];
						ApplyTriggerEffectToFighter(trig, fighterState, turnTransition, ret);
					}

					trigsToProcess.Remove(trig);
				}
			}

			// Check for bound triggers to match a fighter
			foreach (Trigger trig in turnTransition.magics)
			{
				// Knocked-out fighters are skipped. A trigger that applies here is removed from
				// the copy, so it is not also tested by area below.
				foreach (Fighter.TurnState ts in turnTransition.finalStates)
				{
					if (ts.pose == Fighter.Pose.KOed)
						continue;

					if (!trig.IsBoundToFighter(ts.fighter))
						continue;

					if (!ShouldApplyTriggerAtPhase(trig, phase))
						continue;

					ApplyTriggerEffectToFighter(trig, ts, turnTransition, ret);

					trigsToProcess.Remove(trig);
				}
			}


			// Check for remaining triggers' spatial effects
			// Generate map
			FightField.HexTile[,] hexMap = Fighty.theField.CreateMap();

			// PostMove samples triggers at the end of their motion (t = 1) and other phases at the
			// start (t = 0). The PaintArea overrides below treat t above 0.5 as the moved
			// position.
			float triggerSamplingTime = phase == Fighty.MagicEffectPhase.PostMove ? 1f : 0f;
			foreach (Trigger trig in trigsToProcess)
			{
				if (!ShouldApplyTriggerAtPhase(trig, phase))
					continue;

				trig.PaintArea(hexMap, triggerSamplingTime);

				foreach (Fighter.TurnState fightState in turnTransition.finalStates)
				{
					if (!FightField.HasCollision(fightState))
						continue;

					bool isOutside;
					// A fighter is hit only if its position lies inside the map and on a tile this
					// trigger painted solid.
					bool isSolid = FightField.DetectEnvironment(fightState.position, hexMap, out isOutside);

					if (isOutside)
						continue;

					if (!isSolid)
						continue;

					ApplyTriggerEffectToFighter(trig, fightState, turnTransition, ret);
				}

				Array.Clear(hexMap, 0, hexMap.Length);
			}


			// Check the interactions of effects and other effects
			// Prune the effects that other effects disallow
			foreach (Fighter.TurnState fightState in turnTransition.finalStates)
			{
				if (fightState.pose == Fighter.Pose.KOed)
					continue;

				var effectsClone = new List<EffectInstance>(fightState.magicEffects);

				foreach (EffectInstance effect0 in effectsClone)
				{
					foreach (EffectInstance effect1 in effectsClone)
					{
						if (ReferenceEquals(effect0, effect1))
							continue;

						// If one effect allows another effect, nothing need be evaluated
						bool does = effect0.effect.AllowOtherEffect(effect0, fightState, effect1, turnTransition);
						if (does)
							continue;

						// Prune the effects from the resulting queue and effect list
						var instWrapper = ret.FirstOrDefault((KeyValuePair<Fighter.TurnState, EffectInstance> pair) => ReferenceEquals(pair.Value, effect1));
						ret.Remove(instWrapper);
						fightState.magicEffects.Remove(effect1);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Calculate based on the trigger's per-phase application flags.
		/// </summary>
		public static bool ShouldApplyTriggerAtPhase(Trigger trig, Fighty.MagicEffectPhase phase)
		{
			// Maps each phase to the trigger's matching flag; any phase not listed here never
			// applies the trigger.
			switch (phase)
			{
				case Fighty.MagicEffectPhase.PreFastMove:
					return trig.applyBeforePreMove;
				case Fighty.MagicEffectPhase.PreMove:
					return trig.applyBeforeMove;
				case Fighty.MagicEffectPhase.PostMove:
					return trig.applyAfterMove;
			}

			return false;
		}

		/// <summary>
		/// Places a fresh copy of the prototype at a fixed hex. Velocity is copied from the
		/// prototype.
		/// </summary>
		public static Trigger DropTrigger(Fighter sourceFighter, Trigger masterTrigger, IntVector2 position)
		{
			Trigger ret = masterTrigger.Clone();
			ret.position = position;
			ret.sourceFighter = sourceFighter;
			return ret;
		}

		/// <summary>
		/// The copy spawns GetShootSpawnDistance steps along direction and moves direction times
		/// the prototype's maxSpeed each turn. For example, a linear Ball (spawn distance 1,
		/// maxSpeed 2) shot with direction (1,0) starts at source + (1,0) with velocity (2,0). A
		/// Chariot (spawn distance 0, maxSpeed 4) starts on the source with velocity (4,0).
		/// </summary>
		public static Trigger ShootTrigger(Fighter sourceFighter, Trigger masterTrigger, IntVector2 source, IntVector2 direction)
		{
			Trigger ret = masterTrigger.Clone();
			ret.position = source + direction * ret.GetShootSpawnDistance();
			ret.velocity = direction * masterTrigger.maxSpeed;
			ret.sourceFighter = sourceFighter;
			return ret;
		}

		/// <summary>
		/// The prototype must be an Aura; otherwise the as-cast gives null and the next line
		/// throws.
		/// </summary>
		public static Trigger CastAura(Fighter sourceFighter, Trigger masterTrigger, Fighter targetFighter)
		{
			Aura ret = (masterTrigger.Clone()) as Aura;
			ret.sourceFighter = sourceFighter;
			ret.target = targetFighter;
			return ret;
		}

		/// <summary>
		/// Keeps only the first instance of each distinct effect in list order, so two instances of
		/// one effect from different triggers appear once. A null effect list yields an empty
		/// result.
		/// </summary>
		public static List<EffectInstance> CollectMagicEffectsOnFighter(int fighterIndex, Fighty.TurnTransition transition)
		{
			var ts = transition.finalStates[fighterIndex];

			var effs = new List<EffectInstance>();
			if (ts.magicEffects != null)
			{
				foreach (EffectInstance inst in ts.magicEffects)
				{
					if (!effs.Exists(e => e.effect == inst.effect))
					{
						effs.Add(inst);
					}
				}
			}

			return effs;
		}

		/// <summary>
		/// Adds to the appropriate narrative based on the fighter registered with the inst.
		/// </summary>
		public static void NarrateEffect(Fighty.TurnTransition turnTransition, EffectInstance inst, GetStringDelegate getNarration)
		{
			// The narratives list is indexed the same way as the transition's fighters, so the
			// narration lands under the fighter holding the effect.
			int index = turnTransition.GetIndex(inst.targetFighter);
			turnTransition.narratives[index].Add(getNarration);
		}

		/// <summary>
		/// Adds to the appropriate narrative based on the other fighter.
		/// </summary>
		public static void NarrateEffectToOther(Fighter other, Fighty.TurnTransition turnTransition, EffectInstance inst, GetStringDelegate getNarration)
		{
			// Don't show up in the narrative of the status holder
			if (other == inst.targetFighter)
				return;

			// Lets an effect narrate to a different fighter without the holder seeing the same
			// line twice.
			int index = turnTransition.GetIndex(other);
			turnTransition.narratives[index].Add(getNarration);
		}

		#endregion Core Update/Draw

		#region Trigger Classes

		/// <summary>
		/// Base for everything magic places on the field. The copy constructor copies every field,
		/// so each subclass only adds its own fields in its own copy constructor and Clone.
		/// </summary>
		public abstract class Trigger
		{
			public String baseName = "UNNAMED";

			/// <summary>
			/// Counts turns this trigger has stepped; 0 means it was spawned this turn, which Draw
			/// and the PaintArea overrides use to hide it before its first animation.
			/// </summary>
			public int numTurns;
			/// <summary>
			/// Turns left before expiry when positive. The default -1 (or any value up to 0) means
			/// StepTurn never expires the trigger on turn count.
			/// </summary>
			public int numTurnsRemaining = -1;

			public IntVector2 position = IntVector2.Zero;
			public IntVector2 velocity = IntVector2.Zero;

			public Effect masterEffect;

			public int maxSpeed;

			public Fighter sourceFighter;
			public bool isOwnTeamImmune;


			public MagicAnimSet animSet;

			/// <summary>
			/// Each flag lets the trigger act in one phase, as read by ShouldApplyTriggerAtPhase.
			/// All three start true.
			/// </summary>
			public bool applyBeforePreMove = true;
			public bool applyBeforeMove = true;
			public bool applyAfterMove = true;

			protected Trigger() { }

			/// <summary>
			/// Reference fields are assigned, not duplicated, so clones share the same Effect,
			/// source Fighter and anim set objects.
			/// </summary>
			protected Trigger(Trigger rhs)
			{
				baseName = rhs.baseName;
				masterEffect = rhs.masterEffect;
				numTurns = rhs.numTurns;
				numTurnsRemaining = rhs.numTurnsRemaining;

				position = rhs.position;
				velocity = rhs.velocity;

				maxSpeed = rhs.maxSpeed;

				sourceFighter = rhs.sourceFighter;
				isOwnTeamImmune = rhs.isOwnTeamImmune;

				animSet = rhs.animSet;

				applyBeforePreMove = rhs.applyBeforePreMove;
				applyBeforeMove = rhs.applyBeforeMove;
				applyAfterMove = rhs.applyAfterMove;
			}


			public abstract Trigger Clone();

			public abstract void Draw(float t, Fighty.TurnTransition turnTransition);

			public virtual void PaintArea(FightField.HexTile[,] hexMap, float t) { }

			/// <summary>
			/// Paints a fresh full-size map just for this query, so it costs a map allocation per
			/// call. The hex counts only if it is both painted solid and inside the map.
			/// </summary>
			public virtual bool IsTouching(IntVector2 hexPos, float t)
			{
				var hexMap = Fighty.theField.CreateMap();
				PaintArea(hexMap, t);
				bool isOutside;
				return FightField.DetectEnvironment(hexPos, hexMap, out isOutside) && !isOutside;
			}

			/// <summary>
			/// Default false means a plain trigger reaches fighters only through the area it
			/// paints.
			/// </summary>
			public virtual bool IsBoundToFighter(Fighter f) { return false; }

			/// <summary>
			/// Spawn is called twice: once as a null test, and the second result is what gets
			/// wrapped with this trigger and the target fighter.
			/// </summary>
			public virtual EffectInstance SpawnEffect(Fighter.TurnState targetState)
			{
				if (masterEffect.Spawn(this, targetState) != null)
					return new EffectInstance(masterEffect.Spawn(this, targetState), this, targetState.fighter);
				return null;
			}


			#region Information

			public virtual string Name { get { return baseName; } }


			/// <summary>
			/// Turn text appears only while a countdown is running. For example, 3 turns left reads
			/// "Expires after 3 turns.", 1 reads "Expires at the end of this turn.", and 0 or -1
			/// adds nothing.
			/// </summary>
			public virtual string Description
			{
				get
				{
					String ret = masterEffect.Description;
					if (CanBeStruck)
						ret += "\nVulnerable to strikes.";
					if (numTurnsRemaining > 0)
					{
						if (numTurnsRemaining == 1)
						{
							ret += "\nExpires at the end of this turn.";
						}
						else
						{
							ret += "\nExpires after " + numTurnsRemaining + " turns.";
						}
					}
					return ret;
				}
			}

			#endregion Information


			#region Operation

			/// <summary>
			/// Returns true when the trigger should be removed. With numTurnsRemaining 2, the first
			/// step leaves 1 and returns false, and the second leaves 0 and returns true. A
			/// non-positive count never returns true here.
			/// </summary>
			public virtual bool StepTurn(Fighty.TurnTransition turnTransition)
			{
				numTurns++;

				if (numTurnsRemaining > 0)
				{
					numTurnsRemaining--;
					return (numTurnsRemaining == 0);
				}

				return false;
			}

			public virtual void OnTransitionStart(Fighty.TurnTransition transition) { }

			public virtual void OnTransitionEnd(Fighty.TurnTransition transition) { }

			public virtual int GetShootSpawnDistance()
			{
				return 1;
			}


			public virtual bool CanBeStruck { get { return false; } }

			public virtual void OnStruck(FightMove.AttackEffect atk) { }

			#endregion Operation


			public virtual MagicAnimSet AnimSet { get { return animSet; } }
		}

		/// <summary>
		/// A moving trigger with three health pips. Strikes drain it, and its death or survival
		/// decides where the caster ends up when the transition finishes.
		/// </summary>
		public class Chariot : Trigger
		{
			public int maxHealth = 3;
			public int turnStartHealth = 3;
			public int health = 3;

			#region Construction

			protected Chariot() { }

			public static Chariot CreatePrototype(string baseName, Effect masterEffect)
			{
				return new Chariot
				{
					baseName = baseName,
					masterEffect = masterEffect,
					maxSpeed = 4,

					animSet = FightMagic.MagicAnimSet.Chariot
				};
			}

			public Chariot(Chariot rhs) : base(rhs)
			{
				maxHealth = rhs.maxHealth;
				turnStartHealth = rhs.turnStartHealth;
				health = rhs.health;
			}

			public override Trigger Clone()
			{
				return new Chariot(this);
			}

			#endregion Construction

			/// <summary>
			/// Invokes the delegate for each hex the chariot covers
			/// </summary>
			private delegate void HexPosDelegate(IntVector2 tilePos);
			/// <summary>
			/// Walks the chariot's footprint at time t. Position is interpolated along velocity,
			/// floored and snapped to a hex center. increment is the snapped heading, and
			/// sideIncrement and tailIncrement come from rotating that heading's sixth by one and
			/// two steps. Eight rows run from two increments behind center to one ahead: even rows
			/// give 3 tiles, odd rows are shifted by sideIncrement and give 2. That totals 4×3 +
			/// 4×2 = 20 calls, and a tile may repeat if increments overlap.
			/// </summary>
			private void ForEachEffectedTile(float t, HexPosDelegate del)
			{
				Vector2 pos = position.ToVector2() + velocity.ToVector2() * t;

				IntVector2 center = Hexy.SnapToHexCenter(IntVector2.FromVector2(pos, FloatToIntConversion.Floor));
				IntVector2 increment = Hexy.SnapIncrement(velocity);
				int sixth = Hexy.GetSixthFromIntVector2(increment);
				IntVector2 sideIncrement = Hexy.GetIncrementFromSixth((sixth + 1) % 6);
				IntVector2 tailIncrement = sideIncrement + Hexy.GetIncrementFromSixth((sixth + 2) % 6);

				IntVector2 topLeftPos = center - increment * 2 - tailIncrement;
				for (int i = 0; i < (3 + 2 + 2 + 1); ++i)
				{
					IntVector2 pos2 = topLeftPos + increment * (i / 2);
					int l = 3;
					if (i % 2 == 1)
					{
						pos2 += sideIncrement;
						l--;
					}

					for (int j = 0; j < l; ++j)
					{
						del.Invoke(pos2);
						pos2 += tailIncrement;
					}
				}
			}

			public override void PaintArea(FightField.HexTile[,] hexMap, float t)
			{
				// A chariot spawned this turn marks nothing at the start of the turn.
				if (numTurns == 0 && t < float.Epsilon)
					return;


				// t is snapped to 0 or 1, so the painted area is the footprint at the start or end
				// hex, never in between. Tiles outside the map are dropped.
				ForEachEffectedTile(t > 0.5f ? 1f : 0f, (IntVector2 tilePos) =>
				{
					IntVector2 hexMapCoords;
					if (FightField.IsInBounds(tilePos, hexMap, out hexMapCoords))
					{
						hexMap[hexMapCoords.X, hexMapCoords.Y] = FightField.HexTile.Solid;
					}
				});
			}

			#region Drawing

			public override void Draw(float t, Fighty.TurnTransition turnTransition)
			{
				ForEachEffectedTile(t, (IntVector2 tilePos) => Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(tilePos.ToVector2(), 0f), Color.Red, 0.75f));


				Vector2 pos = position.ToVector2() + velocity.ToVector2() * t;

				IntVector2 increment = Hexy.SnapIncrement(velocity);
				int sixth = Hexy.GetSixthFromIntVector2(increment);
				IntVector2 sideIncrement = Hexy.GetIncrementFromSixth((sixth + 1) % 6);
				IntVector2 tailIncrement = sideIncrement + Hexy.GetIncrementFromSixth((sixth + 2) % 6);

				// The sprite anchor is pushed down by the tail increment's vertical size, while
				// depth and the HP bar use the unshifted position.
				Vector2 posLow = pos + new Vector2(0f, Math.Abs(tailIncrement.Y));
				Vector3 mapPosHigh = Vector3.FromXyAndZ(pos, 0f);

				Vector2 drawPos = Camera.WorldToPixel(Vector3.FromXyAndZ(posLow, 0f));
				float drawScale = 0.4f * Camera.Zoom;

				Vector2 drawScale2 = new Vector2(drawScale, drawScale);

				Vector3 worldHigh = mapPosHigh;
				worldHigh.Y += 0.01f;
				worldHigh.Z = FightyDraw.fighterDrawDepthHeight;
				// The two depths come from nudging Y by ±0.01 at fighter height, so the two sprite
				// layers sort just either side of things standing on the chariot's own row.
				float drawDepthHigh = Camera.WorldToDrawDepth(worldHigh);

				Vector3 worldLow = mapPosHigh;
				worldLow.Y -= 0.01f;
				worldLow.Z = FightyDraw.fighterDrawDepthHeight;
				float drawDepthLow = Camera.WorldToDrawDepth(worldLow);

				Color color = Color.White;
				
				float spriteT = 1f;

				// The sprite is flipped whenever the chariot moves right or straight up/down (X
				// not negative).
				bool flip = velocity.X >= 0;

				if (numTurns == 0)
				{
					// On its spawn turn the sprite ramps from invisible to full over the first
					// hitAnimT of the animation.
					spriteT = (t / FightyDraw.hitAnimT).Limit(0f, 1f);
				}

				if (IsGoingToDie())
				{
					// A dying chariot then fades from full at hitAnimT to nothing at t = 1;
					// combined with the spawn ramp, the two factors multiply.
					spriteT *= 1f - ((t - FightyDraw.hitAnimT) / (1f - FightyDraw.hitAnimT)).Limit(0f, 1f);
				}

				// Tints red only while hovered and the active UI tool is the target tool able to
				// target magic triggers.
				if (ReferenceEquals(FightyUI.mouseOverTrigger, this) && FightyUI.theUI.picky == FightyUI.theTargetTool && TargetTool.CanTargetMagicTriggers())
					color = new Color(1f, 0f, 0f);

				// Draw it
				FightMagic.chariotLayer0FLAnim.DrawFrame(Clunky.World.spriteBatch, 0, drawPos, drawDepthLow, drawScale2, color, spriteT, flip, false, false);
				FightMagic.chariotLayer1FLAnim.DrawFrame(Clunky.World.spriteBatch, 0, drawPos, drawDepthHigh, drawScale2, color, spriteT, flip, false, false);

				FightyUI.TestMouseOverTrigger(FightMagic.chariotLayer0FLAnim, 0, drawPos, drawDepthLow, drawScale2.X, Vector2.Zero, 0, this);
				FightyUI.TestMouseOverTrigger(FightMagic.chariotLayer1FLAnim, 0, drawPos, drawDepthHigh, drawScale2.X, Vector2.Zero, 0, this);

				DrawHPBar(t, turnTransition, mapPosHigh);
			}

			public void DrawHPBar(float t, Fighty.TurnTransition turnTransition, Vector3 centerWorldPos)
			{
				FloatRectangle srcRect = FightyUI.spIcon.texture.Bounds;

				Vector2 iconCenter = Camera.WorldToPixel(centerWorldPos);
				Color barColor = new Color(1f, 0.1f, 0.1f);

				int i = 0;

				// Before hitAnimT the bar shows health from the start of the transition, then
				// switches to current health, so damage appears at the moment of the hit.
				int numfilled = t < FightyDraw.hitAnimT ? turnStartHealth : health;
				for (; i < numfilled; ++i)
				{
					FloatRectangle iconRect = srcRect;
					iconRect.corner1 *= 1.5f;
					iconRect.Offset(iconCenter);
					// Each icon is shifted by half its width, so consecutive pips overlap. Their
					// depth rises by 0.001 per pip, so later pips draw on top.
					iconRect.Offset(i * iconRect.Width * 0.5f, 0f);

					World.spriteBatch.DrawTexture2D(FightyUI.spIcon.texture, iconRect, srcRect, barColor, 0.9f + 0.001f * i);
				}

				// Empty pips fill from the current count up to maxHealth in the bar colour
				// darkened 80% toward black. Neither loop draws anything for a count at or below
				// zero.
				Color drainedColor = barColor.ColorLerp(Color.Black, 0.8f);
				for (; i < maxHealth; ++i)
				{
					FloatRectangle iconRect2 = srcRect;
					iconRect2.corner1 *= 1.5f;
					iconRect2.Offset(iconCenter);
					iconRect2.Offset(i * iconRect2.Width * 0.5f, 0f);

					World.spriteBatch.DrawTexture2D(FightyUI.spIcon.texture, iconRect2, srcRect, drainedColor, 0.9f + 0.001f * i);
				}
			}

			#endregion Drawing

			#region Information

			/// <summary>
			/// Depends on predictive animation value to determine if fighter should be effected. Used for UI.
			/// </summary>
			public override bool IsTouching(IntVector2 hexPos, float t)
			{
				// Unlike PaintArea, this uses the unsnapped t, so the UI can test against the
				// chariot's in-between positions.
				bool isTouching = false;

				ForEachEffectedTile(t, (IntVector2 p) => isTouching = (isTouching || (p == hexPos)));

				return isTouching;
			}

			public override string Description { get { return "Moves foward. Effects fighters on contact.\n" + base.Description; } }


			#endregion Information

			#region Operation

			/// <summary>
			/// Dies when out of health, or when the next position leaves the field and the velocity
			/// does not point toward the field's world center. For example, a chariot past the
			/// right edge moving right has a negative dot product and dies; moving left back in, it
			/// survives.
			/// </summary>
			private bool IsGoingToDie()
			{
				if (health <= 0)
					return true;

				if (!FightField.IsInBounds(position + velocity, Fighty.theField.hexMap))
				{
					var bounds = Hexy.GetHexMapWorldBounds();
					var center = bounds.Center;
					if (IntVector2.Dot(center - position, velocity) <= 0)
						return true;
				}
				return false;
			}

			public override bool StepTurn(Fighty.TurnTransition turnTransition)
			{
				// Death is decided from the pre-move position, because IsGoingToDie tests position
				// + velocity.
				bool die = IsGoingToDie();

				position += velocity;

				if (base.StepTurn(turnTransition))
					die = true;

				return die;
			}

			public override void OnTransitionStart(Fighty.TurnTransition transition)
			{
				// Snapshots health so DrawHPBar can show pre-hit pips during the early part of the
				// animation.
				turnStartHealth = health;
				base.OnTransitionStart(transition);
			}

			public override void OnTransitionEnd(Fighty.TurnTransition transition)
			{
				Fighter trigAuthor = sourceFighter;
				// The caster must be among the transition's fighters, since its index selects the
				// final state to overwrite.
				int trigAuthorIndex = transition.fighters.FirstIndexOf(trigAuthor);
				var s = transition.finalStates[trigAuthorIndex];

				// Die, reset the player to original position
				if (health <= 0)
				{
					// A destroyed chariot throws the caster into a leap from the chariot's
					// position back to the caster's initial position.
					s.position = s.fighter.initialPosition;
					s.velocity = IntVector2.Zero;
					s.isOffBoard = false;
					s.isInAir = true;
					s.pose = Fighter.Pose.Leaping;
					s.leapStart = position;
				}
				// Keep pushin'
				else
				{
					// A surviving chariot carries the caster one step ahead, off the board, moving
					// with the chariot's velocity.
					s.position = position + velocity;
					s.velocity = velocity;
					s.isOffBoard = true;
				}
			}

			#endregion Operation


			public override int GetShootSpawnDistance()
			{
				// Zero means a shot chariot spawns on the shooter's own hex.
				return 0;
			}

			public override bool CanBeStruck { get { return true; } }

			public override void OnStruck(FightMove.AttackEffect atk)
			{
				// Only an attack with no fighter receiver damages the chariot and marks the attack
				// as a hit.
				if (atk.receiver == null)
				{
					health -= atk.damage;
					atk.hit = true;
				}
			}
		}

		public partial class Ball : Trigger
		{
			/// <summary>
			/// Radius in hex increments: 0 covers only the ball's own hex, and n covers hexes
			/// within n increments.
			/// </summary>
			public int size;
			public BallMotionCode motionCode = BallMotionCode.Linear;
			public BallBounceCode bounceCode = BallBounceCode.Die;
			public List<PathPoint> pathPoints = new List<PathPoint>();

			#region Construction

			protected Ball() { }

			/// <summary>
			/// numTurns sets the expiry countdown, where the default -1 never expires. Only Linear
			/// motion gets maxSpeed 2. Other motion codes keep 0, so ShootTrigger gives them zero
			/// velocity.
			/// </summary>
			public static Ball CreatePrototype(string baseName, Effect masterEffect, BallMotionCode motion, BallBounceCode bounce, int size, int numTurns = -1, MagicAnimSet anim = MagicAnimSet.Fireball)
			{
				var trig = new Ball();
				trig.baseName = baseName;
				trig.masterEffect = masterEffect;
				trig.motionCode = motion;
				trig.bounceCode = bounce;
				trig.size = size;
				trig.numTurnsRemaining = numTurns;
				trig.animSet = anim;

				if (motion == BallMotionCode.Linear)
					trig.maxSpeed = 2;

				return trig;
			}

			public Ball(Ball rhs) : base(rhs)
			{
				size = rhs.size;
				motionCode = rhs.motionCode;
				bounceCode = rhs.bounceCode;
				pathPoints.Clear();
				// The clone gets its own path list holding the same entries.
				pathPoints.AddRange(rhs.pathPoints);
			}


			public override Trigger Clone()
			{
				return new Ball(this);
			}

			#endregion Construction

			public override void Draw(float t, Fighty.TurnTransition turnTransition)
			{
				// Hidden at the start of its spawn turn, matching PaintArea.
				if (numTurns == 0 && t < float.Epsilon)
					return;

				// Determine if a collision will occur
				List<int> collisionIndices;
				IntVector2 collisionHexPos;
				DetectCollisionsPostMove(turnTransition.initialStates, turnTransition.finalStates, out collisionIndices, out collisionHexPos);

				// A hit means either a fighter was struck or the ball stops somewhere other than
				// its straight-line destination.
				bool isHit = (collisionHexPos != position + velocity) || collisionIndices.Count > 0;

				// Set up position to draw relative to hex positions
				Vector2 drawPos;
				bool isBouncing = false;
				float moveReachT = 1f;
				Vector2 oldVelocity = velocity.ToVector2();

				// Calculate start position
				if (!isHit)
				{
					// Lerp from ball hex to destination hex
					drawPos = Vector2.Lerp(position.ToVector2(), collisionHexPos.ToVector2(), t);
				}
				else
				{
					// Bounce off or land on the hex it hit
					if (bounceCode == BallBounceCode.Bounce)
					{
						// A bouncing ball travels in its first half-turn to a point half a snapped
						// step short of the hit hex. In the second half it goes back to one full
						// step short. oldVelocity follows each leg's direction for the draw call.
						IntVector2 bounceBack = collisionHexPos - Hexy.SnapIncrement(velocity);
						IntVector2 bouncePhaseOneTaget = collisionHexPos - IntVector2.Scale(Hexy.SnapIncrement(velocity), 0.5f, FloatToIntConversion.Round);
						if (t < 0.5f)
						{
							// Moving to hex it hit
							drawPos = Vector2.Lerp(position.ToVector2(), bouncePhaseOneTaget.ToVector2(), t / 0.5f);
							var bouncePhaseOneVelocity = Hexy.SnapIncrement(bouncePhaseOneTaget - position);
							oldVelocity = bouncePhaseOneVelocity.ToVector2();
						}
						else
						{
							// Moving away from hit
							drawPos = Vector2.Lerp(bouncePhaseOneTaget.ToVector2(), bounceBack.ToVector2(), (t - 0.5f) / 0.5f);
							oldVelocity = Hexy.SnapIncrement(bounceBack - bouncePhaseOneTaget).ToVector2();
						}
					}
					// It will just land on it
					else
					{
						// A non-bouncing hit glides to the collision hex and stays there. For
						// linear motion with a shortened path, moveReachT is the collision
						// distance over the full velocity length, so arrival happens earlier in
						// the turn.
						isBouncing = bounceCode == BallBounceCode.Die;
						if (motionCode == BallMotionCode.Linear)
						{
							if ((velocity != IntVector2.Zero) && (collisionHexPos != position + velocity))
								moveReachT = IntVector2.Length(collisionHexPos - position) / IntVector2.Length(velocity);
						}

						if (t < moveReachT)
						{
							drawPos = Vector2.Lerp(position.ToVector2(), collisionHexPos.ToVector2(), t / moveReachT);
						}
						else
						{
							drawPos = collisionHexPos.ToVector2();
						}
					}
				}

				// Anim sets not listed here draw nothing for a ball.
				switch (animSet)
				{
					case MagicAnimSet.Fireball:
						DrawFireball(t, moveReachT, isBouncing, collisionHexPos, drawPos, oldVelocity);
						break;
					case MagicAnimSet.Shockwave:
						DrawShockwave(t, drawPos);
						break;
					case MagicAnimSet.Whirlpool:
						DrawWhirlpool(t, drawPos);
						break;
				}


				// While hovered, the area shown is the one painted at the start of the turn.
				if (this == FightyUI.mouseOverTrigger)
				{
					DrawEffectedArea(0f);
				}

				// Hover is tested only at the start of the animation, using the ball radius around
				// its current hex.
				if (t <= float.Epsilon)
				{
					if (IsTouchingBallAtPosition(FightyUI.GetMouseHex(0).GetXy(), position))
						FightyUI.TestMouseOverTrigger(0.0001f, this);
				}
			}

			public void DrawEffectedArea(float t)
			{
				FightField.HexTile[,] hexMap = Fighty.theField.CreateMap();
				PaintArea(hexMap, t);

				IntVector2 xy = IntVector2.Zero;
				// Painted tiles are green for a good effect and red otherwise.
				Color fillColor = masterEffect.IsGood ? new Color(0f, 0.9f, 0f) : new Color(0.9f, 0f, 0f);

				for (xy.Y = 0; xy.Y < hexMap.GetLength(1); ++xy.Y)
				{
					for (xy.X = 0; xy.X < hexMap.GetLength(0); ++xy.X)
					{
						if (hexMap[xy.X, xy.Y] == FightField.HexTile.Solid)
						{
							Vector3 worldPos = Vector3.FromXyAndZ(Hexy.HexMapCoordsToHexCenter(xy).ToVector2(), 0f);
							Hexy.DrawInWorldFromCenter(worldPos, fillColor, 1f);
						}
					}
				}
			}

			#region Information


			/// <summary>
			/// Whether a hex lies within the ball's size of the given ball position. Used for UI.
			/// </summary>
			/// <param name="hexPos"></param>
			/// <param name="ballPos"></param>
			/// <returns></returns>
			public bool IsTouchingBallAtPosition(IntVector2 hexPos, IntVector2 ballPos)
			{
				// Size 0 means only the ball's own hex counts.
				int distance = Hexy.GetDistanceInIncrements(hexPos, ballPos);
				return (distance <= size);
			}

			#endregion Information

			#region Operation

			public override void PaintArea(FightField.HexTile[,] hexMap, float t)
			{
				if (numTurns == 0 && t < float.Epsilon)
					return;

				// Before mid-turn the ball covers its starting hex, and from t above 0.5 it covers
				// the destination one step of velocity later.
				IntVector2 ballPos = position;
				if (t > 0.5f)
					ballPos += velocity;

				IntRectangle bounds = Hexy.GetHexMapBounds();

				IntVector2 ballMapCoords = Hexy.GetHexMapCoords(ballPos, bounds);

				// Size 0 or below paints at most the single hex under the ball, and only when it
				// lies inside the map.
				if (size <= 0)
				{
					if ((ballMapCoords.X >= 0) && (ballMapCoords.X < hexMap.GetLength(0)) &&
						(ballMapCoords.Y >= 0) && (ballMapCoords.Y < hexMap.GetLength(1)))
					{
						hexMap[ballMapCoords.X, ballMapCoords.Y] = FightField.HexTile.Solid;
					}
				}
				else
				{
					IntVector2 sampleMapCoords = IntVector2.Zero;
					// Scans a square of side 2·size + 1 map cells around the ball and paints only
					// cells whose hex center lies within size increments. For size 1, nine cells
					// are checked, but the square only bounds the search. Cells outside the map
					// are skipped row by row and column by column.
					int boxSideLength = size * 2 + 1;
					for (int y = 0; y < boxSideLength; ++y)
					{
						sampleMapCoords.Y = ballMapCoords.Y - size + y;
						if ((sampleMapCoords.Y >= 0) && (sampleMapCoords.Y < hexMap.GetLength(1)))
						{
							for (int x = 0; x < boxSideLength; ++x)
							{
								sampleMapCoords.X = ballMapCoords.X - size + x;
								if ((sampleMapCoords.X >= 0) && (sampleMapCoords.X < hexMap.GetLength(0)))
								{
									IntVector2 sampleMapPos = Hexy.HexMapCoordsToHexCenter(sampleMapCoords);
									if (Hexy.GetDistanceInIncrements(sampleMapPos, ballPos) <= size)
									{
										hexMap[sampleMapCoords.X, sampleMapCoords.Y] = FightField.HexTile.Solid;
									}
								}
							}
						}
					}
				}
			}

			#endregion Operation
		}

		#endregion Trigger Classes
	}
}
