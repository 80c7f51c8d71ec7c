/*
 * Builds and drives the fight screen's interface: a side panel with the selected fighter's
 * portrait, HP/SP tick bars, status icons and a paged command list, plus party and enemy icon
 * rows, a preview timeline, tooltips and modal interrupt boxes. All state lives in static fields.
 * Init must run before EnableUI, because EnableUI attaches the root element theUI, which Init
 * creates, to GUI.root; DisableUI detaches it again. Button handlers change Fighty's fight state
 * and then call RearrangeCommandUI, which rebuilds cmdList from scratch according to replay,
 * match-over, picker tool, selection and commandPage. Update drives the scrolling decorations, the
 * icon hover scaling and the tooltip state machine, and hover over world sprites is gathered
 * through a Begin, Test, End sequence of calls.
 */
namespace TheGame
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Clunky;


public static class FightyUI
{
	/// <summary>
	/// Set by DoTimelineLayout to the strip between the preview button and the loop button, in
	/// ratios relative to theUI.
	/// </summary>
	public static FloatRectangle timelineBarRect;

	/// <summary>
	/// One shared instance of each picker tool. theUI.picky is compared against these by reference,
	/// for example in CanTargetWithPress and GetCurrentMoveUIHooks, so the comparisons only hold
	/// while these same instances are used.
	/// </summary>
	public static StepTool theStepTool = new StepTool ();
	public static FacingTool theFacingTool = new FacingTool ();
	public static LeapTool theLeapTool = new LeapTool ();
	public static TargetTool theTargetTool = new TargetTool ();

	public static GUIList cmdList = null;
	public static GUIText commandPageHeader = null;
	public static GUIList enemyList = null;
	public static GUIList partyList = null;
	/// <summary>
	/// One confirm-and-select icon button per team-0 fighter, rebuilt by RefreshPartyList and
	/// matched to fighters through Context in ShowConvenientNext.
	/// </summary>
	public static List<GUIButton> convenientNextFighterList = new List<GUIButton> ();

	public static GUIButton changeTargetButt = null;
	public static GUIButton changeFacingButt = null;
	public static GUIButton confirmTargetButt = null;
	public static GUIButton nextFighterButt = null;
	public static GUIButton cancelTargetButt = null;
	public static GUIButton cancelTilePickButt = null;
	public static GUIButton cancelMoveButt = null;
	public static GUIButton replayButt = null;
	public static GUIButton replayAllButt = null;
	public static GUIButton cancelReplayButt = null;
	public static GUIButton previewButt = null;
	public static GUIButton loopButt = null;
	public static GUIButton retryMatchButt = null;
	public static GUIButton magicButt = null;
	public static GUIButton returnToActionPageButt = null;
	public static GUIButton detailsButt = null;
	public static GUIButton prevDetailsButt = null;
	public static GUIButton nextDetailsButt = null;
	public static GUIButton reviewButt = null;
	public static GUIButton backButt = null;
	public static GUIButton endButt = null;
	public static GUIButton commitTurnButt = null;
	public static GUIButton confirmAndCommitButt = null;
	public static GUIButton reverseTimeButt = null;
	public static GUIButton replayButt2 = null;
	public static ConfirmMessageBox confirmReverseTimeMessageBox = null;
	public static GUIButton convenientContinueButt = null;
	public static GUIText convenientNextText = null;
	public static GUIText detailsContainer = null;
	public static GUIList selectionSwitcher = null;
	public static GUIText topText = null;
	public static GUIText toolTip = null;
	public static GUIList pageSelector = null;

	/// <summary>
	/// Root element of the whole fight interface; it also receives presses on the empty viewport
	/// and holds the active picker tool in picky.
	/// </summary>
	public static ViewportControlHandler theUI = null;

	/// <summary>
	/// Reason given to the last DisallowFightMoves call; DisallowFightMoves compares against it so
	/// repeating the same reason does not rebuild again.
	/// </summary>
	public static string fightMovesDisallowedReason = "";
	/// <summary>
	/// Current page of the Special list; the pageSelector buttons change it before
	/// RearrangeCommandUI clamps and uses it.
	/// </summary>
	public static int magicPageIndex = 0;
	public static float accumPanCameraSeconds = 0;

	/// <summary>
	/// braidImage is the side panel. DoLayout parents the portrait, frame, label and cmdList to it,
	/// so their bounds are relative to its rectangle.
	/// </summary>
	public static GUIImage braidImage = null;
	public static GUIImage topFadeImage = null;
	public static GUIImage bottomFadeImage = null;
	public static GUIImage topFadeImage2 = null;
	public static GUIImage bottomFadeImage2 = null;
	public static GUIImage frameImage = null;
	public static GUIImage frameMoveImage = null;
	/// <summary>
	/// Fixed pool of eight icon elements reused for status effects around the portrait, so at most
	/// eight effects are shown there.
	/// </summary>
	public static GUIImage[] frameMagicIcons = null;
	public static GUIImage highlightMagicIcon = null;
	public static GUIImage frameBackImage = null;
	public static GUIImage portraitImage = null;
	public static GUIText portraitLabel = null;
	public static GUIImage playArrow = null;
	public static GUIImage stopIcon = null;
	public static PortraitBars portraitBars = null;

	public static SpriteFont labelFont = null;
	public static SpriteFont headerFont = null;
	public static SpriteFont detailsFont = null;
	public static SpriteFont bigDetailsFont = null;

	public static Image spIcon = null;
	public static Image okIcon = null;
	public static Image cancelIcon = null;
	public static Image indicatorDIcon = null;
	public static Image replayIcon = null;
	public static Image rewindIcon = null;
	public static Image endTurnIcon = null;
	public static Image changeDirectionIcon = null;
	/// <summary>
	/// Indexed by the integer value of FightMagic.EffectTag and FightMove.Code. Init fills only
	/// some slots; the others stay null, so lookups for them give no icon.
	/// </summary>
	public static Image[] magicIcons = null;
	public static Image[] moveIcons = null;

	public static GUI.PanelArt parchmentPanel = null;

	/// <summary>
	/// commandPage selects which buttons RearrangeCommandUI builds when a fighter is selected;
	/// lastCommandPage records the page left on a forward move in GotoPage.
	/// </summary>
	public static CommandPage commandPage = CommandPage.ChooseAction;
	public static CommandPage lastCommandPage = CommandPage.ChooseAction;

	/// <summary>
	/// mouseOverFighter and mouseOverTrigger are the committed hover results. The pending fields
	/// collect the candidate with the greatest depth during a hover pass and are copied over by
	/// EndTestMouseOver. mouseOverFighterIcon is set while a fighter icon button is highlighted and
	/// suppresses world hover.
	/// </summary>
	public static Fighter mouseOverFighter = null;
	public static FightMagic.Trigger mouseOverTrigger = null;
	public static Fighter pendingMouseOverFighter = null;
	public static FightMagic.Trigger pendingMouseOverTrigger = null;
	public static float pendingMouseOverObjectDepth = 0;
	public static Fighter mouseOverFighterIcon = null;

	public static bool isDebugDraggingPortrait = false;

	/// <summary>
	/// Pixel height of one command row, which is also the width reserved for its icon; DoLayout and
	/// CreateCommandButton convert it into ratios.
	/// </summary>
	public static readonly int commandIconScreenSize = 48;

	/// <summary>
	/// Gate checked by every action-choosing handler. It is changed only through AllowFightMoves
	/// and DisallowFightMoves, so the command list is rebuilt on each change.
	/// </summary>
	private static bool areFightMovesAllowed = false;

	public static MouseOverInfo mouseOverInfo = new MouseOverInfo ();

	/// <summary>
	/// Screen margins as fractions of the viewport, used for panel, icon row, timeline and tooltip
	/// safe-area placement.
	/// </summary>
	public static readonly float marginRatioX = .05f;
	public static readonly float marginRatioY = .05f;

	/// <summary>
	/// Inset rectangle for the portrait and its backing inside a fighter icon button;
	/// ScaleFromCenter on a copy of it grows the portrait while hovered.
	/// </summary>
	private static readonly FloatRectangle tinyPortraitLocalBounds = new FloatRectangle (.175f, .175f, .65f, .65f);

	/// <summary>
	/// While true, UpdateToolTip returns at once, so a tooltip placed by ForceShowToolTip stays up
	/// until ClearForceShowToolTip.
	/// </summary>
	public static bool forceShowToolTip = false;

	/// <summary>
	/// For each page, the page that Back returns to. GotoPage writes an entry only on moves to an
	/// equal or higher GetPageLevel. Entries never written hold the enum's first value,
	/// ChooseAction.
	/// </summary>
	private static CommandPage[] backPageStore = new CommandPage[Enum.GetValues (typeof (CommandPage)).Length];

	/// <summary>
	/// Cache filled on the first GetMagicOptions call.
	/// </summary>
	public static List<FightMove.UIHooks> allMagicOptions = null;



	/// <summary>
	/// Builds the standard command row: text starts after a square icon area of
	/// commandIconScreenSize pixels and is vertically centered in it. With a 48-pixel icon and a
	/// font line spacing of 30, the text offset is (48, 24 - 15 = 9). A given image is fitted into
	/// the left fifth of the button, keeping its aspect ratio, as the button's first child;
	/// RefreshSelectedFighterUI relies on that child order for magicButt. labelFont must already be
	/// loaded.
	/// </summary>
	public static GUIButton CreateCommandButton (string label, ButtonInternal.OnClickDelegate onClickDelegate, object buttonContext = null, Image image = null)
	{
		GUIButton butt = new GUIButton (label, onClickDelegate, buttonContext, labelFont);
		butt.panelArt = null;
		butt.butt.textAlign = ButtonInternal.TextAlign.TopLeft;
		butt.butt.textOffset = new Vector2 (commandIconScreenSize, .5f * commandIconScreenSize - .5f * labelFont.XnaSpriteFont.LineSpacing);
		butt.labelColor = new Color (.05f, .1f, .05f);
		butt.highlightLabelColor = new Color (.3f, .8f, .5f);
		butt.disabledLabelColor = new Color (.6f, .65f, .6f);
		butt.butt.margin = 0;

		if (image != null)
		{
			GUIImage icon = new GUIImage ();
			icon.image = image;
			icon.resizeToFit = true;
			icon.maintainAspectRatio = true;
			icon.centerX = false;
			icon.centerY = true;
			icon.LocalBounds = new FloatRectangle (0, 0, .2f, 1);
			butt.Adopt (icon);
		}

		return butt;
	}



