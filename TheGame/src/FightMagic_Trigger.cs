/*
 * Defines battle effects that hook a fighter's attacks, plus two trigger kinds, Ray and Aura.
 * Effects run in OnAttacking (the attacker's side) or OnAttacked (the defender's side) and change
 * the passed AttackEffect or a fighter's meter, narrating the result to both fighters. Triggers
 * are built as prototypes through CreatePrototype and copied through Clone, which relies on each
 * copy constructor chaining to the base copy. A Ray draws a scorch or heat-ray animation along its
 * velocity and paints the hexes it covers solid. An Aura is bound to one fighter and reports
 * removal once that fighter is KOed.
 */
using System;
using System.Linq;
using Clunky;

namespace TheGame {
	public static partial class FightMagic {
		public partial class MeterChangeTargetOnBlocked : Effect {
			public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk,
				Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition) {
				// Acts only on a blocked attack that has a target. Both narrations run before the
				// meter change, so their lambdas read the same diff and meter that get applied.
				if (atk.blocked && targetState != null) {
					NarrateEffect(turnTransition, inst, () =>
						sourceState.fighter.name + "'s attack is blocked, and target " + targetState.fighter.name +
						" gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + 
						" because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					NarrateEffectToOther(targetState.fighter, turnTransition, inst, () =>
						targetState.fighter.name + " blocks " + sourceState.fighter.name + "'s attack and gets " + (diff > 0 ? "+" : "-") + Math.Abs(diff) + " " + Fighter.GetMeterName(meter) + " because " + 
						sourceState.fighter.name + " is under the effect of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					// The blocker's meter is the one changed. For example, with diff -2 on a
					// non-Hp meter the blocker loses 2 and the narration reads "-2".
					Fighter.ChangeMeter(targetState, meter, diff, turnTransition);
				}
			}

			/// <summary>
			/// Good for the fighter who carries the effect only when the blocker loses meter, that
			/// is, when diff is negative.
			/// </summary>
			public override bool IsGood { get { return diff < 0; } }
			/// <summary>
			/// An Hp meter maps to HpUp or HpDown by sign, and any other meter maps to SpUp or
			/// SpDown. A diff of zero falls to the Down tag.
			/// </summary>
			public override EffectTag Tag {
				get {
					if (meter == Fighter.StateMeter.Hp) {
						if (diff > 0) return EffectTag.HpUp;
						else return EffectTag.HpDown;
					}
					else {
						if (diff > 0) return EffectTag.SpUp;
						else return EffectTag.SpDown;
					}
				}
			}
		}
		public class CannotPush : Effect {
			public CannotPush() { }

