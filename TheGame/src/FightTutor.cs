/*
 * Runs a scripted, click-through fight tutorial. Messages are queued by StartTutorial or
 * EnqueueMessage. UpdateTutorialMessage, called repeatedly, starts the next message once its
 * readiness checks pass and shows it beside a GUI element, a map tile or a fighter. It then waits
 * for a left click in the allowed place, hides the message and passes that click on to the
 * highlighted button or the active picky tool. All state is held in static fields shared by these
 * methods, and messageUI must be assigned before any Show or Clear call because they dereference
 * it without a check.
 */
using Clunky;
using System.Collections.Generic;
using System.Linq;

namespace TheGame
{
    public static class FightTutor
    {
        /// <summary>
        /// The single text widget reused for every message; it is never assigned here.
        /// </summary>
        public static GUIText messageUI = null;
        public static TutorialMessage currentMessage = null;
        /// <summary>
        /// When set, the click is forwarded to this element and it is given fake hover while the
        /// pointer is inside the click rect.
        /// </summary>
        public static GUIElement tutorialWaitingForClickGUI = null;
        /// <summary>
        /// Screen-pixel area the dismissing click is tested against; for a plain centered message
        /// it is the whole viewport. UpdateTutorialMessage also compares it with the target's
        /// current bounds to tell when the target has moved.
        /// </summary>
        public static FloatRectangle tutorialWaitingForClickRect = FloatRectangle.Zero;
        public static Queue<TutorialMessage> messageQueue = new Queue<TutorialMessage>();
        /// <summary>
        /// When false, a click anywhere dismisses the message; when true, the click must fall in
        /// the tracked area or match the required tile or target.
        /// </summary>
        public static bool mustClickInRect = false;

        /// <summary>
        /// Latches that gate showing the first turn and the action list while a tutorial runs; they
        /// only go from false to true inside UpdateTutorialMessage, and Clear resets them.
        /// </summary>
        public static bool readyToShowFirstTurn = false;
        public static bool readyToShowActions = false;

        /// <summary>
        /// Time the current message appeared; clicks in the first 0.5 seconds after it are ignored.
        /// </summary>
        public static double showMessageTime = 0;

        /// <summary>
        /// One tutorial step. Start checks, in this order, guiElement, forcePickyChoice,
        /// chooseTargetIndex and showFighterIndex, and the first one that applies decides what the
        /// message points at.
        /// </summary>
        public class TutorialMessage
        {
            public string message = null;
            public GUIElement guiElement = null;
            public string commandLabel = null;
            /// <summary>
            /// Both indices use -1 for none, and Start ignores any index outside the current
            /// fighter list.
            /// </summary>
            public int chooseTargetIndex = -1;
            public int showFighterIndex = -1;
            public bool forcePickyChoice = false;
            public bool canClickAnywhere = false;

            public bool precedesFirstTurn = false;
            public bool precedesShowActions = false;

            /// <summary>
            /// Both default to true, so a message waits for the turn preview and the camera to
            /// settle unless the picky tool is active.
            /// </summary>
            public bool waitForClockStop = true;
            public bool waitForCameraStop = true;
            /// <summary>
            /// Tile offset added to the selected fighter's position to give the tile the player
            /// must click.
            /// </summary>
            public IntVector2 pickyChoice = IntVector2.Zero;

            public IntVector2 PickyTilePosition
            {
                get
                {
                    // With no fighter selected the offset is added to the origin, so it acts as an
                    // absolute tile.
                    var start = Fighty.selectedFighter != null ? Fighty.selectedFighter.state.position : IntVector2.Zero;
                    return start + pickyChoice;
                }
            }

            public FloatRectangle PickyTileScreenBounds
            {
                get
                {
                    IntVector2 position = PickyTilePosition;
                    // Builds a hex-sized box centered on the tile, using integer halving. With a
                    // width of 3 and height of 2, tile (10,6) gives start (9,5) and end (12,7), so
                    // odd sizes sit one tile toward the end corner.
                    IntVector2 start = position - new IntVector2(Hexy.hexWidthTiles / 2, Hexy.hexHeightTiles / 2);
                    IntVector2 end = start + new IntVector2(Hexy.hexWidthTiles, Hexy.hexHeightTiles);
                    // Both corners are projected at height 0 to get a pixel rectangle.
                    return new FloatRectangle(Camera.WorldToPixel(Vector3.FromXyAndZ(start.ToVector2(), 0)), Camera.WorldToPixel(Vector3.FromXyAndZ(end.ToVector2(), 0)));
                }
            }