	/// <summary>
	/// Fonts and icons load first because CreateCommandButton reads labelFont and the buttons take
	/// icons, and every element exists before DoLayout, which reads the braidImage and topFadeImage
	/// textures and parents the layout tree. Calling Init again replaces every static element with
	/// new ones.
	/// </summary>
	public static void Init ()
	{
		theUI = new ViewportControlHandler ();
		theUI.LocalBounds = new FloatRectangle (0, 0, 1, 1);

		labelFont = AssetStorage.LoadSpriteFont ("Fonts/LingBold20");
		headerFont = AssetStorage.LoadSpriteFont ("Fonts/Ling36");
		detailsFont = AssetStorage.LoadSpriteFont ("Fonts/Kelvinch14");
		bigDetailsFont = AssetStorage.LoadSpriteFont ("Fonts/Kelvinch24");

		spIcon = ImageDepot.AcquireImage ("Image/gui/spIcon");
		okIcon = ImageDepot.AcquireImage ("Image/gui/yesIcon");
		cancelIcon = ImageDepot.AcquireImage ("Image/gui/noIcon");
		indicatorDIcon = ImageDepot.AcquireImage ("Image/gui/indicatorD");
		replayIcon = ImageDepot.AcquireImage ("Image/gui/replayIcon");
		rewindIcon = ImageDepot.AcquireImage ("Image/gui/rewindIcon");
		endTurnIcon = ImageDepot.AcquireImage ("Image/gui/endTurnIcon");
		changeDirectionIcon = ImageDepot.AcquireImage ("Image/gui/directionIcon");

		// Slots are filled by integer index, so the order of the enum decides which slot belongs
		// to which tag or code; reordering the enum changes the mapping.
		magicIcons = new Image[Enum.GetValues (typeof (FightMagic.EffectTag)).Length];
		magicIcons[3] = ImageDepot.AcquireImage ("Image/gui/magic/healIcon");
		magicIcons[4] = ImageDepot.AcquireImage ("Image/gui/magic/burnIcon");
		magicIcons[1] = ImageDepot.AcquireImage ("Image/gui/magic/energizeIcon");
		magicIcons[2] = ImageDepot.AcquireImage ("Image/gui/magic/exhaustIcon");
		magicIcons[5] = ImageDepot.AcquireImage ("Image/gui/magic/enableIcon");
		magicIcons[6] = ImageDepot.AcquireImage ("Image/gui/magic/disableIcon");

		moveIcons = new Image[Enum.GetValues (typeof (FightMove.Code)).Length];
		moveIcons[1] = ImageDepot.AcquireImage ("Image/gui/fight/restIconSmall");
		moveIcons[2] = ImageDepot.AcquireImage ("Image/gui/fight/moveIconSmall");
		moveIcons[3] = ImageDepot.AcquireImage ("Image/gui/fight/strikeIconSmall");
		moveIcons[4] = ImageDepot.AcquireImage ("Image/gui/fight/strikeIconSmall");
		moveIcons[5] = ImageDepot.AcquireImage ("Image/gui/fight/dashIconSmall");
		moveIcons[6] = ImageDepot.AcquireImage ("Image/gui/fight/fistIconSmall");
		moveIcons[7] = ImageDepot.AcquireImage ("Image/gui/fight/strikeIconSmall");
		moveIcons[8] = ImageDepot.AcquireImage ("Image/gui/fight/blockIconSmall");
		moveIcons[9] = ImageDepot.AcquireImage ("Image/gui/fight/grabIconSmall");
		moveIcons[10] = ImageDepot.AcquireImage ("Image/gui/fight/parryIconSmall");
		moveIcons[12] = ImageDepot.AcquireImage ("Image/gui/warningIcon");
		moveIcons[13] = ImageDepot.AcquireImage ("Image/gui/fight/dashIconSmall");
		moveIcons[15] = ImageDepot.AcquireImage ("Image/gui/fight/strikeIconSmall");
		moveIcons[14] = ImageDepot.AcquireImage ("Image/gui/magic/summonIcon");

		// The preview button carries both a play arrow and a stop icon; Draw moves the arrow along
		// the timeline whenever it runs.
		previewButt = new GUIButton ("", OnClickPreview);
		previewButt.panelArt = null;

		playArrow = new GUIImage ();
		playArrow.image = ImageDepot.AcquireImage ("Image/gui/arrowIcon");
		playArrow.clampX = false;
		playArrow.clampY = false;
		playArrow.centerY = true;
		playArrow.localLayer = .2f;
		previewButt.Adopt (playArrow);

		stopIcon = new GUIImage ();
		stopIcon.image = ImageDepot.AcquireImage ("Image/gui/stopIcon");
		stopIcon.clampX = false;
		stopIcon.clampY = false;
		stopIcon.centerY = true;
		stopIcon.localLayer = .1f;
		previewButt.Adopt (stopIcon);

		parchmentPanel = new GUI.PanelArt ();
		parchmentPanel.image = ImageDepot.AcquireImage ("Image/gui/parchment");
		parchmentPanel.tileXEdges = false;
		parchmentPanel.tileYEdges = false;
		parchmentPanel.centerBounds = new FloatRectangle (new Vector2 (13, 22), new Vector2 (194, 104));

		Dialog.narratorPanelArt = parchmentPanel;
		Dialog.narratorFont = labelFont;

		cmdList = new GUIList ();
		enemyList = new GUIList ();
		partyList = new GUIList ();

		changeTargetButt = CreateCommandButton ("Change Target", OnClickChangeTarget, null, changeDirectionIcon);
		// Tooltips are delegates evaluated when shown, so they read the enabled state, selection
		// and turn history at that moment rather than at Init.
		changeTargetButt.getToolTip = delegate {
			return changeTargetButt.IsEnabled ? "Change this fighter's target.\nFighters will turn to face their target." : "This action does not require a target.";
		};

		changeFacingButt = CreateCommandButton ("Change Direction", OnClickChangeDirection, null, changeDirectionIcon);
		changeFacingButt.getToolTip = delegate {
			return "Change the direction this fighter is facing.";
		};

		confirmTargetButt = CreateCommandButton ("OK", OnClickConfirmTarget, null, okIcon);
		confirmTargetButt.getToolTip = delegate {
			return "Confirm this fighter's action.";
		};

		nextFighterButt = CreateCommandButton ("Next Fighter", OnClickNextFighter, null, okIcon);
		nextFighterButt.getToolTip = delegate {
			return "Select the next fighter in your party that needs an order.";
		};

		cancelTargetButt = CreateCommandButton ("Change Action", OnClickCancelTarget, null, cancelIcon);
		cancelTargetButt.getToolTip = delegate {
			return "Choose a different action for this fighter.\nThe currently chosen action is:\n" + GetCurrentMoveDescriptionText (Fighty.selectedFighter);
		};

		cancelTilePickButt = CreateCommandButton ("Cancel", OnClickCancelTilePick, null, cancelIcon);
		cancelTilePickButt.getToolTip = delegate {
			return "Cancel this action.";
		};

		cancelMoveButt = CreateCommandButton ("Change Action", OnClickChangeAction, null, cancelIcon);
		cancelMoveButt.getToolTip = delegate {
			return "Choose a different action for this fighter.\nThe currently chosen action is:\n" + GetCurrentMoveDescriptionText (Fighty.selectedFighter);
		};

		// The Special button opens the magic page only for a fighter the player controls. Its
		// cancelIcon child is swapped for the first special's effect icon by
		// RefreshSelectedFighterUI.
		magicButt = CreateCommandButton ("Special...",
		                                 delegate (ButtonInternal b) {
			if (Fighty.selectedFighter != null && Fighty.selectedFighter.CanControl)
				GotoPage (CommandPage.ChooseMagic);
		}, null, cancelIcon);
		magicButt.getToolTip = delegate {
			return "Choose a Special Power to perform.";
		};

		returnToActionPageButt = CreateCommandButton ("Cancel",
		                                              delegate (ButtonInternal b) {
			GotoPage (CommandPage.ChooseAction);
		}, null, cancelIcon);
		returnToActionPageButt.getToolTip = delegate {
			return "Return to previous menu.";
		};

		detailsButt = CreateCommandButton ("Details",
		                                   delegate (ButtonInternal b) {
			GotoPage (CommandPage.ViewDetails);
		}, null, null);
		detailsButt.getToolTip = delegate {
			return "Preview a transcript of events to happen on this turn involving this fighter." + (Fighty.showAIMovesInPreview ? "" : "\nImportant! Preview does not account for enemy choices.");
		};

		// Stepping the details turn replays the preview and forces a rebuild even though
		// commandPage stays ViewDetails, so the transcript is regenerated for the new turn.
		prevDetailsButt = CreateCommandButton ("Previous Turn Details",
		                                       delegate (ButtonInternal b) {
			Fighty.DecrementDetailsTurnNumber ();
			Fighty.PlayPreview ();
			GotoPage (CommandPage.ViewDetails, true);
		}, null, null);
		prevDetailsButt.getToolTip = delegate {
			return "Review a transcript of events on the previous turn involving this fighter.";
		};

		nextDetailsButt = CreateCommandButton ("Next Turn Details",
		                                       delegate (ButtonInternal b) {
			Fighty.IncrementDetailsTurnNumber ();
			Fighty.PlayPreview ();
			GotoPage (CommandPage.ViewDetails, true);
		}, null, null);
		nextDetailsButt.getToolTip = delegate {
			// On the newest turn the transcript is a forecast, so the tooltip switches to preview
			// wording.
			if (Fighty.detailsTurnIndex == Fighty.numTurns - 1)
				return "Preview a transcript of events to happen on the next turn involving this fighter." + (Fighty.showAIMovesInPreview ? "" : "\nImportant! Preview does not account for enemy choices.");

			return "Review a transcript of events on the next turn involving this fighter.";
		};

		reviewButt = CreateCommandButton ("Review...",
		                                  delegate (ButtonInternal b) {
			GotoPage (CommandPage.Review);
		}, null, replayIcon);
		reviewButt.getToolTip = delegate {
			return "Review previous turns.";
		};

		backButt = CreateCommandButton ("Back",
		                                delegate (ButtonInternal b) {
			GoBackOnePage ();
		}, null, cancelIcon);
		backButt.getToolTip = delegate {
			return "Return to previous menu.";
		};

		replayButt = CreateCommandButton ("Review Last Turn", OnClickReplay, null, replayIcon);
		replayButt.getToolTip = delegate {
			return Fighty.turnHistory.Count == 0 ? "There are no previous turns." : "Watch the last turn again.";
		};

		// Icon-only replay button placed beside the timeline rather than in cmdList;
		// DoTimelineLayout and Update show it only when turn history exists.
		replayButt2 = new GUIButton ("", OnClickReplay2);
		replayButt2.panelArt = null;
		GUIImage replayImage = new GUIImage ();
		replayImage.image = replayIcon;
		replayImage.resizeToFit = false;
		replayImage.centerX = true;
		replayImage.centerY = true;
		replayButt2.Adopt (replayImage);
		replayButt2.getToolTip = delegate {
			return "Rewatch last turn.";
		};

		replayAllButt = CreateCommandButton ("Watch Fight", OnClickReplayAll, null, replayIcon);
		replayAllButt.getToolTip = delegate {
			return Fighty.turnHistory.Count == 0 ? "There are no previous turns to watch." : "Watch all previous turns.";
		};

		cancelReplayButt = CreateCommandButton ("Stop", OnClickStopReplay, null, cancelIcon);
		cancelReplayButt.getToolTip = delegate {
			return "Stop fight replay.";
		};

		commitTurnButt = CreateCommandButton ("End Turn", OnClickCommitTurn, null, endTurnIcon);
		commitTurnButt.getToolTip = delegate {
			return "Submit your choices for the turn.\nAll fighters will perform their chosen actions.";
		};
		// The commit buttons skip the default press sound; OnClickCommitTurn plays its own commit
		// sound, or a deactivate sound when a fighter still needs an order.
		commitTurnButt.playPressSound = false;

		confirmAndCommitButt = CreateCommandButton ("End Turn", OnClickConfirmAndCommit, null, endTurnIcon);
		confirmAndCommitButt.getToolTip = delegate {
			return "Submit your choices for the turn.\nAll fighters will perform their chosen actions.";
		};
		confirmAndCommitButt.playPressSound = false;

		reverseTimeButt = CreateCommandButton ("Rewind", OnClickReverseTime, null, rewindIcon);
		reverseTimeButt.getToolTip = delegate {
			return "Rewind to the previous turn.";
		};

		// A single message box is built here and reused; OnClickReverseTime refreshes its text and
		// OK state before each push.
		confirmReverseTimeMessageBox = new ConfirmMessageBox (GetReverseTimeMessageBoxText (), OnClickConfirmReverseTime);

		selectionSwitcher = new GUIList ();
		// Child 0 steps to the previous controllable fighter and child 1 to the next;
		// RearrangeCommandUI keeps the switcher hidden.
		selectionSwitcher.Adopt (new GUIButton ("<", OnClickPrevious));
		selectionSwitcher.Adopt (new GUIButton (">", OnClickNext));

		loopButt = new GUIButton ("Loop", OnClickPreviewLoop);

		retryMatchButt = CreateCommandButton ("Retry Fight", OnClickRetryFight, null, rewindIcon);
		endButt = CreateCommandButton ("Continue Game", OnClickEndFight, null, endTurnIcon);

		pageSelector = new GUIList ();
		pageSelector.align = GUIList.LayoutAlign.LeftToRight;
		pageSelector.getToolTip = delegate {
			return "View additional options.";
		};
		// The page buttons only step magicPageIndex. RearrangeCommandUI clamps it and enables or
		// disables child 0 and child 1 for the first and last pages.
		pageSelector.Adopt (new GUIButton ("Back",
		                                   delegate (ButtonInternal b) {
			magicPageIndex--;
			RearrangeCommandUI ();
		}));
		pageSelector.Adopt (new GUIButton ("Next",
		                                   delegate (ButtonInternal b) {
			magicPageIndex++;
			RearrangeCommandUI ();
		}));

		// Transcript area for the ViewDetails page; it is attached to theUI only while that page
		// is built and detached at the start of every rearrange.
		detailsContainer = new GUIText ("");
		detailsContainer.Hide ();
		detailsContainer.Disable ();
		detailsContainer.localLayer = .03f;
		detailsContainer.hasBackground = false;
		detailsContainer.font = detailsFont;

		braidImage = new GUIImage ();
		braidImage.image = ImageDepot.AcquireImage ("Image/gui/braidTrim2");
		braidImage.resizeToFit = false;
		braidImage.localLayer = .02f;

		topText = new GUIText ("");
		topText.font = detailsFont;
		topText.alignY = GUIText.AlignY.Center;
		topText.hasBackground = false;
		topText.color = Color.White;
		topText.localLayer = .03f;
		topText.IsSolid = false;

		// Two copies of the wave edge at top and at bottom, the second layer offset by half a
		// repeat; Update scrolls the two layers at different rates.
		topFadeImage = new GUIImage ();
		topFadeImage.image = ImageDepot.AcquireImage ("Image/gui/waveEdge");
		topFadeImage.repeatX = true;
		topFadeImage.localLayer = 0;
		topFadeImage.resizeToFit = false;
		topFadeImage.opacity = .7f;
		topFadeImage.scaleX = 1;
		topFadeImage.scaleY = 1;
		topFadeImage.tint = Color.Black;

		topFadeImage2 = new GUIImage ();
		topFadeImage2.image = ImageDepot.AcquireImage (topFadeImage.image.fileLocation);
		topFadeImage2.repeatX = true;
		topFadeImage2.localLayer = .01f;
		topFadeImage2.resizeToFit = false;
		topFadeImage2.opacity = .7f;
		topFadeImage2.shiftX = .5f;
		topFadeImage2.scaleX = 1;
		topFadeImage2.scaleY = 1;
		topFadeImage2.tint = Color.Black;

		bottomFadeImage = new GUIImage ();
		bottomFadeImage.image = ImageDepot.AcquireImage (topFadeImage.image.fileLocation);
		bottomFadeImage.repeatX = true;
		bottomFadeImage.resizeToFit = false;
		bottomFadeImage.localLayer = 0;
		bottomFadeImage.flipY = true;
		bottomFadeImage.opacity = .7f;
		bottomFadeImage.tint = Color.Black;

		bottomFadeImage2 = new GUIImage ();
		bottomFadeImage2.image = ImageDepot.AcquireImage (topFadeImage.image.fileLocation);
		bottomFadeImage2.repeatX = true;
		bottomFadeImage2.resizeToFit = false;
		bottomFadeImage2.localLayer = .01f;
		bottomFadeImage2.flipY = true;
		bottomFadeImage2.opacity = .7f;
		bottomFadeImage2.shiftX = .5f;
		bottomFadeImage2.tint = Color.Black;

		frameImage = new GUIImage ();
		frameImage.image = ImageDepot.AcquireImage ("Image/gui/roundFrame1");
		frameImage.resizeToFit = false;
		frameImage.centerX = true;

		frameBackImage = new GUIImage ();
		// A tinted image over the GUI's blank texture gives a flat backing color behind the
		// portrait.
		Image blankImage = new Image ();
		blankImage.texture = GUI.blankTexture;
		frameBackImage.image = blankImage;
		frameBackImage.tint = new Color (.9f, 1, .95f);
		frameBackImage.resizeToFit = true;

		frameMoveImage = new GUIImage ();
		frameMoveImage.resizeToFit = true;
		frameMoveImage.maintainAspectRatio = true;
		frameMoveImage.centerX = true;
		frameMoveImage.centerY = true;

		frameMagicIcons = new GUIImage[8];
		for (int i = 0; i < frameMagicIcons.Length; i++)
		{
			GUIImage icon = new GUIImage ();
			icon.resizeToFit = true;
			icon.IsSolid = true;
			frameMagicIcons[i] = icon;
		}

		highlightMagicIcon = new GUIImage ();
		highlightMagicIcon.localLayer = 1;
		highlightMagicIcon.resizeToFit = true;

		portraitImage = new GUIImage ();
		portraitImage.resizeToFit = false;
		portraitImage.clampX = true;
		portraitImage.clampY = true;

		portraitLabel = new GUIText ("");
		portraitLabel.font = headerFont;
		portraitLabel.hasBackground = false;
		portraitLabel.hasShadow = true;
		portraitLabel.color = Color.White;
		portraitLabel.shadowColor = Color.Black;
		portraitLabel.alignX = GUIText.AlignX.Center;
		portraitLabel.alignY = GUIText.AlignY.Bottom;

		commandPageHeader = new GUIText ("");
		commandPageHeader.hasBackground = false;
		commandPageHeader.font = headerFont;
		commandPageHeader.alignX = GUIText.AlignX.Center;
		commandPageHeader.alignY = GUIText.AlignY.Bottom;
		commandPageHeader.color = Color.Black;
		commandPageHeader.shadowColor = Color.White;

		// Large End Turn button shown mid-screen once no other fighter waits for an order; it
		// commits through OnClickConfirmAndCommit and reuses commitTurnButt's tooltip delegate.
		convenientContinueButt = new GUIButton ("", OnClickConfirmAndCommit, null, headerFont);
		convenientContinueButt.getToolTip = commitTurnButt.getToolTip;
		convenientContinueButt.panelArt = null;
		convenientContinueButt.localLayer = .95f;

		GUIText continueText = new GUIText ("End Turn");
		continueText.font = headerFont;
		continueText.hasBackground = false;
		continueText.hasShadow = true;
		continueText.shadowColor = Color.Black;
		continueText.color = Color.White;
		continueText.alignX = GUIText.AlignX.Center;
		continueText.alignY = GUIText.AlignY.Center;
		continueText.IsSolid = false;
		convenientContinueButt.Adopt (continueText);

		convenientNextText = new GUIText ("Next");
		convenientNextText.font = headerFont;
		convenientNextText.hasBackground = false;
		convenientNextText.hasShadow = true;
		convenientNextText.shadowColor = Color.Black;
		convenientNextText.color = Color.White;
		convenientNextText.localLayer = .95f;

		// PortraitBars creates its own elements here; they get a parent later, through Align in
		// RefreshPortraitMeters.
		portraitBars = new PortraitBars ();
		portraitBars.Init ();

		DoLayout ();

		// The tooltip and the tutor message are adopted after DoLayout and kept hidden and
		// disabled until needed.
		toolTip = new GUIText ("");
		toolTip.hasBackground = true;
		toolTip.panelArt = parchmentPanel;
		toolTip.font = detailsFont;
		toolTip.marginWidth = 20;
		toolTip.LocalBounds = new FloatRectangle (.33f, .25f, .66f, .75f);
		toolTip.localLayer = 1;
		toolTip.alignY = GUIText.AlignY.Center;
		toolTip.Disable ();
		toolTip.Hide ();
		toolTip.IsSolid = false;
		theUI.Adopt (toolTip);

		FightTutor.messageUI = new GUIText ("");
		FightTutor.messageUI.font = detailsFont;
		FightTutor.messageUI.bgColor = new Color (0, 0, 0, .75f);
		FightTutor.messageUI.borderColor = Color.White;
		FightTutor.messageUI.LocalBounds = new FloatRectangle (.33f, .25f, .66f, .75f);
		FightTutor.messageUI.localLayer = .9f;
		FightTutor.messageUI.alignY = GUIText.AlignY.Center;
		FightTutor.messageUI.Disable ();
		FightTutor.messageUI.Hide ();
		theUI.Adopt (FightTutor.messageUI);
	}



	/// <summary>
	/// With networking on, the flag is first set to true so DisallowFightMoves sees a change and
	/// rebuilds the command list under the waiting reason; offline, AllowFightMoves opens input.
	/// The refresh calls then rebuild the portrait, the command list and both icon rows for the
	/// current field.
	/// </summary>
	public static void EnableUI ()
	{
		if (theUI.Mama == null)
			GUI.root.Adopt (theUI);

		if (FightyNet.IsOn)
		{
			areFightMovesAllowed = true;

			if (Net.IsHost)
				DisallowFightMoves ("Waiting for opponent to join");
			else
				DisallowFightMoves ("Connecting to host...");
		}
		else
			AllowFightMoves ();

		RefreshSelectedFighterUI ();
		RefreshEnemyList ();
		RefreshPartyList ();
	}



	/// <summary>
	/// Drops the active picker and every hover state, detaches theUI, releases the portrait image
	/// and empties the three lists; the next EnableUI rebuilds them from the current field.
	/// </summary>
	public static void DisableUI ()
	{
		theUI.picky = null;
		FightTutor.Clear ();
		ClearMouseOver ();
		GUI.root.Disown (theUI);
		portraitImage.image = null;
		cmdList.ForceDisownAll ();
		enemyList.ForceDisownAll ();
		partyList.ForceDisownAll ();
	}



	/// <summary>
	/// Converts pixel sizes into viewport ratios. For a 300-pixel-wide braid texture on a 1920-wide
	/// viewport, braidWidth is 301 / 1920, about 0.157. Enemy and party icons get iconWidth 0.045
	/// and iconHeight 0.045 / (1080 / 1920) = 0.08, which are both 86.4 pixels on a 1920x1080
	/// viewport, so the icons come out square.
	/// </summary>
	public static void DoLayout ()
	{
		FloatRectangle braidTexBounds = braidImage.image.texture.Bounds;
		float braidWidth = (braidTexBounds.Width + 1) / TheGraphics.ViewportBounds.Width;
		braidImage.LocalBounds = new FloatRectangle (marginRatioX, 0, braidWidth, 1);

		FloatRectangle fadeTexBounds = topFadeImage.image.texture.Bounds;
		float fadeHeight = fadeTexBounds.Height / TheGraphics.ViewportBounds.Height;
		// Each fade band spans from -0.5 to 1.1 of the width, wider than the screen on both sides,
		// with a height of its texture's pixel height as a ratio of the viewport.
		topFadeImage.LocalBounds = new FloatRectangle (-.5f, 0, 1.6f, fadeHeight);
		topFadeImage2.LocalBounds = topFadeImage.LocalBounds;
		bottomFadeImage.LocalBounds = new FloatRectangle (-.5f, 1 - fadeHeight, 1.6f, fadeHeight);
		bottomFadeImage2.LocalBounds = bottomFadeImage.LocalBounds;

		float textMargin = .01f;
		topText.LocalBounds = new FloatRectangle (marginRatioX + braidWidth + textMargin, marginRatioY, Math.Max (.1f, 1 - (braidWidth + 2 * textMargin)), .06f);

		selectionSwitcher.LocalBounds = new FloatRectangle (.94f, 0, .07f, .06f);
		selectionSwitcher.localLayer = .5f;
		selectionSwitcher.align = GUIList.LayoutAlign.LeftToRight;

		float labelTop = .05f;
		float frameTop = .1f;
		float cmdListTop = .34f;

		portraitImage.localLayer = .2f;

		frameImage.LocalBounds = new FloatRectangle (0, frameTop, 1, .25f);
		frameImage.localLayer = .25f;

		frameBackImage.LocalBounds = frameImage.LocalBounds;
		frameBackImage.localLayer = .15f;
		frameBackImage.Hide ();

		frameMoveImage.LocalBounds = new FloatRectangle (.25f, 0, .25f, .25f);
		frameImage.Adopt (frameMoveImage);

		portraitLabel.localLayer = .3f;
		portraitLabel.LocalBounds = new FloatRectangle (0, labelTop, 1, frameTop - labelTop);

		// cmdHeight is one row's pixel height as a ratio of the viewport, for example 48 / 1080,
		// about 0.044, and is divided by the braid's local height to stay relative to the braid.
		float cmdHeight = (float)commandIconScreenSize / (float)TheGraphics.ViewportBounds.Height;
		float cmdListMargin = .05f;
		cmdList.align = GUIList.LayoutAlign.TopToBottom;
		cmdList.LocalBounds = new FloatRectangle (cmdListMargin, cmdListTop, 1 - 2 * cmdListMargin, cmdHeight / braidImage.LocalBounds.Height);
		cmdList.fitInside = false;
		cmdList.localLayer = .5f;

		enemyList.align = GUIList.LayoutAlign.RightToLeft;
		enemyList.fitInside = false;

		float iconWidth = .05f * (1 - 2 * marginRatioX);
		IntRectangle viewport = TheGraphics.ViewportBounds;
		float aspect = (float)viewport.Height / (float)TheGraphics.ViewportBounds.Width;
		float iconHeight = iconWidth / aspect;

		enemyList.LocalBounds = new FloatRectangle (1 - iconWidth - marginRatioX, marginRatioY, iconWidth, iconHeight);
		enemyList.localLayer = .51f;

		partyList.align = GUIList.LayoutAlign.LeftToRight;
		partyList.fitInside = false;
		partyList.LocalBounds = new FloatRectangle (marginRatioX + iconWidth, 1 - marginRatioY - iconHeight, iconWidth, iconHeight);
		partyList.localLayer = .52f;

		theUI.Adopt (braidImage);
		theUI.Adopt (topFadeImage);
		theUI.Adopt (bottomFadeImage);
		theUI.Adopt (topFadeImage2);
		theUI.Adopt (bottomFadeImage2);
		theUI.Adopt (enemyList);
		theUI.Adopt (partyList);
		theUI.Adopt (topText);

		braidImage.Adopt (frameBackImage);
		braidImage.Adopt (portraitImage);
		braidImage.Adopt (frameImage);
		braidImage.Adopt (portraitLabel);
		braidImage.Adopt (cmdList);

		DoTimelineLayout ();
	}



