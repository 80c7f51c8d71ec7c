/*
 * Picker tool that lets the player choose the selected fighter's target in a fight. Start installs
 * it as the active picker, rearranges the command UI and stops the turn preview. A press on a
 * valid fighter or a strikable magic trigger then sets the target or facing, closes the picker and
 * replays the preview. Each frame Draw highlights valid targets with a pulsing hex and prints a
 * hint when a chariot can be struck or no target exists; the static helpers decide which moves may
 * strike magic triggers and list those triggers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using static TheGame.FightMagic;
namespace TheGame {
	public class TargetTool : FightyUI.PickerTool {
		public bool clearMoveOnCancel;

		public override string GetHeaderText() { return "Choose Target"; }
		public override string GetDetailsText() {
			return "Press the fighter to target for this action."
			;
		}

		public override bool ClearMoveOnCancel { get { return clearMoveOnCancel; } }
		public override bool AllowMouseOverFighterInfo { get { return true; } }

		public void Start( bool clearOnCancel ) {
			// The cancel behaviour is stored before the tool becomes active; Block passes true.
			clearMoveOnCancel = clearOnCancel;
			FightyUI.theUI.picky = this;
			FightyUI.RearrangeCommandUI();
			Fighty.StopPreview();
		}

		public override void OnPressDown() {
			if( Fighty.selectedFighter != null ) {
				bool didIt = false;
				if( FightyUI.mouseOverFighter != null ) {
					if( Fighty.IsValidTargetOf( FightyUI.mouseOverFighter, Fighty.selectedFighter ) ) {
						// Picking the current target again changes nothing but still counts as
						// done and closes the picker; a new target resets facingOrder to -1 and
						// marks the preview dirty.
						if( FightyUI.mouseOverFighter != Fighty.selectedFighter.state.target ) {
							Fighty.selectedFighter.facingOrder = -1;
							Fighty.selectedFighter.state.target = FightyUI.mouseOverFighter;
							Fighty.MarkTurnPreviewDirty();
						}
						didIt = true;
					} else {
						GUI.PlayMousePressDeactiveSound();
					}
				} else if( FightyUI.mouseOverTrigger != null ) {
					if( CanTargetMagicTriggers() && GetTargetableMagicTriggers().Contains( FightyUI.mouseOverTrigger ) ) {
						// Striking a trigger clears the fighter target and faces toward the
						// trigger's position plus half its velocity, e.g. a trigger at (4,2)
						// moving (2,0) is aimed at (5,2).
						Fighty.selectedFighter.state.target = null;
						Vector2 toTarget = FightyUI.mouseOverTrigger.position.ToVector2()
							+ FightyUI.mouseOverTrigger.velocity.ToVector2() * 0.5f;
						int sixth = Hexy.GetSixthFromVector2( toTarget - Fighty.selectedFighter.state.position.ToVector2() );
						Fighty.GiveFacingOrder( sixth );
						didIt = true;
					} else {
						GUI.PlayMousePressDeactiveSound();
					}
				}
				// An invalid press plays the deactive sound and leaves the picker open; a press on
				// empty space does nothing.
				if( didIt ) {
					Fighty.selectedFighter.needsPlayerOrder = false;
					FightyUI.theUI.picky = null;
					Fighty.ResetPreviewTimer();
					FightyUI.RefreshSelectedFighterUI( false );
					FightyUI.GotoPage( FightyUI.CommandPage.ChooseAction, false );
					Fighty.PlayPreview();
					GUI.PlayMousePressSound();
				}
			}
		}

		public override void Update() {
		}

		public override void Draw() {
			if( Fighty.selectedFighter == null ) { return; }
			var targetMode = Fighty.selectedFighter.CurrentTargetMode;
			float currentTime = (float) Game.CurrentTime;
			// g is the fractional part of the time stretched to 0.25..1, so the pulse repeats
			// every second; alpha climbs toward 255 until g reaches 0.9, then drops to 0. At time
			// 3.5, g is 0.625 and alpha about 216.
			float g = TheMath.Limit( currentTime - TheMath.FloatToInt(currentTime), 0,1 );
			g = TheMath.Lerp( 0.25f, 1f, g );
			byte alpha = (byte) (g < 0.9f ? TheMath.Lerp(128, 255, g/0.9f) : TheMath.Lerp(255, 0, (g-0.9f)/0.1f));
			bool gotTargets = false;
			foreach( var fighter in Fighty.theField.fighters ) {
				if( Fighty.IsValidTargetOf( fighter, Fighty.selectedFighter, targetMode ) ) {
					gotTargets = true;
					// Same-team targets are green and others red; the hovered one is drawn opaque
					// white.
					var color = fighter.team == Fighty.selectedFighter.team ? Color.Green : Color.Red;
					if( FightyUI.mouseOverFighter == fighter ) {
						color = Color.White;
					} else {
						color.A = alpha;
					}
					Hexy.DrawToHUDFromCenter( Vector3.FromXyAndZ( fighter.state.position.ToVector2(), 0 ), color, g );
				}
			}

			// Hints draw only with no pending interrupt and the fight state on top; the chariot
			// hint returns early and replaces the no-target message.
			if( Fighty.HasInterrupt == false && FightGameState.Instance.IsTopState ) {
				if( CanTargetMagicTriggers() ) {
					var chariot = GetTargetableMagicTriggers().FirstOrDefault( tr => tr is FightMagic.Chariot );
					if( chariot != null ) {
						string hint = "Click Chariot to choose as target";
						FloatRectangle focusArea = FightyUI.GetFocusArea();
						Vector2 point = Camera.WorldToPixel( Vector3.FromXyAndZ(
							Fighty.selectedFighter.state.position.ToVector2() + new Vector2( 0, Hexy.hexHeightTiles*0.5f ), 0 ) );
						GUI.DrawText( hint, point - ( 0.5f * FightyUI.labelFont.MeasureString( hint ) ), Color.White, FightyUI.labelFont, 1f );
						return;
					}
				}
				if( gotTargets == false ) {
					string msg = "No valid targets";
					if( targetMode == Fighter.TargetMode.AdjacentEnemyOnly ) {
						msg = "No enemies are next to " + Fighty.selectedFighter.name + " on this turn.";
					}
					// Block and Parry replace the adjacency message because the order code is
					// checked last.
					if( Fighty.selectedFighter.moveOrder != null ) {
						switch( Fighty.selectedFighter.moveOrder.CodeValue ) {
							case FightMove.Code.Block:
							case FightMove.Code.Parry:
								msg = "No enemies are striking " + Fighty.selectedFighter.name + " on this turn.";
								break;
						}
					}
					FloatRectangle focusArea = FightyUI.GetFocusArea();
					Vector2 point = Camera.WorldToPixel( Vector3.FromXyAndZ(
						Fighty.selectedFighter.state.position.ToVector2() + new Vector2( 0, Hexy.hexHeightTiles*0.5f ), 0 ) );
					GUI.DrawText( msg, point - ( 0.5f * FightyUI.bigDetailsFont.MeasureString( msg ) ), Color.White, FightyUI.bigDetailsFont, 1f );
				}
			}

		}


		#region Helpers
		public static bool CanTargetMagicTriggers() {
			// Only punches and sweeps can strike magic triggers, and no move order means none can;
			// selectedFighter must be set.
			if( Fighty.selectedFighter.moveOrder != null ) {
				switch( Fighty.selectedFighter.moveOrder.CodeValue ) {
					case FightMove.Code.QuickPunch:
					case FightMove.Code.StrongPunch:
					case FightMove.Code.Sweep:
						return true;
				}
			}
			return false;
		}

		public static IEnumerable<Trigger> GetTargetableMagicTriggers() {
			return Fighty.GetTurnTransition().magics.Where( tr => tr.CanBeStruck );
		}

		/// <summary>
		/// Narrows the strikable triggers to those touching pos at the given time.
		/// </summary>
		public static IEnumerable<Trigger> GetTargetableMagicTriggersAtPosition( IntVector2 pos, float time ) {
			return Fighty.GetTurnTransition().magics.Where( tr => tr.CanBeStruck && tr.IsTouching( pos, time ) );
		}
		#endregion
	}
}