            public TutorialMessage(string m, GUIElement el = null, string cmd = null, bool clickAnywhere = false, bool beforeShowFirstTurn = false, bool beforeShowActions = false)
            {
                this.message = m;
                this.guiElement = el;
                this.commandLabel = cmd;
                this.canClickAnywhere = clickAnywhere;

                // no actions will appear until the tutorial has given the user control over which action to do
                // This means, usually, that the tutorial is done by the time the actions actually show up
                this.precedesFirstTurn = beforeShowFirstTurn;
                this.precedesShowActions = beforeShowActions;
            }
            /// <summary>
            /// Requires the mouse hex to equal PickyTilePosition before the click counts, and the
            /// click is then passed to the picky tool.
            /// </summary>
            public static TutorialMessage ChooseTileMessage(string m, IntVector2 offset)
            {
                return new TutorialMessage(m) { forcePickyChoice = true, pickyChoice = offset };
            }
            /// <summary>
            /// Accepts the click only while the target tool is active and the hovered fighter is a
            /// valid target of the selected fighter.
            /// </summary>
            public static TutorialMessage ChooseTargetMessage(string m, int chooseTargetIndex)
            {
                return new TutorialMessage(m) { chooseTargetIndex = chooseTargetIndex };
            }
            /// <summary>
            /// Any click dismisses this message, and Start forces the fighter's tooltip to show
            /// while it is up.
            /// </summary>
            public static TutorialMessage ShowFighterMoveMessage(string m, int index)
            {
                return new TutorialMessage(m, null, null, true, false, false) { showFighterIndex = index, canClickAnywhere = true };
            }

            /// <summary>
            /// A message starts only when there is no interrupt. The preview clock and camera blend
            /// must also have stopped, unless a picky tool is active. While the first preview is
            /// still pending, only messages flagged precedesFirstTurn may start.
            /// </summary>
            public bool CheckIsReadyToStart()
            {
                if (waitForClockStop && Fighty.IsTurnPreviewPlaying && FightyUI.theUI.picky == null)
                    return false;
                if (waitForCameraStop && Fighty.IsCameraBlending && FightyUI.theUI.picky == null)
                    return false;
                if (Fighty.HasInterrupt)
                    return false;
                if (Fighty.firstPreviewPending && !precedesFirstTurn)
                    return false;
                return true;
            }

            /// <summary>
            /// Approximates a fighter's on-screen box: the first corner is half a hex left of the
            /// fighter at height 18, and the second is half a hex right and half a hex up at ground
            /// level, both projected to pixels.
            /// </summary>
            public static FloatRectangle GetFighterApproxScreenBounds(Fighter f)
            {
                var tile0 = Vector3.FromXyAndZ((f.state.position.ToVector2() + new Vector2(-Hexy.hexWidthTiles * 0.5f, 0)), 18);
                var tile1 = Vector3.FromXyAndZ((f.state.position.ToVector2() + new Vector2(Hexy.hexWidthTiles * 0.5f, Hexy.hexHeightTiles * 0.5f)), 0);
                var result = new FloatRectangle(Camera.WorldToPixel(tile0), Camera.WorldToPixel(tile1));
                return result;
            }