	/// <summary>
	/// Lays out the bottom timeline. With 0.05 margins the bar is 0.45 wide starting at 0.325, sits
	/// at 0.9 from the top and is 0.045 high. The first tenth holds previewButt, the middle 0.8
	/// (0.36 wide from 0.37) becomes timelineBarRect, and the last tenth, from 0.73, holds
	/// loopButt; each button is contracted by a tenth of its width. replayButt2 is 0.05 wide,
	/// centered halfway between the preview button's left edge and the braid's right edge.
	/// </summary>
	public static void DoTimelineLayout ()
	{
		float barTop = .95f - marginRatioY;
		float barWidth = .5f * (1 - 2 * marginRatioX);
		float barLeft = .5f - barWidth * .5f + marginRatioX;
		float barHeight = .05f * (1 - 2 * marginRatioY);

		float previewPortion = .1f;
		float loopPortion = .1f;
		float timelinePortion = 1 - (previewPortion + loopPortion);

		timelineBarRect = new FloatRectangle (barLeft + barWidth * previewPortion, barTop, barWidth * timelinePortion, barHeight);

		FloatRectangle buttBounds = new FloatRectangle (barLeft, barTop, barWidth * previewPortion, barHeight);
		buttBounds.ContractBy (buttBounds.Width * .1f, true);
		previewButt.LocalBounds = buttBounds;
		theUI.Adopt (previewButt);

		buttBounds = new FloatRectangle (barLeft + barWidth * (previewPortion + timelinePortion), barTop, barWidth * loopPortion, barHeight);
		buttBounds.ContractBy (buttBounds.Width * .1f, true);
		loopButt.LocalBounds = buttBounds;

		FloatRectangle replayBounds = previewButt.LocalBounds;
		float replayWidth = .05f;
		float replayCenterX = TheMath.Lerp (replayBounds.Left, braidImage.LocalBounds.Right, .5f);
		replayBounds.corner0.X = replayCenterX - replayWidth * .5f;
		replayBounds.corner1.X = replayCenterX + replayWidth * .5f;
		replayButt2.LocalBounds = replayBounds;
		theUI.Adopt (replayButt2);

		if (Fighty.turnHistory.Count > 0)
			replayButt2.Show ();
		else
			replayButt2.Hide ();
	}



	/// <summary>
	/// Detaches every pooled status icon from the frame and clears its image and effect.
	/// GetMouseOverPortraitMagicIcon then cannot match a stale icon, since it requires frameImage
	/// as parent.
	/// </summary>
	public static void ClearPortraitMagicIcons ()
	{
		foreach (GUIImage icon in frameMagicIcons)
		{
			icon.image = null;
			icon.Context = null;

			if (icon.Mama != null)
				icon.Mama.Disown (icon);
		}
	}



	/// <summary>
	/// Captures the effect and its source trigger in a closure, so the text is built when the
	/// tooltip is shown; the caster sentence is added only when the trigger has a source fighter.
	/// </summary>
	public static GetStringDelegate GetMagicEffectIconToolTip (FightMagic.EffectInstance effectInst)
	{
		FightMagic.Trigger sourceTrigger = effectInst.sourceTrigger;

		return delegate {
			return effectInst.targetFighter.name + " is effected by " + sourceTrigger.Name + "\n" + sourceTrigger.Description
				+ (sourceTrigger.sourceFighter != null ? "\nCast by " + sourceTrigger.sourceFighter.name + "." : "");
		};
	}



	/// <summary>
	/// Places up to eight effect icons on an ellipse around the portrait frame. The frame image is
	/// not resized, so its texture size divided by its screen size converts into frame-local units,
	/// and the center is (0.5, 0.5 * frameScaleY). Angles are spread symmetrically around
	/// -1.5707964: with three icons they are -1.9198623, -1.5707964 and -1.2217305. Because Y
	/// subtracts sin(angle) * radiusY, the middle icon lands radiusY past the center along +Y. The
	/// radii add half an icon plus a 0.1 gap beyond the frame edge.
	/// </summary>
	public static void RefreshPortraitMagicIcons ()
	{
		ClearPortraitMagicIcons ();

		if (Fighty.selectedFighter == null)
			return;

		Fighty.TurnTransition transition = Fighty.GetCurrentlyDisplayedTurnTransition ();
		int fighterIndex = Fighty.theField.fighters.IndexOf (Fighty.selectedFighter);

		List<FightMagic.EffectInstance> effects = FightMagic.CollectMagicEffectsOnFighter (fighterIndex, transition);

		if (effects.Count <= 0)
			return;

		int numIcons = Math.Min (frameMagicIcons.Length, effects.Count);
		float angleStep = 0.34906587f;
		float angle = -1.5707964f - .5f * (angleStep * (numIcons - 1));

		Vector2 frameTexSize = frameImage.image.texture.Bounds.corner1;
		FloatRectangle frameBounds = frameImage.ComputeBounds ();
		float frameScaleY = frameTexSize.Y / frameBounds.Height;
		float frameScaleX = frameTexSize.X / frameBounds.Width;

		Vector2 center = new Vector2 (.5f, .5f * frameScaleY);

		float iconScale = .2f;
		// The icon size for every effect is taken from the texture in magicIcons slot 1, scaled to
		// a fifth, as a ratio of the frame's screen size.
		Vector2 iconTexSize = magicIcons[1].texture.Bounds.corner1;
		float iconWidth = iconScale * iconTexSize.X / frameBounds.Width;
		float iconHeight = iconScale * iconTexSize.Y / frameBounds.Height;

		float gap = .1f;
		float radiusX = .5f * frameScaleX + iconWidth * (.5f + gap);
		float radiusY = .5f * frameScaleY + iconHeight * (.5f + gap);

		for (int i = 0; i < numIcons; i++)
		{
			FightMagic.EffectInstance effectInst = effects[i];
			GUIImage icon = frameMagicIcons[i];

			icon.image = magicIcons[(int)effectInst.effect.Tag];
			icon.Context = effectInst;
			icon.getToolTip = GetMagicEffectIconToolTip (effectInst);

			Vector2 iconCenter = new Vector2 (center.X + (float)Math.Cos (angle) * radiusX, center.Y - (float)Math.Sin (angle) * radiusY);
			icon.LocalBounds = new FloatRectangle (iconCenter.X - iconWidth * .5f, iconCenter.Y - iconHeight * .5f, iconWidth, iconHeight);

			frameImage.Adopt (icon);

			angle += angleStep;
		}

		// The icons were just rebuilt, so any highlight copied from an earlier icon is removed.
		ClearMouseOverPortraitMagicIcon ();
	}



	public static float GetMagicIconOpacity (FightMagic.EffectInstance effectInst, float turnT, Fighter.TurnState initialState, Fighter.TurnState finalState)
	{
		return 1;
	}



	/// <summary>
	/// Sets each attached status icon's opacity from GetMagicIconOpacity, using the selected
	/// fighter's start and end states for the displayed turn and the clock's animT. The loop stops
	/// at the first icon without a parent, which matches RefreshPortraitMagicIcons filling the pool
	/// from index 0 upward.
	/// </summary>
	public static void UpdatePortraitMagicIconOpacity ()
	{
		Fighty.TurnTransition transition = Fighty.GetCurrentlyDisplayedTurnTransition ();
		Fighter.TurnState initialState = transition.initialStates.FirstOrDefault (s => s.fighter == Fighty.selectedFighter);
		Fighter.TurnState finalState = transition.finalStates.FirstOrDefault (s => s.fighter == Fighty.selectedFighter);
		float turnT = Fighty.GetClock ().animT;

		foreach (GUIImage icon in frameMagicIcons)
		{
			if (icon.Mama == null)
				break;

			if (icon.Context == null)
				return;

			FightMagic.EffectInstance effectInst = (FightMagic.EffectInstance)icon.Context;
			icon.opacity = GetMagicIconOpacity (effectInst, turnT, initialState, finalState);
		}
	}



	/// <summary>
	/// Returns the hovered element only when it is one of the pooled status icons still parented to
	/// frameImage.
	/// </summary>
	public static GUIImage GetMouseOverPortraitMagicIcon ()
	{
		if (mouseOverInfo.guiy != null && mouseOverInfo.guiy.Mama == frameImage && frameMagicIcons.Contains<GUIElement> (mouseOverInfo.guiy))
			return (GUIImage)mouseOverInfo.guiy;

		return null;
	}



	public static void ClearMouseOverPortraitMagicIcon ()
	{
		highlightMagicIcon.image = null;

		if (highlightMagicIcon.Mama != null)
			highlightMagicIcon.Mama.Disown (highlightMagicIcon);
	}



	/// <summary>
	/// Shows a copy of the hovered icon at half its texture size, centered on it, with
	/// highlightMagicIcon's local layer of 1. Sizes are divided by the frame's screen size to get
	/// frame-local units.
	/// </summary>
	public static void RefreshMouseOverPortraitMagicIcon ()
	{
		GUIImage icon = GetMouseOverPortraitMagicIcon ();

		if (icon != null)
		{
			Image image = icon.image;

			if (image != null)
			{
				Vector2 center = icon.LocalBounds.Center;
				float scale = .5f;
				Vector2 halfSize = scale * .5f * image.texture.Bounds.corner1;
				FloatRectangle frameBounds = frameImage.ComputeBounds ();
				halfSize.X /= frameBounds.Width;
				halfSize.Y /= frameBounds.Height;

				highlightMagicIcon.LocalBounds = new FloatRectangle (center - halfSize, center + halfSize);
				highlightMagicIcon.image = image;
				frameImage.Adopt (highlightMagicIcon);
			}
		}
		else
			ClearMouseOverPortraitMagicIcon ();
	}



	/// <summary>
	/// Scrolls the fades from the fight clock's animT: the second layer moves at twice the rate and
	/// half a repeat ahead, and the bottom pair copies the top pair. The command list, hidden by
	/// HideCommandsUntilReady, reappears only once the fight camera blend is past halfway and no
	/// interrupt, first preview or tutorial hold is pending.
	/// </summary>
	public static void Update ()
	{
		float animT = Fighty.GetClock ().animT;

		topFadeImage.shiftX = animT;
		topFadeImage2.shiftX = topFadeImage.shiftX * 2 + .5f;
		bottomFadeImage.shiftX = topFadeImage.shiftX;
		bottomFadeImage2.shiftX = topFadeImage2.shiftX;

		UpdateMouseOverFightSelectIcons ();
		UpdateConvenientButtons ();
		UpdateToolTip ();
		UpdateCommandList ();
		FightTutor.UpdateTutorialMessage ();
		portraitBars.AnimateBlink ();

		if (Fighty.turnHistory.Count > 0 && !Fighty.isTurnEnding)
			replayButt2.Show ();
		else
			replayButt2.Hide ();

		if (!cmdList.IsShown && Fighty.fightCamBlend.blendT > .5f && !Fighty.HasInterrupt && !Fighty.firstPreviewPending && FightTutor.IsReadyToShowActions)
			cmdList.Show ();
	}



	/// <summary>
	/// Draws the extras that are not GUI elements. With interrupts pending only the front interrupt
	/// is drawn and the rest of this method is skipped. The timeline maps a whole-fight replay onto
	/// one 0..1 span: with four turns, replayTurnIndex 1 and animT 0.5, t is (4 - 1 - 1 + 0.5) / 4
	/// = 0.625. The limited t then places the play arrow and a white line from just past the stop
	/// icon to the arrow.
	/// </summary>
	public static void Draw (Fighty.FightyClock fightyClock)
	{
		if (GUI.hideAllGUIElements)
			return;

		FightTutor.Draw ();

		if (Fighty.pendingInterrupts.Count > 0)
		{
			Fighty.pendingInterrupts.Peek ().Draw ();
			return;
		}

		if (Game.HasFocus && FightGameState.Instance.IsTopState && theUI.picky != null)
			theUI.picky.Draw ();

		if (previewButt.HasAncestor (GUI.root) && FightGameState.Instance.IsTopState)
		{
			float t = fightyClock.animT;

			if (Fighty.isReplaying && Fighty.replayTurnIndex > 0 && Fighty.turnHistory.Count > 0)
				t = (Fighty.turnHistory.Count - 1 - Fighty.replayTurnIndex + t) / Fighty.turnHistory.Count;

			t = TheMath.Limit (t, 0, 1);

			// As t goes from 0 to 1 the arrow moves across ten units of the preview button's local
			// width; clampX is off so it can leave the button's bounds.
			float arrowX = t * 10;
			playArrow.LocalBounds = new FloatRectangle (arrowX, 0, arrowX + 1, 1);

			float lineThickness = .1f;
			float lineStart = .8f * stopIcon.image.texture.Bounds.Width / previewButt.ComputeBounds ().Width;
			float lineEnd = arrowX + .5f;

			// The line is drawn only with positive length, that is once the arrow has passed the
			// stop icon's width.
			if (lineEnd > lineStart + float.Epsilon)
			{
				FloatRectangle lineBounds = playArrow.MamaToScreenBounds (new FloatRectangle (lineStart, .5f - .5f * lineThickness, lineEnd - lineStart, lineThickness));
				GUI.theCanvas.AddSolidRect (lineBounds, .99f, Color.White, 1);
			}
		}

		if (isDebugDraggingPortrait && Fighty.selectedFighter != null)
			DebugRender.DrawUnderMouse (Fighty.selectedFighter.profile.portraitOffset.ToString ());
	}



	/// <summary>
	/// Rebuilds only when something changes: moves become disallowed, or the reason text differs.
	/// Any active picker tool is dropped, and with the flag false RearrangeCommandUI shows no
	/// command buttons and disables the preview button.
	/// </summary>
	public static void DisallowFightMoves (string text)
	{
		if (areFightMovesAllowed || text != fightMovesDisallowedReason)
		{
			fightMovesDisallowedReason = text;
			theUI.picky = null;
			areFightMovesAllowed = false;
			RearrangeCommandUI ();
		}
	}



	/// <summary>
	/// No-op when moves are already allowed, so repeated calls do not rebuild the command list.
	/// </summary>
	public static void AllowFightMoves ()
	{
		if (!areFightMovesAllowed)
		{
			areFightMovesAllowed = true;
			RearrangeCommandUI ();
		}
	}



	/// <summary>
	/// Refreshes every selected-fighter element. The magic button's first child image becomes the
	/// effect icon of the fighter's first special, or stays empty; then come the portrait, status
	/// icons and meters. Passing true skips the command list rebuild.
	/// </summary>
	public static void RefreshSelectedFighterUI (bool butNotCommandUI = false)
	{
		GUIImage magicIcon = magicButt.Babies.FirstOrDefault () as GUIImage;

		if (magicIcon != null)
		{
			magicIcon.image = null;

			if (Fighty.selectedFighter != null)
			{
				SpecialMove special = Fighty.selectedFighter.specials.FirstOrDefault ();

				if (special != null)
					magicIcon.image = magicIcons[(int)special.masterTrigger.masterEffect.Tag];
			}
		}

		RefreshPortrait ();
		RefreshPortraitMagicIcons ();
		RefreshPortraitMeters ();

		if (!butNotCommandUI)
			RearrangeCommandUI ();
	}



	/// <summary>
	/// The portrait backing is sized only while it is hidden, so only on the first call: it takes
	/// the frame texture's size as a ratio of the braid, centered horizontally in the frame's
	/// bounds, then scaled to 70%. The portrait uses the first pose animation's texture, shifted by
	/// fixed offsets plus the profile's portraitOffset. The frame's center icon shows the move the
	/// displayed turn starts with, with its description as tooltip.
	/// </summary>
	public static void RefreshPortrait ()
	{
		if (!frameBackImage.IsShown)
		{
			FloatRectangle texBounds = frameImage.image.texture.Bounds;
			float height = (float)texBounds.Height / (float)braidImage.ComputeBounds ().Height;
			float width = (float)texBounds.Width / (float)braidImage.ComputeBounds ().Width;

			FloatRectangle backBounds = frameImage.LocalBounds;
			backBounds.corner1.Y = backBounds.corner0.Y + height;
			backBounds.corner0.X = backBounds.Center.X - width * .5f;
			backBounds.corner1.X = backBounds.corner0.X + width;
			backBounds.ScaleFromCenter (.7f);

			frameBackImage.LocalBounds = backBounds;
			frameBackImage.Show ();
		}

		if (Fighty.selectedFighter != null && Fighty.selectedFighter.profile.animProfile != null)
		{
			portraitLabel.text = Fighty.selectedFighter.name;
			portraitImage.image = Fighty.selectedFighter.profile.animProfile.poseAnims[0].sourceTexture;
			portraitImage.LocalBounds = frameBackImage.LocalBounds;
			portraitImage.shiftX = -.07f + Fighty.selectedFighter.profile.portraitOffset.X;
			portraitImage.shiftY = .03f + Fighty.selectedFighter.profile.portraitOffset.Y;
		}
		else
		{
			portraitLabel.text = "";
			portraitImage.image = null;
		}

		FightMove.UIHooks currentMoveUI = GetUIHooksForPreviewMove (Fighty.selectedFighter);

		if (currentMoveUI != null)
		{
			frameMoveImage.image = GetIconForMove (currentMoveUI);
			frameMoveImage.getToolTip = delegate {
				return currentMoveUI.Description;
			};
			frameMoveImage.IsSolid = true;
			return;
		}

		frameMoveImage.image = null;
		frameMoveImage.IsSolid = false;
		frameMoveImage.getToolTip = null;
	}



	/// <summary>
	/// Places the two meters in a strip from 0.2 to 0.8 across, just above the frame's bottom edge,
	/// a thousandth of a layer above the frame. With no selection all counts are zero, which hides
	/// both labels and every tick.
	/// </summary>
	public static void RefreshPortraitMeters ()
	{
		if (Fighty.selectedFighter != null)
		{
			FloatRectangle barsBounds = new FloatRectangle (.2f, frameImage.LocalBounds.Bottom - .05f, .6f, .04f);
			portraitBars.Align (braidImage, barsBounds, frameImage.localLayer + .001f);
			portraitBars.SetCounts (Fighty.selectedFighter.state.hp, Fighty.selectedFighter.profile.stats.maxHp,
			                        Fighty.selectedFighter.state.stamina, Fighty.selectedFighter.profile.stats.maxStamina);
			return;
		}

		portraitBars.SetCounts (0, 0, 0, 0);
	}



	/// <summary>
	/// Specials use the icon of their master trigger's master effect tag; other moves look up
	/// moveIcons by code. Returns null for a null move or an unfilled slot.
	/// </summary>
	public static Image GetIconForMove (FightMove.UIHooks moveUI)
	{
		if (moveUI == null)
			return null;

		FightMove.Code code = moveUI.CodeValue;
		Image icon = null;

		if (code == FightMove.Code.Special)
		{
			FightMagic.EffectTag tag = ((SpecialMove.SpecialUIHooks)moveUI).special.masterTrigger.masterEffect.Tag;
			icon = magicIcons[(int)tag];
		}
		else
			icon = moveIcons[(int)code];

		return icon;
	}



	/// <summary>
	/// Reads the fighter's initial state in the displayed turn. A staggering pose always shows the
	/// stagger move, then the state's own move; a fighter with no move shows as resting only when
	/// the preview does not freeze it and its moveTurnIndex is 0. Null means no icon.
	/// </summary>
	public static FightMove.UIHooks GetUIHooksForPreviewMove (Fighter f)
	{
		if (f == null)
			return null;

		Fighter.TurnState state = Fighty.GetCurrentlyDisplayedTurnTransition ().initialStates.FirstOrDefault (s => s.fighter == f);

		if (state != null)
		{
			if (state.pose == Fighter.Pose.Staggering)
				return StaggerMove.TheUIHooks;

			if (state.move != null)
				return state.move.GetUIHooks ();

			if (!Fighty.FreezeInPreview (f) && state.moveTurnIndex == 0)
				return FightMove.TheRestUIHooks;
		}

		return null;
	}