			public override string Description {
				get { return "Effected fighter's strikes do not knock back."; }
			}
			public override void OnAttacking(EffectInstance inst, FightMove.AttackEffect atk,
				Fighter.TurnState sourceState, Fighter.TurnState targetState,
				Fighty.TurnTransition turnTransition) {
				// Only a positive push is cleared, and narration happens only in that case, so
				// attacks without knockback stay silent.
				if (atk.push > 0) {
					NarrateEffect(turnTransition, inst,
						() => sourceState.fighter.name + "'s attack cannot knock back " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					NarrateEffectToOther(targetState.fighter, turnTransition, inst,
						() => sourceState.fighter.name + "'s attack cannot knock back " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					atk.push = 0;
				}
			}
			/// <summary>
			/// Losing knockback hurts the fighter who carries this effect, so it is tagged as a
			/// movement penalty.
			/// </summary>
			public override bool IsGood { get { return false; } }
			public override EffectTag Tag { get { return EffectTag.MoveDown; } }
		}
		public class CannotBePushed : Effect {
			public CannotBePushed() { }

			public override string Description {
				get { return "Effected fighter cannot be knocked back by strikes."; }
			}
			/// <summary>
			/// Same check as CannotPush, but it fires from the defender's side, so it protects the
			/// fighter who carries it whoever attacks.
			/// </summary>
			public override void OnAttacked(EffectInstance inst, FightMove.AttackEffect atk,
				Fighter.TurnState sourceState, Fighter.TurnState targetState, Fighty.TurnTransition turnTransition) {
				if (atk.push > 0) {
					NarrateEffect(turnTransition, inst, () => sourceState.fighter.name + "'s attack cannot knock back " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					NarrateEffectToOther(targetState.fighter, turnTransition, inst,
						() => sourceState.fighter.name + "'s attack cannot knock back " + targetState.fighter.name + " because of " + inst.sourceTrigger.Name + " (caused by " + inst.sourceTrigger.sourceFighter.name + ").");
					atk.push = 0;
				}
			}
			public override bool IsGood { get { return true; } }
			public override EffectTag Tag { get { return EffectTag.MoveUp; } }
		}
		public class Ray : Trigger {
			/// <summary>
			/// Number of velocity steps the ray spans. PaintArea covers length + 1 hexes, counting
			/// the start.
			/// </summary>
			public int length;

			protected Ray() {
				length = 1;
				maxSpeed = 1;
			}
			/// <summary>
			/// The default numTurns of -1 is stored as is in numTurnsRemaining.
			/// </summary>
			public static Ray CreatePrototype(string baseName, Effect masterEffect, int length,
				int numTurns = -1, MagicAnimSet anims = MagicAnimSet.None) {
				var f = new Ray();
				f.baseName = baseName;
				f.masterEffect = masterEffect;
				f.length = length;
				f.numTurnsRemaining = numTurns;
				f.animSet = anims;
				return f;
			}
			
			public Ray(Ray rhs) : base(rhs) {
				length = rhs.length;
			}

			public override Trigger Clone() { return new Ray(this); }
			
			public override void Draw(float t, Fighty.TurnTransition turnTransition) {
				float startupTime = 0.5f; // How long will it sit in place before it start zooming?
				// On the first turn the ray stays hidden for the first half of t, then animates
				// over the remaining half.
				if (numTurns == 0 && t < startupTime) return; // invisible

				// Only Scorch and HeatRay draw anything. Every other anim set leaves the ray
				// invisible.
				switch (animSet) {
					case MagicAnimSet.Scorch:
						{
							float z = 12f; // Z-axis depth on hex grid
							var v1 = Vector3.FromXyAndZ(position.ToVector2(), z);
							var v2 = Vector3.FromXyAndZ((position + Hexy.SnapIncrement(velocity) * length).ToVector2(), z);
							// bring it back by a few pixels
							var offset = Vector3.FromXyAndZ(-0.33f * velocity.ToVector2(), 0);
							v1 += offset;
							v2 += offset;

							// Maps the second half of t onto 0..1. For example, t = 0.75 gives
							// (0.75 - 0.5) / 0.5 = 0.5, so the scorch sits halfway between v1 and
							// v2.
							float tLocal = TheMath.Limit((t - startupTime) / (1f - startupTime), 0, 1);
							var vInterp = Vector3.Lerp(v1, v2, tLocal);
							Vector2 pixelCenter = Camera.WorldToPixel(vInterp);
							var unitDir = Camera.WorldOffsetToViewNoZoom(
								Vector3.FromXyAndZ(velocity.ToVector2(), 0));
							// Since anim was drawn to pass W as +x and E as -x, we can do an arctan here
							// swapping x and y. I think that means: y=sin(angle), x=cos(angle),
							// so arctan is actually what we're computing since it is the inverse, right?
							float rotation = (float)Math.Atan2(unitDir.Y, unitDir.X);
							int frame = scorchAnim.RatioToFrame(tLocal);
							float scale = 0.5f * Camera.Zoom;
							var color = Color.White;
							float alpha = 1;
							float depth = 0.999f;
							scorchAnim.DrawFrameRotated(World.spriteBatch, frame,
								pixelCenter, depth,
								new Vector2(scale, scale), color, alpha, pixelCenter,
								rotation, false, false, false);
						}
						break;
				
				case MagicAnimSet.HeatRay:
					{
						// Drawing is cut off just before the end of the transition.
						if (t >= 0.99f) return; // stop drawing
						float z = 8.5f; // Z-axis depth on hex grid
						var v1 = Vector3.FromXyAndZ(position.ToVector2(), z);
						var v2IS = Hexy.SnapIncrement(velocity) * length;
						var v2 = Vector3.FromXyAndZ((position + v2IS).ToVector2(), z);
						// bring it back by a few pixels
						var offset = Vector3.FromXyAndZ(-0.2f * velocity.ToVector2(), 0);
						v1 += offset;
						
						// compute t in range [0,1], which picks the anim frame and the trailing
						// phase below; the ray is always drawn at v1, its start, not lerped.
						float tLocal = TheMath.Limit((t - startupTime) /
							(1f - startupTime), 0, 1);
						Vector2 pixelCenter = Camera.WorldToPixel(v1);
						var unitDir = Camera.WorldOffsetToViewNoZoom(
							Vector3.FromXyAndZ(velocity.ToVector2(), 0));
						// Since anim was drawn to pass W as +x and E as -x, we can do an arctan here
						// swapping x and y. I think that means: y=sin(angle), x=cos(angle),
						// so arctan is actually what we're computing since it is the inverse, right?
						float rotation = (float)Math.Atan2(unitDir.Y, unitDir.X);
						int frame = heatRayAnim.RatioToFrame(tLocal);
						// Pixel length of the heat-ray art at scale 1. lengthRatio below stretches
						// the art to the ray's actual on-screen length.
						float baseLength = 151; // 37.75 tiles * 4px/tile at 100% zoom
						float pixelLength = Camera.WorldOffsetToViewNoZoom(
							Vector3.FromXyAndZ(v2IS.ToVector2(), 0)).Length();
						float lengthRatio = pixelLength / baseLength;
						float scale = 0.5f * Camera.Zoom;
						// Stays 0 until tLocal reaches 0.5, then rises to 1. For example, tLocal
						// 0.75 gives phase 0.5, so the x scale is halfway between 1 and
						// lengthRatio and the y scale is 0.5 times scale. The y scale is floored
						// at 0.05.
						float trailLeadPhase =
							TheMath.Limit((tLocal - 0.5f) / 0.5f, 0, 1); // second half for trailing
						Vector2 scale2 = new Vector2(scale * TheMath.Lerp(1f, lengthRatio, trailLeadPhase),
							scale * Math.Max(0.05f, 1 - trailLeadPhase));
						var color = Color.White;
						float alpha = 1;
						float depth = 0.999f;
						heatRayAnim.DrawFrameRotated(World.spriteBatch, frame,
							pixelCenter, depth, scale2, color, alpha, pixelCenter,
							rotation, false, false, false);
						}
						break;
				}
			}

			public override void PaintArea(FightField.HexTile[,] hexMap, float t) {
				// Nothing is painted on the first turn before time starts moving.
				if (numTurns == 0 && t < float.Epsilon) return; // quit early

				var p = position;
				// Walks positions p, p + v, ..., p + length·v. For example, length 2 marks three
				// hexes. p advances before the bounds checks, so an off-map hex is skipped without
				// shifting the later ones.
				for (int i = 0; i <= length; i++) {
					var b = Hexy.GetHexMapBounds();
					var hexMapPos = Hexy.GetHexMapCoords(p, b);
					p += velocity;

					// Hexes outside the hexMap array are ignored rather than indexed.
					if (hexMapPos.X < 0 || hexMapPos.X >= hexMap.GetLength(0)) continue;
					if (hexMapPos.Y < 0 || hexMapPos.Y >= hexMap.GetLength(1)) continue;
					hexMap[hexMapPos.X, hexMapPos.Y] = FightField.HexTile.Solid;
				}
			}

			/// <summary>
			/// Rays spawn one hex away from the shooter, while an Aura spawns at distance 0.
			/// </summary>
			public override int GetShootSpawnDistance() { return 1; }
			public override string Description {
				get {
					return "Effects fighters on contact.\n" + base.Description;
				}
			}
		}
		public class Aura : Trigger {
			public Fighter target;

			protected Aura() { }

			public static Aura CreatePrototype(string baseName, Effect masterEffect,
				int numTurns = -1) {
				var f = new Aura();
				f.baseName = baseName;
				f.masterEffect = masterEffect;
				f.numTurnsRemaining = numTurns;
				return f;
			}

			public Aura(Aura rhs) : base(rhs) {
				target = rhs.target;
			}

			public override Trigger Clone() { return new Aura(this); }

			public override void Draw(float t, Fighty.TurnTransition turnTransition) {
			}


			/// <summary>
			/// Casting both sides to object makes this a reference comparison, so any equality
			/// operator defined on Fighter is bypassed.
			/// </summary>
			public override bool IsBoundToFighter(Fighter f) { return (object)f == (object)target; }

			public override int GetShootSpawnDistance() { return 0; }

			/// <summary>
			/// base.StepTurn is called even when the target is already KOed, so its turn
			/// bookkeeping still runs. Removal is requested if either condition holds. target must
			/// be set before this runs.
			/// </summary>
			public override bool StepTurn(Fighty.TurnTransition turnTransition) {
				bool remove = false;
				// Remove an Aura that is bound to a fighter if that fighter is removed
				if (target.state.pose == Fighter.Pose.KOed) remove = true;
				if (base.StepTurn(turnTransition)) remove = true;
				return remove;
			}

			public override string Description {
				get {
					return base.Description;
				}
			}
		}
	}
}