            /// <summary>
            /// Shows this message and makes it current. currentMessage is assigned last because
            /// every ShowTutorialMessage overload resets it to null.
            /// </summary>
            public void Start()
            {
                FightyUI.ClearForceShowToolTip();

                if (this.guiElement != null)
                {
                    // For the command list with a label, the message points at the child button
                    // whose Label matches, so the click later triggers that command. If no button
                    // matches, it falls back to the whole list.
                    if (this.guiElement == FightyUI.cmdList && commandLabel != null)
                    {
                        // find the corresponding command bubble.
                        var guiButt = FightyUI.cmdList.Babies.FirstOrDefault((cmdListItem) =>
                        {
                            var button = cmdListItem as GUIButton;
                            return button != null && button.Label == commandLabel;
                        }) as GUIButton;
                        if (guiButt != null)
                            ShowTutorialMessage(message, guiButt, this.canClickAnywhere);
                        else
                            ShowTutorialMessage(message, guiElement, this.canClickAnywhere);
                    }
                    else
                        ShowTutorialMessage(message, guiElement, this.canClickAnywhere);
                }
                else if (this.forcePickyChoice)
                {
                    ShowTutorialMessage(message, this.PickyTileScreenBounds, this.canClickAnywhere);
                }
                else if (this.chooseTargetIndex >= 0 && this.chooseTargetIndex < Fighty.theField.fighters.Count())
                {
                    // Passes false for clickAnywhere, so the click must satisfy the target check
                    // in UpdateTutorialMessage.
                    ShowTutorialMessage(message, GetFighterApproxScreenBounds(Fighty.theField.fighters[this.chooseTargetIndex]), false);
                }
                else if( this.showFighterIndex >= 0 && this.showFighterIndex < Fighty.theField.fighters.Count())
                {
                    Fighter f = Fighty.theField.fighters[this.showFighterIndex];
                    // Forces the fighter's tooltip so its chosen move is visible; the next Start
                    // or the last dismissal clears it.
                    FightyUI.ForceShowToolTip(f);
                    ShowTutorialMessage(message, GetFighterApproxScreenBounds(f), this.canClickAnywhere);
                }
                else
                {
                    ShowTutorialMessage(message);
                }
                currentMessage = this;
            }
        }
        /// <summary>
        /// The built-in tutorial script; it stays null until Init runs.
        /// </summary>
        public static TutorialMessage[] basicsTutorial = null;

        public static void Init()
        {
            // Entries play in array order. The first entry precedes both the first turn and the
            // action list, and the next two precede the action list only, so actions unlock when
            // the fourth entry starts. Init captures FightyUI's buttons by reference, so those
            // must exist when it runs.
            basicsTutorial = new TutorialMessage[]{

                new TutorialMessage("Our hero is in a fight! We must guide him!", null, null, false, true, true),
                new TutorialMessage("Press the Spear to preview the turn.", FightyUI.previewButt, null, false, false, true),
                new TutorialMessage("Each turn all fighters move AT THE SAME TIME.", null, null, false, false, true),
                TutorialMessage.ShowFighterMoveMessage("Hovering over this enemy reveals they chose Wind Up.\nThey will strike our position next turn!", 1),
                new TutorialMessage("Our available actions appear here.\nActions cost SP (Stamina Points).", FightyUI.cmdList, null, true),
                new TutorialMessage("Let's choose Move for our first action.", FightyUI.cmdList, StepMove.TheUIHooks.Label ),
                TutorialMessage.ChooseTileMessage("Click to choose this destination.", Hexy.GetIncrementFromSixth(4)),
                new TutorialMessage("We will move away to avoid the enemy's strike.\nClick End Turn to continue.", FightyUI.convenientContinueButt),
                new TutorialMessage("Press the Spear to preview the new turn.", FightyUI.previewButt),
                new TutorialMessage("The enemy will miss. Let's Wind Up for our own attack.", FightyUI.cmdList, WindUpMove.TheUIHooks.Label),
                TutorialMessage.ChooseTileMessage("The Wind Up action moves one tile. Click to choose this destination.", Hexy.GetIncrementFromSixth(0)),
                new TutorialMessage("Great! Click End Turn to continue.", FightyUI.convenientContinueButt),
                new TutorialMessage("Winkali is now in the Wind Up stance, so we can follow with a Strong Punch.", FightyUI.cmdList, StrongPunchMove.TheUIHooks.Label ),
                TutorialMessage.ChooseTargetMessage("Click the enemy to target him.", 1 ),
                new TutorialMessage("Now you get it! I think you're READY.", null, null, true)
            
        };
        }

        /// <summary>
        /// Clears any running tutorial and its flags first, so the new sequence fully replaces the
        /// old one.
        /// </summary>
        public static void StartTutorial(IEnumerable<TutorialMessage> messageSequence)
        {
            FightTutor.Clear();

            foreach (var message in messageSequence)
            {
                FightTutor.EnqueueMessage(message);
            }

        }