	public static Image GetIconForPreviewMove (Fighter f)
	{
		return GetIconForMove (GetUIHooksForPreviewMove (f));
	}



	/// <summary>
	/// The button is disabled when the move reports a reason for the selected fighter at build
	/// time. Its Context holds the UI hooks, which both the tooltip and OnClickFighterAction read.
	/// An SP cost, when present, is right-aligned in the left 85% with the SP icon filling the
	/// right 15%.
	/// </summary>
	public static GUIButton CreateFightMoveButton (FightMove.UIHooks moveUI)
	{
		GUIButton butt = CreateCommandButton (moveUI.Label, OnClickFighterAction, moveUI, GetIconForMove (moveUI));
		butt.getToolTip = delegate {
			return (butt.Context as FightMove.UIHooks).ToolTip;
		};

		if (moveUI.GetDisabledReason (Fighty.selectedFighter) != null)
			butt.Disable ();

		string spCost = moveUI.SPCost;

		if (spCost != null)
		{
			GUIText costText = new GUIText (spCost);
			costText.hasBackground = false;
			costText.color = butt.labelColor;
			costText.font = butt.butt.Font;
			costText.LocalBounds = new FloatRectangle (0, 0, .85f, 1);
			costText.alignX = GUIText.AlignX.Right;
			costText.alignY = GUIText.AlignY.Center;
			costText.marginWidth = 0;
			butt.Adopt (costText);

			GUIImage costIcon = new GUIImage ();
			costIcon.image = spIcon;
			costIcon.resizeToFit = false;
			costIcon.LocalBounds = new FloatRectangle (.85f, 0, .15f, 1);
			costIcon.centerY = true;
			costIcon.centerX = false;
			butt.Adopt (costIcon);
		}

		return butt;
	}



	/// <summary>
	/// Rechecks every condition at click time: moves allowed, a controllable selected fighter and
	/// no disabled reason, since state can change after the button was built.
	/// </summary>
	public static void OnClickFighterAction (ButtonInternal butt)
	{
		if (areFightMovesAllowed && Fighty.selectedFighter != null && Fighty.selectedFighter.CanControl)
		{
			FightMove.UIHooks moveUI = butt.context as FightMove.UIHooks;

			if (moveUI.GetDisabledReason (Fighty.selectedFighter) == null)
				moveUI.OnChoose ();
		}
	}



	public static Vector3 GetMouseWorldPosition (float height)
	{
		MouseState mouse = MouseState.GetCurrent ();
		Vector2 pixel = new Vector2 (mouse.X, mouse.Y);
		return Camera.PixelToWorld (pixel, height);
	}



	/// <summary>
	/// The cursor is clamped into the viewport first, so a cursor outside the window maps to a tile
	/// at the edge, which is then snapped to its hex center.
	/// </summary>
	public static IntVector3 GetMouseHex (int height)
	{
		MouseState mouse = MouseState.GetCurrent ();
		Vector2 pixel = new Vector2 (mouse.X, mouse.Y);
		pixel = TheGraphics.ViewportBounds.ToFloatRectangle ().GetClamped (pixel);
		IntVector3 tile = Camera.PixelToTile (pixel, height);
		return Hexy.SnapToHexCenter (tile);
	}



	/// <summary>
	/// A different fighter can be selected unless the current one has a move order but still needs
	/// the player's confirmation.
	/// </summary>
	public static bool CanSelectDifferentFighter
	{
		get
		{
			return Fighty.selectedFighter == null || Fighty.selectedFighter.moveOrder == null || !Fighty.selectedFighter.needsPlayerOrder;
		}
	}



	/// <summary>
	/// A press selects only when no picker tool is active, the turn is not ending, no interrupt or
	/// first preview is pending and no tutorial runs.
	/// </summary>
	public static bool CanSelectWithPress
	{
		get
		{
			return theUI.picky == null && !Fighty.isTurnEnding && CanSelectDifferentFighter && !Fighty.HasInterrupt && !Fighty.firstPreviewPending && !FightTutor.IsInTutorial;
		}
	}



	public static bool CanSelectOrTargetWithPress (Fighter f)
	{
		return CanSelectWithPress || CanTargetWithPress (f);
	}



	/// <summary>
	/// Targeting by press needs the target tool active and f to be a valid target of the selected
	/// fighter.
	/// </summary>
	public static bool CanTargetWithPress (Fighter f)
	{
		return theUI.picky == theTargetTool && Fighty.selectedFighter != null && Fighty.IsValidTargetOf (f, Fighty.selectedFighter);
	}



	public static void OnButtEventNoop (ButtonInternal b)
	{
	}



	/// <summary>
	/// Starts the target tool unless the turn is ending, moves are disallowed or nothing is
	/// selected.
	/// </summary>
	public static void OnClickChangeTarget (ButtonInternal b)
	{
		if (Fighty.isTurnEnding || !areFightMovesAllowed || Fighty.selectedFighter == null)
			return;

		theTargetTool.Start (false);
	}



	/// <summary>
	/// Also refuses while the fighter is held or holding, matching RearrangeCommandUI, which offers
	/// no direction button in those poses.
	/// </summary>
	public static void OnClickChangeDirection (ButtonInternal b)
	{
		if (Fighty.isTurnEnding || !areFightMovesAllowed || Fighty.selectedFighter == null
		    || Fighty.selectedFighter.state.pose == Fighter.Pose.Held || Fighty.selectedFighter.state.pose == Fighter.Pose.Holding)
			return;

		theFacingTool.Start (true);
	}



	/// <summary>
	/// Searches forward from the selected fighter, wrapping around and skipping it, for one that
	/// needs a player order: with four fighters and the selection at index 2 it checks 3, 0 and 1.
	/// If none is found it stays on the selection, or the first fighter when nothing is selected.
	/// Switching to a different fighter goes through Fighty.SelectFighter; staying put returns to
	/// the ChooseAction page.
	/// </summary>
	public static void GotoNextFighterThatNeedsPlayerOrder ()
	{
		Fighter nextFighter = null;
		int selectedIndex = Fighty.theField.fighters.FindIndex (f => f == Fighty.selectedFighter);

		for (int i = 1; i < Fighty.theField.fighters.Count; i++)
		{
			int index = selectedIndex + i;

			if (index >= Fighty.theField.fighters.Count)
				index -= Fighty.theField.fighters.Count;

			Fighter fighter = Fighty.theField.fighters.ElementAt (index);

			if (fighter.needsPlayerOrder)
			{
				nextFighter = fighter;
				break;
			}
		}

		if (nextFighter == null)
		{
			nextFighter = Fighty.selectedFighter;

			if (nextFighter == null)
				nextFighter = Fighty.theField.fighters[0];
		}

		if (nextFighter != Fighty.selectedFighter)
		{
			Fighty.SelectFighter (nextFighter);
			return;
		}

		GotoPage (CommandPage.ChooseAction);
	}



	/// <summary>
	/// Confirms the selected fighter's order first, so it no longer blocks OnClickCommitTurn.
	/// </summary>
	public static void OnClickConfirmTarget (ButtonInternal b)
	{
		if (Fighty.selectedFighter != null)
			Fighty.selectedFighter.needsPlayerOrder = false;

		GotoNextFighterThatNeedsPlayerOrder ();
	}



	public static void OnClickNextFighter (ButtonInternal b)
	{
		GotoNextFighterThatNeedsPlayerOrder ();
	}



	/// <summary>
	/// Confirms the selection and commits in one press; the commit still stops at any other fighter
	/// that needs an order.
	/// </summary>
	public static void OnClickConfirmAndCommit (ButtonInternal b)
	{
		if (Fighty.selectedFighter != null)
			Fighty.selectedFighter.needsPlayerOrder = false;

		OnClickCommitTurn (null);
	}



	/// <summary>
	/// Returns to the page the order came from, the magic page for a special and the action page
	/// otherwise, by setting commandPage directly, which leaves backPageStore untouched; then the
	/// order is cleared.
	/// </summary>
	public static void OnClickCancelTarget (ButtonInternal b)
	{
		if (Fighty.selectedFighter != null && Fighty.selectedFighter.moveOrder != null && Fighty.selectedFighter.moveOrder is SpecialMove)
			commandPage = CommandPage.ChooseMagic;
		else
			commandPage = CommandPage.ChooseAction;

		Fighty.ClearOrder (false);
	}



	/// <summary>
	/// With no picker active there is nothing to cancel. If the fighter still needs an order, the
	/// page is restored from backPageStore and the unfinished order is cleared; otherwise only the
	/// picker is dropped and the command list rebuilt, keeping the existing order.
	/// </summary>
	public static void OnClickCancelTilePick (ButtonInternal b)
	{
		if (theUI.picky == null)
			return;

		if (Fighty.selectedFighter != null && Fighty.selectedFighter.needsPlayerOrder)
		{
			theUI.picky = null;
			commandPage = backPageStore[(int)commandPage];
			Fighty.ClearOrder (false);
			return;
		}

		theUI.picky = null;
		RearrangeCommandUI ();
	}



	public static void OnClickChangeAction (ButtonInternal b)
	{
		Fighty.ClearOrder (false);
	}



	/// <summary>
	/// Replays only the latest turn, replayTurnIndex 0, after stopping the preview and resetting
	/// its timer.
	/// </summary>
	public static void OnClickReplay (ButtonInternal b)
	{
		if (Fighty.isTurnEnding || Fighty.turnHistory.Count == 0)
			return;

		Fighty.StopPreview ();
		Fighty.isReplaying = true;
		Fighty.isReplayingWholeFight = false;
		Fighty.replayTurnIndex = 0;
		Fighty.ResetPreviewTimer ();
		RearrangeCommandUI ();
	}



	public static void OnClickReplay2 (ButtonInternal b)
	{
		if (Fighty.isTurnEnding || Fighty.turnHistory.Count == 0)
			return;

		Fighty.StopPreview ();
		Fighty.isReplaying = true;
		Fighty.isReplayingWholeFight = false;
		Fighty.replayTurnIndex = 0;
		Fighty.ResetPreviewTimer ();
		RearrangeCommandUI ();
	}



	/// <summary>
	/// Replays every stored turn starting at index Count - 1; with five turns in history it starts
	/// at 4. Math.Max keeps the index at zero for an empty history.
	/// </summary>
	public static void OnClickReplayAll (ButtonInternal b)
	{
		if (Fighty.isTurnEnding || Fighty.turnHistory.Count == 0)
			return;

		Fighty.StopPreview ();
		Fighty.isReplaying = true;
		Fighty.isReplayingWholeFight = true;
		Fighty.replayTurnIndex = Math.Max (0, Fighty.turnHistory.Count - 1);
		Fighty.ResetPreviewTimer ();
		RearrangeCommandUI ();
	}



	/// <summary>
	/// No-op unless a replay is running.
	/// </summary>
	public static void OnClickStopReplay (ButtonInternal b)
	{
		if (Fighty.isReplaying)
		{
			Fighty.isReplaying = false;
			Fighty.isReplayingWholeFight = false;
			Fighty.ResetPreviewTimer ();
			RearrangeCommandUI ();
		}
	}



	/// <summary>
	/// Dropdown option callback that commits the turn and returns false.
	/// </summary>
	public static bool OnClickConfirmCommitTurn (GUIDropdown.Option o)
	{
		OnClickCommitTurn (null);
		return false;
	}



	/// <summary>
	/// The first fighter still needing an order is selected, a message naming it is pushed, and the
	/// turn is not committed. Offline the turn runs at once; online, moves are disallowed with a
	/// waiting reason and the turn is sent, so no order can change until AllowFightMoves is called
	/// again.
	/// </summary>
	public static void OnClickCommitTurn (ButtonInternal b)
	{
		foreach (Fighter fighter in Fighty.theField.fighters)
		{
			if (fighter.needsPlayerOrder)
			{
				Fighty.SelectFighter (fighter);
				Fighty.PushInterrupty (new FighterMessage (fighter, "", "You must assign an action to " + fighter.name + " before ending the turn."));
				GUI.PlayMousePressDeactiveSound ();
				return;
			}
		}

		if (!FightyNet.IsOn)
		{
			FightySound.Play (FightySound.Code.Commit);
			Fighty.CommenceStepTurn ();
			return;
		}

		DisallowFightMoves ("Waiting for opponent");
		FightyNet.NetSendTurn ();
	}



	/// <summary>
	/// Refreshes the message and enables OK only when a previous turn exists, then pushes the box
	/// as an interrupt.
	/// </summary>
	public static void OnClickReverseTime (ButtonInternal b)
	{
		confirmReverseTimeMessageBox.messageText.text = GetReverseTimeMessageBoxText ();

		if (Fighty.turnHistory.Count > 0 && Fighty.numTurns > 0)
			confirmReverseTimeMessageBox.okButt.Enable ();
		else
			confirmReverseTimeMessageBox.okButt.Disable ();

		Fighty.PushInterrupty (confirmReverseTimeMessageBox);
	}



	/// <summary>
	/// Undoes the last turn by popping its transition and restoring each fighter from its initial
	/// state by list index, so transition.initialStates must follow the order of
	/// Fighty.theField.fighters. Every controllable, non-KOed fighter needs a new order; move
	/// orders are cleared, except that non-zero teams reload their recorded move. A move at
	/// moveTurnIndex 0 or below is cleared from the state. Magic triggers are replaced by clones of
	/// those active at that turn's start.
	/// </summary>
	public static void OnClickConfirmReverseTime (ButtonInternal b)
	{
		if (Fighty.turnHistory.Count > 0 && Fighty.numTurns > 0)
		{
			Fighty.numTurns--;
			Fighty.isMatchOver = false;
			Fighty.isDefeated = false;

			Fighty.TurnTransition transition = Fighty.turnHistory.Pop ();

			for (int i = 0; i < Fighty.theField.fighters.Count; i++)
			{
				Fighter fighter = Fighty.theField.fighters[i];
				Fighter.TurnState initialState = transition.initialStates[i];

				fighter.state = new Fighter.TurnState (initialState);
				fighter.needsPlayerOrder = fighter.CanControl && fighter.state.pose != Fighter.Pose.KOed;
				fighter.moveOrder = null;

				if (fighter.team != 0)
					fighter.moveOrder = initialState.move;

				if (fighter.state.moveTurnIndex <= 0)
					fighter.state.move = null;
			}

			FightMagic.triggers.Clear ();

			foreach (FightMagic.Trigger trigger in transition.turnStartMagics)
				FightMagic.triggers.Add (trigger.Clone ());

			Fighty.MarkTurnPreviewDirty ();
			Fighty.ResetPreviewTimer ();
			RefreshSelectedFighterUI ();
		}
	}



	/// <summary>
	/// Steps backward through the field, wrapping, to the nearest controllable fighter. For four
	/// fighters with the selection at 1: i=1 gives 0, i=2 gives 1 - 2 + 4 = 3, i=3 gives 2. Nothing
	/// changes if no other fighter is controllable.
	/// </summary>
	public static void OnClickPrevious (ButtonInternal b)
	{
		int selectedIndex = Fighty.theField.fighters.FindIndex (f => f == Fighty.selectedFighter);

		for (int i = 1; i < Fighty.theField.fighters.Count; i++)
		{
			int index = i > selectedIndex ? selectedIndex - i + Fighty.theField.fighters.Count : selectedIndex - i;
			Fighter fighter = Fighty.theField.fighters.ElementAt (index);

			if (fighter.CanControl)
			{
				Fighty.SelectFighter (fighter);
				return;
			}
		}
	}



	/// <summary>
	/// The same walk forward: with the selection at 2 of 4 fighters it checks 3, 0 and 1.
	/// </summary>
	public static void OnClickNext (ButtonInternal b)
	{
		int selectedIndex = Fighty.theField.fighters.FindIndex (f => f == Fighty.selectedFighter);

		for (int i = 1; i < Fighty.theField.fighters.Count; i++)
		{
			int index = selectedIndex + i;

			if (index >= Fighty.theField.fighters.Count)
				index -= Fighty.theField.fighters.Count;

			Fighter fighter = Fighty.theField.fighters.ElementAt (index);

			if (fighter.CanControl)
			{
				Fighty.SelectFighter (fighter);
				return;
			}
		}
	}



	/// <summary>
	/// One button with three roles in priority order: end a running replay, stop a playing preview,
	/// or start one.
	/// </summary>
	public static void OnClickPreview (ButtonInternal b)
	{
		if (Fighty.isReplaying)
		{
			Fighty.isReplaying = false;
			Fighty.isReplayingWholeFight = false;
			Fighty.ResetPreviewTimer ();
			RearrangeCommandUI ();
			return;
		}

		if (Fighty.isPreviewPlaying)
		{
			Fighty.StopPreview ();
			return;
		}

		Fighty.PlayPreview ();
	}



	/// <summary>
	/// Turning looping on while nothing plays also starts the preview from the beginning; turning
	/// it off lets a running preview continue.
	/// </summary>
	public static void OnClickPreviewLoop (ButtonInternal b)
	{
		Fighty.isLoopingPreview = !Fighty.isLoopingPreview;

		if (Fighty.isLoopingPreview && !Fighty.isPreviewPlaying && !Fighty.isReplaying && !Fighty.isTurnEnding)
		{
			Fighty.ResetPreviewTimer ();
			Fighty.isPreviewPlaying = true;
		}
	}



	/// <summary>
	/// Acts only after the match ends; pending interrupts are dropped before the reset.
	/// </summary>
	public static void OnClickRetryFight (ButtonInternal b)
	{
		if (Fighty.isMatchOver)
		{
			Fighty.isMatchOver = false;
			Fighty.pendingInterrupts.Clear ();
			Fighty.ResetFight ();
		}
	}



	public static void OnClickEndFight (ButtonInternal b)
	{
		if (Fighty.isMatchOver)
			FightGameState.EndFight ();
	}



	/// <summary>
	/// Precedence: stagger, a continuing move, an explicit order, then what an active picker tool
	/// implies for the selected fighter (the step tool's wind-up, dash or plain step mode, or the
	/// leap tool). A fighter that no longer needs an order and has none counts as resting; anything
	/// else gives null.
	/// </summary>
	public static FightMove.UIHooks GetCurrentMoveUIHooks (Fighter f)
	{
		if (f.state.pose == Fighter.Pose.Staggering)
			return StaggerMove.TheUIHooks;

		if (f.IsContinuingMove)
			return f.state.move.GetUIHooks ();

		if (f.moveOrder != null)
			return f.moveOrder.GetUIHooks ();

		if (f == Fighty.selectedFighter && theUI.picky != null)
		{
			if (theUI.picky == theStepTool)
			{
				if (theStepTool.windUpMode)
					return WindUpMove.TheUIHooks;

				if (theStepTool.dashMode)
					return DashMove.TheUIHooks;

				return StepMove.TheUIHooks;
			}

			if (theUI.picky == theLeapTool)
				return LeapMove.TheUIHooks;
		}
		else if (!f.needsPlayerOrder)
			return FightMove.TheRestUIHooks;

		return null;
	}



