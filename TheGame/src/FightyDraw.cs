/*
 * Draws the fight scene each frame: the hex grid, magic, every fighter's animated figure,
 * blockers, mouse-over picking and then the fight UI. Load must run first, because it acquires the
 * images and creates the outline and HUD sprite batches that every later draw call uses. For each
 * fighter, DrawFighter calls GetGhost to interpolate position and facing over the normalized turn
 * time t (0 to 1) and GetAnimatedPose to pick an animation, then adds move arrows, the
 * SelectionDisk with hp and stamina ticks, aura previews and the selection marker. The time
 * thresholds below split a turn into phases, and the pose, facing and meter code all switch at the
 * same points; hitAnimT (0.5) is where initial-state display gives way to final-state display.
 * Static state persists across frames: each fighter's lastDrawPosition for smoothing, and the
 * debris simulation with its turn snapshots for rewinds and replays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using Microsoft.Xna.Framework.Input;

namespace TheGame
{

public static class FightyDraw
{
	/// <summary>
	/// When true, grapple layers are tinted blue (layer 1) and red (layer 2), and held animations
	/// are drawn only on even whole values of Game.CurrentTime, so overlapping grapple sprites can
	/// be told apart.
	/// </summary>
	public static bool						debugDrawGrabs			= false;

	public static Animation					readyPose				= null;
	public static Animation					preJabPose				= null;
	public static Animation					jabPose					= null;
	public static Animation					windUpPose				= null;
	public static Animation					crossPose				= null;
	public static Animation					grabPose				= null;
	public static Animation					holdingPose				= null;
	public static Animation					heldPose				= null;
	public static Animation					staggerPose				= null;

	/// <summary>
	/// Phase boundaries in normalized turn time. Before earlyChangePoseTime the initial pose is
	/// always shown. Turning toward the intended facing completes at completeIntendedFacingTime.
	/// Poses that do not end early persist until lateChangePoseTime. At hitAnimT, the pose, ghost
	/// and meter code switch from the initial state to the final state.
	/// </summary>
	public static readonly float 			earlyChangePoseTime		= 0.1666f;
	public static readonly float 			completeIntendedFacingTime		= 0.3745f;
	public static readonly float 			lateChangePoseTime		= 3*0.125f; // = 0.375f;
	public static readonly float 			hitAnimT				= 4*0.125f; // = 0.5f;

	/// <summary>
	/// World height added to a fighter's (and a blocker's) position before computing draw depth, so
	/// the figure sorts as something standing on the hex rather than lying on the ground.
	/// </summary>
	public static readonly float			fighterDrawDepthHeight	= 8.0f;

	/// <summary>
	/// Live debris particles, a snapshot taken at the start of the current turn, and a snapshot
	/// from the turn before that. DrawDebris restores from these snapshots when time runs backward
	/// or replay toggles.
	/// </summary>
	public static Debris[]					debrisArray				= null;
	public static Debris[]					startTurnDebrisArray	= null;
	public static Debris[]					prevTurnDebrisArray		= null;
	public static Image						debrisTexture			= null;
	/// <summary>
	/// Wind is stored with the same three-way snapshot scheme as the debris arrays, so a restored
	/// snapshot also replays the same wind.
	/// </summary>
	public static Vector3					windDirection			= Vector3.UnitX;
	public static Vector3					startTurnWindDirection	= Vector3.UnitX;
	public static Vector3					prevTurnWindDirection	= Vector3.UnitX;
	/// <summary>
	/// Values from the last DrawDebris call. A change in any of them tells DrawDebris that it must
	/// rewind or roll snapshots instead of simply stepping forward.
	/// </summary>
	public static float						lastDebrisT				= 0;
	public static int						lastDebrisTurn			= 0;
	public static bool						isDebrisReplaying		= false;

	public static Image						hexOutlineImage			= null;
	/// <summary>
	/// Arrow images for DrawMoveArrow. The R image serves sixths 0 and 3, and the TR image serves
	/// the other four sixths, mirrored as needed.
	/// </summary>
	public static Image						moveArrowRImage			= null;
	public static Image						moveArrowTRImage		= null;
	public static Image						dashArrowRImage			= null;
	public static Image						dashArrowTRImage		= null;
	public static Image						dirArrowRImage			= null;
	public static Image						dirArrowTRImage			= null;

	/// <summary>
	/// The outline batch draws with depth enabled through the outline shader, for the outline pass
	/// of a hovered or targeted fighter. The HUD batch draws disks, icons, arrows and auras.
	/// </summary>
	public static Shader					outlineShader			= null;
	public static SpriteBatch				outlineSpriteBatch		= null;
	public static SpriteBatch				hudSpriteBatch			= null;

	/// <summary>
	/// A single disk instance is reused for every fighter. It keeps only loaded images and no
	/// per-fighter state, so sharing it is fine.
	/// </summary>
	public static SelectionDisk				disk					= new SelectionDisk();

	/// <summary>
	/// Draws the ground ring under a fighter: the preview-move icon, magic effect icons around it,
	/// and hp and stamina tick meters that animate between the turn's initial and final values.
	/// </summary>
	public class SelectionDisk
	{
		/// <summary>
		/// Each drawn layer raises the running depth by this amount, so later layers sort above
		/// earlier ones within one disk.
		/// </summary>
		readonly float depthPerLayer = 0.0001f;

		Image						diskImage;
		/// <summary>
		/// Eight images per array, loaded in l4..l1 then r1..r4 order. DrawTicks uses a centred run
		/// of these indices whose length is the stat's maximum.
		/// </summary>
		Image[]						hpTickFillings;
		Image[]						spTickFillings;
		Image[]						hpTickOutlines;
		Image[]						spTickOutlines;

		/// <summary>
		/// Must run before Draw. FightyDraw.Load calls it.
		/// </summary>
		public void Load()
		{
			diskImage				= ImageDepot.AcquireImage("Image/gui/disk/disk");

			hpTickFillings			= new Image[]
										{
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l4_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l3_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l2_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l1_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r1_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r2_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r3_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r4_filling"),
										};
			spTickFillings			= new Image[]
										{
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l4_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l3_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l2_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l1_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r1_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r2_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r3_filling"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r4_filling"),
										};
			hpTickOutlines			= new Image[]
										{
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l4_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l3_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l2_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_l1_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r1_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r2_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r3_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_hp_r4_outline"),
										};
			spTickOutlines			= new Image[]
										{
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l4_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l3_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l2_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_l1_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r1_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r2_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r3_outline"),
											ImageDepot.AcquireImage("Image/gui/disk/disk_sp_r4_outline"),
										};
		}

		/// <summary>
		/// Gathers the fighter's max, initial and final values and its on-hit losses from the turn
		/// transition. It then draws the move icon, magic icons, hp ticks and stamina ticks, in
		/// that order, each pass raising the shared depth.
		/// </summary>
		public void Draw(Fighty.TurnTransition turnTransition, int fighterIndex, float turnT, Vector3 worldPosition)
		{
			Fighter fighter					= turnTransition.fighters[fighterIndex];
			Fighter.TurnState initialState	= turnTransition.initialStates[fighterIndex];
			Fighter.TurnState finalState	= turnTransition.finalStates[fighterIndex];

			int		maxHp				= fighter.stats.maxHp;
			int		initialHp			= initialState.hp;
			int		finalHp				= finalState.hp;
			int		hpTakenOnHit		= turnTransition.damageTaken[fighterIndex];

			int		maxStamina			= fighter.stats.maxStamina;
			int		initialStamina		= initialState.stamina;
			int		finalStamina		= finalState.stamina;
			int		staminaStolen		= turnTransition.staminaStolen[fighterIndex];

			// Z is dropped to 0 so the disk stays on the ground under a leaping fighter whose
			// ghost is in the air.
			Vector3		diskPosition		= Vector3.FromXyAndZ(worldPosition.GetXy(), 0);
			Vector2		screenPosition		= Camera.WorldToPixel(diskPosition);

			FloatRectangle imageBounds		= diskImage.texture.Bounds;
			FloatRectangle screenBounds		= imageBounds;
			// Centres the disk image on the screen point, using half of corner1 as the half-size.
			// It then shrinks the disk when zoomed out, but never enlarges it past native size.
			screenBounds.Offset(screenPosition - imageBounds.corner1 * 0.5f);
			screenBounds.ScaleFromCenter(Math.Min(1, Camera.Zoom));

			float depth						= Camera.WorldToDrawDepth(diskPosition);

			// The preview-move icon is drawn at 45% of the disk size and raised by 4.5% of the
			// disk height.
			Image moveIcon					= FightyUI.GetIconForPreviewMove(fighter);
			if(moveIcon != null)
			{
				depth					+= depthPerLayer;
				FloatRectangle bounds	= screenBounds;
				bounds.ScaleFromCenter(0.45f);
				bounds.Offset(0,			screenBounds.Height * -0.045f);
				Color tint				= new Color(1,1,1, 1);
				FightyDraw.hudSpriteBatch.DrawTexture2D(moveIcon.texture, bounds, moveIcon.texture.Bounds, tint, depth);
			}

			List<FightMagic.EffectInstance> magicEffects	= FightMagic.CollectMagicEffectsOnFighter(fighterIndex, turnTransition);

			Dictionary<FightMagic.EffectInstance, FloatRectangle>
						  iconScreenBounds	= ComputeMagicIconScreenBounds(turnT, screenPosition, magicEffects);
			foreach(KeyValuePair<FightMagic.EffectInstance, FloatRectangle> pair in iconScreenBounds)
			{
				FightMagic.EffectInstance magicInstance = pair.Key;
				FloatRectangle bounds		= pair.Value;

				Image icon					= FightyUI.magicIcons[(int) magicInstance.effect.Tag];
				if(icon != null)
				{
					float opacity;
					float iconDepth;

					// The hovered icon is doubled in size, fully opaque and drawn at depth 1 to
					// sit above everything. Unlike the other icons, it does not advance the
					// running depth.
					if(magicInstance == FightyUI.mouseOverInfo.subObject)
					{
						iconDepth					= 1;
						opacity						= 1;
						bounds.ScaleFromCenter(2);
					}
					else
					{
						opacity						= FightyUI.GetMagicIconOpacity(magicInstance, turnT, initialState, finalState);
						depth						+= depthPerLayer;
						iconDepth					= depth;
					}

					FloatRectangle imageBounds2		= icon.texture.Bounds;
					Color tint = new Color(1,1,1, opacity);
					FightyDraw.hudSpriteBatch.DrawTexture2D(icon.texture, bounds, imageBounds2, tint, iconDepth);
				}
			}

			// Both meters share the running depth by ref, so the stamina layers sort above the hp
			// layers.
			DrawTicks(hpTickFillings,
					  hpTickOutlines,
					  maxHp, initialHp, finalHp, hpTakenOnHit,
					  turnT, screenBounds, imageBounds, ref depth);
			DrawTicks(spTickFillings,
					  spTickOutlines,
					  maxStamina, initialStamina, finalStamina, staminaStolen,
					  turnT, screenBounds, imageBounds, ref depth);
		}

		/// <summary>
		/// Draws one meter in four passes: dim background fillings for every slot, solid fillings
		/// for the current value, "extra" ticks between kill and the shown value (scaled and shaken
		/// while they animate), and finally all outlines. Ticks whose count falls between kill and
		/// the initial or final value are the ones that animate.
		/// </summary>
		void DrawTicks(Image[] tickFillings, Image[] tickOutlines,
					   int max, int initial, int final, int takenOnHit,
					   float turnT, FloatRectangle screenBounds, FloatRectangle imageBounds, ref float depth)
		{
			// Centres the used slots within the image array. Example: size 8, max 4 gives min = 4
			// - 2 = 2 and limit = min(6, 8) - 2 = 4, so indices 2..5 are used. With max 10, min =
			// max(0, 4 - 5) = 0 and limit = 8, so all slots are used and values are clamped to 8.
			int		size			= Math.Min(tickFillings.Count(), tickOutlines.Count());
			int		min				= Math.Max(0,    (size / 2) - (max / 2));
			int		limit			= Math.Min((min + max), size) - min;

			max						= TheMath.Limit(max,     0, limit);
			initial					= TheMath.Limit(initial, 0, limit);
			final					= TheMath.Limit(final,   0, limit);

			// The level the meter would have without the on-hit loss (final + takenOnHit), clamped
			// to the slot range.
			int		kill			= TheMath.Limit(final + takenOnHit, 0, limit);

			Color	color			= Color.White;

			// Blinking runs only outside previews. It toggles with the parity of CurrentTime × 5.
			// When blinking, an empty meter hides its background and outlines, and a nearly empty
			// one (at most 1 left) hides its first-half fillings.
			bool	isPreview		= Fighty.IsTurnPreviewPlaying || (turnT >= float.Epsilon && turnT <= 1);
			bool	blink			= !isPreview && ((int) (Game.CurrentTime * 5) % 2) == 0;
			bool	isAlmostEmpty	= (initial <= 1) && (max > 1);
			bool	isEmpty			= (initial <= 0) && (max > 0);

			int		t				= 0;

			if(!isEmpty || !blink)
			{
				// Background slots use a dark grey at half alpha, so unfilled capacity stays
				// visible behind the solid ticks.
				Color tint2					= new Color(0.25f,0.25f,0.25f,0.5f);
				for(; t < max; ++t)
				{
					Image tile				= tickFillings[t + min];
					depth					+= depthPerLayer;
					hudSpriteBatch.DrawTexture2D(tile.texture, screenBounds, imageBounds, tint2, depth);
				}
			}

			float shakeSize					= 0.015f;
			float shakeScale				= 1.1f;
			// Animated hp ticks shake upward (negative offset) and stamina ticks shake downward,
			// so the two meters move apart.
			float shakeDirection			= (tickFillings == hpTickFillings) ? -1.0f : 1.0f;

			t = 0;

			// First half of the turn: the meter shows the initial value, and ticks between kill
			// and initial animate. Example: initial 5, final 2, takenOnHit 1 gives kill 3, t0 = 3
			// solid ticks and 2 extra. Since kill < initial, fade runs 1 → 0, so at turnT 0.25
			// fade is 0.5, the extras are scaled 1.05 and pushed half the shake distance, and they
			// vanish at hitAnimT.
			if(turnT < FightyDraw.hitAnimT)
			{
				int t0						= Math.Min(kill, initial);

				if(!isAlmostEmpty || !blink)
				{
					for(; t < t0; ++t)
					{
						Image tile				= tickFillings[t + min];
						depth					+= depthPerLayer;
						hudSpriteBatch.DrawTexture2D(tile.texture, screenBounds, imageBounds, color, depth);
					}

					int extra					= Math.Max(kill, initial) - t0;
					// fade drives only the scale, the offset, and whether the extra ticks are
					// drawn at all. Their tint stays white. A gain (kill > initial) makes them
					// start displaced at 1.1 scale and settle into place.
					float fade					= turnT / FightyDraw.hitAnimT;
					if(kill < initial)
						fade					= 1-fade;

					if(fade > float.Epsilon)
					{
						FloatRectangle boundsE	= screenBounds;
						boundsE.ScaleFromCenter(TheMath.Lerp(shakeScale, 1, fade));
						boundsE.Offset(0, shakeDirection * TheGraphics.ViewportBounds.Height * shakeSize * (1 - fade));
						for(; t < (t0 + extra); ++t)
						{
							Image tileFill		= tickFillings[t + min];
							// Animated ticks use fixed depths 0.9 and 0.91, not the running depth,
							// so their outline stays just above their filling and both sit above
							// the normal layers.
							hudSpriteBatch.DrawTexture2D(tileFill.texture, boundsE, imageBounds, color, 0.9f);
							Image tileOut		= tickOutlines[t + min];
							hudSpriteBatch.DrawTexture2D(tileOut.texture, boundsE, imageBounds, color, 0.91f);
						}
					}
				}
			}
			else // Turn is 'resolving', change meter 'for real'
			{
				// Second half: the same scheme measured against final. With the example above, t0
				// = min(3, 2) = 2 and extra = 1. Since final < kill, fade = 1 - (turnT - 0.5) /
				// 0.5, so the tick lost on the hit shakes and disappears by turnT 1.
				int t0			= Math.Min(kill, final);
				for(; t < t0; ++t)
				{
					Image tile	= tickFillings[t + min];
					depth		+= depthPerLayer;
					hudSpriteBatch.DrawTexture2D(tile.texture, screenBounds, imageBounds, color, depth);
				}

				int extra				= Math.Max(kill, final) - t0;
				float fade				= (turnT - FightyDraw.hitAnimT) / (1-FightyDraw.hitAnimT);
				if(final < kill)
					fade				= 1-fade;

				if(fade > float.Epsilon)
				{
					FloatRectangle boundsE	= screenBounds;
					boundsE.ScaleFromCenter(TheMath.Lerp(shakeScale, 1, fade));
					boundsE.Offset(0, shakeDirection * TheGraphics.ViewportBounds.Height * shakeSize * (1 - fade));

					for(; t < (t0 + extra); ++t)
					{
						Image tileFill	= tickFillings[t + min];
						hudSpriteBatch.DrawTexture2D(tileFill.texture, boundsE, imageBounds, color, 0.9f);
						Image tileOut	= tickOutlines[t + min];
						hudSpriteBatch.DrawTexture2D(tileOut.texture, boundsE, imageBounds, color, 0.91f);
					}
				}
			}

			// Outlines are drawn last, so they sort above every filling drawn earlier for this
			// meter.
			if(!isEmpty || !blink)
			{
				t = 0;
				for(; t < max; ++t)
				{
					Image tile					= tickOutlines[t + min];
					depth						+= depthPerLayer;
					hudSpriteBatch.DrawTexture2D(tile.texture, screenBounds, imageBounds, color, depth);
				}
			}
		}

		/// <summary>
		/// Places effect icons on a flattened ellipse around the disk centre. The angle starts at
		/// -30° and steps 40° per icon that has an image, so nine icons fill the circle. The
		/// vertical radius is half the horizontal, and each icon's extent is one eighth of its
		/// texture size times the zoom, with height halved again. Dictionary.Add throws if the same
		/// effect instance appears twice.
		/// </summary>
		public static Dictionary<FightMagic.EffectInstance, FloatRectangle> ComputeMagicIconScreenBounds(float turnT, Vector2 diskScreenPosition, List<FightMagic.EffectInstance> effects)
		{
			Dictionary<FightMagic.EffectInstance, FloatRectangle> result = new Dictionary<FightMagic.EffectInstance, FloatRectangle>();

			float at						= -(float)Math.PI * (1.0f / 6.0f);
			float dat						=  (float)Math.PI * (2.0f / 9.0f);

			// The horizontal radius is 0.4 of half a hex width in screen pixels at the current
			// zoom.
			float zoomOutDistance			= 0.4f * Camera.TileXAxisScreen.X * Hexy.hexWidthTiles * 0.5f * Camera.Zoom;

			foreach(var effect in effects)
			{
				Image image					= FightyUI.magicIcons[(int) effect.effect.Tag];
				if(image != null)
				{
					Vector2 offset			= diskScreenPosition
											  + new Vector2((float) Math.Cos(at) * zoomOutDistance,
															-(float) Math.Sin(at) * 0.5f * zoomOutDistance);

					FloatRectangle	bounds	= image.texture.Bounds;
					FloatRectangle	pos		= bounds;
					Vector2			extent	= 0.5f * Camera.Zoom * 0.25f * (bounds.corner1 - bounds.corner0);
					extent.Y				*= 0.5f;
					pos.corner0				= offset - extent;
					pos.corner1				= offset + extent;

					result.Add(effect, pos);
					at						+= dat;
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Must run before any drawing. The outline batch gets depth testing and the outline shader,
	/// while the HUD batch uses defaults.
	/// </summary>
	public static void Load()
	{
		hexOutlineImage		= ImageDepot.AcquireImage("Image/gui/hexOutline2");
		moveArrowRImage		= ImageDepot.AcquireImage("Image/gui/moveArrowR");
		moveArrowTRImage	= ImageDepot.AcquireImage("Image/gui/moveArrowTR");
		dashArrowRImage		= ImageDepot.AcquireImage("Image/gui/dashArrowR");
		dashArrowTRImage	= ImageDepot.AcquireImage("Image/gui/dashArrowTR");
		dirArrowRImage		= ImageDepot.AcquireImage("Image/gui/dirArrowR");
		dirArrowTRImage		= ImageDepot.AcquireImage("Image/gui/dirArrowTR");

		disk.Load();

		outlineShader		= AssetStorage.LoadShader("Shaders/OutlineEffect");
		outlineSpriteBatch	= new SpriteBatch();
		outlineSpriteBatch.useDepth = true;
		outlineSpriteBatch.SetShader(outlineShader);
		hudSpriteBatch		= new SpriteBatch();
	}

	/// <summary>
	/// The order matters. BeginTestMouseOver must precede the fighter draws that call
	/// TestMouseOverFighter. The hex-based fallback pick runs after them, and EndTestMouseOver must
	/// finish before FightyUI.Draw reads the result.
	/// </summary>
	public static void Draw()
	{
		Hexy.DrawGrid();

		Fighty.FightyClock		clock				= Fighty.GetClock();

		// The fighters' alpha fades in over the first 20% of PreGo and out over the last 20% of
		// PostGo. Example: PostGo at phaseRatio 0.9 gives (1 - 0.9) / 0.2 = 0.5.
		float					fade				= 1.0f;
		float					fadeRate			= 0.2f;
		if(clock.phase == Fighty.FightyClock.Phase.PostGo)
			fade									= TheMath.Limit((1.0f - clock.phaseRatio) / fadeRate, 0.0f, 1.0f);
		else if(clock.phase == Fighty.FightyClock.Phase.PreGo)
			fade									= TheMath.Limit((clock.phaseRatio) / fadeRate, 0.0f, 1.0f);
		float					t					= clock.animT;

		bool					showHUD				= !GUI.hideAllGUIElements && !Fighty.isReplayingWholeFight;

		FightyUI.BeginTestMouseOver();

		Fighty.TurnTransition	theTurn				= Fighty.GetCurrentlyDisplayedTurnTransition();

		FightMagic.Draw(clock, theTurn);

		for(int i = 0; i < theTurn.fighters.Length; ++i)
		{
			DrawFighter(i, theTurn, t, showHUD, fade);
		}

		DrawBlockers();

		// When the target tool is active over a fighter, any sprite hit is discarded, so the hex
		// pick below still runs and can restrict the choice to valid targets.
		bool hasMouseOverObject		= FightyUI.pendingMouseOverObjectDepth > float.Epsilon;
		bool isTargeting			= false;
		if((FightyUI.pendingMouseOverFighter != null)
		&& (FightyUI.theUI.picky == FightyUI.theTargetTool)
		&& (Fighty.selectedFighter != null))
		{
			isTargeting				= true;
			hasMouseOverObject		= false;
		}

		// Falls back to picking the fighter standing on the hovered hex. States are taken from
		// before or after the turn midpoint, to match where fighters are drawn. KOed and off-board
		// fighters are never picked.
		if(!hasMouseOverObject && FightGameState.Instance.IsTopState && !FightyUI.theUI.IsMouseOverDescendant)
		{
			IntVector2 mouseHex		= FightyUI.GetMouseHex(0).GetXy();

			Fighter.TurnState[] states;
			if(clock.animT < 0.5f)
				states = theTurn.initialStates;
			else
				states = theTurn.finalStates;

			Fighter.TurnState maybe = states.FirstOrDefault(s => (s.position == mouseHex) && (s.pose != Fighter.Pose.KOed) && !s.isOffBoard);
			if(maybe != null)
			{
				if(!isTargeting || Fighty.IsValidTargetOf(maybe.fighter, Fighty.selectedFighter))
					FightyUI.pendingMouseOverFighter = maybe.fighter;
			}
		}

		FightyUI.EndTestMouseOver();

		FightyUI.Draw(clock);
	}

	/// <summary>
	/// Draws one fighter at time t. It builds its ghost, picks a pose animation (holding, held or
	/// ordinary), and then adds the HUD pieces: move arrows, attack results, disk, aura previews
	/// and the selection marker. alphaFade scales every sprite's alpha.
	/// </summary>
	public static void DrawFighter(int i, Fighty.TurnTransition turnTransition, float t, bool showHUD, float alphaFade)
	{
		Fighter					f			= turnTransition.fighters[i];
		Fighter.TurnState		a			= turnTransition.initialStates[i];
		Fighter.TurnState		b			= turnTransition.finalStates[i];

		// A fighter KOed at both ends of the turn is not drawn at all, and it registers no
		// mouse-over.
		if((a.pose == Fighter.Pose.KOed) && (b.pose == Fighter.Pose.KOed))
		{
			return;
		}

		List<FighterCollideInfo> collisions	= turnTransition.allCollisions.FindAll(c => c.fighter == f);

		// The selected fighter's final target decides both the target outline and the aura preview
		// further down.
		Fighter.TurnState selectedState		= turnTransition.finalStates.FirstOrDefault(s => s.fighter == Fighty.selectedFighter);
		Fighter selectedTarget				= (selectedState == null) ? null : selectedState.target;

		Fighter.Ghost g						= GetGhost(a, b, turnTransition.desiredVelocities[i], collisions, t);

		// Some light smoothing...
		if(Vector3.LengthSquared(g.position - f.lastDrawPosition) < 0.001f)
			g.position							= f.lastDrawPosition;
		else
			f.lastDrawPosition					= g.position;

		Vector3 worldPosition					= g.position;

		// Shifted by half a hex so the animation's draw origin lines up with the hex.
		Vector2 pos		= Camera.WorldToPixel(worldPosition + new Vector3(-Hexy.hexWidthTiles / 2, -Hexy.hexHeightTiles / 2, 0));
		// An off-board fighter is drawn 8 screen units along the Z-axis vector. One arriving on
		// the board slides from that offset to zero as t goes to 1.
		if(a.isOffBoard)
		{
			if(b.isOffBoard)
				pos	+= Camera.TileZAxisScreen * 8;
			else
				pos	+= Camera.TileZAxisScreen * 8 * (1 - t);
		}
		float	depth	= Camera.WorldToDrawDepth(g.position + new Vector3(0, 0, fighterDrawDepthHeight));

		Vector2 animScale	= new Vector2(0.5f * (float) Camera.Zoom, 0.5f * (float) Camera.Zoom);

		float opacity			= 1.0f;

		// A fighter being KOed stays opaque until t 0.5, then fades linearly to 0 by t 1 (t 0.75
		// gives 0.5). One returning from KO fades in linearly with t.
		if(b.pose == Fighter.Pose.KOed)
		{
			opacity					= TheMath.Limit(1.0f - (t - 0.5f) / 0.5f, 0.0f, 1.0f);
		}
		else if(a.pose == Fighter.Pose.KOed)
		{
			opacity					= t;
		}

		// The target outline applies only to the selected fighter's target, only while it has a
		// move order, and only when no tool is picked. The target mode decides. For adjacent-only,
		// it needs this fighter's initial hex to be adjacent to the selected fighter's final hex.
		bool facingOther			= false;
		if((f == selectedTarget)
		&& (Fighty.selectedFighter != null)
		&& (Fighty.selectedFighter.moveOrder != null)
		&& (FightyUI.theUI.picky == null))
		{
			switch(Fighty.selectedFighter.CurrentTargetMode)
			{
			case Fighter.TargetMode.NoOne:
			case Fighter.TargetMode.ManualFacing:
				break;
			case Fighter.TargetMode.Anyone:
			case Fighter.TargetMode.EnemyOnly:
			case Fighter.TargetMode.AllyOnly:
				facingOther				= true;
				break;
			case Fighter.TargetMode.AdjacentEnemyOnly:
				facingOther				= Hexy.IsAdjacent(a.position, selectedState.position);
				break;
			}
		}

		bool			addOutline					=	(((f == FightyUI.mouseOverFighter) && (FightyUI.CanSelectOrTargetWithPress(f)))
														 || (f == FightyUI.mouseOverFighterIcon));

		// Flash red after taking a hit.
		Color			color						= Color.White;
		// Red flash from t 0.51 to lerp(0.51, 1, 0.9) = 0.951, easing back to white. It happens if
		// hp dropped or on-hit damage was recorded.
		float			hitFlashStartT				= hitAnimT + 0.01f;
		float			hitFlashEndT				= TheMath.Lerp(hitFlashStartT, 1, 0.9f);
		if((t >= hitFlashStartT) && (t < hitFlashEndT))
		{
			if((b.hp < a.hp) || (turnTransition.damageTaken[i] > 0))
			{
				float	flashT						= (t - hitFlashStartT) / (hitFlashEndT - hitFlashStartT);
				color								= TheMath.ColorLerp(Color.Red, Color.White, flashT);
			}
		}

		// Which animation to play?
		if(f.profile.animProfile != null)
		{
			int				animFacingIndex		= Hexy.GetSixthFromVector2(g.facing);

			Fighter			target;
			Fighter.Pose	pose				= GetAnimatedPose(g, turnTransition, i, t, out target);
			// Grapple layers for a holder are drawn at its own position. Depth offsets of (layer +
			// 0.5) × 0.0001 interleave them with the held fighter's layers, which use layer ×
			// 0.0001.
			if(pose == Fighter.Pose.Holding && f.profile.animProfile.hasGrapplingAnims)
			{
				for(int layer = 0; layer < FighterContent.numGrappleLayers; ++layer)
				{
					Animation holdingAnim		= f.profile.animProfile.holdingAnims[layer];

					if(holdingAnim == null)
						continue;

					float holdingDepth			= depth + 0.0001f * (layer + 0.5f);

					if(debugDrawGrabs)
					{
						if(layer == 1)
							color				= Color.Blue;
						else if(layer == 2)
							color				= Color.Red;
					}
					
					holdingAnim.DrawFrame(World.spriteBatch, animFacingIndex, pos, holdingDepth, animScale, color, alphaFade * opacity, false, false, false);

					if((alphaFade * opacity) > float.Epsilon)
					{
						FightyUI.TestMouseOverFighter(holdingAnim, animFacingIndex, pos, holdingDepth, animScale.X, false, f);
					}
				}
			}
			else if(pose == Fighter.Pose.Held && f.profile.animProfile.hasGrapplingAnims)
			{
				// Find our animation...
				int						targetIndex	= Fighty.theField.fighters.IndexOf(target);
				List<FighterCollideInfo> targetCollisions
													=
					turnTransition.allCollisions.FindAll(c => c.fighter == target);

				Fighter.Ghost			targetGhost	= GetGhost(turnTransition.initialStates[targetIndex],
																turnTransition.finalStates[targetIndex],
																turnTransition.desiredVelocities[targetIndex],
																targetCollisions,
																t);

				Vector3					targetPos	= targetGhost.position;

				Vector2					targetPose	= Camera.WorldToPixel(targetPos + new Vector3(-Hexy.hexWidthTiles / 2, -Hexy.hexHeightTiles / 2, 0));
				depth								= Camera.WorldToDrawDepth(targetPos + new Vector3(0, 0, fighterDrawDepthHeight));

				animFacingIndex						= Hexy.GetSixthFromVector2(targetGhost.facing);

				if(!debugDrawGrabs || (((int)Game.CurrentTime) % 2) == 0)
				{
					for(int layer = 0; layer < FighterContent.numGrappleLayers; ++layer)
					{
						Animation heldAnim		= f.profile.animProfile.heldAnims[layer];
						if(heldAnim == null)
							continue;

						float heldDepth			= depth + 0.0001f * layer;
						if(debugDrawGrabs)
						{
							if(layer == 1)
								color				= Color.Blue;
							else if(layer == 2)
								color				= Color.Red;
						}
						heldAnim.DrawFrame(World.spriteBatch, animFacingIndex, targetPose,
												heldDepth,
												animScale, color, alphaFade * opacity, false, false, false);

						if((alphaFade * opacity) > float.Epsilon)
						{
							FightyUI.TestMouseOverFighter(heldAnim, animFacingIndex, pos, heldDepth, animScale.X, false, f);
						}
					}
				}
			}
			else
			{
				// Poses without their own animation fall back to the Ready animation.
				Animation		anim		= f.profile.animProfile.poseAnims[(int)pose];
				if(anim == null)
					anim					= f.profile.animProfile.poseAnims[(int)Fighter.Pose.Ready];

				bool			flipAnim	= false;

				// Three-frame animations hold only sixths 0, 1 and 4. The rest are mirrored: sixth
				// 2 uses frame 1 flipped, 3 uses frame 0 flipped, and 5 uses frame 2 (sixth 4's
				// frame) flipped.
				if(anim.FrameCount == 3)
				{
					switch(animFacingIndex)
					{
					case 0:
					case 1:
						break;
					case 2:
						animFacingIndex		= 1;
						flipAnim			= true;
						break;
					case 3:
						animFacingIndex		= 0;
						flipAnim			= true;
						break;
					case 4:
						animFacingIndex		= 2;
						break;
					case 5:
						animFacingIndex		= 2;
						flipAnim			= true;
						break;
					}
				}

				anim.DrawFrame(World.spriteBatch, animFacingIndex, pos, depth, animScale, color, alphaFade * opacity, flipAnim, false, true);

				// The outline is drawn as a second pass through the outline batch, 0.0001 deeper.
				// Hover outlines are white. Target outlines are green for the selected fighter's
				// team and red otherwise, and hover wins over target.
				if(showHUD)
				{
					bool outline = false;
					Color outlineColor = Color.White;
					float myOpacity	= alphaFade * opacity;

					if(addOutline)
					{
						outline = true;
					}
					else if(facingOther)
					{
						outline = true;
						outlineColor = (f.team == Fighty.selectedFighter.team) ? new Color(0, 0.75f, 0)
																			   : new Color(0.75f, 0, 0);
					}

					if(outline)
					{
						anim.DrawFrame(outlineSpriteBatch, animFacingIndex, pos, depth + 0.0001f, animScale, outlineColor, myOpacity, flipAnim, false, true);
					}
				}

				// Fully invisible figures do not take part in mouse-over testing.
				if((alphaFade * opacity) > float.Epsilon)
				{
					FightyUI.TestMouseOverFighter(anim, animFacingIndex, pos, depth, animScale.X, flipAnim, f);
				}
			}}

		// Show details of intended move.
		if(showHUD && ((f != Fighty.selectedFighter) || (FightyUI.theUI.picky == null)))
		{
			if(a.move != null)
			{
				switch(a.move.CodeValue)
				{
				// Step, WindUp and Dash arrows show the desired velocity from the starting hex.
				// Parry and Block show the final intended facing instead.
				case FightMove.Code.Step:
				case FightMove.Code.WindUp:
					{
						IntVector2 move		= turnTransition.desiredVelocities[i];
						DrawMoveArrow(a.position, move, Color.White, moveArrowRImage, moveArrowTRImage);
						break;
					}
				case FightMove.Code.Dash:
					{
						IntVector2 move		= turnTransition.desiredVelocities[i];
						DrawMoveArrow(a.position, move, Color.White, dashArrowRImage, dashArrowTRImage);
						break;
					}
				case FightMove.Code.Parry:
				case FightMove.Code.Block:
					{
						IntVector2 move		= b.intendedFacing;
						DrawMoveArrow(a.position, move, Color.White, dirArrowRImage, dirArrowTRImage);
						break;
					}
				}

				// Each attack arrow starts one step behind the attacked hex, so it points into
				// that hex. The fractional part of CurrentTime pulses it outward once per whole
				// unit of time.
				foreach(var attack in turnTransition.attacks)
				{
					if(attack.source == f)
					{
						float animateT		= (float) (Game.CurrentTime - Math.Floor(Game.CurrentTime));
						DrawMoveArrow(attack.position - attack.direction, attack.direction, Color.Red, dirArrowRImage, dirArrowTRImage, animateT);

						// The result label is shown only for the selected fighter, after hitAnimT.
						// Priority is: Parried, then Block, then a miss (Dodged if an enemy
						// started in the attacked hex with a Dash, else Miss), then Hit. A
						// successful grab shows no label.
						if((f == Fighty.selectedFighter) && (t >= hitAnimT))
						{
							String	message		= null;

							if(attack.countered)
								message			= "Parried";
							else if(attack.blocked)
								message			= "Block";
							else if(!attack.hit)
							{
								Fighter.TurnState[] states;
								states		= turnTransition.initialStates;

								if(states.FirstOrDefault(s => (s.position == attack.position) && (s.fighter.team != f.team) && (s.move != null) && (s.move.CodeValue == FightMove.Code.Dash)) != null)
									message		= "Dodged";
								else
									message		= "Miss";
							}
							else if(!attack.tryGrab)
								message			= "Hit";

							if(message != null)
							{
								// Over the second half, the label rises by 2% of the viewport
								// height and fades out. A black copy offset by (-1, 1) under it
								// acts as a shadow.
								float	otherT	= (t - hitAnimT) / (1 - hitAnimT);
								Vector2 at		= Vector2.Lerp(attack.position.ToVector2(), attack.position.ToVector2() - attack.direction.ToVector2(), 0.25f);
								Vector2 atPixel	= Camera.WorldToPixel(Vector3.FromXyAndZ(at, 9.0f));
								atPixel.Y		-= TheGraphics.ViewportBounds.Height * 0.02f * otherT;
								Color fadeIn	= new Color(1,1,1,1-otherT);
								Color fadeOut	= new Color(0,0,0,1-otherT);

								World.spriteBatch.DrawString(FightyUI.detailsFont, message, atPixel + new Vector2(-1,1), fadeOut, 0.98f);
								World.spriteBatch.DrawString(FightyUI.detailsFont, message, atPixel, fadeIn, 0.99f);
							}
						}
					}
				}
			}
		}

		// The disk follows the fighter's current state for off-board, not the transition states,
		// and it is hidden for other fighters while a tool is picked.
		if(showHUD && !f.state.isOffBoard)
		{
			if((FightyUI.theUI.picky == null) || (f == Fighty.selectedFighter))
			{
				disk.Draw(turnTransition, i, t, g.position);
			}
		}

		// Show all the magic effects currently on this guy...
		bool drawReverseFadeMagicEffects			= false;
		// Aura previews are shown for the end-of-turn highlighted fighter, for the selected
		// fighter, or for the selected fighter's target when the previewed special move is
		// triggered by an Aura.
		if(Fighty.isTurnEnding)
		{
			drawReverseFadeMagicEffects				= Fighty.IsCurrentEndOfTurnHighlight(f);
		}
		else
		if(Fighty.selectedFighter == f)
			drawReverseFadeMagicEffects				= true;
		else
			if(selectedTarget == f)
			{
				SpecialMove	preview					= selectedState.move as SpecialMove;
				if(preview != null)
				{
					drawReverseFadeMagicEffects		= ((preview.masterTrigger as FightMagic.Aura) != null);
				}
			}

		if(drawReverseFadeMagicEffects)
		{
			// Auras are shown one at a time, each in an equal slice of t from 0 to 0.7. Example
			// with 2 auras at t 0.42: globalit = 0.6, auraIndex = floor(1.2) = 1, localt = (0.6 -
			// 0.5) / 0.5 = 0.2.
			List<FightMagic.Aura> auras				= Fighty.GetAurasTargetingFighterInPreview(f);
			if((auras != null) && (auras.Count > 0))
			{
				int allCount						= auras.Count;
				float		allInterval				= 1.0f / allCount;
				float		displayAuraStartTime	= 0.1f;
				float		displayAuraPeakTime		= 0.2f;
				float		displayAuraPreStartTime	= 0;
				float		displayAuraEndTime		= 0.5f + displayAuraPeakTime;

				// Outside (0, 0.7] no aura is drawn.
				if((t > displayAuraPreStartTime) && (t <= (displayAuraEndTime + float.Epsilon)))
				{
					float	globalit				= TheMath.Limit((t - displayAuraPreStartTime) / (displayAuraEndTime - displayAuraPreStartTime), 0, 1);
					int		auraIndex				= TheMath.Limit(TheMath.FloatToInt(globalit * allCount, FloatToIntConversion.Floor),	0, allCount-1);
					float	localt					= TheMath.Limit((globalit - allInterval*auraIndex) / allInterval, 0, 1);

					FightMagic.Aura effect			= auras[auraIndex];
					FightMagic.EffectTag effectTag	= effect.masterEffect.Tag;
					Image image						= FightyUI.magicIcons[(int) effectTag];
					if(image != null)
					{
						// Ease-out rise from height 8 to 9 over the aura's slice. Opacity ramps in
						// over the first 10% of the slice and out over the last 20%.
						float zt					= (1.0f - (1-localt) * (1-localt));
						Vector2 effectPos			= Camera.WorldToPixel(g.position + new Vector3(0,0,8+zt));
						FloatRectangle imageBounds	= image.texture.Bounds;
						float scale					= 0.5f;
						Vector2 extent				= imageBounds.corner1 * scale * 0.5f;
						float auraOpacity			= TheMath.Limit(localt / displayAuraStartTime, 0, 1) * TheMath.Limit((1-localt) / displayAuraPeakTime, 0, 1);
						Color tint					= new Color(1,1,1, alphaFade * auraOpacity);
						hudSpriteBatch.DrawTexture2D(image.texture, new FloatRectangle(effectPos - extent, effectPos + extent), imageBounds, tint, depth);
						String description			= effect.Name;

						Vector2 labelPos			= effectPos;
						labelPos.Y					+= extent.Y;
						// The label is centred under the icon and snapped to whole pixels for
						// crisp text.
						labelPos.X					-= FightyUI.labelFont.MeasureString(description).X * 0.5f;
						labelPos					= IntVector2.FromVector2(labelPos).ToVector2();
						GUI.DrawText(description, labelPos, color, FightyUI.labelFont, depth+0.0001f);
					}
				}
			}
		}

		// Selection markers...
		if(showHUD && (f == Fighty.selectedFighter))
		{
			// The marker is drawn at a third of its texture size, bottom-centred above the fighter
			// at height 16. It bobs by its own height on a cosine with period 1 in CurrentTime.
			FloatRectangle	imageBoundsIndicatorD	= FightyUI.indicatorDIcon.texture.Bounds;
			FloatRectangle	worldBound				= imageBoundsIndicatorD;
			worldBound.corner1						= worldBound.corner1 * 0.33f;
			Vector2			screenBounds			= Camera.WorldToPixel(g.position + new Vector3(0,0,16));
			screenBounds.Y							+= (float) Math.Cos(Game.CurrentTime * 3.1415926535 * 2) * worldBound.Height;
			worldBound.Offset(screenBounds.X - worldBound.Width * 0.5f, screenBounds.Y - worldBound.Height);
			World.spriteBatch.DrawTexture2D(FightyUI.indicatorDIcon.texture, worldBound, imageBoundsIndicatorD, Color.White, 1);
		}
	}

	/// <summary>
	/// Chooses the animation pose at time t and returns, through target, the fighter that state
	/// refers to (initial state before hitAnimT, final after). Example: initial Jabbing, desired
	/// Ready, nonzero velocity, t 0.2: Jabbing ends early, so the desired Ready is used and then
	/// becomes Stepping.
	/// </summary>
	public static Fighter.Pose GetAnimatedPose(Fighter.Ghost g, Fighty.TurnTransition turnTransition, int i, float t, out Fighter target)
	{
		Fighter.Pose pose	= Fighter.Pose.Ready;
		target				= null;

		if(t > hitAnimT)
		{
			Fighter.TurnState finalState	= turnTransition.finalStates[i];
			target							= finalState.target;
			pose							= finalState.pose;
			// In the second half, the final pose is shown, but before t 0.99 a Ready pose becomes
			// QuickCasting (until 0.9) when that was desired, or Stepping when moving. The
			// QuickCasting swap stops the Stepping check from applying.
			if(t < 0.99f)
			{
				if(	(pose == Fighter.Pose.Ready)
				&& (turnTransition.desiredPoses[i] == Fighter.Pose.QuickCasting)
				&& (t < 0.9f))
				{
					pose					= Fighter.Pose.QuickCasting;
				}

				if(	(pose == Fighter.Pose.Ready)
				&& (turnTransition.desiredVelocities[i] != IntVector2.Zero))
				{
					pose					= Fighter.Pose.Stepping;
				}
			}
		}
		else
		{
			Fighter.TurnState initialState	= turnTransition.initialStates[i];
			target							= initialState.target;
			// In the first half, the initial pose holds until earlyChangePoseTime. Poses that
			// start early then take over at once, while others wait for lateChangePoseTime unless
			// the initial pose ends early.
			if(t < earlyChangePoseTime)
				pose						= initialState.pose;
			else
			{
				Fighter.Pose desiredPose	= turnTransition.desiredPoses[i];
				if(DoesPoseStartEarly(desiredPose))
					pose					= desiredPose;
				else
				{
					if((t < lateChangePoseTime)
					&& !DoesPoseEndEarly(initialState.pose))
						pose				= initialState.pose;
					else
					{
						pose				= desiredPose;
					}

					if((pose == Fighter.Pose.Ready)
					&& (turnTransition.desiredVelocities[i] != IntVector2.Zero))
					{
						pose				= Fighter.Pose.Stepping;
					}
				}
			}
		}

		return pose;
	}

	/// <summary>
	/// Draws count squares of side 8 × scale left to right, each with a white outline, and returns
	/// their total width so callers can chain segments. A count of zero or less draws nothing and
	/// returns 0.
	/// </summary>
	public static float DrawPointBar2(Vector2 pos, int count, float scale, Color tint, float depth)
	{
		FloatRectangle rect				= new FloatRectangle(pos, pos + new Vector2(8 * scale, 8 * scale));
		float width						= rect.Width;

		float move						= 0;
		for(int i = 0; i < count; ++i)
		{
			GUI.DrawRectAndOutline(hudSpriteBatch, rect, 1, tint, Color.White, depth);
			rect.corner0.X				+= width;
			rect.corner1.X				+= width;
			move						+= width;
		}

		return move;
	}
	/// <summary>
	/// Same as the square version, but each step is an icon sized by its texture bounds times
	/// scale.
	/// </summary>
	public static float DrawPointBar(Vector2 pos, Image icon, int count, float scale, Color tint, float depth)
	{
		FloatRectangle rect				= new FloatRectangle(pos, pos + new Vector2(icon.texture.Bounds.Width * scale, icon.texture.Bounds.Height * scale));
		FloatRectangle imageBounds		= icon.texture.Bounds;
		float width						= rect.Width;

		float move						= 0;
		for(int i = 0; i < count; ++i)
		{
			hudSpriteBatch.DrawTexture2D(icon.texture, rect, imageBounds, tint, depth);
			rect.corner0.X				+= width;
			rect.corner1.X				+= width;
			move						+= width;
		}

		return move;
	}

	/// <summary>
	/// Draws a segmented bar. For a loss: the final points in white, the on-hit points turning
	/// lostColor at t 1, and the remaining lost points lerping to lostColor over t. Example:
	/// initial 5, final 2, taken 1 gives 2 white, 1 hit and 2 fading.
	/// </summary>
	public static void DrawPointBar(Vector2 pos, Image icon, float t, int initialPoints, int finalPoints, int takenOnHit, Color lostColor, Color gainedColor)
	{
		float scale						= 0.5f;
		float depth						= 0;
		int expectedFinal				= finalPoints + takenOnHit;
		Color color						= Color.White;

		if(initialPoints >= finalPoints)
		{
			float move0					= DrawPointBar(pos, icon, finalPoints, scale, color, depth);
			float move1					= DrawPointBar(pos + new Vector2(move0, 0), icon, takenOnHit, scale, (t < 1) ? color : lostColor, depth);

			DrawPointBar(pos + new Vector2(move0 + move1, 0), icon, initialPoints - expectedFinal, scale, TheMath.ColorLerp(color, lostColor, t), depth);
		}
		else
		{
			// For a gain, a hit taken shows final plus the lost segment once t reaches 1.
			// Otherwise the initial points are followed by the gained points, whose alpha rises
			// with t (t × 255).
			if((takenOnHit > 0) && (t >= 1))
			{
				float move0					= DrawPointBar(pos, icon, finalPoints, scale, color, depth);
				float move1					= DrawPointBar(pos + new Vector2(move0, 0), icon, takenOnHit, scale, (t < 1) ? color : lostColor, depth);
			}
			else
			{
				float move0					= DrawPointBar(pos, icon, initialPoints, scale, color, depth);

				// t	: gainedbars displayed
				Color tCol					= gainedColor;
				tCol.A						= (byte) (t * 255);
				DrawPointBar(pos + new Vector2(move0, 0), icon, expectedFinal - initialPoints, scale, tCol, depth);
			}
		}
	}

	/// <summary>
	/// Square-based version of the segmented bar. It also pads with dull squares up to maxCount,
	/// with gained squares brightening from black toward a lightened copy of the colour.
	/// </summary>
	public static void DrawPointBar2(Vector2 pos, Color color, float t, int initialPoints, int finalPoints, int takenOnHit, int maxCount)
	{
		float scale						= 1.0f;
		float depth						= 0;
		int expectedFinal				= finalPoints + takenOnHit;
		Color dull						= Color.Black;
		Color white						= TheMath.ColorLerp(color, Color.White, 0.2f);

		if(initialPoints >= finalPoints)
		{
			float move0					= DrawPointBar2(pos, finalPoints, scale, color, depth);
			float move1					= DrawPointBar2(pos + new Vector2(move0, 0), takenOnHit, scale, (t < 1) ? color : dull, depth);

			move0						+= DrawPointBar2(pos + new Vector2(move0 + move1, 0), initialPoints - expectedFinal, scale, TheMath.ColorLerp(color, dull, t), depth);
			DrawPointBar2(pos + new Vector2(move0 + move1, 0), maxCount - initialPoints, scale, dull, depth);
		}
		else
		{
			float move0						= 0;
			if((takenOnHit > 0) && (t >= 1))
			{
				move0						= DrawPointBar2(pos, finalPoints, scale, color, depth);
				float move1					= DrawPointBar2(pos + new Vector2(move0, 0), takenOnHit, scale, (t < 1) ? color : dull, depth);
			}
			else
			{
				move0						= DrawPointBar2(pos, initialPoints, scale, color, depth);

				// t	: gainedbars displayed
				move0						+= DrawPointBar2(pos + new Vector2(move0, 0), expectedFinal - initialPoints, scale, TheMath.ColorLerp(dull, white, t), depth);
			}
			DrawPointBar2(pos + new Vector2(move0, 0), maxCount - expectedFinal, scale, dull, depth);
		}
	}

	/// <summary>
	/// Simulates and draws 100 debris particles drifting on a wandering wind. The simulation
	/// advances in fixed steps of 1/120 of a turn, and each step seeds Random with its step index,
	/// so restoring a snapshot and replaying the same t range reproduces the same motion.
	/// </summary>
	public static void DrawDebris(float t, float animFade)
	{
		int density				= 120;
		
		// Step indices reached so far: t 0.5 gives step 60, and the steps between the last and the
		// current index are simulated.
		int tInt				= TheMath.FloatToInt(t * density, FloatToIntConversion.Floor);
		int lastDebrisTInt		= TheMath.FloatToInt(lastDebrisT * density, FloatToIntConversion.Floor);

		IntBox bounds;
		bounds					= new IntBox();
		bounds.corner1.X		= Fighty.theField.hexMap.GetLength(0) * Hexy.hexWidthTiles;
		bounds.corner1.Y		= Fighty.theField.hexMap.GetLength(1) * Hexy.hexRowHeightTiles;

		// Lazy setup with seed 0, so the initial layout is the same every run. All three arrays
		// start as identical copies.
		if(debrisArray == null)
		{
			Random			random			= new Random(0);

			debrisArray						= new Debris[100];
			startTurnDebrisArray			= new Debris[100];
			prevTurnDebrisArray				= new Debris[100];
			debrisTexture					= ImageDepot.AcquireImage("ninjaStar1");
			for(int i = 0; i < debrisArray.Length; ++i)
			{
				debrisArray[i]				= new Debris();
				debrisArray[i].pos			=
						new Vector3((float)random.NextDouble() * bounds.SpanX,
									(float)random.NextDouble() * bounds.SpanY,
									(float)random.NextDouble() * bounds.SpanZ)
						+ bounds.Min.ToVector3();
				debrisArray[i].vel			= Vector3.Zero;
				startTurnDebrisArray[i].pos	= debrisArray[i].pos;
				startTurnDebrisArray[i].vel	= debrisArray[i].vel;
				prevTurnDebrisArray[i].pos	= debrisArray[i].pos;
				prevTurnDebrisArray[i].vel	= debrisArray[i].vel;
			}
		}

		// Runs when time ran backward or replay mode toggled. Entering replay restores the
		// previous-turn snapshot, and rewinding within the same turn restores the start-of-turn
		// snapshot. Otherwise a new turn began, so the snapshots roll: the previous one takes the
		// old start, and the start takes the live state.
		if((t < lastDebrisT) || (Fighty.isReplaying != isDebrisReplaying))
		{
			if(Fighty.isReplaying)
			{
				for(int i = 0; i < debrisArray.Length; ++i)
				{
					debrisArray[i].pos						= prevTurnDebrisArray[i].pos;
					debrisArray[i].vel						= prevTurnDebrisArray[i].vel;
				}
				windDirection								= prevTurnWindDirection;
			}
			else if(lastDebrisTurn == Fighty.numTurns)
			{
				for(int i = 0; i < debrisArray.Length; ++i)
				{
					debrisArray[i].pos						= startTurnDebrisArray[i].pos;
					debrisArray[i].vel						= startTurnDebrisArray[i].vel;
				}
				windDirection								= startTurnWindDirection;
			}
			else
			{
				for(int i = 0; i < debrisArray.Length; ++i)
				{
					prevTurnDebrisArray[i].pos				= startTurnDebrisArray[i].pos;
					prevTurnDebrisArray[i].vel				= startTurnDebrisArray[i].vel;

					startTurnDebrisArray[i].pos				= debrisArray[i].pos;
					startTurnDebrisArray[i].vel				= debrisArray[i].vel;
				}
				prevTurnWindDirection						= startTurnWindDirection;
				startTurnWindDirection						= windDirection;
			}
		}

		// Only forward progress is simulated. Without a rewind, a later t with the same step index
		// draws the state unchanged.
		if(tInt > lastDebrisTInt)
		{
			float dt							= 1.0f / density;
			for(int t_i = lastDebrisTInt; t_i < tInt; ++t_i)
			{
				// Move wind a little...
				Random			qr					= new Random(t_i);
				Vector3			qrGauge				= new Vector3(2 * (float) qr.NextDouble(), 2 * (float) qr.NextDouble(), 2 * (float) qr.NextDouble()) - new Vector3(1,1,1);
				// Each step nudges the wind by up to ±10/120 per axis and renormalizes it, so it
				// wanders slowly.
				windDirection						= Vector3.GetNormalized(windDirection + 10 * qrGauge * dt);

				// And the debris...
				for(int i = 0; i < debrisArray.Length; ++i)
				{
					Vector3 newVelGauge				= new Vector3(2 * (float) qr.NextDouble(), 2 * (float) qr.NextDouble(), 2 * (float) qr.NextDouble()) - new Vector3(1,1,1);
					// The new velocity blends the wind, five times the old velocity and
					// per-particle noise, then is normalized and scaled, so its length is always
					// 10.
					debrisArray[i].vel				= 10 * Vector3.GetNormalized(windDirection + 5 * debrisArray[i].vel + 100 * newVelGauge * dt);

					debrisArray[i].pos				+= debrisArray[i].vel * dt;

					// X and Y wrap to the opposite edge of the field, while Z is clamped.
					if(debrisArray[i].pos.X < bounds.MinX)
						debrisArray[i].pos.X		= bounds.MaxX;
					else if(debrisArray[i].pos.X > bounds.MaxX)
						debrisArray[i].pos.X		= bounds.MinX;

					if(debrisArray[i].pos.Y < bounds.MinY)
						debrisArray[i].pos.Y		= bounds.MaxY;
					else if(debrisArray[i].pos.Y > bounds.MaxY)
						debrisArray[i].pos.Y		= bounds.MinY;

					if(debrisArray[i].pos.Z < bounds.MinZ)
						debrisArray[i].pos.Z		= bounds.MinZ;
					else if(debrisArray[i].pos.Z > bounds.MaxZ)
						debrisArray[i].pos.Z		= bounds.MaxZ;
				}
			}
		}

		FloatRectangle imageBounds	= debrisTexture.texture.Bounds;
		Color color					= new Color(1,1,1, animFade);
		for(int i = 0; i < debrisArray.Length; ++i)
		{
			Vector2 pixelPosition	= Camera.WorldToPixel(debrisArray[i].pos);
			float depth				= Camera.WorldToDrawDepth(debrisArray[i].pos);

			// Maps draw depth in [0.501, 0.502] to a size factor from 0.5 to 1, clamping outside
			// that band. Sprites are therefore 5 to 10 pixels (depth 0.5015 gives 7.5).
			float distCamera        = 0.5f + 0.5f * (TheMath.Limit(depth, 0.501f, 0.502f) - 0.501f) / 0.001f;
			Vector2 scale			= new Vector2(10 * distCamera, 10 * distCamera);
			World.spriteBatch.DrawTexture2D(debrisTexture.texture, new FloatRectangle(pixelPosition, pixelPosition + scale), imageBounds, color, depth);
		}

		// Stored for the next call's rewind check and step range.
		lastDebrisT					= t;
		lastDebrisTurn				= Fighty.numTurns;
		isDebrisReplaying			= Fighty.isReplaying;
	}

	/// <summary>
	/// A value type, so the copies between the live and snapshot arrays copy position and velocity
	/// field by field.
	/// </summary>
	public struct Debris
	{
		public Vector3				pos;
		public  Vector3				vel;
	}

	/// <summary>
	/// Debug drawing of a ghost as a polygon in the fighter's colour, with depth taken at height 5.
	/// The selected fighter gets a white outline, and the selected fighter's target gets a green or
	/// red outline with a thinner black one drawn 0.1 deeper.
	/// </summary>
	public static void DebugDrawGhost(Fighter.Ghost g)
	{
		Vector3						ghostFrontVec			= Vector3.FromXyAndZ(Vector2.GetNormalized(g.facing) * (Hexy.hexHeightTiles / 2), 0);
		Vector3						ghostLeftVec			= Vector3.FromXyAndZ(TheMath.Vector2Rotate90(new Vector2(ghostFrontVec.X, ghostFrontVec.Y)), 0);
		Vector3						worldPosition			= g.position;

		PolygonFace face						= new PolygonFace();
		Vector2		pixelPoint0					= Camera.WorldToPixel(worldPosition - ghostLeftVec * 0.25f - ghostFrontVec * 0.125f);
		Vector2		pixelPoint1					= Camera.WorldToPixel(worldPosition - ghostLeftVec * 0.25f - ghostFrontVec * 0.125f);
		Vector2		pixelPoint2					= Camera.WorldToPixel(worldPosition - ghostLeftVec * 0.25f - ghostFrontVec * 0.125f);
		face.vertices.Add(pixelPoint0);
		face.vertices.Add(pixelPoint1);
		face.vertices.Add(pixelPoint2);
		face.depth = Camera.WorldToDrawDepth(worldPosition + new Vector3(0, 0, 5));
		face.color = g.fighter.color;
		World.theCanvas.Add(face);

		if(g.fighter == Fighty.selectedFighter)
		{
			PolygonFace face2			= new PolygonFace(face);
			face2.color					= Color.White;
			face2.depth					+= 0.1f;
			World.theCanvas.AddOutline(face2, 3);
		}
		else if((Fighty.selectedFighter != null) && (g.fighter == Fighty.selectedFighter.state.target))
		{
			PolygonFace face2			= new PolygonFace(face);
			face2.color					= (g.fighter.team == Fighty.selectedFighter.team) ? Color.Green : Color.Red;
			face2.depth					+= 0.1f;
			World.theCanvas.AddOutline(face2, 4);
			face2						= new PolygonFace(face);
			face2.color					= Color.Black;
			face2.depth					+= 0.2f;
			World.theCanvas.AddOutline(face2, 2);
		}
	}

	/// <summary>
	/// Poses that replace the initial pose as soon as earlyChangePoseTime passes.
	/// </summary>
	public static bool DoesPoseStartEarly(Fighter.Pose pose)
	{
		switch(pose)
		{
		default:
			return false;
		case Fighter.Pose.Casting:
		case Fighter.Pose.Sweeping:
		case Fighter.Pose.Leaping:
		case Fighter.Pose.QuickCasting:
			return true;
		}
	}

	/// <summary>
	/// Poses that release before lateChangePoseTime, both for the pose choice and for starting to
	/// turn at earlyChangePoseTime.
	/// </summary>
	public static bool DoesPoseEndEarly(Fighter.Pose pose)
	{
		switch(pose)
		{
		default:
			break;
		case Fighter.Pose.Jabbing:
		case Fighter.Pose.StrongPunching:
		case Fighter.Pose.Throwing:
		case Fighter.Pose.Parrying:
		case Fighter.Pose.Grabbing:
			return true;
		}

		return false;
	}

	public static Fighter.Ghost GetGhost(Fighter.TurnState state0, Fighter.TurnState state1, IntVector2 desiredVelocity, List<FighterCollideInfo> collisions, float t)
	{
		// The ghost is our stand-in figure for this fight phase.
		Fighter.Ghost ghost			= new Fighter.Ghost();
		ghost.fighter				= state0.fighter;

		// If anything along the way carried us out...
		if(state1.isOffBoard)
		{
			// Leaving the board, the fighter slides from one velocity step before its final hex to
			// the final hex over the whole turn.
			ghost.position			= Vector3.Lerp(Vector3.FromXyAndZ((state1.position - state1.velocity).ToVector2(), 0), Vector3.FromXyAndZ(state1.position.ToVector2(), 0), t);
			ghost.velocity			= Vector3.FromXyAndZ(state1.velocity.ToVector2(), 0);
			ghost.facing			= Hexy.SnapIncrement(state1.velocity).ToVector2();
			return ghost;
		}
		else if(state0.pose == Fighter.Pose.KOed)
		{
			ghost.position			= Vector3.FromXyAndZ(state1.position.ToVector2(), 0);
			ghost.velocity			= Vector3.FromXyAndZ(Vector2.Lerp(Vector2.Zero, state1.velocity.ToVector2(), t), 0);
			ghost.facing			= state1.facing.ToVector2();
			return ghost;
		}

		// Set the ghost's facing.
		IntVector2 facing0;
		IntVector2 facing1;
		float faceT0;
		float faceT1;
		bool atOnce					= false;
		// Marks the first turn of a sweep move, whose facing swings across rather than turning
		// toward the intended facing.
		bool ignoreDesiredFacing	= state0.move != null && state0.moveTurnIndex == 0 && state0.move is SweepMove;

		// If I'm sweeping till this moment...
		if((state0.pose == Fighter.Pose.Sweeping) && (t < lateChangePoseTime))
		{
			facing0					= facing1 = Hexy.GetIncrementFromSixth(Hexy.GetSixthFromIntVector2(state0.facing) - 1);
			faceT0					= faceT1 = 0.0f;
			atOnce					= true;
		}
		// If the target is sweeping till this moment...
		else if(!ignoreDesiredFacing && state1.pose == Fighter.Pose.Sweeping)
		{
			facing0					= facing1 = Hexy.GetIncrementFromSixth(Hexy.GetSixthFromIntVector2(state1.facing) - 1);
			faceT0					= faceT1 = hitAnimT;
			atOnce					= true;
		}
		else if(ignoreDesiredFacing && (t < hitAnimT || state1.pose == Fighter.Pose.Sweeping))
		{
			int ang					= Hexy.GetSixthFromIntVector2(state1.intendedFacing);
			facing0					= Hexy.GetIncrementFromSixth(ang+1);
			facing1					= Hexy.GetIncrementFromSixth(ang-1);
			faceT0					= earlyChangePoseTime;
			faceT1					= faceT0 + (hitAnimT - faceT0) * 1.5f * 0.95f;
		}
		// Before our health/stam has been applied...
		else if(t < completeIntendedFacingTime)
		{
			facing0					= state0.facing;
			facing1					= state1.intendedFacing;
			faceT0					= DoesPoseEndEarly(state0.pose) ? earlyChangePoseTime : 0.0f;
			faceT1					= completeIntendedFacingTime;
		}
		// After our effects have been applied (health/stam has been applied)...
		else if(t < hitAnimT)
		{
			atOnce					= true;
			facing0					= facing1 = state1.intendedFacing;
			faceT0					= faceT1 = hitAnimT;
		}
		// After our position has changed....
		else
		{
			facing0					= state1.intendedFacing;
			facing1					= state1.facing;
			faceT0					= hitAnimT;
			faceT1					= 1;
		}

		if(atOnce)
		{
			ghost.facing			= facing1.ToVector2();
			ghost.facing.SafeNormalize(float.Epsilon, Vector2.UnitX);
		}
		else
		{
			// Unwrapping keeps the turn under half a circle. For example 170° to -170° becomes
			// 170° to 190°, a 20° turn rather than 340°. The cosine ease then maps progress 0.25
			// to about 0.146 and 0.5 to 0.5.
			float		rad0		= (float) Math.Atan2(facing0.Y, facing0.X);
			float		rad1		= (float) Math.Atan2(facing1.Y, facing1.X);
			if((rad1 - rad0) > (float)Math.PI)
				rad1					-= (float)Math.PI * 2;
			else if((rad1 - rad0) < -(float)Math.PI)
				rad1					+= (float)Math.PI * 2;

			float	fidget				= TheMath.Limit((t - faceT0) / (faceT1 - faceT0), 0, 1);
			fidget						= 0.5f - 0.5f * (float) Math.Cos(fidget * (float)Math.PI);
			float	rad					= TheMath.Lerp(rad0, rad1, fidget);

			ghost.facing				= new Vector2((float) Math.Cos(rad), (float) Math.Sin(rad));
		}

		// Now set the ghost's position.
		// Early in our move, we will be positioned not as our final position but we'll have moved a bit.
		int aCount					= collisions.Count;
		float hitT					= hitAnimT;
		bool leaping				= false;
		float leapT					= 0.0f;
		IntVector2 posOrigin		= IntVector2.Zero;

		// Leaps span two turns. On the take-off turn leapT goes 0 → 0.667 across t. On the landing
		// turn it goes 0.667 → 1 by hitAnimT, starting from leapStart.
		if(state1.isInAir)
		{
			leaping					= true;
			leapT					= t / (1+hitT);
			posOrigin				= state0.position;
		}
		else if(state0.isInAir && (t <= hitT))
		{
			leaping					= true;
			leapT					= (1+t) / (1+hitT);
			posOrigin				= state0.leapStart;
		}

		if(leaping)
		{
			Vector2					pos		= Vector2.Lerp(posOrigin.ToVector2(), state1.position.ToVector2(), leapT);
			float					z0T;
			if(leapT < 0.5f)
				z0T						= leapT / 0.5f;
			else
				z0T						= 1 - ((leapT - 0.5f) / 0.5f);
			float					maxHeight	= 16.0f;
			// Height follows an ease-out arc peaking at 16 when leapT is 0.5. Example: in-air turn
			// at t 0.75 gives leapT 0.5 and z 16.
			float					zOffset	= maxHeight * z0T * (2 - z0T);
			ghost.position				= Vector3.FromXyAndZ(pos, zOffset);
			ghost.velocity				= Vector3.Zero;
			return ghost;
		}
		else
		{
			Vector2 pos					= Vector2.Zero;
			Vector2 velocity			= Vector2.Zero;

			if(t <= 0)
			{
				pos						= state0.position.ToVector2();
				velocity				= state0.velocity.ToVector2();
			}
			else if(t >= 1)
			{
				pos						= state1.position.ToVector2();
				velocity				= state1.velocity.ToVector2();
			}
			else
			{
				Vector2 p				= state0.position.ToVector2();
				Vector2 v				= state0.velocity.ToVector2();
				Vector2 d				= desiredVelocity.ToVector2();
				// The planned end point is one desired step away, or two when moving fast.
				Vector2 p1				= p + d * (state1.isMovingFast ? 2 : 1);

				// Movement starts at t 0.2. stepT remaps [0.2, 1] to [0, 1], and stepHitT is where
				// hitAnimT falls on that scale: (0.5 - 0.2) / 0.8 = 0.375.
				float	startT			= 0.2f;
				float	stepT			= (t < startT) ? 0 : ((t - startT) / (1 - startT));
				float	stepHitT		= (hitT - startT) / (1 - startT);

				if(t <= hitT)
				{
					if(Vector2.LengthSquared(p - p1) > float.Epsilon)
					{
						// Cubic Bezier with inner control points v/3 and d/3 from the ends, so the
						// path leaves along v and arrives along d.
						pos				= TheMath.Bezier(p, p + v/3, p1 - d/3, p1, stepT);
						velocity		= TheMath.BezierPrime(p, p + v/3, p1 - d/3, p1, stepT);
					}
					else
					{
						// With no planned displacement, the figure stays in place while its
						// velocity blends from v to d over t 0 to 0.25.
						pos				= p;
						velocity		= Vector2.Lerp(v, d, Math.Min(t / 0.25f, 1));
					}
				}
				else
				{
					// Detects whether the resolved outcome differs from the plan. With collisions,
					// that means the first collision's starting velocity or the last collision's
					// end position differs. Without collisions, the final position or velocity
					// differs from a plain desired step.
					bool changed		= false;
					if(collisions.Count > 0)
					{
						changed			= collisions.Last().posFinal		!= state1.position
											  || collisions.First().velInitial	!= desiredVelocity;
					}
					else
						changed			= state1.position != state0.position + desiredVelocity
											  || state1.velocity != desiredVelocity;

					// Restarts from where the planned curve stood at hitAnimT, aiming for the
					// first collision's result or the final hex. The velocity v is chosen to cover
					// that gap in stepHitT.
					if(changed)
					{
						// Get us part-way to the desired location.
						if(Vector2.LengthSquared(p - p1) > float.Epsilon)
						{
							p			= TheMath.Bezier(p, p + v/3, p1 - d/3, p1, stepHitT);
						}

						if(aCount > 0)
						{
							p1			= collisions.First().posFinal.ToVector2();
							v			= (p1 - p) * (1 / stepHitT);
							d			= collisions.First().velInitial.ToVector2();
						}
						else
						{
							p1			= state1.position.ToVector2();
							v			= (p1 - p) * (1 / stepHitT);
							d			= state1.velocity.ToVector2();
						}
					}

					float midT			= 0.5f;
					if(t < midT || (collisions.Count == 0))
					{
						if(changed)
						{
							stepT		= (t - hitAnimT) / (1 - hitAnimT);
							pos			= Vector2.Lerp(p, p1, stepT);
							velocity	= Vector2.Lerp(v, d, stepT);
						}
						else if(Vector2.LengthSquared(p - p1) > float.Epsilon)
						{
							pos			= TheMath.Bezier(p, p + v/3, p1 - d/3, p1, stepT);
							velocity	= TheMath.BezierPrime(p, p + v/3, p1 - d/3, p1, stepT);
						}
						else
						{
							pos			= p;
							velocity	= Vector2.Lerp(v, d, Math.Min(t / 0.25f, 1));
						}
					}
					else
					{
						if(changed)
						{
							float hitHeadT	= (midT - hitAnimT) / (1 - hitAnimT);
							p			= Vector2.Lerp(p, p1, hitHeadT);
						}
						else if(Vector2.LengthSquared(p - p1) > float.Epsilon)
						{
							p			= TheMath.Bezier(p, p + v/3, p1 - d/3, p1, midT);
						}

						p1				= collisions.First().posFinal.ToVector2();
						v				= collisions.First().velFinal.ToVector2();

						d				= v;

						float midT2		= 0.6f;
						if(t < midT2 || (collisions.Count <= 1))
						{
							if(collisions.Count <= 1)
								p1		= state1.position.ToVector2();
							float lastT	= (t - midT) / (1 - midT);
							pos			= Vector2.Lerp(p, p1, lastT);
							velocity	= v;
						}
						else
						{
							float mid2T	= (midT2 - midT) / (1 - midT);
							p			= Vector2.Lerp(p, p1, mid2T);
							v			= collisions.Last().velFinal.ToVector2();
							p1			= state1.position.ToVector2();
							d			= state1.velocity.ToVector2();
							float lastT	= (t - midT2) / (1 - midT2);
							pos			= Vector2.Lerp(p, p1, lastT);
							velocity	= Vector2.Lerp(v, d, lastT);
						}
					}
				}
			}

			// Speeds under 1 are zeroed, so a settling figure reports no velocity.
			if(velocity.LengthSquared() < 1.0f)
				velocity	= Vector2.Zero;

			ghost.position				= Vector3.FromXyAndZ(pos, 0);
			ghost.velocity				= Vector3.FromXyAndZ(velocity, 0);
			return ghost;
		}
	}

	/// <summary>
	/// Draws a direction arrow a quarter hex out from the start hex toward vec, pushed up to 1.5
	/// times further by animateT. A zero vector draws nothing, and every arrow uses the fixed depth
	/// 0.25.
	/// </summary>
	public static void DrawMoveArrow(IntVector2 start, IntVector2 vec, Color color, Image imageR, Image imageTR, float animateT = 0)
	{
		if((vec.X == 0) && (vec.Y == 0))
		{
			return;
		}

		Vector2			pos					= Camera.WorldToPixel(Vector3.FromXyAndZ(start.ToVector2(), 0));
		int				sixth				= Hexy.GetSixthFromIntVector2(vec);

		float			scale				= Camera.Zoom * 0.5f;
		float			d					= 0.25f;
		Vector2 worldOffset					= vec.ToVector2();
		worldOffset.Normalize();
		worldOffset							*= (Hexy.hexWidthTiles * 0.25f);
		Vector2 screenOffset				= Camera.WorldOffsetToViewNoZoom(Vector3.FromXyAndZ(worldOffset, 0)) * Camera.Zoom;

		// Arrow images start off as pointing right...
		switch(sixth)
		{
		default:
			{
				break;
			}
		case 0:
			{
				FloatRectangle imageBounds	= imageR.texture.Bounds;
				FloatRectangle extent		= imageBounds;
				extent.corner1				= extent.corner1 * scale;
				extent.Offset(pos.X, pos.Y - extent.corner1.Y * 0.5f);
				extent.Offset(screenOffset * (1 + 0.5f*animateT));
				hudSpriteBatch.DrawTexture2D(imageR.texture, extent, imageBounds, color, d);
				break;
			}
		case 1:
			{
				FloatRectangle imageBounds	= imageTR.texture.Bounds;
				FloatRectangle extent		= imageBounds;
				extent.corner1				= extent.corner1 * scale;
				extent.corner1.Y			= 0 - extent.corner1.Y;
				extent.Offset(pos.X - extent.corner1.X * 0.1f, pos.Y - extent.corner1.Y);
				extent.Offset(screenOffset * (1 + 0.5f*animateT));
				hudSpriteBatch.DrawTexture2D(imageTR.texture, extent, imageBounds, color, d);
				break;
			}
		case 2:
			{
				FloatRectangle imageBounds	= imageTR.texture.Bounds;
				FloatRectangle extent		= imageBounds;
				extent.corner1				= extent.corner1 * (0-scale);
				extent.Offset(pos.X - extent.corner1.X * 0.1f, pos.Y - extent.corner1.Y);
				extent.Offset(screenOffset * (1 + 0.5f*animateT));
				hudSpriteBatch.DrawTexture2D(imageTR.texture, extent, imageBounds, color, d);
				break;
			}
		case 3:
			{
				FloatRectangle imageBounds	= imageR.texture.Bounds;
				FloatRectangle extent		= imageBounds;
				extent.corner1				= extent.corner1 * (0-scale);
				extent.Offset(pos.X, pos.Y - extent.corner1.Y * 0.5f);
				extent.Offset(screenOffset * (1 + 0.5f*animateT));
				hudSpriteBatch.DrawTexture2D(imageR.texture, extent, imageBounds, color, d);
				break;
			}
		case 4:
			{
				FloatRectangle imageBounds	= imageTR.texture.Bounds;
				FloatRectangle extent		= imageBounds;
				extent.corner1				= extent.corner1 * scale;
				extent.corner1.X			= 0 - extent.corner1.X;
				extent.Offset(pos.X - extent.corner1.X * 0.1f, pos.Y - extent.corner1.Y);
				extent.Offset(screenOffset * (1 + 0.5f*animateT));
				hudSpriteBatch.DrawTexture2D(imageTR.texture, extent, imageBounds, color, d);
				break;
			}
		case 5:
			{
				FloatRectangle imageBounds	= imageTR.texture.Bounds;
				FloatRectangle extent		= imageBounds;
				extent.corner1				= extent.corner1 * scale;
				extent.Offset(pos.X - extent.corner1.X * 0.1f, pos.Y - extent.corner1.Y);
				extent.Offset(screenOffset * (1 + 0.5f*animateT));
				hudSpriteBatch.DrawTexture2D(imageTR.texture, extent, imageBounds, color, d);
				break;
			}
		}
	}

	/// <summary>
	/// Draws the blocker image on every Solid tile of the hex map. Each image is centred on the
	/// hex, raised by 10% of its height, and given a fighter's draw depth plus 0.00001 so it does
	/// not tie with a fighter on the same hex.
	/// </summary>
	public static void DrawBlockers()
	{
		if(FighterContent.blockerImage == null)
			return;

		IntVector2			blocker			= IntVector2.Zero;
		Image				blockerImage	= FighterContent.blockerImage;
		FloatRectangle		imageBounds		= blockerImage.texture.Bounds;
		FloatRectangle		baseExtent		= imageBounds;
		baseExtent.corner1					= baseExtent.corner1 * (Camera.Zoom * 0.5f);

		for(blocker.Y = 0; blocker.Y < Fighty.theField.hexMap.GetLength(1); ++blocker.Y)
		{
			for(blocker.X = 0; blocker.X < Fighty.theField.hexMap.GetLength(0); ++blocker.X)
			{
				if(Fighty.theField.hexMap[blocker.X, blocker.Y] == FightField.HexTile.Solid)
				{
					IntVector2 worldCenter	= Hexy.HexMapCoordsToHexCenter(blocker);
					Vector3 worldPos		= Vector3.FromXyAndZ(worldCenter.ToVector2(), 0);
					Vector2 screenPos		= Camera.WorldToPixel(worldPos);
					FloatRectangle screenBounds
											= baseExtent;
					screenBounds.CenterAtPoint(screenPos);
					screenBounds.Offset(0, -screenBounds.Height * 0.1f);
					float depth				= Camera.WorldToDrawDepth(worldPos + new Vector3(0, 0, fighterDrawDepthHeight)) + 0.00001f;
					World.spriteBatch.DrawTexture2D(blockerImage.texture, screenBounds, imageBounds, Color.White, depth);
				}
			}
		}
	}
}
}