        /// <summary>
        /// Disables the fight UI as soon as something is queued, even before the message is shown.
        /// </summary>
        public static void EnqueueMessage(TutorialMessage msg)
        {
            FightyUI.theUI.Disable();
            messageQueue.Enqueue(msg);
        }

        /// <summary>
        /// Plain message centered in its parent. Parent-local space is treated as 0 to 1, so a
        /// widget sized (0.4, 0.2) gets corner0 (0.3, 0.4). Its click area is the whole viewport,
        /// and any click dismisses it.
        /// </summary>
        public static void ShowTutorialMessage(string message)
        {
            showMessageTime = Game.CurrentTime;
            currentMessage = null;
            messageUI.text = message;
            messageUI.ResizeToText(true, true);
            FloatRectangle messageUIRect = messageUI.ComputeBounds();
            FloatRectangle r = messageUI.LocalBounds;
            Vector2 messageTextSize = r.corner1 - r.corner0;
            Vector2 messageTexCenter = new Vector2(0.5f, 0.5f);
            r.corner0 = messageTexCenter - messageTextSize * 0.5f;
            r.corner1 = r.corner0 + messageTextSize;
            messageUI.LocalBounds = r;
            tutorialWaitingForClickGUI = null;
            tutorialWaitingForClickRect = TheGraphics.ViewportBounds.ToFloatRectangle();
            mustClickInRect = false;
            messageUI.Show();

            // Hide all buttons to force them to click in the message box
            FightyUI.theUI.Disable();
            Dialog.PlaySaySound();
        }

        /// <summary>
        /// Shows the message beside a screen rectangle and makes that rectangle the click area;
        /// clickAnywhere lifts the in-rect requirement.
        /// </summary>
        public static void ShowTutorialMessage(string message, FloatRectangle screenClickBounds, bool clickAnywhere = false)
        {
            showMessageTime = Game.CurrentTime;
            currentMessage = null;
            messageUI.text = message;
            messageUI.ResizeToText(true, true);
            FloatRectangle messageUIRect = messageUI.ComputeBounds();

            AlignTutorialMessageNextToBounds(screenClickBounds); // align self
            
            tutorialWaitingForClickGUI = null;
            tutorialWaitingForClickRect = screenClickBounds;
            mustClickInRect = !clickAnywhere ;
            messageUI.Show();

            // Hide all buttons to force them to click in the message box
            FightyUI.theUI.Disable();

            Dialog.PlaySaySound();
            
        }

        /// <summary>
        /// Uses the element's current bounds and then records the element. The assignment has to
        /// come after the call, which clears tutorialWaitingForClickGUI. A null element falls back
        /// to the centered message.
        /// </summary>
        public static void ShowTutorialMessage(string message, GUIElement element, bool clickAnywhere = false)
        {
            if (element != null)
            {
                ShowTutorialMessage(message, element.ComputeBounds(), clickAnywhere);
                tutorialWaitingForClickGUI = element;
                return;
            }

            ShowTutorialMessage(message);
        }

        /// <summary>
        /// Places the message on the side of the target that faces the screen center, along
        /// whichever axis is farther off center. For example, with a center of (640,360) and a
        /// target center of (100,300), the offset is (540,60). X dominates and is positive, so the
        /// message goes 10 pixels right of the target, vertically centered on it.
        /// </summary>
        public static void AlignTutorialMessageNextToBounds(FloatRectangle screenClickBounds)
        {
            FloatRectangle messageUIRect = messageUI.ComputeBounds();

            Vector2 myPos = screenClickBounds.Center;
            var viewport = TheGraphics.ViewportBounds;
            Vector2 screenCenter = viewport.Center.ToVector2();
            Vector2 myRelativePosToScrCenter = screenCenter - myPos;
            Vector2 pos = Vector2.Zero;
            float pad = 10;

            // Ties between the axes fall to the vertical branch, which places the message above or
            // below.
            if (System.Math.Abs(myRelativePosToScrCenter.X) > System.Math.Abs(myRelativePosToScrCenter.Y))
            {
                pos.Y = myPos.Y - messageUIRect.Height / 2;
                if (myRelativePosToScrCenter.X >= 0)
                    pos.X = screenClickBounds.Right + pad;
                else
                    pos.X = screenClickBounds.Left - pad - messageUIRect.Width;
            }
            else
            {
                pos.X = myPos.X - messageUIRect.Width / 2;
                if (myRelativePosToScrCenter.Y >= 0)
                    pos.Y = screenClickBounds.Bottom + pad;
                else
                    pos.Y = screenClickBounds.Top - pad - messageUIRect.Height;
            }

            Vector2 messageUIPos = messageUI.Mama.ScreenToLocal(pos);
            FloatRectangle r = messageUI.LocalBounds;
            Vector2 messageUISize = r.corner1 - r.corner0;
            // Converts to parent-local space and clamps the corner so the whole widget stays
            // inside the 0 to 1 box.
            messageUIPos = new FloatRectangle(0, 0, (1 - messageUISize.X), (1 - messageUISize.Y)).GetClamped(messageUIPos);

            r.corner0 = messageUIPos;
            r.corner1 = messageUIPos + messageUISize;
            messageUI.LocalBounds = r;
        }