	/// <summary>
	/// Label of GetCurrentMoveUIHooks, or empty for a null fighter or no current move.
	/// </summary>
	public static string GetCurrentMoveName (Fighter f)
	{
		if (f != null)
		{
			FightMove.UIHooks moveUI = GetCurrentMoveUIHooks (f);

			if (moveUI != null)
				return moveUI.Label;
		}

		return "";
	}



	/// <summary>
	/// Same lookup returning the move's description; tooltips and topText use it.
	/// </summary>
	public static string GetCurrentMoveDescriptionText (Fighter f)
	{
		if (f != null)
		{
			FightMove.UIHooks moveUI = GetCurrentMoveUIHooks (f);

			if (moveUI != null)
				return moveUI.Description;
		}

		return "";
	}



	public static void HideAllUI ()
	{
		theUI.Hide ();
	}



	public static void ShowAllUI ()
	{
		theUI.Show ();
	}



	/// <summary>
	/// Starts a hover pass. Callers reset the pending candidate here, report each sprite through
	/// TestMouseOverFighter or TestMouseOverTrigger, and then call EndTestMouseOver. A candidate
	/// replaces the pending one only with a strictly greater depth, so the highest depth wins and
	/// ties keep the earlier one.
	/// </summary>
	public static void BeginTestMouseOver ()
	{
		pendingMouseOverFighter = null;
		pendingMouseOverTrigger = null;
		pendingMouseOverObjectDepth = 0;
	}



	/// <summary>
	/// Commits the pending candidate only when the UI is attached, shown and enabled (or a tutorial
	/// runs), no fighter icon is highlighted, and no replay or turn end is running; otherwise hover
	/// is cleared.
	/// </summary>
	public static void EndTestMouseOver ()
	{
		if (theUI.Mama != null && theUI.IsShown && (theUI.IsEnabled || FightTutor.IsInTutorial)
		    && mouseOverFighterIcon == null && !Fighty.isReplaying && !Fighty.isTurnEnding)
		{
			mouseOverFighter = pendingMouseOverFighter;
			mouseOverTrigger = pendingMouseOverTrigger;
			return;
		}

		mouseOverFighter = null;
		mouseOverTrigger = null;
	}



	public static void ClearMouseOver ()
	{
		mouseOverFighter = null;
		mouseOverTrigger = null;
		pendingMouseOverFighter = null;
		pendingMouseOverTrigger = null;
		pendingMouseOverObjectDepth = 0;
		mouseOverFighterIcon = null;
	}



	/// <summary>
	/// Pixel-accurate hit test. The mouse is rotated back by the sprite's angle about screenPivot,
	/// then mapped to a texel: with scale 2, draw top-left (100, 50), mouse (110, 70) and cropped
	/// source top-left (32, 0), texelPos is (5, 10) + (32, 0) = (37, 10). flipX mirrors X about the
	/// source center. Only texels inside the cropped area reach TestAtPoint, with 0.25 passed
	/// along. The test is skipped when a deeper candidate exists, the game lacks focus, the mouse
	/// is over a GUI child of theUI or outside the viewport.
	/// </summary>
	private static bool TestMouseOver (Animation anim, int frameIndex, Vector2 screenPosition, float depth, float scale, bool flipX, Vector2 screenPivot, float angleRadians)
	{
		if (depth > pendingMouseOverObjectDepth && Game.HasFocus && !theUI.IsMouseOverDescendant && Intersect.PointRectangle (Mouse.Position, TheGraphics.ViewportBounds))
		{
			FloatRectangle drawBounds = anim.GetDrawBounds (frameIndex, screenPosition, new Vector2 (scale, scale), true, flipX, false, true);
			IntRectangle sourceArea = anim.frameys[frameIndex].croppedSourceArea;

			Vector2 mousePos = Math.Abs (angleRadians) > float.Epsilon
				? TheMath.Vector2Rotate (Mouse.pos - screenPivot, -angleRadians) + screenPivot
				: Mouse.pos;

			Vector2 texelPos = (mousePos - drawBounds.TopLeft) / scale + sourceArea.TopLeft.ToVector2 ();

			if (flipX)
				texelPos.X = -(texelPos.X - sourceArea.Center.X) + sourceArea.Center.X;

			IntVector2 texel = IntVector2.FromVector2 (texelPos, FloatToIntConversion.Floor);

			if (Intersect.PointRectangle (texel, sourceArea))
				return anim.sourceTexture.TestAtPoint (texel, .25f);
		}

		return false;
	}



	/// <summary>
	/// A hit makes this fighter the pending candidate at depth and clears any pending trigger.
	/// </summary>
	public static void TestMouseOverFighter (Animation anim, int frameIndex, Vector2 screenPosition, float depth, float scale, bool flipX, Fighter fighter)
	{
		if (TestMouseOver (anim, frameIndex, screenPosition, depth, scale, flipX, Vector2.Zero, 0))
		{
			pendingMouseOverFighter = fighter;
			pendingMouseOverTrigger = null;
			pendingMouseOverObjectDepth = depth;
		}
	}



	/// <summary>
	/// Triggers are never flipped but may be rotated about screenPivot.
	/// </summary>
	public static void TestMouseOverTrigger (Animation anim, int frameIndex, Vector2 screenPosition, float depth, float scale, Vector2 screenPivot, float angleRadians, FightMagic.Trigger trigger)
	{
		if (TestMouseOver (anim, frameIndex, screenPosition, depth, scale, false, screenPivot, angleRadians))
		{
			pendingMouseOverFighter = null;
			pendingMouseOverTrigger = trigger;
			pendingMouseOverObjectDepth = depth;
		}
	}



	/// <summary>
	/// Overload without a sprite test, for callers that decided the hit themselves; the depth rule
	/// is the same.
	/// </summary>
	public static void TestMouseOverTrigger (float depth, FightMagic.Trigger trigger)
	{
		if (depth > pendingMouseOverObjectDepth)
		{
			pendingMouseOverFighter = null;
			pendingMouseOverTrigger = trigger;
			pendingMouseOverObjectDepth = depth;
		}
	}



	/// <summary>
	/// Checks the status icons drawn on fighters' selection disks. Each fighter's ghost position
	/// for the displayed turn is flattened to the ground and projected; its state is the initial
	/// one before animT 0.5 and the final one after, and off-board or KOed fighters are skipped.
	/// Returns the first effect whose icon rectangle holds the mouse, in fighter order, indexing
	/// the transition arrays by the field's fighter index.
	/// </summary>
	public static FightMagic.EffectInstance TestMouseOverDiskMagicIcon ()
	{
		float animT = Fighty.GetClock ().animT;
		Fighty.TurnTransition transition = Fighty.GetCurrentlyDisplayedTurnTransition ();

		for (int i = 0; i < Fighty.theField.fighters.Count; i++)
		{
			Fighter.TurnState initialState = transition.initialStates[i];
			Fighter.TurnState finalState = transition.finalStates[i];
			Fighter.TurnState state = animT < .5f ? initialState : finalState;

			if (state.isOffBoard || state.pose == Fighter.Pose.KOed)
				continue;

			Fighter fighter = transition.fighters[i];
			List<FighterCollideInfo> collisions = transition.allCollisions.FindAll (c => c.fighter == fighter);

			Fighter.Ghost ghost = FightyDraw.GetGhost (initialState, finalState, transition.desiredVelocities[i], collisions, animT);
			Vector3 groundPosition = ghost.position;
			groundPosition.Z = 0;
			Vector2 screenPosition = Camera.WorldToPixel (groundPosition);

			List<FightMagic.EffectInstance> effects = FightMagic.CollectMagicEffectsOnFighter (i, transition);
			Dictionary<FightMagic.EffectInstance, FloatRectangle> iconBounds = FightyDraw.SelectionDisk.ComputeMagicIconScreenBounds (animT, screenPosition, effects);

			foreach (KeyValuePair<FightMagic.EffectInstance, FloatRectangle> pair in iconBounds)
			{
				if (Intersect.PointRectangle (Mouse.pos, pair.Value))
					return pair.Key;
			}
		}

		return null;
	}



	private static string GetReverseTimeMessageBoxText ()
	{
		if (Fighty.numTurns > 0 && Fighty.turnHistory.Count > 0)
			return "Rewind to the previous turn?";

		return "This is the first turn.\nYou cannot rewind to the previous turn.";
	}



	/// <summary>
	/// Rebuilds one icon button and one confirm-and-next button per team-0 fighter, then centers
	/// the row on the braid's horizontal center: with icon width 0.045 and three fighters the row
	/// is 0.135 wide and starts 0.0675 left of that center.
	/// </summary>
	public static void RefreshPartyList ()
	{
		partyList.ForceDisownAll ();
		convenientNextFighterList.Clear ();

		foreach (Fighter fighter in Fighty.theField.fighters)
		{
			if (fighter.team == 0)
			{
				GUIButton butt = CreateFighterIconButton (fighter);
				partyList.Adopt (butt);
				convenientNextFighterList.Add (CreateConfirmAndNextFighterButton (fighter));
			}
		}

		FloatRectangle bounds = partyList.LocalBounds;
		FloatRectangle fullBounds = bounds;
		fullBounds.corner1.X = fullBounds.corner0.X + bounds.Width * partyList.Babies.Count ();

		float left = braidImage.LocalBounds.Center.X - fullBounds.Width * .5f;
		bounds.Offset (left - bounds.Left, 0);
		partyList.LocalBounds = bounds;
	}



	/// <summary>
	/// Child order matters: UpdateMouseOverFightSelectIcon reads the portrait, backing and frame as
	/// children 0, 1 and 2. The fighter is the button's Context and its name is captured for the
	/// tooltip. The fighter's profile needs an anim profile.
	/// </summary>
	private static GUIButton CreateFighterIconButton (Fighter f, ButtonInternal.OnClickDelegate onClick)
	{
		GUIButton butt = new GUIButton ("", onClick, f);
		string fighterName = f.name;
		butt.getToolTip = delegate {
			return fighterName;
		};
		butt.panelArt = null;

		GUIImage portrait = new GUIImage ();
		portrait.clampX = true;
		portrait.clampY = true;
		portrait.image = f.profile.animProfile.poseAnims[0].sourceTexture;
		portrait.shiftX = -.07f + f.profile.portraitOffset.X;
		portrait.shiftY = .03f + f.profile.portraitOffset.Y;
		portrait.LocalBounds = tinyPortraitLocalBounds;
		portrait.localLayer = .6f;
		portrait.IsSolid = false;

		Image blankImage = new Image ();
		blankImage.texture = GUI.blankTexture;

		GUIImage background = new GUIImage ();
		background.image = blankImage;
		background.localLayer = .5f;
		background.LocalBounds = tinyPortraitLocalBounds;
		background.tint = new Color (.9f, 1, .95f);
		background.resizeToFit = true;
		background.maintainAspectRatio = false;
		background.IsSolid = false;

		GUIImage frame = new GUIImage ();
		frame.image = frameImage.image;
		frame.resizeToFit = true;
		frame.maintainAspectRatio = true;
		frame.centerX = true;
		frame.centerY = true;
		frame.localLayer = .7f;
		frame.IsSolid = false;

		butt.Adopt (portrait);
		butt.Adopt (background);
		butt.Adopt (frame);

		return butt;
	}



	/// <summary>
	/// Grows a fighter icon 1.2 times about its center while hovered and selectable. portraitScale
	/// makes 70% of the frame texture's width fill the inset portrait area: for a 100-pixel button
	/// and a 200-pixel frame texture, portraitWidth is 0.65 * 100 = 65 and the scale is 65 / 140,
	/// about 0.46. The backing follows the portrait bounds, and a highlighted icon records its
	/// fighter in mouseOverFighterIcon.
	/// </summary>
	private static void UpdateMouseOverFightSelectIcon (GUIElement el, bool forceAllowSelect = false)
	{
		if (el.Babies.Count () < 3)
			return;

		GUIImage portrait = el.Babies[0] as GUIImage;
		GUIImage background = el.Babies[1] as GUIImage;
		GUIImage frame = el.Babies[2] as GUIImage;
		Fighter fighter = el.Context as Fighter;

		if (fighter != null && portrait != null && background != null && frame != null)
		{
			FloatRectangle bounds = el.ComputeBounds ();
			float portraitTexWidth = .7f * frameImage.image.texture.Bounds.Width;
			float portraitWidth = tinyPortraitLocalBounds.Width * Math.Min (bounds.Width, bounds.Height);
			float portraitScale = portraitWidth / portraitTexWidth;

			bool canSelect = forceAllowSelect || CanSelectWithPress || CanTargetWithPress (fighter);
			bool highlight = canSelect && el.IsMouseOver;
			float highlightScale = 1.2f;

			if (highlight)
			{
				FloatRectangle portraitBounds = tinyPortraitLocalBounds;
				portraitBounds.ScaleFromCenter (highlightScale);
				portrait.LocalBounds = portraitBounds;
				portrait.scaleX = portrait.scaleY = portraitScale * highlightScale;

				FloatRectangle frameBounds = new FloatRectangle (0, 0, 1, 1);
				frameBounds.ScaleFromCenter (highlightScale);
				frame.LocalBounds = frameBounds;
			}
			else
			{
				portrait.LocalBounds = tinyPortraitLocalBounds;
				portrait.scaleX = portrait.scaleY = portraitScale;
				frame.LocalBounds = new FloatRectangle (0, 0, 1, 1);
			}

			background.LocalBounds = portrait.LocalBounds;

			if (highlight)
				mouseOverFighterIcon = fighter;
		}
	}



	/// <summary>
	/// Clears mouseOverFighterIcon first, so it stays set only if some icon is highlighted now.
	/// Confirm-and-next buttons are checked only while attached and always count as selectable.
	/// </summary>
	private static void UpdateMouseOverFightSelectIcons ()
	{
		mouseOverFighterIcon = null;

		foreach (GUIElement el in enemyList.Babies)
			UpdateMouseOverFightSelectIcon (el);

		foreach (GUIElement el in partyList.Babies)
			UpdateMouseOverFightSelectIcon (el);

		foreach (GUIElement el in convenientNextFighterList)
		{
			if (el.Mama != null)
				UpdateMouseOverFightSelectIcon (el, true);
		}
	}



	private static GUIButton CreateFighterIconButton (Fighter f)
	{
		return CreateFighterIconButton (f, OnPressFighterIcon);
	}



	private static GUIButton CreateConfirmAndNextFighterButton (Fighter f)
	{
		return CreateFighterIconButton (f, OnPressConfirmAndNextFighterButton);
	}



	/// <summary>
	/// Collects living, on-board non-team-0 fighters from the displayed turn's initial states in
	/// reverse order, and rebuilds the icon row only when the order or count differs from the
	/// buttons already there, or when forced; an unchanged row keeps its buttons.
	/// </summary>
	public static void RefreshEnemyList (bool forceRefresh = false)
	{
		int count = 0;
		bool needsRefresh = forceRefresh;
		List<Fighter> enemies = new List<Fighter> ();
		Fighty.TurnTransition transition = Fighty.GetCurrentlyDisplayedTurnTransition ();

		for (int i = transition.initialStates.Length - 1; i >= 0; i--)
		{
			Fighter.TurnState state = transition.initialStates[i];

			if (state.fighter.team != 0 && !state.isOffBoard && state.pose != Fighter.Pose.KOed)
			{
				// A mismatch at any position, or more enemies than buttons, marks the row for
				// rebuilding; fewer enemies is caught by the count comparison after the loop.
				needsRefresh = needsRefresh || count >= enemyList.BabyCount || enemyList.Babies[count].Context != state.fighter;
				count++;
				enemies.Add (state.fighter);
			}
		}

		needsRefresh = needsRefresh || enemyList.Babies.Count () != count;

		if (needsRefresh)
		{
			enemyList.ForceDisownAll ();

			foreach (Fighter enemy in enemies)
			{
				GUIButton butt = CreateFighterIconButton (enemy);
				enemyList.Adopt (butt);
			}
		}
	}



	/// <summary>
	/// A press selects the fighter when selection is allowed. While targeting it sets the target
	/// and clears manual facing, marking the preview dirty only if something changed, confirms the
	/// order, drops the picker and returns to the action page with the preview playing. Otherwise a
	/// deactivate sound plays.
	/// </summary>
	private static void OnPressFighterIcon (ButtonInternal b)
	{
		Fighter fighter = b.context as Fighter;

		if (fighter == null)
			return;

		if (CanSelectWithPress)
		{
			Fighty.SelectFighter (fighter);
			return;
		}

		if (CanTargetWithPress (fighter))
		{
			if (fighter != Fighty.selectedFighter.state.target || Fighty.selectedFighter.facingOrder != -1)
			{
				Fighty.selectedFighter.state.target = fighter;
				Fighty.selectedFighter.facingOrder = -1;
				Fighty.MarkTurnPreviewDirty ();
			}

			Fighty.selectedFighter.needsPlayerOrder = false;
			theUI.picky = null;
			Fighty.ResetPreviewTimer ();
			RefreshSelectedFighterUI ();
			GotoPage (CommandPage.ChooseAction);
			Fighty.PlayPreview ();
			return;
		}

		GUI.PlayMousePressDeactiveSound ();
	}



	/// <summary>
	/// Offers quick buttons after an order is confirmed. If other fighters wait, a label and their
	/// icons form a centered row at y 0.75: with a label 0.05 wide, icon width 0.045, spacing 0.01
	/// and two fighters, the row is 0.05 + 2 * 0.055 = 0.16 wide and starts at 0.42. The row is
	/// laid out only when the label is not yet attached. Otherwise a large End Turn button is
	/// centered at 80% of the screen height, 2% of the screen larger than its text.
	/// </summary>
	public static void ShowConvenientNext ()
	{
		float rowY = .75f;

		foreach (GUIButton butt in convenientNextFighterList)
		{
			if (butt.Mama != null)
				butt.Mama.Disown (butt);
		}

		IEnumerable<Fighter> waitingFighters = Fighty.theField.fighters.Where (f => f.needsPlayerOrder && f != Fighty.selectedFighter);

		if (waitingFighters.Count () > 0)
		{
			if (convenientNextText.Mama == null)
			{
				theUI.Adopt (convenientNextText);
				convenientNextText.ResizeToText (true, true);

				FloatRectangle textBounds = convenientNextText.LocalBounds;
				float spacing = .01f;
				float totalWidth = textBounds.Width + (partyList.LocalBounds.Width + spacing) * waitingFighters.Count ();
				textBounds = new FloatRectangle (.5f - totalWidth * .5f, rowY, textBounds.Width, textBounds.Height);
				convenientNextText.LocalBounds = textBounds;

				float x = textBounds.Right + spacing;

				foreach (Fighter fighter in waitingFighters)
				{
					GUIButton butt = convenientNextFighterList.FirstOrDefault (b => b.Context == fighter);

					if (butt != null)
					{
						FloatRectangle buttBounds = new FloatRectangle (x, textBounds.Center.Y - partyList.LocalBounds.Height * .5f,
						                                                partyList.LocalBounds.Width, partyList.LocalBounds.Height);
						x = buttBounds.Right + spacing;
						butt.LocalBounds = buttBounds;
						theUI.Adopt (butt);
					}
				}
			}

			if (convenientContinueButt.Mama != null)
				convenientContinueButt.Mama.Disown (convenientContinueButt);
		}
		else
		{
			if (convenientNextText.Mama != null)
				convenientNextText.Mama.Disown (convenientNextText);

			if (convenientContinueButt.Mama == null)
			{
				theUI.Adopt (convenientContinueButt);

				Vector2 size = convenientContinueButt.butt.Font.MeasureString ("End Turn");
				FloatRectangle screenBounds = TheGraphics.ViewportBounds.ToFloatRectangle ();
				size.X += screenBounds.Width * .02f;
				size.Y += screenBounds.Height * .02f;

				FloatRectangle buttScreenBounds = new FloatRectangle (screenBounds.Center.X - size.X * .5f, screenBounds.Height * .8f, size.X, size.Y);
				convenientContinueButt.LocalBounds = new FloatRectangle (theUI.ScreenToLocal (buttScreenBounds.corner0), theUI.ScreenToLocal (buttScreenBounds.corner1));
			}
		}
	}



