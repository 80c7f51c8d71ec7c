using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
    public class Player : Dude
    {
        public Vector3 playerVelocity = Vector3.Zero;
        public Vector2 playerInput = Vector2.Zero;
        
        public bool isMoveInputPressed;
        public float timePressingMoveInput;
        public IntVector2 mousePressScreenPosition = IntVector2.Zero;

        public bool isDestinationFromInput;
        public Random random = new Random();

        private Thing mouseOverInteracty; // the nearest interacty that you are mousing over.
        private Thing destinationInteracty; // the nearest interacty that you *will be over* when you *arrive* at your destination.
        private Thing currentInteracty;

        #region Interacty label management
        static public List<Thing> interacties = new List<Thing>();

        private Thing highlightInteracty;
        private Thing highlightDestInteracty;
        private double highlightInteractyTime;
        private double highlightDestInteractyTime;
        public readonly static float interactyTextLingerTime = 0.5f;
        public readonly static float interactyTextFadeoutTime = 0.5f;
        /// <summary>
        /// The side a team the player plays with is put on.
        /// </summary>
        public const int defaultPlayerTeamSide = 0;
        #endregion
        
        public bool enableInteractWithSelf;
        /// <summary>
        /// The door point a pending spawn placed this player at; null when he woke up or loaded in.
        /// </summary>
        public RefPointName pendingInteractionLocation = null;

        /// <summary>
        /// Slot 0 of theCouch is the local player.
        /// </summary>
        static public Player ThePlayer { get { return theCouch[0]; } }
        static public Player[] theCouch = new Player[4];
        static public bool saveNextFrameInControl = false; // flag read by Update

        static public PreSaveDelegate preSaveDelegate = null;
        
        // Delegate Types
        
        public interface IPropulsion
        {
            Vector3 ComputeVelocity(Player player);
        }
        
        public delegate bool PreSaveDelegate();

        #region Static Player Control

        /// <summary>
        /// -1 means the mouse control ticket is not held; InitSinglePlayer acquires it.
        /// </summary>
        static private int mouseTicket = -1; // What ticket the local player holds for mouse control. -1 if not held.
        public Thing CurrentInteracty { get { return currentInteracty; } }
        #region Control/Movement Locking
        // Movement Lock can be used to lock the player in place while some dialog/interact happens.
        static private List<int> moveControlLockStack = new List<int>();
        static private int lockTicketCounter = 0;

        /// <summary>
        /// Any lock the ticket already holds is released first, so a ticket never sits on the stack
        /// twice. Player destinations are cleared only when going from unlocked to locked.
        /// </summary>
        static public void LockMovementControl(ref int ticket)
        {
            bool wasUnlocked = !IsMovementLocked();

            UnlockMovementControl(ref ticket);

            // Tickets start at 1 and count up, so -1 always means no ticket is held.
            ticket = ++lockTicketCounter;
            moveControlLockStack.Add(ticket);

            if (wasUnlocked)
            {
                foreach (Player player in theCouch)
                {
                    if (player != null)
                    {
                        player.ClearDestination();
                    }
                }
            }
        }

        static public void UnlockMovementControl(ref int ticket)
        {
            // Every stack entry with this ticket is removed and the ticket is reset to -1, so a
            // second unlock does nothing.
            if (ticket != -1)
            {
                // The ref parameter cannot be used in the lambda, so its value is copied into a
                // local first.
                int curTicket = ticket; // to be captured by removeDelegate during predicate creation.
                moveControlLockStack.RemoveAll(id => id == curTicket);
                ticket = -1;
            }
        }

        static public bool IsMovementLocked() { return moveControlLockStack.Count > 0; }

        #endregion

        #region Mouse control

        static public bool HasMouseControl() { return Mouse.HasControl(mouseTicket); }

        #endregion

        #endregion
        #region Spawning

        static public SoundEffectContent pressToMoveSound = null;
        static public SoundEffectContent pressToInteractSound = null;
        static public void InitSinglePlayer()
        {
            Mouse.AcquireControl(ref mouseTicket);
            theCouch[0] = new Player();
        }

        static public void SpawnDefault()
        {
            // SpawnDefault respawns whatever despawn leaves, that is a single new player in slot
            // 0, at its origin on the map's first layer.
            Despawn(); // cleanup just in case
            foreach (Player player in theCouch)
            {
                if (player != null)
                {
                    player.OnSpawn(new SpawnPoint("", Map.theMap.layers.First(), player.Position.GetXy()));
                }
            }
        }

        static public void Despawn()
        {
            for (int idx = 0; idx < theCouch.Length; ++idx)
            {
                Player player = theCouch[idx];
                if (player != null) 
                {
                    if (player.IsSpawned)
                    {
                        player.OnDespawn();
                    }
                    player.Position = Vector3.Zero;
                    theCouch[idx] = null;
                }
            }
            // Slot 0 is always filled again with a fresh unspawned Player, so ThePlayer is
            // non-null after a despawn.
            theCouch[0] = new Player();
        }

        #endregion
        #region Updating

        static public void UpdatePlayers()
        {
            foreach (Player player in theCouch)
            {
                if (player != null && player.isSpawned)
                {
                    player.Update();
                }
            }
        }

        static public void DrawPlayers()
        {
            foreach (Player player in theCouch)
            {
                if (player != null && player.isSpawned)
                {
                    player.Draw();
                }
            }
        }

        public Player()
            : base()
        {
            name = "Some Player";
            myPathy.pathOnScreen = true;
        }

        /// <summary>
        /// Order matters: controls come first, then triggers, then base movement, and the save runs
        /// last so it records the state of the finished frame.
        /// </summary>
        public override void Update()
        {
            UpdateControls();

            // check to see if we are in some trigger event.
            if (mapLayer != null && !IsMovementLocked())
            {
                List<TriggerRegion> triggers = mapLayer.TestTriggers(myPosition.GetXy());

                foreach (TriggerRegion tr in triggers)
                {
                    if (tr.triggerEvent.fireDelegate != null)
                    {
                        TriggerRegion.TheLastTriggered = tr;
                        tr.triggerEvent.fireDelegate(tr, this);
                    }
                }

                foreach (TriggerRegion tr in mapLayer.triggers)
                {
                    if (tr.redoOnExit)
                    {
                        bool isTouching = tr.IsTouching(myPosition.GetXy());
                        if (tr.wasTouching && !isTouching) tr.triggerEvent.isEnabled = true;
                        tr.wasTouching = isTouching;
                    }
                }
            }

            base.Update();

            // Save the game at the end of the update so that all state gets captured sensibly.
            if (saveNextFrameInControl && !IsMovementLocked() && Map.theMap != null)
            {
                saveNextFrameInControl = false;

                bool allowSave = true;
                if (preSaveDelegate != null)
                {
                    allowSave = preSaveDelegate();
                }

                if (allowSave)
                {
                    TheSave.SaveGame();
                }
            }
        }
        #region UpdateControls...

        private void UpdateControls()
        {
            // Reset every frame; it stays null when the mouse is over GUI or control is
            // unavailable.
            mouseOverInteracty = null;

            // @hack this control flow is super ugly!
            if (Game.HasFocus && HasMouseControl() && !IsMovementLocked())
            {
                const float mapLayerDepthSelfIntervalFactor = 0.5f;

                {
                    // Update mouseOverInteracty.
                    if (!GUI.root.IsMouseOverDescendant)
                    {
                        // The first interacty that passes the checks is always taken, and after
                        // that only a strictly greater depth replaces it, so the starting value of
                        // 1.0 never blocks anything.
                        float highestItemDepth = 1.0f;

                        foreach (Thing interacty in interacties)
                        {
                            // Things faded to 0.1 or less, on hidden layers, or not under the
                            // mouse cannot be picked.
                            if (interacty.fade <= 0.1f) { continue; }
                            if (interacty.MapLayer != null && interacty.MapLayer.IsHidden) { continue; }
                            if (!interacty.TestMouseOver()) { continue; }
                            float depth = interacty.WigglyDepth;
                            if (mouseOverInteracty == null || depth > highestItemDepth)
                            {
                                mouseOverInteracty = interacty;
                                highestItemDepth = depth;
                            }
                        }

                        if (enableInteractWithSelf)
                        {
                            float depth = WigglyDepth;
                            if (mouseOverInteracty == null || depth > highestItemDepth)
                            {
                                // Self-click radius is 2% of viewport width, about 38 pixels at
                                // 1920 wide, around a point 2.5 units above the player.
                                float clickableRadius = TheGraphics.ViewportBounds.Width * 0.02f;
                                if (Vector2.DistanceSquared(Mouse.pos, SelfInteractScreenPosition) < clickableRadius * clickableRadius)
                                {
                                    mouseOverInteracty = this;
                                    highestItemDepth = depth;

                                }
                            }
                        }

                    }
                    {
                        // Interpret mouse input.
                        /*---------------------------------------------------------------------
                         * Here follows the lovely design document for uniform input interp.
                       
                        JUST PRESSED:
                        If (no current intercty)
                        {
                            If mouse over intercty, 
                            {
                                if lmb just pressed
                                {
                                    if (not currently pressed)
                                    {
                                        set destination intercty to the intercty overlay 
                                    }
                                    else if (destintercty != mouseIntercty)
                                    {
                                        clear destintercty
                                        if (destintercty != null)
                                        {
                                            set destintercty to the intercty overlay 
                                        }
                                    }
                                    else
                                    {
                                        begin interacting with destintercty
                                        clear destintercty
                                    }
                                }
                            }
                            else
                            {
                                if (lmb just pressed)
                                {
                                    if (destintercty != null)
                                    {
                                        clear destintercty
                                    }
                                }
                            }
                        }
                        
                        JUST RELEASED:
        
                        if (destintercty != null )
                        {
                            if (destintercty.distTo(player) < inteacrtyThreshold)
                            {
                                begin interacting with destintercty
                                clear destintercty
                            }
                        }
       
                        NEITHER:
                 
                        if (lmb is pressed)
                        {
                            begin moving to clickpos
                        }
      
                        -----------------------------------------------------------------------*/
                        bool hadDoubleClick = false;
                        { // input stuffs

                            // Process up here for state since we might be doing input each frame from mouseover on top of a persistent input down state.
                            bool wasPressedDown = isMoveInputPressed;
                            if (!Mouse.LBHeld()) // need to clear out the state after double click or else you couldn't start a new move by clicking.
                            {
                                // A double click needs a release this frame after a press that
                                // lasted less than 0.4 seconds; the press state is cleared
                                // whenever the button is up, so the next click can start a new
                                // move.
                                hadDoubleClick = isMoveInputPressed && Mouse.LBR() && timePressingMoveInput < 0.4f;
                                isMoveInputPressed = false;
                            }
                     
                            // This is a distinct concept from hasMouseControl.
                            // Implements the logic to turn things into press-to-dest and click at the end of it.
                            // Before anything else, fix valid state when over UI.
                            if (!GUI.root.IsMouseOverDescendant && Dialog.CanClickToMove())
                            {
                                // Clicking the thing already being interacted with must not
                                // restart a walk to it.
                                bool overInteracting = currentInteracty != null && mouseOverInteracty == currentInteracty;
                                if (hadDoubleClick)
                                {
                                    // Convert into a destination without changing these thresholds.
                                    if (mouseOverInteracty != null && mouseOverInteracty != destinationInteracty)
                                    {
                                        // We don't want to reset to the start if we are double clicking a destinationThing
                                        // since we mousedown may start on ground behind the interacty.
                                        ClearDestination();
                                    }

                                    bool isNewDestination = !(destinationInteracty == mouseOverInteracty);
                                    destinationInteracty = mouseOverInteracty;
                                    if (isNewDestination && destinationInteracty != null)
                                    {
                                        highlightDestInteractyTime = Game.CurrentTime;
                                        highlightDestInteracty = destinationInteracty;
                                    }

                                    // hadDoubleClick is true for only one frame, so if the button
                                    // is still held after the interaction starts, the press flag
                                    // has to be dropped here or the walk would resume.
                                    if (overInteracting)
                                    {
                                        // This is required to Catch the scenario where you are still holding down after 
                                        // interacting, so the hadDoubleClick flag is only true for 1 frame.
                                        isMoveInputPressed = false;
                                    }
                                }
                                else if (Mouse.LBP())
                                {
                                    if (!overInteracting)
                                    {
                                        bool isNewDestThing = destinationInteracty != mouseOverInteracty;
                                        if (mouseOverInteracty != null)
                                        {
                                            if (isNewDestThing)
                                            {
                                                ClearDestination();
                                            }
                                        }

                                        destinationInteracty = mouseOverInteracty;
                                        isMoveInputPressed = true;
                                        mousePressScreenPosition = Mouse.Position;
                                        if (destinationInteracty != null)
                                        {
                                            highlightDestInteractyTime = Game.CurrentTime;
                                            highlightDestInteracty = destinationInteracty;
                                            Sound.Play(pressToInteractSound, GUI.uiVolume, 0, 0);

                                        }
                                        else
                                        {
                                            Sound.Play(pressToMoveSound, GUI.uiVolume, 0, 0);
                                        }
                                    }
                                    else
                                    {
                                        // This is a forgiveness thing for missed dclicks.
                                        destinationInteracty = null;
                                        isMoveInputPressed = false;
                                    }
                                }
                            }

                            // Process position-based state changes.
                            if (isMoveInputPressed || hadDoubleClick)
                            {
                                // Go to the mouse position continuously if pressed,. like far cry.

                                if (currentInteracty != null && mouseOverInteracty != currentInteracty && currentInteracty.TryBreakInteract(this))
                                {
                                    currentInteracty = null;
                                }

                                if (currentInteracty != null)
                                {
                                    // Don't interrupt interaction.
                                    isMoveInputPressed = false; // Should be cleared when upping inputMode
                                }
                                else if (destinationInteracty == null)
                                {
                                    // A new walk target is taken right away on a double click,
                                    // when there is no destination, or on the first frame of a
                                    // press; otherwise the mouse has to move more than 10 pixels
                                    // from the last target position, so a held button does not
                                    // re-path every frame.
                                    bool allowMove = hadDoubleClick || !hasDestination || (isMoveInputPressed && !wasPressedDown);
                                    if (!allowMove)
                                    {
                                        float distSquared = (Mouse.Position - mousePressScreenPosition).ToVector2().LengthSquared();
                                        float thresPix = 10;
                                        allowMove = distSquared > thresPix * thresPix;
                                    }
                                    
                                    if (allowMove)
                                    {
                                        // Raycast to fixed depth world plane from screen to get world target.
                                        Vector2 worldSrc = Camera.PixelToWorld(Mouse.pos, mapLayer != null ? mapLayer.z : Bouncy.height).GetXy();

                                        float minMoveDist = 0.5f;
                                        // Targets within 0.5 world units of the current position
                                        // are ignored unless a waypoint is already pending, to
                                        // avoid tiny jittering moves.
                                        if (myWalky.hasWaypoint || Vector2.DistanceSquared(worldSrc, Bouncy.position) > minMoveDist * minMoveDist)
                                        {
                                            if (mapLayer != null)
                                            {
                                                foreach (MapLink link in mapLayer.links)
                                                {
                                                    // Only links between layers in different vis groups
                                                    // change the target; clicks on such a link are
                                                    // pushed through it to the far side.
                                                    if (link.layer0 != null && link.layer1 != null && link.layer0.visGroup != link.layer1.visGroup)
                                                    {
                                                        if (link.IsOverlapping(worldSrc))
                                                        {
                                                            Vector2 midpoint, side;
                                                            link.ComputeAxis(out midpoint, out side);
                                                            if (link.layer0 == mapLayer)
                                                            {
                                                                // Ideally, end up at least half a meter into the destination layer.
                                                                worldSrc = midpoint + side + side.GetNormalized() * 0.5f;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                worldSrc = midpoint - side.GetNormalized() * 0.5f;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
              
                                            // This is set here so that it doesn't get blocked by the hitTest.
                                            bool constrainDirection = !hadDoubleClick;
                                            SetDestination(worldSrc, false, constrainDirection);
                                            isDestinationFromInput = true;
                                            mousePressScreenPosition = Mouse.Position; // reset threshold
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Once focus, mouse control or the movement lock is lost, only walks that came
                // from the mouse are cancelled; destinations set by scripts stay.
                isMoveInputPressed = false;
                if (isDestinationFromInput)
                {
                    ClearDestination();
                }
            }

            // Process destination state changes after each input-driven one, since we might null destThing out.
            do
            {
                // If you select yourself by clicking or there is nothing else to do, start interacting with yourself.
                if (destinationInteracty == this)
                {
                    ClearDestination();
                    currentInteracty = this;
                    currentInteracty.TryInteract(this);
                    break;
                }

                //@hack begin gross control flow, but it's pretty much NECESSARY for location non-specified items.
                //over-reductive in testIfArrived, extended here.
                if (destinationInteracty != null && currentInteracty == null && !hasDestination)
                {
                    Vector2 destination = Vector2.Zero;
                    bool isArriveHack = false;
                    if (mapLayer != null)
                    {
                        {
                            // An "IPoint" ref point named from the templateID is looked up first
                            // on the player's layer and then on the thing's own layer; it pins the
                            // exact spot to stand.
                            RefPoint rp = mapLayer.GetRefPoint(destinationInteracty.templateID + "IPoint");
                            if (rp != null)
                            {
                                destination = rp.position;
                                isArriveHack = true;
                            }
                        }
                    }
                    if (!isArriveHack)
                    {
                        if (destinationInteracty.MapLayer != null && destinationInteracty.MapLayer != mapLayer)
                        {
                            RefPoint rp = destinationInteracty.MapLayer.GetRefPoint(destinationInteracty.templateID + "IPoint");
                            if (rp != null)
                            {
                                destination = rp.position;
                                isArriveHack = true;
                            }
                        }
                    }

                    const float secondMatchdist = 0.1f;
                    const float interactyOffsetHack = 1.0f; // ugh! this can go negative if my offset is too high!
                    // IsCloseEnoughToInteract uses 2.2, a bit more than this, so a player found in
                    // range here also passes that test.
                    const float interactyInteractDist = 2.1f;

                    Vector2 pos = myPosition.GetXy();
                    // With a ref point, arrival means being within 0.1 units of it.
                    bool newArriveHack = isArriveHack && Vector2.LengthSquared(destination - pos) < secondMatchdist * secondMatchdist;

                    if (!isArriveHack)
                    {
                        // need this to happen for goToPointA
                        Vector2 interactPos = destinationInteracty.Position.GetXy();
                        // Without a ref point, being within 2.1 units of the thing counts as
                        // arrival; otherwise a standing position is searched using offset 1.0 and
                        // 2.0.
                        if (Vector2.LengthSquared(interactPos - pos) < interactyInteractDist * interactyInteractDist)
                        {
                            newArriveHack = true;
                        }
                        else
                        {
                            isArriveHack = myPathy.FindInteractPosition(pos, interactPos, interactyOffsetHack, 2.0f, out destination);
                        }
                    }

                    if (newArriveHack)
                    {
                        OnReachedDestination();
                    }
                    else if (isArriveHack)
                    {
                        SetDestination(destination);
                        isDestinationFromInput = true;
                    }
                }
                //@hack end gross control flow, but it's pretty much NECESSARY for location non-specified items.
            } while (false);

            if (isMoveInputPressed)
            {
                timePressingMoveInput += Game.FrameDeltaTime;
            }
            else
            {
                timePressingMoveInput = 0;
            }

            if (mouseOverInteracty != null)
            {
                highlightInteracty = mouseOverInteracty; // this is not the only place this gets set!
                highlightInteractyTime = Game.CurrentTime;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Must agree with the arrival test in UpdateControls: within 0.5 of the walk destination,
        /// or within 2.2 of the target thing. Returns false when nothing is targeted.
        /// </summary>
        public bool IsCloseEnoughToInteract()
        {
            // @hack This just attempts to replicate the arrival test in UpdateControls.
            if (destinationInteracty == null) { return false; }
            Vector2 pos = myPosition.GetXy();
            if (Vector2.Length(destination - pos) < 0.5f) { return true; }
            const float interactyInteractDist = 2.2f;
            Vector2 interactPos = destinationInteracty.Position.GetXy();
            float distSq = Vector2.LengthSquared(interactPos - pos);
            bool closeEnough = distSq < interactyInteractDist * interactyInteractDist;
            return closeEnough;
        }
        public override void OnReachedDestination()
        {
            if (destinationInteracty != null)
            {
                // A new interaction starts only when nothing else is being interacted with; every
                // path still calls the base handler for idle animations and clears the
                // destination.
                if (currentInteracty == null && destinationInteracty != currentInteracty) // @hack this is not how to modal lock. This was in there when I put in arrival arounds.
                {
                    if (!IsCloseEnoughToInteract())
                    {                        
                        // Even when we failed to interact, forward to base as if we had arrived 
                        // to play any idle animations.
                        base.OnReachedDestination();
                        ClearDestination();                        
                        return;
                    }
                    
                    // A target thing without a MapLayer has no ref point.
                    RefPoint rp = destinationInteracty.MapLayer != null ? destinationInteracty.MapLayer.GetRefPoint(destinationInteracty.templateID + "IPoint") : null;

                    // The destination is cleared before TryInteract, because ClearDestination also
                    // nulls destinationInteracty.
                    isMoveInputPressed = false;
                    currentInteracty = destinationInteracty;
                    base.OnReachedDestination();
                    ClearDestination();
                    // @hack
                    // Give precedence to refPoints with a facing override.
                    if (rp != null && rp.facing.LengthSquared() > 0.5f)
                    {
                        faceDirection = rp.facing;
                    }
                    else
                    {
                        FacePosition(currentInteracty.Position);
                    }

                    currentInteracty.TryInteract(this);
                }
                else
                {
                    base.OnReachedDestination(); // to play idle anims
                    ClearDestination();
                }
            }
            else
            {
                base.OnReachedDestination();
                ClearDestination();
            }
        }

        public void SetInteractingWith(Thing thing)
        {
            if (currentInteracty != thing)
            {
                if (currentInteracty != null)
                {
                    EndInteract();
                }
                currentInteracty = thing;
                if (thing != null)
                {
                    // Clears a walk still pending when the interaction starts from elsewhere.
                    ClearDestination(); // @hack this is required if interrupted after OnReachedDestination but before thing.TryInteract calls this guy. I should just be doing that.

                    // A thing has only one interacting player, so any other player interacting
                    // with it is ended first.
                    if (thing.interactingPlayer != null && thing.InteractingPlayer != this)
                    {
                        thing.InteractingPlayer.EndInteract();
                    }
                    thing.interactingPlayer = this;
                }
            }
        }

        public void OnInteractingThingIsDoneWithMe(Thing thing)
        {
            if (thing == currentInteracty)
            {
                currentInteracty = null;
            }
        }

        public override void Draw()
        {
            base.Draw();

            if (highlightDestInteracty != null)
            {
                bool highlightValid = highlightDestInteracty.fade > float.Epsilon && highlightDestInteracty.MapLayer != null && !highlightDestInteracty.MapLayer.IsHidden;
                // The destination label fades out over interactyTextFadeoutTime from the moment it
                // is picked, and rises by up to 5% of the screen height as it fades.
                float highlightDestFade = 1.0f - TheMath.Limit((float)(Game.CurrentTime - highlightDestInteractyTime) / interactyTextFadeoutTime, 0.0f, 1.0f);
                if (highlightValid && highlightDestFade > float.Epsilon)
                {
                    DrawInteractLabelOverThing(highlightDestInteracty, highlightDestFade, (1.0f - highlightDestFade) * -0.05f * TheGraphics.ViewportBounds.Height);
                }
                else
                {
                    highlightDestInteracty = null;
                }
            }

            if (highlightInteracty != null)
            {
                bool highlightValid = highlightInteracty.fade > float.Epsilon && highlightInteracty.MapLayer != null && !highlightInteracty.MapLayer.IsHidden;
                // The hover label stays at full strength for the linger time after the mouse
                // leaves, then fades; with 0.5 and 0.5 it is gone one second after hovering stops.
                float highlightFade = 1.0f - TheMath.Limit((float)(Game.CurrentTime - (highlightInteractyTime + interactyTextLingerTime)) / interactyTextFadeoutTime, 0.0f, 1.0f);
                if (highlightInteracty != mouseOverInteracty)
                {
                    // A label that is not under the mouse is drawn at half strength.
                    highlightFade *= 0.5f;
                }
                if (highlightValid && highlightFade > float.Epsilon)
                {
                    DrawInteractLabelOverThing(highlightInteracty, highlightFade);
                }
                else
                {
                    // It's an error only if this is trash. If it's not mouseOverInteracty then we are just clearing objects that got moved out of the world/mapLayer.
                    highlightInteracty = null;
                }
            }
        }

        static public void DrawInteractLabelOverThing(Thing thing, float alpha, float yOffset = 0)
        {
            // The call sites for this duplicate some logic since it's convenient to store the 
            // highlighted things instead of strings/colors+fades.

            FloatRectangle drawBounds = thing.GetDrawBounds();
            drawBounds.FixOrder();
            Vector2 textPos = Mouse.pos;
            textPos.X = drawBounds.Center.X;
            textPos.Y = drawBounds.Top;
            
            Color textColor = Color.White;
            // @hack
            if (thing is Dude)
            {
                textColor = TheMath.ColorLerp(((Dude)thing).color, textColor, 0.75f);
            }
            // alpha is expected in 0..1; values outside it would wrap when cast to byte.
            textColor.A = (byte)(255f * alpha);
            string text = thing.name;
            Vector2 textMeasure = Dialog.bigSpeakerFont.MeasureString(text);
            textPos.X -= textMeasure.X * 0.5f;
            textPos.Y -= textMeasure.Y; // about the bottom
            FloatRectangle screenBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
            float xMarg = screenBounds.Width * 0.025f;
            float yMarg = screenBounds.Height * 0.05f;
            screenBounds.corner0.X += xMarg;
            screenBounds.corner1.X -= xMarg;
            screenBounds.corner0.Y += yMarg;
            screenBounds.corner1.Y -= yMarg;
            // The label is kept inside a margin of 2.5% by 5% of the viewport, and centred if it
            // is wider or taller than that area.
            if (screenBounds.Width < textMeasure.X)
            {
                textPos.X = screenBounds.Center.X - textMeasure.X * 0.5f;
            }
            else
            {
                textPos.X = TheMath.Limit(textPos.X, screenBounds.Left, screenBounds.Right - textMeasure.X);
            }
            if (screenBounds.Height < textMeasure.Y)
            {
                textPos.Y = screenBounds.Center.Y - textMeasure.Y * 0.5f;
            }
            else
            {
                textPos.Y = TheMath.Limit(textPos.Y, screenBounds.Top, screenBounds.Bottom - textMeasure.Y);
            }
            textPos.Y += yOffset;
            GUI.DrawText(text, textPos, textColor, Dialog.bigSpeakerFont);
        }

        public override void SetDestination(Vector2 p, bool constrainDirection = false, bool slideOnly = false)
        {
            base.SetDestination(p, constrainDirection, slideOnly);
            // Any caller that wants isDestinationFromInput to stay set has to set it again after
            // this call.
            isDestinationFromInput = false; // cleared since we are using this function to derive the dest from other sources. See UpdateControls and TeleportToRefPoint.
        }

        public override void ClearDestination()
        {
            base.ClearDestination();
            destinationInteracty = null;
            isDestinationFromInput = false;
        }

        public override void TeleportToRefPoint(RefPoint rp)
        {
            base.TeleportToRefPoint(rp);
            mouseOverInteracty = null;
            isMoveInputPressed = false;
        }

        public override void EndInteract()
        {
            // Self-interaction skips the call back into EndInteract, which would otherwise recurse
            // forever.
            if (currentInteracty != null && currentInteracty != this) // Make sure we don't call EndInteract on the cyclic case of self-interact!
            {
                currentInteracty.EndInteract();
            }
            currentInteracty = null;
        }

        public Vector2 SelfInteractScreenPosition { get { return Camera.WorldToPixel(myPosition + new Vector3(0.0f, 0.0f, 2.5f)); } }

        public override void TryInteract(Player player)
        {
            // We assume we are interacting with ourself.
            // kinda big hack!
            if (myTalky != null)
            {
                myTalky.OnInteract(player);
            }
        }

        public override bool TryBreakInteract(Player player)
        {
            // Breaking self-interaction is allowed when there is no talky.
            return myTalky == null || myTalky.TryBreakInteract(player);
        }
    }

    /// <summary>
    /// Velocity model for input-driven sliding: it accelerates along screen axes from playerInput,
    /// damps axes without input, and softly limits speed to maxSpeed.
    /// </summary>
    public class SlidePropulsion : Player.IPropulsion
    {
        private float accelerationMagnitude = 100.0f; // m/s?
        private float maxSpeed = 10.0f; // m/s?

        public virtual Vector3 ComputeVelocity(Player player)
        {
            float dt = Game.FrameDeltaTime;
            Vector2 prevFrameVelocityScreen = Camera.WorldOffsetToViewNoZoom(new Vector3(player.playerVelocity.X, player.playerVelocity.Y, 0.0f));

            // Dampen non-input axes, and add exdusive input axes.
            Vector2 dampenScreen = Vector2.Zero;
            float exclAxisScale = 1.0f;
            {
                float len = player.playerVelocity.Length();
                float pct = len / maxSpeed;
                if (pct < 0.8f)
                {
                    // Below 80% of maxSpeed the damping is divided by 0.05, so it is twenty times
                    // stronger; a velocity of 2 against zero input gives a damping term of -40 per
                    // second before dt.
                    exclAxisScale = 0.05f; // brake fast, accel still as in fast
                }
            }

            // Hacked: apply dampening before falsely rectified acceleration, can still get negative damp on same axis you're accelerating
            if (player.playerInput.X * prevFrameVelocityScreen.X <= 0.0f) { dampenScreen.X = -prevFrameVelocityScreen.X / exclAxisScale; }
            if (player.playerInput.Y * prevFrameVelocityScreen.Y <= 0.0f) { dampenScreen.Y = -prevFrameVelocityScreen.Y / exclAxisScale; }

            // Accumulate acceleration
            // Get screen X and Y axis in screen coords.
            Vector2 accelAxisScreen;
            {
                // I picked an accelAxis-biased calculation for screenspace acceleration. This means that when your 
                // velocity collinear with your accelAxis, we produce a zero dampen and allow the prev oldAccel to 
                // carry over to the current frame.
                IntVector2 xAxis = Camera.TileXAxisScreenNoZoom;
                IntVector2 yAxis = Camera.TileYAxisScreenNoZoom;
                // Each screen axis takes the larger magnitude of the two tile axes, so
                // acceleration is not weaker along one diagonal of the tile grid than the other.
                accelAxisScreen = new Vector2(Math.Max(Math.Abs(xAxis.X), Math.Abs(yAxis.X)), Math.Max(Math.Abs(xAxis.Y), Math.Abs(yAxis.Y))) * accelerationMagnitude;
            }

            // We will allow input to cancel the dampening we might apply to this frame.
            Vector2 accelerationScreen = new Vector2(accelAxisScreen.X * player.playerInput.X, accelAxisScreen.Y * player.playerInput.Y) + dampenScreen;

            // The integration happens in screen space and is then mapped back to world XY, so
            // input axes follow the screen rather than the world.
            Vector2 velocityScreen = prevFrameVelocityScreen + accelerationScreen * dt;
            Vector2 velocity = Camera.ViewOffsetNoZoomToWorldXyOffset(velocityScreen);

            // Smoothly clamp to maxSpeed.
            float speed = velocity.Length();
            // Speed is only touched above 90% of maxSpeed; with maxSpeed 10, speed 9.5 gives
            // fadeRatio 0.5 and a result of 9.75, and any speed of 10 or more is clamped to
            // exactly 10.
            float fadeRatio = TheMath.Limit((speed - maxSpeed * 0.9f) / (maxSpeed * 0.1f), 0.0f, 1.0f);
            if (fadeRatio > 0.0f)
            {
                float clampedSpeed = TheMath.Lerp(speed, maxSpeed, fadeRatio);
                velocity = velocity.GetNormalized() * clampedSpeed;
            }

            // Z is carried over unchanged; this model only drives horizontal movement.
            return new Vector3(velocity.X, velocity.Y, player.playerVelocity.Z);
        }
    }
}