        /// <summary>
        /// True while a message started by Start is current or any messages are still queued.
        /// </summary>
        public static bool IsInTutorial
        {
            get
            {
                return currentMessage != null || messageQueue.Count > 0; 
            }
        }

        /// <summary>
        /// Outside a tutorial this is always true; inside one it waits for the latch set when a
        /// message not flagged precedesFirstTurn is peeked.
        /// </summary>
        public static bool IsReadyToShowFirstTurn
        {
            get
            {
                return !IsInTutorial || readyToShowFirstTurn;
            }
        }

        /// <summary>
        /// Inside a tutorial this stays false until a message not flagged precedesShowActions is
        /// actually started.
        /// </summary>
        public static bool IsReadyToShowActions
        {
            get
            {
                return !IsInTutorial || readyToShowActions;
            }
        }

        /// <summary>
        /// Hides the message, empties the queue, re-enables the fight UI and resets both latches.
        /// The click rect and mustClickInRect are left as they are, because every show call
        /// overwrites them.
        /// </summary>
        public static void Clear()
        {
            currentMessage = null;
            messageQueue.Clear();
            messageUI.Hide();
            tutorialWaitingForClickGUI = null;
            FightyUI.theUI.Enable();
            readyToShowActions = false;
            readyToShowFirstTurn = false;
        }