	/// <summary>
	/// Detaches every quick-button element; RearrangeCommandUI calls this before each rebuild.
	/// </summary>
	public static void HideConvenientNext ()
	{
		if (convenientNextText.Mama != null)
			convenientNextText.Mama.Disown (convenientNextText);

		if (convenientContinueButt.Mama != null)
			convenientContinueButt.Mama.Disown (convenientContinueButt);

		foreach (GUIButton butt in convenientNextFighterList)
		{
			if (butt.Mama != null)
				butt.Mama.Disown (butt);
		}
	}



	/// <summary>
	/// Confirms the currently selected fighter's order and switches to the pressed fighter.
	/// </summary>
	public static void OnPressConfirmAndNextFighterButton (ButtonInternal butt)
	{
		Fighter fighter = butt.context as Fighter;

		if (fighter != null)
		{
			if (Fighty.selectedFighter != null)
				Fighty.selectedFighter.needsPlayerOrder = false;

			Fighty.SelectFighter (fighter);
		}
	}



	/// <summary>
	/// While attached, the End Turn text pulses between gray and white once per second and turns
	/// white on hover; the child text copies the color since it draws the visible words.
	/// </summary>
	public static void UpdateConvenientButtons ()
	{
		if (convenientContinueButt.Mama != null)
		{
			convenientContinueButt.labelColor = convenientContinueButt.IsMouseOver
				? Color.White
				: TheMath.ColorLerp (Color.Gray, Color.White, ((float)Math.Sin (Game.CurrentTime * 2 * Math.PI) + 1) * .5f);

			GUIText label = convenientContinueButt.Babies.FirstOrDefault () as GUIText;

			if (label != null)
				label.color = convenientContinueButt.labelColor;
		}
	}



	/// <summary>
	/// Focus rectangle: the viewport minus GardenUI's braid on the left and its fade bands top and
	/// bottom, then shrunk to 75% about its center.
	/// </summary>
	public static FloatRectangle GetFocusArea ()
	{
		FloatRectangle area = TheGraphics.ViewportBounds.ToFloatRectangle ();
		area.corner0.X = GardenUI.braidImage.ComputeBounds ().Right;
		area.corner0.Y = GardenUI.topFadeImage.ComputeBounds ().Bottom;
		area.corner1.Y = GardenUI.bottomFadeImage.ComputeBounds ().Top;
		area.ScaleFromCenter (.75f);
		return area;
	}



	/// <summary>
	/// Finds the tooltip source in priority order: a GUI element with its own tooltip, the fighter
	/// switcher, the preview and loop buttons, then world objects (a status icon on a selection
	/// disk, a hovered trigger, a hovered fighter). World sources report theUI as the element
	/// together with the object. Nothing is reported while a preview plays without a picker, or
	/// while theUI is disabled.
	/// </summary>
	public static void DetectMouseOverInfoForTooltip (out GUIElement currentMouseOverGuiy, out string currentMouseOverText, out object currentMouseOverWorldObject)
	{
		currentMouseOverGuiy = null;
		currentMouseOverText = "";
		currentMouseOverWorldObject = null;

		if (Fighty.IsTurnPreviewPlaying && theUI.picky == null)
			return;

		if (!theUI.IsEnabled)
			return;

		currentMouseOverGuiy = GUI.GetToolTipSource ();
		currentMouseOverText = currentMouseOverGuiy != null ? currentMouseOverGuiy.getToolTip () : "";

		if (currentMouseOverGuiy != null)
			return;

		if (selectionSwitcher.IsMouseOver || selectionSwitcher.IsMouseOverDescendant)
		{
			currentMouseOverGuiy = selectionSwitcher;
			currentMouseOverText = "Change which fighter is selected.";
			return;
		}

		if (previewButt.IsMouseOver)
		{
			currentMouseOverGuiy = previewButt;

			if (Fighty.isPreviewPlaying)
				currentMouseOverText = "Stop the turn preview." + (Fighty.showAIMovesInPreview ? "" : "\nImportant! Preview does not account for enemy choices.");
			else
				currentMouseOverText = "Play the turn preview." + (Fighty.showAIMovesInPreview ? "" : "\nImportant! Preview does not account for enemy choices.");
			return;
		}

		if (loopButt.IsMouseOver)
		{
			currentMouseOverGuiy = loopButt;
			currentMouseOverText = "Toggle looping the turn preview." + (Fighty.showAIMovesInPreview ? "" : "\nImportant! Preview does not account for enemy choices.");
			return;
		}

		if ((theUI.picky == null || theUI.picky.AllowMouseOverFighterInfo) && !Fighty.HasInterrupt)
		{
			FightMagic.EffectInstance effectInst = TestMouseOverDiskMagicIcon ();

			if (effectInst != null)
			{
				currentMouseOverWorldObject = effectInst;
				currentMouseOverGuiy = theUI;
				currentMouseOverText = GetMagicEffectIconToolTip (effectInst) ();
				return;
			}

			if (mouseOverTrigger != null)
			{
				currentMouseOverWorldObject = mouseOverTrigger;
				currentMouseOverGuiy = theUI;
				currentMouseOverText = mouseOverTrigger.Name + "\n" + mouseOverTrigger.Description;
				return;
			}

			if (mouseOverFighter != null)
			{
				currentMouseOverWorldObject = mouseOverFighter;
				currentMouseOverGuiy = theUI;
				currentMouseOverText = GetTooltipTextForFighter (mouseOverFighter);
			}
		}
	}



	/// <summary>
	/// Adds state only for controllable fighters or when enemy moves are shown: KO, not yet chosen
	/// (unless staggering), or the move description with blank lines collapsed, plus a counter for
	/// a continuing move, such as Turn 2 of 3 at moveTurnIndex 1. A target is named only for moves
	/// that target allies, enemies or anyone.
	/// </summary>
	public static string GetTooltipTextForFighter (Fighter f)
	{
		string text = f.name;

		if (f.CanControl || Fighty.showAIMovesInPreview)
		{
			if (f.state.pose == Fighter.Pose.KOed)
				text += "\nKO'ed";
			else if (f.CanControl && Fighty.FreezeInPreview (f) && f.state.pose != Fighter.Pose.Staggering)
				text += "\nAction not yet chosen.";
			else
			{
				string description = GetCurrentMoveDescriptionText (f);

				if (description != "")
				{
					text = text + "\n" + description.Replace ("\n\n", "\n");

					if (f.IsContinuingMove)
						text = text + "\nTurn " + (f.state.moveTurnIndex + 1) + " of " + f.state.move.NumTurns;
				}
			}

			if (f.moveOrder != null && f.state.target != null)
			{
				Fighter.TargetMode targetMode = f.moveOrder.GetUIHooks ().TargetMode;

				if (targetMode == Fighter.TargetMode.AllyOnly || targetMode == Fighter.TargetMode.EnemyOnly || targetMode == Fighter.TargetMode.Anyone)
					text = text + "\nTargeting " + f.state.target.name;
			}
		}

		return text;
	}



	/// <summary>
	/// Compares the hovered portrait status icon before and after storing and redraws the highlight
	/// only when it changed.
	/// </summary>
	public static void StoreMouseOverInfoForTooltip (GUIElement currentMouseOverGuiy, object currentMouseOverWorldObject)
	{
		GUIImage prevMagicIcon = GetMouseOverPortraitMagicIcon ();

		if (currentMouseOverGuiy != null)
			mouseOverInfo.Set (currentMouseOverGuiy, currentMouseOverWorldObject);
		else if (mouseOverInfo.IsSet)
			mouseOverInfo.Clear ();

		if (prevMagicIcon != GetMouseOverPortraitMagicIcon ())
			RefreshMouseOverPortraitMagicIcon ();
	}



	/// <summary>
	/// Tooltip state machine. A left press over a disabled button shows its tooltip; any other
	/// press hides it. A hidden tooltip appears once the source has been hovered for more than 0.1
	/// seconds without mouse movement and the mouse is not at lastMouseOverPos. A shown tooltip
	/// hides when the source element or object changes or hover ends. Hiding clears mouseOverInfo,
	/// so the next source starts a fresh timer.
	/// </summary>
	public static void UpdateToolTip ()
	{
		if (forceShowToolTip)
			return;

		float time = (float)Game.CurrentTime;

		GUIElement prevGuiy = mouseOverInfo.guiy;
		object prevSubObject = mouseOverInfo.subObject;

		GUIElement currentGuiy = null;
		string currentText = "";
		object currentWorldObject = null;

		DetectMouseOverInfoForTooltip (out currentGuiy, out currentText, out currentWorldObject);
		StoreMouseOverInfoForTooltip (currentGuiy, currentWorldObject);

		bool doHide = false;
		bool doShow = false;

		if (Mouse.LBP ())
		{
			GUIButton butt = currentGuiy as GUIButton;

			if (butt != null && !butt.IsEnabled)
				doShow = true;
			else
				doHide = true;
		}

		if (toolTip.IsShown)
			mouseOverInfo.lastMouseOverPos = Mouse.Position;
		else
		{
			// After a hide, lastMouseOverPos holds the cursor position and blocks showing at that
			// spot; any movement resets it to zero and re-arms the tooltip.
			if (mouseOverInfo.lastMouseOverPos != IntVector2.Zero && IntVector2.Length (Mouse.Position - mouseOverInfo.lastMouseOverPos) > 0)
				mouseOverInfo.lastMouseOverPos = IntVector2.Zero;

			int moveDistSq = IntVector2.LengthSquared (new IntVector2 (Mouse.mouseState.X, Mouse.mouseState.Y) - new IntVector2 (Mouse.previousState.X, Mouse.previousState.Y));

			if (moveDistSq > 0)
				mouseOverInfo.lastMouseOverTime = time;
		}

		if (mouseOverInfo.IsSet)
		{
			if (toolTip.IsShown && (mouseOverInfo.guiy != prevGuiy || mouseOverInfo.subObject != prevSubObject))
				doHide = true;
			else if (!toolTip.IsShown && time - mouseOverInfo.lastMouseOverTime > .1f && Mouse.Position != mouseOverInfo.lastMouseOverPos)
				doShow = true;
		}
		else if (toolTip.IsShown)
			doHide = true;

		if (doShow)
		{
			toolTip.text = currentText;
			toolTip.ResizeToText (true, true);
			toolTip.Enable ();
			toolTip.Show ();
		}
		else if (doHide)
		{
			if (toolTip.IsShown)
				mouseOverInfo.lastMouseOverPos = Mouse.Position;

			toolTip.text = "";
			toolTip.Disable ();
			toolTip.Hide ();
			mouseOverInfo.Clear ();
		}

		AlignToolTip (Mouse.Position.ToVector2 ());
	}



	/// <summary>
	/// Starts 10 pixels left of position, level with it vertically. For GUI sources the box is
	/// moved beside the source's bounds inside the margin safe area; world sources stay by the
	/// cursor. The screen point is then converted into the parent's local space while the tooltip
	/// keeps its local size.
	/// </summary>
	public static void AlignToolTip (Vector2 position)
	{
		if (!toolTip.IsShown)
			return;

		FloatRectangle toolTipBounds = toolTip.ComputeBounds ();
		Vector2 size = toolTipBounds.corner1 - toolTipBounds.corner0;
		Vector2 topLeft = position + new Vector2 (-size.X - 10, 0);

		if (mouseOverInfo.guiy != theUI)
		{
			FloatRectangle safeArea = TheGraphics.ViewportBounds.ToFloatRectangle ();
			safeArea.ScaleFromCenter (new Vector2 (1 - 2 * marginRatioX, 1 - 2 * marginRatioY));
			topLeft = GetAdjustedFloatingUIScreenPosition (topLeft, size, mouseOverInfo.bounds, safeArea, true);
		}

		FloatRectangle mamaBounds = toolTip.Mama.ComputeBounds ();
		Vector2 localTopLeft = toolTip.Mama.ScreenToLocal (topLeft, mamaBounds);
		Vector2 localSize = toolTip.LocalBounds.corner1 - toolTip.LocalBounds.corner0;
		toolTip.LocalBounds = new FloatRectangle (localTopLeft, localTopLeft + localSize);
	}



	/// <summary>
	/// Places a floating box beside a target without covering it. If the smaller vertical gap is no
	/// larger than the smaller horizontal one, or under 5% of the safe height, it goes below or
	/// above; otherwise left or right, toward the safe area's center, 10 pixels off, with the other
	/// axis aligned to the target and clamped. Example: safe area 1000x800 at the origin, target
	/// (900, 100)-(950, 150): gaps left 900, right 50, above 100, below 650; 100 exceeds 50 and 40,
	/// so it goes left with its right edge at 890 and its top at 100.
	/// </summary>
	public static Vector2 GetAdjustedFloatingUIScreenPosition (Vector2 topLeftScreen, Vector2 dimensions, FloatRectangle targetScreenBounds, FloatRectangle safeAreaBounds, bool allowDrawAbove = true)
	{
		Vector2 bottomRightScreen = topLeftScreen + dimensions;
		float gap = 10;

		float spaceLeft = Math.Max (0, targetScreenBounds.Left - safeAreaBounds.Left);
		float spaceRight = Math.Max (0, safeAreaBounds.Right - targetScreenBounds.Right);
		float spaceAbove = Math.Max (0, targetScreenBounds.Top - safeAreaBounds.Top);
		float spaceBelow = Math.Max (0, safeAreaBounds.Bottom - targetScreenBounds.Bottom);

		float minSpaceX = Math.Min (spaceLeft, spaceRight);
		float minSpaceY = Math.Min (spaceAbove, spaceBelow);

		Vector2 toSafeCenter = safeAreaBounds.Center - targetScreenBounds.Center;

		if (minSpaceY <= minSpaceX || minSpaceY < safeAreaBounds.Height * .05f)
		{
			if (toSafeCenter.Y > 0 || !allowDrawAbove)
			{
				float shiftY = targetScreenBounds.Bottom + gap - topLeftScreen.Y;
				topLeftScreen.Y += shiftY;
				topLeftScreen.Y = TheMath.Limit (topLeftScreen.Y, safeAreaBounds.Top, safeAreaBounds.Bottom - dimensions.Y);
			}
			else
			{
				float shiftY = targetScreenBounds.Top - gap - bottomRightScreen.Y;
				topLeftScreen.Y += shiftY;
			}

			topLeftScreen.X = targetScreenBounds.Left;
			topLeftScreen.X = TheMath.Limit (topLeftScreen.X, safeAreaBounds.Left, safeAreaBounds.Right - dimensions.X);
		}
		else
		{
			if (toSafeCenter.X > 0)
			{
				float shiftX = targetScreenBounds.Right + gap - topLeftScreen.X;
				topLeftScreen.X += shiftX;
			}
			else
			{
				float shiftX = targetScreenBounds.Left - gap - bottomRightScreen.X;
				topLeftScreen.X += shiftX;
			}

			topLeftScreen.Y = targetScreenBounds.Top;
			topLeftScreen.Y = TheMath.Limit (topLeftScreen.Y, safeAreaBounds.Top, safeAreaBounds.Bottom - dimensions.Y);
		}

		return topLeftScreen;
	}



	/// <summary>
	/// Pins a fighter's tooltip at the fighter's ground position and sets forceShowToolTip, so
	/// UpdateToolTip leaves it in place until ClearForceShowToolTip.
	/// </summary>
	public static void ForceShowToolTip (Fighter f)
	{
		StoreMouseOverInfoForTooltip (theUI, f);
		toolTip.text = GetTooltipTextForFighter (f);
		toolTip.ResizeToText (true, true);
		toolTip.Enable ();
		toolTip.Show ();
		AlignToolTip (Camera.WorldToPixel (Vector3.FromXyAndZ (f.state.position.ToVector2 (), 0)));
		forceShowToolTip = true;
	}



	/// <summary>
	/// Same for an element, centered on the viewport; elements without a tooltip delegate are
	/// ignored.
	/// </summary>
	public static void ForceShowToolTip (GUIElement gui)
	{
		if (gui == null || gui.getToolTip == null)
			return;

		StoreMouseOverInfoForTooltip (gui, null);
		toolTip.text = gui.getToolTip ();
		toolTip.ResizeToText (true, true);
		toolTip.Enable ();
		toolTip.Show ();
		AlignToolTip (TheGraphics.ViewportBounds.Center.ToVector2 ());
		forceShowToolTip = true;
	}



	public static void ClearForceShowToolTip ()
	{
		if (forceShowToolTip)
			forceShowToolTip = false;
	}



	/// <summary>
	/// Header word for each page; null for values not listed.
	/// </summary>
	public static string GetCommandPageHeaderText (CommandPage page)
	{
		switch (page)
		{
		case CommandPage.ChooseAction:
			return "Action";
		case CommandPage.ChooseMagic:
			return "Special";
		case CommandPage.ViewDetails:
			return "Details";
		case CommandPage.Review:
			return "Review";
		default:
			return null;
		}
	}



	/// <summary>
	/// Copies each command button's current label color to its text children, such as an SP cost,
	/// so they follow hover and disabled states.
	/// </summary>
	public static void UpdateCommandList ()
	{
		foreach (GUIElement el in cmdList.Babies)
		{
			GUIButton butt = el as GUIButton;

			if (butt != null)
			{
				Color labelColor = butt.GetCurrentLabelColor ();

				foreach (GUIElement baby in butt.Babies)
				{
					GUIText text = baby as GUIText;

					if (text != null)
						text.color = labelColor;
				}
			}
		}
	}



	/// <summary>
	/// Rebuilds the command list from scratch, in priority: replay controls; nothing, with preview
	/// disabled, while moves are disallowed; the match-over pages; the active picker's header and
	/// cancel button; commit and rewind when nothing is selected and no fighter waits; otherwise
	/// the page in commandPage. magicPageIndex is zeroed and restored only on the ChooseMagic page,
	/// so any other page resets paging. Quick buttons and the details transcript are removed first
	/// and re-added only by branches that want them.
	/// </summary>
	public static void RearrangeCommandUI ()
	{
		bool enablePreview = true;
		int prevMagicPageIndex = magicPageIndex;
		magicPageIndex = 0;

		cmdList.ForceDisownAll ();
		HideConvenientNext ();

		if (detailsContainer.Mama != null)
		{
			detailsContainer.Hide ();
			detailsContainer.Disable ();
			detailsContainer.ForceDisownAll ();
			theUI.Disown (detailsContainer);
		}

		topText.text = "";

		if (Fighty.selectedFighter != null && !Fighty.isReplaying && !Fighty.isTurnEnding)
		{
			topText.text = GetCurrentMoveDescriptionText (Fighty.selectedFighter);
			topText.text = topText.text.Replace ("\n\n", "\n");
		}

		if (Fighty.isReplaying)
		{
			commandPageHeader.text = "Replay";
			cmdList.Adopt (commandPageHeader);
			cmdList.Adopt (cancelReplayButt);
		}
		else if (!areFightMovesAllowed)
			enablePreview = false;
		else if (Fighty.isMatchOver)
		{
			if (commandPage == CommandPage.Review)
			{
				commandPageHeader.text = "Review";
				cmdList.Adopt (commandPageHeader);
				cmdList.Adopt (replayButt);
				cmdList.Adopt (replayAllButt);
				cmdList.Adopt (backButt);
			}
			else if (Fighty.isDefeated)
			{
				commandPageHeader.text = "Defeat";
				cmdList.Adopt (commandPageHeader);
				cmdList.Adopt (replayAllButt);
				cmdList.Adopt (reverseTimeButt);
				cmdList.Adopt (retryMatchButt);
			}
			else
			{
				commandPageHeader.text = "Victory";
				cmdList.Adopt (commandPageHeader);
				cmdList.Adopt (endButt);
				cmdList.Adopt (replayAllButt);
			}
		}
		else if (theUI.picky != null)
		{
			commandPageHeader.text = theUI.picky.GetHeaderText ();
			cmdList.Adopt (commandPageHeader);
			cmdList.Adopt (cancelTilePickButt);
		}
		else if (Fighty.selectedFighter == null)
		{
			if (!Fighty.theField.fighters.Exists (f => f.needsPlayerOrder))
			{
				cmdList.Adopt (commitTurnButt);
				cmdList.Adopt (reverseTimeButt);
			}
		}
		else
		{
			switch (commandPage)
			{
			case CommandPage.ChooseAction:
				if (Fighty.selectedFighter.CanControl)
				{
					if (!Fighty.selectedFighter.needsPlayerOrder)
					{
						if (!Fighty.theField.fighters.Exists (f => f.needsPlayerOrder))
							cmdList.Adopt (commitTurnButt);
						else
							cmdList.Adopt (nextFighterButt);

						cmdList.Adopt (cancelMoveButt);

						// Finds the selected fighter's index in the latest transition to read its
						// starting pose; holding and held poses get neither a target nor a
						// direction button.
						Fighty.TurnTransition transition = Fighty.GetTurnTransition ();
						int fighterIndex = 0;

						foreach (Fighter fighter in transition.fighters)
						{
							if (fighter == Fighty.selectedFighter)
								break;

							fighterIndex++;
						}

						Fighter.Pose pose = transition.initialStates[fighterIndex].pose;

						if (pose != Fighter.Pose.Holding && pose != Fighter.Pose.Held)
						{
							switch (Fighty.selectedFighter.CurrentTargetMode)
							{
							case Fighter.TargetMode.AllyOnly:
							case Fighter.TargetMode.EnemyOnly:
							case Fighter.TargetMode.AdjacentEnemyOnly:
							case Fighter.TargetMode.Anyone:
								cmdList.Adopt (changeTargetButt);
								break;
							case Fighter.TargetMode.ManualFacing:
								cmdList.Adopt (changeFacingButt);
								break;
							}
						}

						ShowConvenientNext ();
					}
					else
					{
						// A fighter still needing an order gets one button per available move,
						// plus Special when it has specials and is neither staggering nor held.
						List<FightMove.UIHooks> moveOptions = GetMoveOptions (Fighty.selectedFighter);

						foreach (FightMove.UIHooks moveUI in moveOptions)
						{
							GUIButton butt = CreateFightMoveButton (moveUI);
							cmdList.Adopt (butt);
						}

						if (Fighty.selectedFighter.specials.Count () > 0 && Fighty.selectedFighter.state.pose != Fighter.Pose.Staggering && Fighty.selectedFighter.state.pose != Fighter.Pose.Held)
							cmdList.Adopt (magicButt);
					}
				}
				else
				{
					if (!Fighty.theField.fighters.Exists (f => f.needsPlayerOrder))
						cmdList.Adopt (commitTurnButt);
					else
						cmdList.Adopt (nextFighterButt);

					ShowConvenientNext ();
				}

				cmdList.Adopt (reverseTimeButt);
				break;

			case CommandPage.ChooseMagic:
				cmdList.Adopt (returnToActionPageButt);

				if (!Fighty.selectedFighter.CanControl)
					break;

				// Seven specials per page. With nine specials numPages is ceil(9 / 7) = 2; page 1
				// shows specials 7 and 8, then spacers pad up to slot 14 so the page selector sits
				// where it would under a full page. The selector is added only with more than one
				// page, its first button disabled on the first page and its second on the last.
				List<SpecialMove> specials = Fighty.selectedFighter.specials;
				int numSpecials = specials.Count;
				int specialsPerPage = 7;
				int numPages = TheMath.FloatToInt ((float)numSpecials / (float)specialsPerPage, FloatToIntConversion.Ceil);

				magicPageIndex = prevMagicPageIndex;

				if (magicPageIndex < 0)
					magicPageIndex = 0;
				else if (magicPageIndex > numPages)
					magicPageIndex = numPages;

				int specialIndex = specialsPerPage * magicPageIndex;

				for (int end = Math.Min (specialIndex + specialsPerPage, specials.Count); specialIndex < end; specialIndex++)
				{
					SpecialMove special = specials.ElementAt (specialIndex);
					FightMove.UIHooks specialUI = special.GetUIHooks ();
					GUIButton butt = CreateFightMoveButton (specialUI);
					cmdList.Adopt (butt);
				}

				if (numPages <= 1)
					break;

				int pageEnd = specialsPerPage * (magicPageIndex + 1);
				GUIText spacer = new GUIText ("");
				spacer.hasBackground = false;

				for (; specialIndex < pageEnd; specialIndex++)
					cmdList.Adopt (spacer);

				if (magicPageIndex <= 0)
					pageSelector.Babies.ElementAt (0).Disable ();
				else
					pageSelector.Babies.ElementAt (0).Enable ();

				if (magicPageIndex >= numPages - 1)
					pageSelector.Babies.ElementAt (1).Disable ();
				else
					pageSelector.Babies.ElementAt (1).Enable ();

				cmdList.Adopt (pageSelector);
				break;

			case CommandPage.ViewDetails:
				if (Fighty.CanDecrementDetailsTurnNumber)
					prevDetailsButt.Enable ();
				else
					prevDetailsButt.Disable ();

				if (Fighty.CanIncrementDetailsTurnNumber)
					nextDetailsButt.Enable ();
				else
					nextDetailsButt.Disable ();

				cmdList.Adopt (prevDetailsButt);
				cmdList.Adopt (nextDetailsButt);
				cmdList.Adopt (backButt);

				// The transcript lists the narratives recorded for the selected fighter in the
				// details turn.
				Fighty.TurnTransition detailsTransition = Fighty.GetDetailsTurnTransition ();
				int detailsIndex = detailsTransition.GetIndex (Fighty.selectedFighter);
				List<GetStringDelegate> narratives = detailsTransition.narratives[detailsIndex];

				// Arranging the list first gives backButt its final screen bounds; the transcript
				// box starts 1.1 button heights below it and is 8.8 button heights tall, in theUI
				// space.
				cmdList.Arrange ();

				FloatRectangle backBounds = backButt.ComputeBounds ();
				backBounds.corner0 = theUI.ScreenToLocal (backBounds.corner0);
				backBounds.corner1 = theUI.ScreenToLocal (backBounds.corner1);

				detailsContainer.ForceDisownAll ();

				FloatRectangle detailsBounds = backBounds;
				detailsBounds.corner0.Y += backBounds.Height * 1.1f;
				detailsBounds.corner1.Y = detailsBounds.corner0.Y + backBounds.Height * 8.8f;
				detailsContainer.LocalBounds = detailsBounds;

				theUI.Adopt (detailsContainer);
				detailsContainer.Show ();
				detailsContainer.Enable ();

				// Lines stack downward: each text is word-wrapped at full width, resized to its
				// wrapped height, then lineY advances by that height plus a gap, smaller between
				// narrative lines.
				float lineY = 0;

				string headerStr = "Turn " + Fighty.GetDetailsTurnNumber () + " details for " + Fighty.selectedFighter.name + ":";
				GUIText headerLine = new GUIText (headerStr);
				headerLine.wordWrap = true;
				headerLine.marginWidth = 0;
				headerLine.hasBackground = false;
				headerLine.font = detailsFont;
				headerLine.LocalBounds = new FloatRectangle (0, lineY, 1, 0);
				detailsContainer.Adopt (headerLine);
				headerLine.ResizeToText (false, true);
				lineY += headerLine.LocalBounds.Height + 0.011363637f;

				// The note appears only for the current turn, and its text is empty when enemy
				// moves are shown.
				if (Fighty.IsDetailsTurnCurrent)
				{
					string noteStr = Fighty.showAIMovesInPreview ? "" : "(This is only a preview! It does not account for enemy choices.)";
					GUIText noteLine = new GUIText (noteStr);
					noteLine.wordWrap = true;
					noteLine.marginWidth = 0;
					noteLine.hasBackground = false;
					noteLine.font = detailsFont;
					noteLine.LocalBounds = new FloatRectangle (0, lineY, 1, 0);
					detailsContainer.Adopt (noteLine);
					noteLine.ResizeToText (false, true);
					lineY += noteLine.LocalBounds.Height + 0.011363637f;
				}

				foreach (GetStringDelegate narrative in narratives)
				{
					string narrativeStr = narrative ();
					GUIText narrativeLine = new GUIText (narrativeStr);
					narrativeLine.wordWrap = true;
					narrativeLine.marginWidth = 0;
					narrativeLine.hasBackground = false;
					narrativeLine.font = detailsFont;
					narrativeLine.LocalBounds = new FloatRectangle (0, lineY, 1, 0);
					detailsContainer.Adopt (narrativeLine);
					narrativeLine.ResizeToText (false, true);
					lineY += narrativeLine.LocalBounds.Height + 0.0056818184f;
				}
				break;

			case CommandPage.Review:
				cmdList.Adopt (replayButt);
				cmdList.Adopt (replayAllButt);
				cmdList.Adopt (backButt);
				break;
			}
		}

		selectionSwitcher.Hide ();

		if (enablePreview)
			previewButt.Enable ();
		else
			previewButt.Disable ();

		loopButt.Hide ();
	}



	/// <summary>
	/// Depth of each page for the back stack; moves to a deeper or equal page record where they
	/// came from. Unlisted values count as 0.
	/// </summary>
	public static int GetPageLevel (CommandPage page)
	{
		switch (page)
		{
		case CommandPage.ChooseAction:
			return 0;
		case CommandPage.ChooseMagic:
			return 1;
		case CommandPage.Review:
			return 3;
		case CommandPage.ViewDetails:
			return 4;
		default:
			return 0;
		}
	}



	/// <summary>
	/// Any target other than ViewDetails resets the details turn to the current one. Going from
	/// ChooseAction (0) to Review (3) stores ChooseAction as Review's back page; going from
	/// ViewDetails (4) back to Review (3) does not overwrite it. Staying on the same page rebuilds
	/// only when forced.
	/// </summary>
	public static void GotoPage (CommandPage page, bool forceRefresh = false)
	{
		if (page != CommandPage.ViewDetails)
			Fighty.SetDetailsTurnToCurrent ();

		if (page != commandPage)
		{
			if (GetPageLevel (page) >= GetPageLevel (commandPage))
			{
				lastCommandPage = commandPage;
				backPageStore[(int)page] = commandPage;
			}

			commandPage = page;
			RearrangeCommandUI ();
			return;
		}

		if (forceRefresh)
			RearrangeCommandUI ();
	}



	/// <summary>
	/// The back page comes from backPageStore; a page never reached by a forward move returns to
	/// ChooseAction.
	/// </summary>
	public static void GoBackOnePage ()
	{
		GotoPage (backPageStore[(int)commandPage]);
	}



	/// <summary>
	/// Builds the action list in display order. Staggering allows only the stagger move; held and
	/// holding fighters get continue (when mid-move), rest and step, plus throw for holding.
	/// Otherwise: continue, strong punch when winding up, rest, then moves gated by the profile,
	/// with strong punch also after a jab, step and block always, and grab only when unlocked in
	/// the garden.
	/// </summary>
	public static List<FightMove.UIHooks> GetMoveOptions (Fighter f)
	{
		List<FightMove.UIHooks> options = new List<FightMove.UIHooks> ();

		if (f.state.pose == Fighter.Pose.Staggering)
			options.Add (StaggerMove.TheUIHooks);
		else if (f.state.pose == Fighter.Pose.Held)
		{
			if (f.state.move != null)
				options.Add (FightMove.TheContinueUIHooks);

			options.Add (FightMove.TheRestUIHooks);
			options.Add (StepMove.TheUIHooks);
		}
		else if (f.state.pose == Fighter.Pose.Holding)
		{
			if (f.state.move != null)
				options.Add (FightMove.TheContinueUIHooks);

			options.Add (FightMove.TheRestUIHooks);
			options.Add (StepMove.TheUIHooks);
			options.Add (ThrowMove.TheUIHooks);
		}
		else
		{
			if (f.state.move != null)
				options.Add (FightMove.TheContinueUIHooks);

			if (f.state.pose == Fighter.Pose.WindingUp)
				options.Add (StrongPunchMove.TheUIHooks);

			options.Add (FightMove.TheRestUIHooks);

			if (f.profile.canJab)
				options.Add (QuickPunchMove.TheUIHooks);

			if (f.profile.canSweep)
				options.Add (SweepMove.TheUIHooks);

			if (f.profile.canStrongPunch)
			{
				if (f.state.pose == Fighter.Pose.Jabbing)
					options.Add (StrongPunchMove.TheUIHooks);

				options.Add (WindUpMove.TheUIHooks);
			}

			options.Add (StepMove.TheUIHooks);

			if (f.profile.canDash)
				options.Add (DashMove.TheUIHooks);

			if (f.profile.canLeap)
				options.Add (LeapMove.TheUIHooks);

			options.Add (BlockMove.TheUIHooks);

			if (f.profile.canParry)
				options.Add (ParryMove.TheUIHooks);

			if (f.profile.canGrab && HasMoveUnlockedInGarden (f, "Grab"))
				options.Add (GrabMove.TheUIHooks);
		}

		return options;
	}



	/// <summary>
	/// True when some garden flower holds a move of that name, has its magic unlocked and lists
	/// this fighter's name in its party.
	/// </summary>
	public static bool HasMoveUnlockedInGarden (Fighter f, string moveName)
	{
		return TheGarden.allFlowers.Exists (flower => flower.move != null && flower.move.Name == moveName && flower.IsMagicUnlocked && flower.GetPartyNameList ().Contains (f.name));
	}



	/// <summary>
	/// Built once from FightMagic.allSpecials and cached in allMagicOptions; later calls return
	/// that same list.
	/// </summary>
	public static List<FightMove.UIHooks> GetMagicOptions (Fighter f)
	{
		if (allMagicOptions != null)
			return allMagicOptions;

		List<FightMove.UIHooks> options = new List<FightMove.UIHooks> ();

		foreach (SpecialMove special in FightMagic.allSpecials)
			options.Add (special.GetUIHooks ());

		allMagicOptions = options;
		return options;
	}



	/// <summary>
	/// Update shows the list again once the camera blend and the other conditions allow.
	/// </summary>
	public static void HideCommandsUntilReady ()
	{
		cmdList.Hide ();
	}



	/// <summary>
	/// Modal message panel centered on screen with a header, text and an OK button. It closes once
	/// OK was clicked and the left button is released, detaching the frame and calling
	/// onCloseDelegate at most once.
	/// </summary>
	public class FocusedMessage : Fighty.Interrupty
	{
		public delegate void OnCloseDelegate ();


		// Position of frame is derived from this value. (Z set to zero.)
		public Vector3 worldFocusPosition = Vector3.Zero;


		public float startTime;

		public GUIPanel frame;
		public GUIText headerText;
		public GUIText messageText;
		public GUIButton okButt = null;
		public bool buttClicked = false;


		public OnCloseDelegate onCloseDelegate;


		public FocusedMessage (string header, string msg, Vector3 focusPos, OnCloseDelegate onClose = null)
		{
			worldFocusPosition = focusPos;

			// The button's context is this message, which the click handler casts back to set
			// buttClicked.
			okButt = new GUIButton ("OK",
			                     	delegate(ButtonInternal b){
				(b.context as FocusedMessage).buttClicked = true;
			},
			this);

			okButt.panelArt = null;
			okButt.LocalBounds = new FloatRectangle (.33f, .75f, .33f, .1f);
			okButt.labelColor = TheMath.ColorLerp (GUI.defaultFrameItemColor, Color.Black, .5f);
			okButt.highlightLabelColor = TheMath.ColorLerp (GUI.defaultFrameItemColor, Color.White, .5f);
			okButt.butt.Font = FightyUI.labelFont;
			


			float frameW = .25f;
			float frameH = .25f;
			frame = new GUIPanel ();
			frame.panelArt = GUI.frameArt;
			frame.LocalBounds = new FloatRectangle (.5f - frameW * .5f, .5f - frameH * .5f, frameW, frameH);	
			frame.localLayer = .95f;

			headerText = new GUIText (header);
			headerText.font = FightyUI.headerFont;
			headerText.hasBackground = false;
			headerText.color = GUI.defaultFrameHeaderColor;
			headerText.LocalBounds = new FloatRectangle (.1f, .1f, .8f, .3f);

			headerText.alignX = GUIText.AlignX.Center;
			headerText.alignY = GUIText.AlignY.Center;

			messageText = new GUIText (msg);
			messageText.font = FightyUI.detailsFont;
			messageText.hasBackground = false;
			messageText.color = GUI.defaultFrameItemColor;
			messageText.LocalBounds = new FloatRectangle (.1f, .4f, .8f, .2f);

			messageText.alignX = GUIText.AlignX.Center;
			messageText.alignY = GUIText.AlignY.Center;

			frame.Adopt (headerText);
			frame.Adopt (messageText);
			frame.Adopt (okButt);

			onCloseDelegate = onClose;
		}



		/// <summary>
		/// Records the start time and reparents the frame to GUI.root, detaching it from any
		/// earlier parent first.
		/// </summary>
		public override void OnStart ()
		{
			startTime = (float)Game.CurrentTime;
			if (frame.Mama != null)
				frame.Mama.Disown (frame);

			GUI.root.Adopt (frame);
		}