        /// <summary>
        /// Works in two phases. It first tracks and handles the message currently shown, then, if
        /// no message is shown, starts the next queued one when it is ready.
        /// </summary>
        public static void UpdateTutorialMessage()
        {
            if (messageUI.IsShown)
            {
                bool doUpdateTutorialTextRect = false;
                FloatRectangle tutorialTextRect = FloatRectangle.Zero;

                // Recomputes the target's screen area each call, so the message follows a button,
                // tile or fighter as the camera or layout moves.
                if (tutorialWaitingForClickGUI != null)
                {
                    tutorialTextRect = tutorialWaitingForClickGUI.ComputeBounds();
                    doUpdateTutorialTextRect = true;
                }
                else if (currentMessage != null && currentMessage.forcePickyChoice && Fighty.selectedFighter != null)
                {
                    tutorialTextRect = currentMessage.PickyTileScreenBounds;
                    doUpdateTutorialTextRect = true;
                }
                else if (currentMessage != null && currentMessage.chooseTargetIndex >= 0 && currentMessage.chooseTargetIndex < Fighty.theField.fighters.Count)
                {
                    tutorialTextRect = TutorialMessage.GetFighterApproxScreenBounds(Fighty.theField.fighters[currentMessage.chooseTargetIndex]);
                    doUpdateTutorialTextRect = true;
                }
                else if (currentMessage != null && currentMessage.showFighterIndex >= 0 && currentMessage.showFighterIndex < Fighty.theField.fighters.Count)
                {
                    tutorialTextRect = TutorialMessage.GetFighterApproxScreenBounds(Fighty.theField.fighters[currentMessage.showFighterIndex]);
                    doUpdateTutorialTextRect = true;
                }

                if (doUpdateTutorialTextRect)
                {
                    float changeInPositionCorners = Vector2.DistanceSquared(tutorialTextRect.corner0, tutorialWaitingForClickRect.corner0);
                    float changeInPositionCorners2 = Vector2.DistanceSquared(tutorialTextRect.corner1, tutorialWaitingForClickRect.corner1);

                    // It moved some
                    if (changeInPositionCorners + changeInPositionCorners2 > float.Epsilon)
                    {
                        tutorialWaitingForClickRect = tutorialTextRect;
                        AlignTutorialMessageNextToBounds(tutorialTextRect);
                    }
                }

                bool clickInTutorialRect = false;

                // How the click is validated depends on the mode. Tile mode compares the hovered
                // hex with the required tile, and target mode requires a valid hovered target.
                // Otherwise the pointer must be in the rect, which also drives fake hover on the
                // button.
                if (currentMessage != null && currentMessage.forcePickyChoice)
                {
                    clickInTutorialRect = FightyUI.GetMouseHex(0).GetXy() == currentMessage.PickyTilePosition;
                }
                else if (currentMessage != null && currentMessage.chooseTargetIndex != -1)
                {
                    if (FightyUI.theUI.picky == FightyUI.theTargetTool)
                    {
                        if (Fighty.selectedFighter != null)
                            clickInTutorialRect = FightyUI.mouseOverFighter != null && Fighty.IsValidTargetOf(FightyUI.mouseOverFighter, Fighty.selectedFighter);
                    }
                }
                else
                {
                    clickInTutorialRect = Intersect.PointRectangle(Mouse.pos, tutorialWaitingForClickRect);

                    // hover buttons
                    if (tutorialWaitingForClickGUI != null)
                    {
                        if (clickInTutorialRect)
                        {
                            tutorialWaitingForClickGUI.ArtificialMouseOver();
                        }
                        else
                        {
                            tutorialWaitingForClickGUI.ArtificialMouseAway();
                        }
                    }
                }

                // Clicks count only when the game has focus, the fight state is on top, and the
                // message has been up for at least 0.5 seconds.
                bool isFocusedAndTopState = Game.HasFocus && FightGameState.Instance.IsTopState;

                if (isFocusedAndTopState && Game.CurrentTime - showMessageTime < 0.5f)
                {
                    isFocusedAndTopState = false;
                }

                // With mustClickInRect false, the location test is skipped.
                if (clickInTutorialRect || !mustClickInRect)
                {
                    if (isFocusedAndTopState && Mouse.LBP())
                    {
                        // Copies are taken because the fields are cleared just below but are still
                        // needed to forward the click.
                        var messageCopy = currentMessage; // so teh clearing doesn't clear it.
                        var buttonCopy = tutorialWaitingForClickGUI;

                        // Hide tutorial message
                        messageUI.Hide();
                        tutorialWaitingForClickGUI = null;
                        currentMessage = null;
                        // The fight UI is re-enabled only once the queue is empty; between steps
                        // it stays disabled.
                        if (messageQueue.Count <= 0)
                        {
                            FightyUI.ClearForceShowToolTip();
                            // Reenable the action buttons
                            FightyUI.theUI.Enable();
                        }

                        // If we are expecting picky choice, call the picky choice command
                        if (messageCopy != null && FightyUI.theUI.picky != null)
                        {
                            if (messageCopy.forcePickyChoice || messageCopy.chooseTargetIndex != -1)
                                FightyUI.theUI.picky.OnPressDown();
                            else if (buttonCopy != null)
                                buttonCopy.ArtificialClick();
                        }
                        else if (buttonCopy != null)
                            buttonCopy.ArtificialClick();

                        // remove any stuck mouse overs from faking out the buttons
                        if (buttonCopy != null)
                            buttonCopy.ArtificialMouseAway();
                    }
                }
            }

            // The next message is peeked first. The first-turn latch is set even if the message
            // cannot start yet, while the actions latch and the Dequeue happen only when it
            // actually starts.
            if (messageQueue.Count > 0 && !messageUI.IsShown)
            {
                var mess = messageQueue.Peek();
                readyToShowFirstTurn = readyToShowFirstTurn || !mess.precedesFirstTurn;
                if (mess.CheckIsReadyToStart())
                {
                    readyToShowActions = readyToShowActions || !mess.precedesShowActions;
                    messageQueue.Dequeue();
                    mess.Start();
                }
            }

        }


        public static void Draw()
        {

        }

    }
}