		/// <summary>
		/// Returns true while the message stays open. The delegate is cleared after its call so a
		/// later update cannot run it again.
		/// </summary>
		public override bool Update ()
		{
			bool doClose = buttClicked && !Mouse.LBHeld();

			if (doClose && frame.Mama != null)
				frame.Mama.Disown (frame);

			if (doClose && onCloseDelegate != null)
			{
				onCloseDelegate ();
				onCloseDelegate = null;
			}

			return !doClose;
		}



		public override bool UpdateCamera ()
		{
			return true;
		}



		public override void Draw ()
		{
		}
	}


	/// <summary>
	/// Places the focus point at the fighter's board position with Z 8. GetCharacterFade gives
	/// alpha 1 for this fighter and 0.3 for every other one.
	/// </summary>
	public class FighterMessage : FocusedMessage
	{
		public Fighter fighter;

		public FighterMessage (Fighter f, string header, string msg, OnCloseDelegate onClose = null)
			: base (header, msg, Vector3.FromXyAndZ (f.state.position.ToVector2(), 8), onClose)
		{
			fighter = f;
		}

		public override bool GetCharacterFade (Fighter f, ref float alpha)
		{
			alpha = (fighter == f ? 1 : .3f);
			return true;
		}
	}


	/// <summary>
	/// Modal yes/no box. Both buttons set readyToClose and OK also calls onConfirm; Update then
	/// detaches the panel and returns false. OnStart and Stop reset the flag, which lets the same
	/// box be pushed again, as the rewind prompt is.
	/// </summary>
	public class ConfirmMessageBox : Fighty.Interrupty
	{
		public GUIPanel background;
		public GUIText messageText;
		public GUIButton okButt;
		public GUIButton cancelButt;

		public bool readyToClose;


		public ConfirmMessageBox (string msg, ButtonInternal.OnClickDelegate onConfirm)
		{
			float width = .33f;
			float height = .25f;
			background = new GUIPanel ();
			background.localLayer = .9f;

			background.LocalBounds = new FloatRectangle (.5f - width*.5f, .5f - height*.5f, width, height);
			background.panelArt = GUI.frameArt;

			messageText = new GUIText (msg);
			messageText.LocalBounds = new FloatRectangle (.1f, .1f, .8f, .5f);
			messageText.alignX = GUIText.AlignX.Center;
			messageText.alignY = GUIText.AlignY.Center;
			messageText.hasBackground = false;
			messageText.color = GUI.defaultFrameItemColor;
			messageText.font = FightyUI.detailsFont;
			messageText.panelArt = null;

			background.Adopt (messageText);

			okButt = new GUIButton ("OK",
			             			delegate (ButtonInternal b) {
				readyToClose = true;
				onConfirm (b);
			});
			okButt.LocalBounds = new FloatRectangle (.25f, .6f, .2f, .2f);
			okButt.labelColor = TheMath.ColorLerp (GUI.defaultFrameItemColor, Color.Black, .5f);
			okButt.disabledLabelColor = Color.Gray;
			okButt.highlightLabelColor = TheMath.ColorLerp (GUI.defaultFrameItemColor, Color.White, .5f);
			okButt.butt.Font = FightyUI.labelFont;
			okButt.panelArt = null;

			background.Adopt (okButt);

			cancelButt = new GUIButton ("Cancel",
			             			delegate (ButtonInternal b) {
				readyToClose = true;
			});
			cancelButt.LocalBounds = new FloatRectangle (.55f, .6f, .2f, .2f);
			cancelButt.labelColor = TheMath.ColorLerp (GUI.defaultFrameItemColor, Color.Black, .5f);
			cancelButt.highlightLabelColor = TheMath.ColorLerp (GUI.defaultFrameItemColor, Color.White, .5f);
			cancelButt.butt.Font = FightyUI.labelFont;
			cancelButt.panelArt = null;

			background.Adopt (cancelButt);
		}



		public override void OnStart ()
		{
			readyToClose = false;
			GUI.root.Adopt (background);
		}
		public override void Stop ()
		{
			base.Stop();

			readyToClose = false;
		}



		public override bool Update ()
		{
			if (readyToClose)
				GUI.root.Disown (background);

			return !readyToClose;
		}



		public override bool UpdateCamera ()
		{
			return true;
		}



		public override void Draw ()
		{
		}
	}


	/// <summary>
	/// Turn banner lasting one second of elapsed time, duration minus timeRemaining. The turn-start
	/// sound plays once, when elapsed time first passes 0.25. A click counts only after that point
	/// and speeds the countdown fivefold until elapsed time reaches 0.75. While the banner runs,
	/// the preview is restarted on each update when playPreviewOnTurnStart is set.
	/// </summary>
	public class TurnStartMessage : Fighty.Interrupty
	{
		public static readonly float startSlowTime = .25f;
		public static readonly float stopSlowTime = .75f;
		public static readonly float duration = 1f;

		public float timeRemaining;
		public bool wantsToSkip;
		

		public override void OnStart ()
		{
			Fighty.interruptClock = new Fighty.FightyClock ();
			Fighty.interruptClock.phase = Fighty.FightyClock.Phase.Go;
			timeRemaining = duration;
			wantsToSkip = false;
		}



		public override bool Update ()
		{
			// beforeStop and afterStop test the same threshold before and after the step, so the
			// sound fires only on the update that crosses it.
			bool beforeStop = timeRemaining < duration - startSlowTime;

			float speed = wantsToSkip && timeRemaining > duration - stopSlowTime ? 5 : 1;

			timeRemaining = Math.Max (0, timeRemaining - Game.FrameDeltaTime*speed);

			bool afterStop = timeRemaining < duration - startSlowTime;

			if (afterStop && !beforeStop)
				FightySound.Play (FightySound.Code.TurnStart);

			wantsToSkip = wantsToSkip || (afterStop && Mouse.LBP());

			bool stillGoing = timeRemaining > 0;

			if (stillGoing && Fighty.playPreviewOnTurnStart)
			{
				Fighty.ResetPreviewTimer ();
				Fighty.PlayPreview ();
			}

			return stillGoing;
		}


		/// <summary>
		/// Three phases: fade in while moving from rest - maxOffset to rest - 0.1 * maxOffset, hold
		/// at full alpha while drifting to rest + 0.1 * maxOffset, then fade out while moving to
		/// rest + maxOffset. With rest 500 and maxOffset 108, time 0.125 is halfway through the
		/// first phase: alpha 0.5 and value 440.6.
		/// </summary>
		public static float GetScrollValue (float restValue, float time, float duration, float maxOffset, out float alpha)
		{
			time = TheMath.Limit (time, 0, duration);

			float scrollStart = restValue - maxOffset;
			float scrollStop = restValue + maxOffset;

			float revealValue = restValue - maxOffset*.1f;
			float concealValue = restValue + maxOffset*.1f;

			alpha = 1;

			if (time < startSlowTime)
			{
				float t = TheMath.Limit (time / startSlowTime, 0, 1);
				alpha = t;
				return TheMath.Lerp (scrollStart, revealValue, t);
			}
			else if (time < stopSlowTime)
			{
				float t = TheMath.Limit ((time-startSlowTime) / (stopSlowTime-startSlowTime), 0, 1);
				alpha = 1;
				return TheMath.Lerp (revealValue, concealValue, t);
			}
			else
			{
				float t = TheMath.Limit ((time-stopSlowTime) / (duration-stopSlowTime), 0, 1);
				alpha = 1 - t;
				return TheMath.Lerp (concealValue, scrollStop, t);
			}
		}



		/// <summary>
		/// Shows the upcoming turn number, one past numTurns, centered horizontally and scrolled
		/// vertically by a tenth of the screen height, only while the fight state is on top.
		/// </summary>
		public override void Draw ()
		{
			if (!FightGameState.Instance.IsTopState)
				return;

			FloatRectangle screenBounds = TheGraphics.ViewportBounds.ToFloatRectangle ();

			string turnStr = "Turn " + (Fighty.numTurns+1);
			Vector2 strSize = FightyUI.headerFont.MeasureString (turnStr);
			Vector2 restPosition = screenBounds.Center - strSize*.5f;

			float alpha = 1;
			restPosition.Y = GetScrollValue (restPosition.Y, duration-timeRemaining, duration, screenBounds.Height * .1f, out alpha);

			GUI.DrawText (turnStr, restPosition, new Color(1,1,1,alpha), FightyUI.headerFont, 1f);
		}
	}



	/// <summary>
	/// Hover record for tooltips: the element, its screen bounds, an optional world object, when
	/// the hover began and where the last tooltip was hidden.
	/// </summary>
	public class MouseOverInfo
	{
		public GUIElement guiy;

		public FloatRectangle bounds = new FloatRectangle (0,0,0,0);


		public float lastMouseOverTime;
		public IntVector2 lastMouseOverPos = IntVector2.Zero;


		public object subObject;


		public void Clear ()
		{
			guiy = null;
			bounds = new FloatRectangle (0,0,0,0);
			subObject = null;
		}


		/// <summary>
		/// Restarts the hover timer only when the element or object changes; bounds are recomputed
		/// on every call so placement follows a moving element.
		/// </summary>
		public void Set (GUIElement g, object sub = null)
		{
			if (guiy != g || subObject != sub)
			{
				guiy = g;
				subObject = sub;

				lastMouseOverTime = (float)Game.CurrentTime;
			}

			bounds = g.ComputeBounds ();
		}


		public bool IsSet
		{
			get
			{
				return guiy != null;
			}
		}
	}



	/// <summary>
	/// Base for the picking tools held in theUI.picky. Defaults: cancelling clears the move, the
	/// timer is not held at the end, and fighter info is not shown on hover.
	/// </summary>
	public abstract class PickerTool
	{
		public abstract string GetHeaderText ();


		public abstract string GetDetailsText ();


		public virtual void OnPressDown ()
		{
		}


		public virtual void Update ()
		{
		}


		public virtual void Draw ()
		{
		}


		public virtual bool ClearMoveOnCancel
		{
			get
			{
				return true;
			}
		}

		public virtual bool HoldTimerAtEnd
		{
			get
			{
				return false;
			}
		}

		public virtual bool AllowMouseOverFighterInfo
		{
			get
			{
				return false;
			}
		}
	}


	/// <summary>
	/// Values index backPageStore by their integer, so that array grows with the enum.
	/// </summary>
	public enum CommandPage
	{
		ChooseAction,
		ChooseMagic,
		ViewDetails,
		Review,
	}



	/// <summary>
	/// Handles presses on the viewport itself. A press is ignored while interrupts are pending,
	/// goes to the active picker tool when there is one, and otherwise selects the hovered fighter
	/// when selection is allowed.
	/// </summary>
	public class ViewportControlHandler : GUIElement
	{
		public PickerTool picky = null;


		public ViewportControlHandler ()
		{
			IsSolid = true;
		}



		// override this to do nothing so the baby buttons don't receive the press down event.
		protected override void OnPressDownBaby (GUIElement baby)
		{
		}



		protected override void OnPressDown ()
		{
			if (Fighty.pendingInterrupts.Count > 0)
				return;

			if (picky != null)
			{
				picky.OnPressDown ();
				return;
			}

			if (CanSelectWithPress)
			{
				if (mouseOverFighter != null)
					Fighty.SelectFighter (mouseOverFighter);
			}
		}
	}



	/// <summary>
	/// HP and SP meters made of tick images, labeled in the left third, HP on the top half and SP
	/// on the bottom. The counts are kept so AnimateBlink can flash low values.
	/// </summary>
	public class PortraitBars
	{
		public static readonly Color hpColor = new Color (1,.5f,.5f);
		public static readonly Color spColor = new Color (1,1,.5f);

		private GUIElement hpBar;
		private GUIElement spBar;
		private GUIText hpLabel;
		private GUIText spLabel;


		int barHPCount = 0;
		int barHPMax = 0;

		int barSPCount = 0;
		int barSPMax = 0;



		/// <summary>
		/// Six ticks per bar; a maximum above six still shows six.
		/// </summary>
		public void Init ()
		{
			hpLabel = CreateLabel ("HP");
			spLabel = CreateLabel ("SP");
			hpBar = InitBar (6);
			spBar = InitBar (6);
		}



		private static GUIText CreateLabel (string text)
		{
			return new GUIText (text) 
			{
				alignX = GUIText.AlignX.Left,
				alignY = GUIText.AlignY.Center,
				font = FightyUI.detailsFont,
				hasBackground = false,
				hasShadow = true,
				color = Color.White,
				shadowColor = Color.Black,
			};
		}


		/// <summary>
		/// Reparents only when needed, so Align can be called repeatedly without adopting twice.
		/// </summary>
		private static void SetMama (GUIElement baby, GUIElement mama)
		{
			if (baby.Mama != mama)
			{
				if (baby.Mama != null)
					baby.Mama.Disown (baby);

				mama.Adopt (baby);
			}
		}


		/// <summary>
		/// Splits the strip into top and bottom halves with the bars starting a third of the way
		/// in, each element a thousandth of a layer above the previous. Ticks are aligned after the
		/// bars get their bounds, because AlignTicks reads the bar's screen width.
		/// </summary>
		public void Align (GUIElement parent, FloatRectangle localBounds, float localLayer)
		{
			SetMama (hpLabel, parent);
			SetMama (spLabel, parent);
			SetMama (hpBar, parent);
			SetMama (spBar, parent);

			FloatRectangle extHPLabelBounds = localBounds;
			extHPLabelBounds.corner1.Y = localBounds.Center.Y;
			hpLabel.LocalBounds = extHPLabelBounds;
			hpLabel.localLayer = localLayer;

			FloatRectangle extSPLabelBounds = localBounds;
			extSPLabelBounds.corner0.Y = localBounds.Center.Y;
			spLabel.LocalBounds = extSPLabelBounds;
			spLabel.localLayer = localLayer + .001f;

			FloatRectangle extHPBarBounds = extHPLabelBounds;
			extHPBarBounds.corner0.X += extHPBarBounds.Width * .33f;
			hpBar.LocalBounds = extHPBarBounds;
			hpBar.localLayer = localLayer + .002f;

			FloatRectangle extSPBarBounds = extSPLabelBounds;
			extSPBarBounds.corner0.X = extHPBarBounds.corner0.X;
			spBar.LocalBounds = extSPBarBounds;
			spBar.localLayer = localLayer + .003f;

			AlignTicks (hpBar);
			AlignTicks (spBar);
		}



		/// <summary>
		/// Counts are clamped to their maximum. Example: hp 3 of 5 tints ticks 0 to 2 full, 3 and 4
		/// dark, and hides tick 5. A maximum of 0 or below hides the label and every tick.
		/// </summary>
		public void SetCounts (int hp, int maxHP, int sp, int maxSp)
		{
			hp = Math.Min (hp, maxHP);
			sp = Math.Min (sp, maxSp);

			this.barHPCount = hp;
			this.barHPMax = maxHP;
			this.barSPCount = sp;
			this.barSPMax = maxSp;

			SetCount (hpBar, hp, maxHP, hpColor);
			SetCount (spBar, sp, maxSp, spColor);

			if (maxHP <= 0)
				hpLabel.Hide ();
			else
				hpLabel.Show ();

			if (maxSp <= 0)
				spLabel.Hide ();
			else
				spLabel.Show ();
		}



		/// <summary>
		/// Blinks only while no turn preview plays, with the phase flipping every 0.2 seconds. At
		/// one point left with a maximum above one the last tick flashes dark; at zero the whole
		/// bar hides on alternate phases.
		/// </summary>
		public void AnimateBlink ()
		{
			bool aboutToTick = !Fighty.IsTurnPreviewPlaying;
			bool blink = aboutToTick && ((int)(Game.CurrentTime*5)) % 2 == 0;

			if (barHPMax > 0)
				AnimateBlink (hpBar, blink && barHPCount == 1 && barHPMax > 1, blink && barHPCount == 0 && barHPMax > 0,
				              hpColor, barHPCount);

			if (barSPMax > 0)
				AnimateBlink (spBar, blink && barSPCount == 1 && barSPMax > 1, blink && barSPCount == 0 && barSPMax > 0,
				              spColor, barSPCount);
		}



		/// <summary>
		/// Ticks start hidden, each at a higher local layer than the one before, all below 0.01;
		/// AlignTicks later replaces their placement.
		/// </summary>
		public static GUIElement InitBar (int count)
		{
			GUIElement bar = new GUIElement ();

			for (int i = 0; i < count; i++)
			{
				GUIImage image = new GUIImage ();
				image.image = FightyUI.spIcon;
				image.resizeToFit = false;
				image.LocalBounds = new FloatRectangle ((float)i / (float)count, 0, 1f / count, 1);
				image.centerX = false;
				image.centerY = true;
				image.localLayer = (float)(i + 1) / (float)(count + 1) * .01f;
				image.Hide ();
				bar.Adopt (image);
			}

			return bar;
		}



		/// <summary>
		/// Ticks keep their texture width and overlap, each starting 0.45 tick widths after the
		/// previous. For a 200-pixel bar and a 20-pixel tick, tickWidth is 0.1 and ticks start at
		/// 0, 0.045, 0.09 and so on, so six ticks span 0.325 of the bar.
		/// </summary>
		public static void AlignTicks (GUIElement bar)
		{
			FloatRectangle barBounds = bar.ComputeBounds ();
			float barWidth = barBounds.Width;

			float shiftX = 0;
			float tickTexWidth = FightyUI.spIcon.texture.Bounds.Width;
			float tickWidth = tickTexWidth / barWidth;
			float overlap = .45f;

			foreach (GUIElement e in bar.Babies)
			{
				GUIImage image = (GUIImage)e;
				image.LocalBounds = new FloatRectangle (shiftX, 0, tickWidth, 1);
				shiftX += tickWidth * overlap;
			}
		}



		/// <summary>
		/// Lerps 75% toward black: hpColor (1, 0.5, 0.5) becomes (0.25, 0.125, 0.125).
		/// </summary>
		public static Color GetEmptyTickColor (Color fullColor)
		{
			return TheMath.ColorLerp (fullColor, Color.Black, .75f);
		}



		/// <summary>
		/// Ticks below max are shown, full below count and dark from there; the rest are hidden.
		/// </summary>
		public static void SetCount (GUIElement bar, int count, int max, Color tint)
		{
			Color emptyTint = GetEmptyTickColor (tint);

			int i = 0;
			foreach (GUIImage image in bar.Babies)
			{
				if (i < max)
				{
					image.Show ();

					if (i < count)
						image.tint = tint;
					else
						image.tint = emptyTint;
				}
				else
					image.Hide ();

				i++;
			}
		}



		/// <summary>
		/// blinkMeter hides the whole bar; blinkTicks draws the filled ticks in the empty tint.
		/// </summary>
		public static void AnimateBlink (GUIElement bar, bool blinkTicks, bool blinkMeter, Color tint, int count)
		{
			if (blinkMeter)
				bar.Hide ();
			else
				bar.Show ();

			Color emptyTint = GetEmptyTickColor (tint);
			Color tickColor = blinkTicks ? emptyTint : tint;

			int i = 0;
			foreach (GUIImage image in bar.Babies)
			{
				image.tint = (i < count) ? tickColor : emptyTint;
				i++;
			}
		}
	}


}


}
