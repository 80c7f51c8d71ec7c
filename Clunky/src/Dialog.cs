/*
 * Runs on-screen conversations as a single static object: a top speech bubble with a pointer
 * arrow, a bottom bubble, a continue step, up to four choice buttons, a typed-answer question,
 * cinematic bars and a framing camera. Say, choice and clear calls don't touch the GUI directly;
 * they enqueue GUIAnim steps into animQueue, and Update plays them one at a time from the head.
 * Draw paints the head step's growing or shrinking panel. Continue and choice handlers are stored
 * and later run by ChooseContinue or ChooseOption, which are reached through clicks, Space or
 * Script.isSkipping. Every element and the queue stay null until Init runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Clunky;

namespace Clunky
{
    // A class for viewing and running conversations with the player.
    // The conversation must occur within a Script. Note the singleton nature.
    public static class Dialog
    {
        #region public API

        /// <summary>
        /// Builds every element once, in fractions of the viewport, so it reads GUI.primaryFont and
        /// TheGraphics.ViewportBounds and needs both ready. It also hooks the World pause events
        /// that park and restore the dialog.
        /// </summary>
        public static void Init()
        {
            topBlurb = new GUIText("");
            // Three font lines plus the blurb's two margins, turned into a fraction of screen
            // height. With a line spacing of 20, a margin of 10 and a 720 pixel viewport: (62 +
            // 20) / 720 ≈ 0.114.
            blurbHeight = (GUI.primaryFont.XnaSpriteFont.LineSpacing * 3.1f + topBlurb.marginWidth * 2f) / TheGraphics.ViewportBounds.Height; // %of screen height
            // The top blurb spans the width between the side margins and sits one margin below the
            // top; ResizeTopBlurb returns to this rectangle before refitting.
            topBlurbDefaultLocalBounds = new FloatRectangle(sideMargin, topBottomMargin, 1.0f - 2 * sideMargin, blurbHeight);
            topBlurb.LocalBounds = topBlurbDefaultLocalBounds;
            topBlurb.alignX = GUIText.AlignX.Center;
            topBlurb.alignY = GUIText.AlignY.Center;

            topArrow = new GUIArrow();
            // Local to topBlurb, because the arrow is adopted by it: horizontally centred, near
            // the blurb's bottom edge.
            topArrow.LocalBounds = new FloatRectangle(.49f, .95f, .02f, 1f);
            topBlurb.Adopt(topArrow);

            bottomBlurb = new GUIText("");
            // Stacks the bottom blurb just above the choices band, with a gap of a fifth of a
            // margin. With the defaults and blurbHeight .1, its top is 1 - .2 - .01 - .1 = .69.
            bottomBlurb.LocalBounds = new FloatRectangle(sideMargin, 1.0f - (topBottomMargin + choicesRectHeight) - topBottomMargin * .2f - blurbHeight, 1.0f - 2 * sideMargin, blurbHeight);
            bottomBlurb.alignX = GUIText.AlignX.Center;
            bottomBlurb.alignY = GUIText.AlignY.Center;

            continueButt = new GUIButton("Continue", (b) => ChooseContinue());
            FloatRectangle rect = new FloatRectangle();
            // The width is the label's pixel width plus 50, as a fraction of the viewport width.
            // The height fraction is then 0.8 of that width fraction.
            Vector2 size = new Vector2((GUI.primaryFont.MeasureString(continueButt.Label).X + 50) / TheGraphics.ViewportBounds.Width, 0);
            size.Y = size.X * .8f;
            // Centres the button in the choices band. Its vertical centre is 1 - .05 - .075 = .875
            // of the screen.
            rect.corner0 = new Vector2(.5f - size.X * .5f, 1.0f - topBottomMargin - choicesRectHeight * .5f - size.Y * .5f);
            rect.corner1 = rect.corner0 + size;
            continueButt.LocalBounds = rect;
            // Puts the button's layer halfway between the bottom blurb's layer and 1.
            continueButt.localLayer = TheMath.Lerp(bottomBlurb.localLayer, 1f, .5f);

            // There are exactly four choice buttons. Each lambda captures a fixed index, which is
            // why OfferChoices caps choices at four.
            choiceButts = new List<GUIButton>();
            choiceButts.Add(new GUIButton("", (b) => ChooseOption(0)));
            choiceButts.Add(new GUIButton("", (b) => ChooseOption(1)));
            choiceButts.Add(new GUIButton("", (b) => ChooseOption(2)));
            choiceButts.Add(new GUIButton("", (b) => ChooseOption(3)));

            // Three parallel arrays, indexed the same way as choiceButts.
            choiceLabels = new string[choiceButts.Count];
            altChoiceLabels = new string[choiceButts.Count];
            choiceResults = new string[choiceButts.Count];

            animQueue = new Queue<GUIAnim>();

            // These hide steps are shared instances, and the same one may be enqueued many times.
            // Update restarts each one as it leaves the queue, so it runs from zero when it comes
            // round again.
            hidePlayerSayAnim = new GUIAnim(topBlurb, true);
            hideNonPlayerSayAnim = new GUIAnim(topBlurb, true);
            showContinueAnim = new GUIAnim(continueButt, false);
            hideContinueAnim = new GUIAnim(continueButt, true);

            // Init pause state
            World.OnPauseEvent += OnPause;
            // OnPause and OnUnpause store and restore what is visible through pauseState.
            World.OnUnpauseEvent += OnUnpause;

            // This is the default blip used by PlaySaySound.
            saySfx = SoundEffectDepot.AcquireSound("sayC5");
        }

        /// <summary>
        /// The isPaused guard stops a second pause event from overwriting the saved visibility with
        /// an all-hidden state. Every element is disowned from its parent, so nothing of the dialog
        /// stays in the GUI tree while paused.
        /// </summary>
        static void OnPause()
        {
            if (!pauseState.isPaused)
            {
                pauseState.isPaused = true;
                pauseState.showTop = topBlurb.Mama != null && topBlurb.IsShown;
                pauseState.showBottom = bottomBlurb.Mama != null && bottomBlurb.IsShown;
                pauseState.showContinue = continueButt.Mama != null && continueButt.IsShown;
                // Only the first choice button is sampled. OfferChoices always fills buttons from
                // index 0, so if any choice is up, the first one is.
                pauseState.showChoices = choiceButts[0].Mama != null && choiceButts[0].IsShown;

                GUIElement[] dialogElements = new GUIElement[] { topBlurb, bottomBlurb, continueButt, choiceButts[0], choiceButts[1], choiceButts[2], choiceButts[3] };
                foreach (GUIElement g in dialogElements)
                {
                    if (g.Mama != null)
                    {
                        g.Mama.Disown(g);
                    }
                }
            }
        }

        /// <summary>
        /// Visible elements are put back under GUI.root, not necessarily under their former parent.
        /// While paused, Update and Draw skip the queue, so queued steps resume where they were.
        /// </summary>
        static void OnUnpause()
        {
            if(pauseState.isPaused)
            {
                pauseState.isPaused = false;

                List<GUIElement> runThrough = new List<GUIElement>();
                if(pauseState.showTop)          { runThrough.Add(topBlurb); }
                if(pauseState.showBottom)       { runThrough.Add(bottomBlurb); }
                if(pauseState.showContinue)     { runThrough.Add(continueButt); }
                // Unused choice buttons carry an empty label from OfferChoices, so skipping them
                // restores only the offered choices.
                if(pauseState.showChoices)  { foreach(GUIButton gb in choiceButts) { if (gb.Label != "") { runThrough.Add(gb); } } }

                foreach (GUIElement runner in runThrough)
                {
                    // Adopt is done first, because Show on an orphan wouldn't put it on screen.
                    if (runner.Mama == null) { GUI.root.Adopt(runner); }
                    if (!runner.IsShown) { runner.Show(); }
                }
            }
        }

        /// <summary>
        /// Draws one panel at its animation stage and returns the rectangle actually drawn, which
        /// callers use to place the arrow. The panel scales about scalePoint: for example, time .1
        /// out of a .2 show gives scale .5, half size around that point.
        /// </summary>
        private static FloatRectangle DrawAnimatedElement(FloatRectangle rect, GUI.PanelArt panelArt, float depth, float animateTime, bool isClosing, Vector2 startPos, Vector2 scalePoint)
        {
            // Vector2.Zero serves as "no start position". A speaker sitting exactly at the screen
            // origin would therefore not get the rising animation.
            bool isGoingUp = (startPos != Vector2.Zero);

            // temporary scale stuff
            float scale = TheMath.Limit(animateTime / animateUIHideDuration, 0f, 1f);
            if(isClosing) 
            { 
                // Closing runs the scale backwards over the hide duration. At time .075 of .15 the
                // panel is half size.
                scale = 1f - TheMath.Limit(animateTime / animateUIHideDuration, 0f, 1f); 
            }
            else if(isGoingUp)
            {
                // A rising panel grows over the whole rise plus show time (.4 with the defaults),
                // matching GUIAnim.Duration.
                scale = TheMath.Limit(animateTime / (animateUIGoUpDuration + animateUIShowDuration), 0f, 1f);
            }
            else
            {
                scale = TheMath.Limit(animateTime / animateUIShowDuration, 0f, 1f); 
            } 

            // A zero-size panel isn't drawn. The returned rectangle collapses to its centre, so
            // the caller still gets a valid point to hang the arrow on.
            if (scale > float.Epsilon)
            {
                rect.corner0 = (rect.corner0 - scalePoint) * scale + scalePoint;
                rect.corner1 = (rect.corner1 - scalePoint) * scale + scalePoint;

                Color color = Color.White;

                if (!isClosing && isGoingUp)
                {
                    // First the panel's centre slides from startPos to its final centre over the
                    // rise duration.
                    Vector2 rectCenter = rect.Center;
                    float upProgress = TheMath.Limit(animateTime / animateUIGoUpDuration, 0f, 1f);
                    Vector2 goToPoint = Vector2.Lerp(startPos, rectCenter, upProgress);
                    rect.Offset(goToPoint - rectCenter);

                    // clampProgress stays 0 during the rise and then goes 0 to 1 over the show
                    // duration. Until then the long side is squeezed to the short side's length,
                    // so the bubble rises as a square and then stretches out.
                    float clampProgress = TheMath.Limit((animateTime - animateUIGoUpDuration) / animateUIShowDuration, 0f, 1f);
                    float rectWidth = rect.Width;
                    float rectHeight = rect.Height;
                    // For example, a 400 by 100 panel keeps an x-extent of 100 around goToPoint
                    // during the rise, then widens to 400.
                    if (rectWidth > rectHeight)
                    {
                        rect.corner0.X = TheMath.Lerp(goToPoint.X - rectHeight / 2, rect.corner0.X, clampProgress);
                        rect.corner1.X = TheMath.Lerp(goToPoint.X + rectHeight / 2, rect.corner1.X, clampProgress);
                    }
                    else
                    {
                        rect.corner0.Y = TheMath.Lerp(goToPoint.Y - rectWidth / 2, rect.corner0.Y, clampProgress);
                        rect.corner1.Y = TheMath.Lerp(goToPoint.Y + rectWidth / 2, rect.corner1.Y, clampProgress);
                    }

                    // While rising, the alpha follows the rise progress rather than the overall
                    // scale, so the bubble is fully opaque once it arrives.
                    color.A = (byte)(color.A * upProgress);
                }
                else
                {
                    color.A = (byte)(color.A * scale);
                }

                GUI.DrawPanel(rect, panelArt, color, depth);
            }
            else
            {
                // This is the collapsed rectangle used when the scale is about zero.
                rect.corner0 = rect.corner1 = rect.Center;
            }

            return rect;
        }

        /// <summary>
        /// Aims at the top centre of the speaker's drawn bounds, in pixels.
        /// </summary>
        static public Vector2 GetBlurbArrowAimScreenPosition(Thing speaker)
        {
            FloatRectangle bounds = speaker.GetDrawBounds();
            Vector2 aimPos = new Vector2(bounds.Center.X, bounds.Top);
            // Clamping keeps the aim inside the viewport, so an off-screen speaker still gets an
            // arrow pointing at the nearest edge.
            aimPos = TheGraphics.ViewportBounds.ToFloatRectangle().GetClamped(aimPos);
            return aimPos;
        }

        static public Vector3 GetBlurbArrowAimWorldPosition(Thing speaker, Vector2 aimScreenPos)
        {
            // Converts the screen point back to a world point two units past the speaker's Z,
            // which is the form GUIArrow takes.
            Vector3 aimPoint = Camera.PixelToWorld(aimScreenPos, speaker.Position.Z + 2);           
            return aimPoint;
        }

        static public Vector3 GetBlurbArrowAimWorldPosition(Thing speaker)
        {
            Vector2 aimScreenPos = GetBlurbArrowAimScreenPosition(speaker);
            return GetBlurbArrowAimWorldPosition(speaker, aimScreenPos);
        }

        /// <summary>
        /// Places the top blurb over the aim point. Horizontally, its centre follows the aim x but
        /// is clamped so the blurb plus a .03 margin stays on screen. Vertically, its bottom sits
        /// 50 pixels above the framed scene or the speaker, but never so high that its top goes
        /// above topBottomMargin.
        /// </summary>
        static public FloatRectangle ComputeTopBlurbLocalBounds(Vector2 aimScreenPos)
        {
            float xPos = aimScreenPos.X / TheGraphics.ViewportBounds.Width;

            float width = topBlurb.LocalBounds.Width;
            float height = topBlurb.LocalBounds.Height;

            float lineMargin = 0.03f;
            float halfWidth = width / 2.0f;
            float marginFloat = lineMargin + halfWidth;
            // A blurb too wide to move is centred. With width .8, half plus margin is .43, which
            // is below .5, so the blurb can still move by up to .07.
            if (marginFloat >= .5f)
            {
                xPos = .5f;
            }
            else
            {
                // With width .6 the centre is limited to [.33, .67]; an aim at x .9 puts it at
                // .67.
                xPos = TheMath.Limit(xPos, marginFloat, 1 - marginFloat);
            }

            // Bottom of the blurb in pixels, kept a gap above the top of the framed scene or speaker
            float bottomPixels = 0f;
            float gapAboveSpeaker = 50f;
            // The framed camera takes precedence over the speaker while it is active or standing
            // by.
            if (CameraStack.Cam == framedCam || CameraStack.IsCameraStandingBy(framedCam))
            {
                FloatRectangle bounds = framedCam.CurrentTargetScreenBounds;
                bottomPixels = bounds.Top - gapAboveSpeaker;
            }
            else if (topBlurbDude != null)
            {
                bottomPixels = topBlurbDude.GetDrawBounds().Top - gapAboveSpeaker;
            }

            FloatRectangle ret = topBlurb.LocalBounds;
            ret.corner0.X = xPos - halfWidth;
            ret.corner1.X = ret.corner0.X + width;
            // The Max stops the blurb rising past the top margin. With no camera or speaker,
            // bottomPixels stays 0 and the bottom lands at margin + height.
            ret.corner1.Y = System.Math.Max(bottomPixels / TheGraphics.ViewportBounds.Height, topBottomMargin + height);
            ret.corner0.Y = ret.corner1.Y - height;
            return ret;
        }

        // Animation
        //
        // You should call this from a World-ish Update function, to ensure that
        // animation occurs even on the title screen, when there's no world yet.
        static public void Update()
        {
            // The cinematic bars fade even while paused. Everything else here is frozen by the
            // pause state.
            float dt = Game.FrameDeltaTime;
            float cinematicBarsFadeTime = .5f;
            // Opacity moves toward 1 or 0 at a rate of a full fade per .5 time units. At dt 1/60,
            // each frame changes it by about .033.
            cinematicBarOpacity = TheMath.Limit(cinematicBarOpacity + dt / cinematicBarsFadeTime * (showCinematicBars ? 1 : -1), 0, 1);

            if (!pauseState.isPaused)
            {
                // A left click anywhere in the viewport continues, but only once every queued
                // animation has played. It is also refused on the very frame ShowContinue ran, so
                // the press that triggered it doesn't dismiss the new line.
                if (isWaitingForContinue && !IsAnimatingBubbles && showContinueFrame < Game.frameCount && Mouse.LBP() && Game.HasFocus && Intersect.PointRectangle(Mouse.Position, TheGraphics.ViewportBounds))
                {
                    ChooseContinue();
                }

                int i = 0;
                foreach (GUIButton b in choiceButts)
                {
                    if (b.IsShown)
                    {
                        // A hovered button shows its alternate text (a disable reason or hint) if
                        // it has one; otherwise it shows its normal label.
                        if (b.IsMouseOver && altChoiceLabels[i] != null)
                        {
                            b.Label = altChoiceLabels[i];
                        }
                        else
                        {
                            b.Label = choiceLabels[i];
                        }
                    }
                    i++;
                }

                // Finished steps are dropped, and restarted so shared instances can be reused.
                // Then only the head step advances.
                while (animQueue.Count() > 0 && animQueue.Peek().IsDone)
                {
                    GUIAnim anim = animQueue.Dequeue();
                    anim.Restart();
                }

                if (animQueue.Count() > 0)
                {
                    GUIAnim anim = animQueue.Peek();
                    anim.Update(dt);
                }

                // Dropping again right after the update means the next step starts on the
                // following frame, and Draw never sees a finished head.
                while (animQueue.Count() > 0 && animQueue.Peek().IsDone)
                {
                    GUIAnim anim = animQueue.Dequeue();
                    anim.Restart();
                }

                // While a script skips, each frame continues or picks the first option, so a
                // skipped conversation runs straight through.
                if(Script.isSkipping)
                {
                    if(isWaitingForContinue)
                    {
                        ChooseContinue();
                    }
                    else if(choiceButts.First().IsShown)
                    {
                        ChooseOption(0);
                    }
                }
                else if (Keyboard.kbState.IsKeyDown(Keys.Space) && isWaitingForContinue && Game.frameCount > showContinueFrame + 20)
                {
                    // Space uses IsKeyDown rather than a fresh press, so holding it continues
                    // again each time a new continue has been up for more than 20 frames.
                    GUI.PlayMousePressSound();
                    ChooseContinue();
                }

                // Typed input is read only while a question is up and the game isn't paused.
                if (questionIsUp)
                {
                    UpdateQuestion();
                }

                // The arrow is re-aimed every frame, so it follows a moving speaker.
                if (topBlurbDude != null)
                {
                    topArrow.Show();
                    Vector2 aimPos = GetBlurbArrowAimScreenPosition(topBlurbDude);
                    topArrow.aimPosition = GetBlurbArrowAimWorldPosition(topBlurbDude, aimPos);
                }
                else
                {
                    topArrow.Hide();
                }
            }
        }

        // View
        static public void DrawCinematicBars()
        {
            // The bars are black strips that fade in and slide in from the top and bottom edges.
            if (cinematicBarOpacity > float.Epsilon)
            {
                FloatRectangle viewport = TheGraphics.ViewportBounds.ToFloatRectangle();
                // The alpha reaches full when the opacity reaches .5, so the bars go solid early
                // and then keep sliding.
                float fade = TheMath.Limit(cinematicBarOpacity / .5f, 0, 1);
                byte c = 0;
                Color color = new Color(c,c,c,fade);
                float barMake = 1-cinematicBarOpacity;
                // This is a cubic ease-out. At opacity .5, barMake is 1 - .125 = .875.
                barMake = 1 - barMake * barMake * barMake;
                // At full opacity with blurbHeight .1, the top bar covers (.05 + .085) * .5 =
                // .0675 of the screen.
                float barTop = (topBottomMargin + blurbHeight*85f/100f) * barMake * .5f;
                // At full opacity, the bottom bar starts at 1 - .2 * .5 = .9.
                float barBottom = 1-(topBottomMargin + choicesRectHeight) *barMake * .5f;
                // Draw the bars!

                GUI.DrawRect(GUI.theSpriteBatch, new FloatRectangle(0 , 0 , viewport.Width, viewport.Height * barTop), color, 0);
                // The bottom bar's height reaches one pixel past the viewport's bottom edge.
                GUI.DrawRect(GUI.theSpriteBatch, new FloatRectangle(0, viewport.Height * barBottom, viewport.Width, viewport.Height * (1-barBottom) + 1), color, 0);
            }
        }


        /// <summary>
        /// Only the head step's panel is drawn, and only while it runs. Elements are hidden during
        /// their animation and draw themselves after Show.
        /// </summary>
        static public void Draw()
        {
            if (!pauseState.isPaused)
            {
                if (animQueue.Count() > 0)
                {
                    GUIAnim anim = animQueue.Peek();
                    if (anim.IsBegun && !anim.IsDone)
                    {
                        anim.Draw();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the blurb to its default rectangle and fits it to its text. It moves the blurb
        /// above the speaker only when no framed camera exists or its blend is done; otherwise the
        /// blurb stays in the default spot.
        /// </summary>
        static public void ResizeTopBlurb()
        {
            topBlurb.LocalBounds = topBlurbDefaultLocalBounds;
            if (topBlurb.Mama != null)
            {
                topBlurb.ResizeToText(true, true);

                // While a framed camera is still blending, the target bounds used by
                // ComputeTopBlurbLocalBounds are still moving.
                if (framedCam == null || framedCam.IsBlendDone())
                {                    
                    if (topBlurbDude != null)
                    {
                        Vector2 aimPos = GetBlurbArrowAimScreenPosition(topBlurbDude);
                        topBlurb.LocalBounds = ComputeTopBlurbLocalBounds(aimPos);
                    }
                }
            }
        }

        // You can call any of these, and whenever you're done giving info, call ShowContinue().
        //
        static public void PlayerSay(string text, SoundEffectContent sound = null)
        {
            // Hides whatever is in the top blurb first, then queues the show step. The lambda
            // fills in text, header and font when that step starts, not now.
            ClearPlayerSay();
            // All blurb fields are set inside the start callback, so a line queued behind others
            // doesn't overwrite the bubble still on screen.
            GUIAnim anim = new GUIAnim(topBlurb, () => {
                topBlurbDude = Player.ThePlayer;
                topBlurb.text = text;
                topBlurb.headerText = topBlurbDude != null ? topBlurbDude.name : null;
                topBlurb.panelArt = null;
                topBlurb.font = speakerFont;
                // The header colour is the speaker's colour darkened halfway toward black.
                topBlurb.headerColor = topBlurbDude != null ? TheMath.ColorLerp(topBlurbDude.color, Color.Black, 0.5f) : GUI.defaultHeaderColor;
                ResizeTopBlurb();

                if (sound != null) { Sound.Play(sound); }
                else { PlaySaySound(); }
            });

            // The start position is taken when the line is queued. With no player it stays zero,
            // and the bubble grows in place without rising.
            Dude p = Player.ThePlayer;
            if (p != null)
            {
                anim.startScreenPos = GetBlurbArrowAimScreenPosition(p);
            }
            animQueue.Enqueue(anim);
        }

        /// <summary>
        /// A null speaker gives the narrator style: no header, narrator panel and font, no arrow,
        /// no rising, and no default blip.
        /// </summary>
        static public void NonPlayerSay(string text, Dude speaker, SoundEffectContent sound = null)
        {
            ClearNonPlayerSay();
            GUIAnim anim = new GUIAnim(topBlurb, () => {
                topBlurbDude = speaker;
                topBlurb.text = text;
                // A speaker resets panelArt to null, so Draw falls back to the standard blurb art.
                if (speaker != null)
                {
                    topBlurb.headerText = speaker.name;
                    topBlurb.panelArt = null;
                    topBlurb.font = speakerFont;
                    topBlurb.headerColor = TheMath.ColorLerp(speaker.color, Color.Black, 0.5f);
                }
                else
                {
                    topBlurb.headerText = null;
                    topBlurb.panelArt = narratorPanelArt;
                    topBlurb.font = narratorFont;
                    topBlurb.headerColor = GUI.defaultHeaderColor;
                }
                ResizeTopBlurb();

                if (sound != null) { Sound.Play(sound); }
                else
                {
                    if (speaker != null) { PlaySaySound(); }
                }
            });

            // Only a real speaker gives a rise origin.
            if (speaker != null)
            {            
                anim.startScreenPos = GetBlurbArrowAimScreenPosition(speaker);
            }

            animQueue.Enqueue(anim);
        }

        /// <summary>
        /// Speaks as a named voice with no Thing in the world. topBlurbDude stays null, so there is
        /// no arrow, no rise, and the blurb keeps its default position.
        /// </summary>
        static public void NonPlayerSayByName(string text, string speakerName, Color speakerColor, SoundEffectContent sound = null)
        {
            ClearNonPlayerSay();
            GUIAnim anim = new GUIAnim(topBlurb, () => {
                // Nulling the dude before the resize keeps ResizeTopBlurb from moving the blurb
                // above any earlier speaker.
                topBlurbDude = null;
                topBlurb.text = text;                
                topBlurb.headerText = speakerName;
                topBlurb.panelArt = null;
                topBlurb.font = speakerFont;
                topBlurb.headerColor = TheMath.ColorLerp(speakerColor, Color.Black, 0.5f);

                topBlurb.LocalBounds = topBlurbDefaultLocalBounds;
                ResizeTopBlurb();

                if (sound != null) { Sound.Play(sound); }
                else { PlaySaySound(); }
            });

            animQueue.Enqueue(anim);
        }

        /// <summary>
        /// These carry over between calls, so successive lines step through a run of notes instead
        /// of repeating one pitch.
        /// </summary>
        static int sayNoteIndex = 0;
        static int sayNoteDirection = 1;
        static int sayNoteOffset = 0;
        public static void PlaySaySound()
        {
            // Each call advances the note state through ComputeNextPitch over the major notes and
            // plays the blip at that pitch.
            float notePitch = AmbientSound.ComputeNextPitch(AmbientPlayer.majorNotes, ref sayNoteIndex, ref sayNoteDirection, ref sayNoteOffset);
            Sound.Play(saySfx, 2f, notePitch);
        }

        public delegate void OnContinueDelegate();
        /// <summary>
        /// Marks the conversation as waiting and stores the handler that ChooseContinue will run;
        /// it queues no animation. With no handler, the next continue clears the whole dialog.
        /// </summary>
        static public void ShowContinue(OnContinueDelegate del = null)
        {
            // While skipping, pending bubbles are dropped and the handler runs at once, so nothing
            // is shown.
            if (Script.isSkipping)
            {
                animQueue.Clear();
                isWaitingForContinue = false;
                if (del != null) { del.Invoke(); }
                return;
            }
            onContinueDelegate = del;

            isWaitingForContinue = true;

            // This frame number gates the click and Space checks in Update.
            showContinueFrame = Game.frameCount;
        }

        /// <summary>
        /// The speaker is dropped at once, so the arrow hides on the next Update even though the
        /// bubble's hide step may still be queued.
        /// </summary>
        static public void ClearNonPlayerSay()
        {
            topBlurbDude = null;

            animQueue.Enqueue(hideNonPlayerSayAnim);
        }

        static public void ClearPlayerSay()
        {
            topBlurbDude = null;

            animQueue.Enqueue(hidePlayerSayAnim);
        }

        /// <summary>
        /// Enqueues the hide step for the continue button and drops any pending continue handler
        /// without running it.
        /// </summary>
        static public void ClearContinue()
        {
            onContinueDelegate = null;
            isWaitingForContinue = false;

            animQueue.Enqueue(hideContinueAnim);
        }

        /// <summary>
        /// Hands the framed camera back to CameraStack and forgets it.
        /// </summary>
        static public void ClearFramedCamera()
        {
            if (framedCam != null)
            {
                CameraStack.RetireCamera(framedCam);
                framedCam = null;
            }
        }

        /// <summary>
        /// Queues hides for the continue step, the choices and both kinds of top bubble. The framed
        /// camera is retired only when willFramedCamClearOnContinue is true.
        /// </summary>
        static public void Clear()
        {
            ClearContinue();
            ClearChoices();
            ClearPlayerSay();
            ClearNonPlayerSay();
            if (willFramedCamClearOnContinue)
            {
                ClearFramedCamera();
            }
        }

        /// <summary>
        /// Runs Clear and then empties the queue. No queued animation plays, including the hides
        /// Clear just added.
        /// </summary>
        static public void ClearImmediate()
        {
            Clear();
            animQueue.Clear();
        }

        public delegate void OnChoiceDelegate(int i);
        /// <summary>
        /// Replaces any current choices with up to four buttons laid out two by two, and stores the
        /// handler that ChooseOption calls with the picked index.
        /// </summary>
        static public void OfferChoices(string[] choices, OnChoiceDelegate choiceHandler)
        {
            ClearContinue();
            ClearChoices();
            // The cursor is shown first, because picking a choice needs the mouse.
            Game.gameInstance.ShowCursor();

            // While skipping, the first option is taken immediately without showing anything.
            if (Script.isSkipping)
            {
                animQueue.Clear();
                if (choiceHandler != null) { choiceHandler.Invoke(0); }
                return;
            }

            // Extra choices past four are ignored. With none, the method returns before storing a
            // handler.
            int count = System.Math.Min(4, choices.Length);

            if (count <= 0) { return; }

            // The choices band spans x .1 to .9 at the bottom of the screen, just above
            // topBottomMargin.
            FloatRectangle choicesRect = new FloatRectangle(.1f, 1.0f - topBottomMargin - choicesRectHeight, .8f, choicesRectHeight);
            FloatRectangle rect = choicesRect;
            // Shrinks the rectangle to the band's top-left quarter, then scales it to 90% about
            // its centre to leave gaps between buttons.
            rect.corner1 = (rect.corner1 - rect.corner0) * 0.5f + rect.corner0;
            rect.ScaleFromCenter(0.9f);

            int i = 0;
            List<GUIElement> guis = new List<GUIElement>();
            foreach (GUIButton b in choiceButts)
            {
                if (i < count)
                {
                    FloatRectangle newRect = rect;
                    // Index 0 is top left, 1 top right, 2 bottom left and 3 bottom right. With the
                    // defaults, a column step is .4 and a row step is .075.
                    newRect.Offset(new Vector2((i % 2) * choicesRect.Width * .5f, (i / 2) * choicesRect.Height * .5f));
                    b.Label = choices[i];

                    b.LocalBounds = newRect;

                    // Choice buttons use the small speaker font only when one is set.
                    if (smallSpeakerFont != null)
                    {
                        b.butt.Font = smallSpeakerFont;
                    }

                    // Update rewrites the label from choiceLabels each frame, so this copy is what
                    // stays on screen.
                    choiceLabels[i] = choices[i];

                    guis.Add(b);
                }
                else
                {
                    // An empty label marks an unused button, which OnUnpause relies on.
                    b.Label = "";
                }
                i += 1;
            }
            // All used buttons animate in together as one step. They are adopted and shown only
            // when the queue reaches it.
            animQueue.Enqueue(new GUIAnim(guis, false));
            
            onChoiceDelegate = choiceHandler;
        }

        /// <summary>
        /// Offers choices whose picks aren't echoed as player speech.
        /// </summary>
        static public void OfferUnspokenChoices(string[] choices, OnChoiceDelegate choiceHandler)
        {
            OfferChoices(choices, choiceHandler);
            // Indices past four are ignored by SetChoiceResultText's bounds check.
            for (int i = 0; i < choices.Length; i++)
            {
                SetChoiceResultText(i, "");
            }
        }

        /// <summary>
        /// Must follow OfferChoices, because ClearChoices (called by it) re-enables buttons and
        /// wipes alternate labels. The reason shows while the mouse is over the button.
        /// </summary>
        static public void SetChoiceDisable(int index, string reason)
        {
            if(index >= 0 && index < choiceButts.Count)
            {
                altChoiceLabels[index] = reason;
                // Out-of-range indices are ignored.
                choiceButts[index].Disable();
            }
        }

        static public void SetChoiceAltText(int index, string text)
        {
            if (index >= 0 && index < choiceButts.Count)
            {
                altChoiceLabels[index] = text;
            }
        }

        /// <summary>
        /// This is the line the player says when the option is picked. null or "" means nothing is
        /// said; ClearChoices resets it to null.
        /// </summary>
        static public void SetChoiceResultText(int index, string text)
        {
            if (index >= 0 && index < choiceButts.Count)
            {
                choiceResults[index] = text;
            }
        }

        /// <summary>
        /// Queues a hide for all four buttons; a button not adopted ends that step at once. Labels,
        /// handlers and disabled states are reset now, not when the hide plays.
        /// </summary>
        static public void ClearChoices()
        {
            // The list is copied, so the step holds its own list.
            animQueue.Enqueue(new GUIAnim(new List<GUIElement>(choiceButts), true));

            onChoiceDelegate = null;

            int i = 0;
            foreach (GUIElement b in choiceButts)
            {
                // Enable runs before Hide, so a button disabled by SetChoiceDisable is usable at
                // the next OfferChoices.
                b.Enable();
                b.Hide();
                choiceLabels[i] = null;
                altChoiceLabels[i] = null;
                choiceResults[i] = null;
                i += 1;
            }

        }

        #endregion



        #region private player interface API

        /// <summary>
        /// The result text and handler are read first, because ClearChoices nulls both.
        /// </summary>
        static public void ChooseOption(int option)
        {
            // Options are 0 to 3 here; the buttons' lambdas only pass those.
            string blurb = choiceResults[option];
            OnChoiceDelegate del = onChoiceDelegate;
            ClearChoices();
            ClearPlayerSay();
            ClearNonPlayerSay();
            // With result text, the player says the line and waits for a continue that has no
            // handler. The choice handler still runs right away.
            if (blurb != "" && blurb!= null)
            {
                PlayerSay(blurb);
                ShowContinue();
            }
            // The handler runs after ShowContinue, so if it calls ShowContinue itself, its handler
            // replaces the empty one.
            if (del != null) { del.Invoke(option); }         
        }

        /// <summary>
        /// Leaves the waiting state. It runs the stored handler if there is one; otherwise it
        /// clears the whole dialog.
        /// </summary>
        static public void ChooseContinue()
        {
                isWaitingForContinue = false;
                if (onContinueDelegate != null)
                {

                    OnContinueDelegate klon = onContinueDelegate;
                    klon.Invoke();
                    if (klon == onContinueDelegate) //if the handler set a new delegate, then do not clear it out from under the player.
                    {
                        onContinueDelegate = null;
                    }
                }
                else
                {
                    // Without a handler, a continue also retires the framed camera, subject to
                    // willFramedCamClearOnContinue.
                    Clear();
                }            
        }

        #endregion

        #region Script

        /// <summary>
        /// Replaces any framed camera with one that fits the given things into the band between the
        /// top blurb area and the choices band.
        /// </summary>
        static public void FrameScene(List<Thing> framedThings, bool cut = false)
        {
            if (framedCam != null)
            {
                CameraStack.RetireCamera(framedCam);
            }
            FloatRectangle viewportBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
            float height = viewportBounds.Height;
            // With a 720 pixel height and blurbHeight .1, the top edge is 720 * (.05 + .1 + .08) =
            // 165.6 pixels.
            viewportBounds.corner0 = new Vector2(viewportBounds.Left, height * (topBottomMargin + blurbHeight + .08f));
            viewportBounds.corner1 = new Vector2(viewportBounds.Right, height * (1.0f - topBottomMargin - choicesRectHeight + 0.08f));

            // Null entries are filtered out before the camera sees them.
            framedCam = new FramedCam(viewportBounds, framedThings.Where((th) => th != null));
            CameraStack.GotoCamera(framedCam);

            // cut jumps straight to the new camera instead of blending.
            if (cut)
            {
                CameraStack.CutToActiveCamera();
            }
        }

        /// <summary>
        /// Frames the given things at the given positions. The band comes from the blurbs' current
        /// bounds, and nulls are not filtered here.
        /// </summary>
        static public void FrameScene(List<Thing> framedThings, List<Vector3> thingPositions, bool cut = false)
        {
            if (framedCam != null)
            {
                CameraStack.RetireCamera(framedCam);
            }
            FloatRectangle viewportBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
            float height = viewportBounds.Height;
            // The band runs from the top blurb's bottom to the bottom blurb's top, in pixels.
            viewportBounds.corner0 = new Vector2(viewportBounds.Left, height * topBlurb.LocalBounds.Bottom);
            viewportBounds.corner1 = new Vector2(viewportBounds.Right, height * bottomBlurb.LocalBounds.Top);

            framedCam = new FramedCam(viewportBounds, framedThings, thingPositions);
            CameraStack.GotoCamera(framedCam);

            if(cut)
            { 
                CameraStack.CutToActiveCamera();
            }
        }

        /// <summary>
        /// True only once the framed camera is active and its blend has finished.
        /// </summary>
        static public bool IsFrameSceneComplete()
        {
            return CameraStack.Cam == framedCam && framedCam.IsBlendDone();
        }

        #endregion

        static public bool IsWaitingForContinue { get { return isWaitingForContinue; } }

        /// <summary>
        /// A Player speaker gets the player style; everyone else goes through NonPlayerSay.
        /// </summary>
        static public void Say(Dude speaker, string text, SoundEffectContent sound = null)
        {
            if (speaker is Player) { PlayerSay(text, sound); }
            else { NonPlayerSay(text, speaker, sound); }
        }

        static public void SayByName(string speakerName, string text, Color speakerColor, SoundEffectContent sound = null)
        {
            NonPlayerSayByName(text, speakerName, speakerColor, sound);
        }

        /// <summary>
        /// Queues the line and waits for a continue with no handler, so that continue clears the
        /// dialog.
        /// </summary>
        static public void SayAndContinue(Dude speaker, string text, SoundEffectContent sound = null)
        {
            Say(speaker, text, sound);
            ShowContinue();
        }

        static public void SayByNameAndContinue(string speakerName, string text, Color speakerColor, SoundEffectContent sound = null)
        {
            SayByName(speakerName, text, speakerColor, sound);
            ShowContinue();
        }

        /// <summary>
        /// One line said by a portrait rather than by a Dude in the world.
        /// </summary>
        public class Phrase
        {
            public DialogPortrait portrait;
            public string text;
            public Color color;
            public SoundEffectContent sound;

            public Phrase(DialogPortrait portrait, string text, Color color, SoundEffectContent sound)
            {
                this.portrait = portrait;
                this.text = text;
                this.color = color;
                this.sound = sound;
            }
        }

        /// <summary>
        /// Says the phrases in order, each waiting for its own continue. The handler runs on the
        /// continue after the last one.
        /// </summary>
        static public void SayPhrasesAndContinue(List<Phrase> phrases, OnContinueDelegate del = null)
        {
            // Begins at the first phrase, so the list must not be empty.
            SayPhrasesAndContinue(phrases, 0, del);
        }

        /// <summary>
        /// Each continue says the next phrase. When the handler calls ShowContinue with a fresh
        /// lambda, ChooseContinue sees a different delegate and keeps it instead of nulling it.
        /// </summary>
        static void SayPhrasesAndContinue(List<Phrase> phrases, int index, OnContinueDelegate del)
        {
            // For example, with three phrases: phrase 0 is said and continue runs index 1, then
            // index 2, whose continue runs del.
            Phrase phrase = phrases[index];
            SayByName(phrase.portrait.name, phrase.text, phrase.color, phrase.sound);
            if (index + 1 < phrases.Count)
            {
                // The lambda captures the list and index, so the list must not change while the
                // sequence runs.
                ShowContinue(() => SayPhrasesAndContinue(phrases, index + 1, del));
            }
            else
            {
                ShowContinue(del);
            }
        }

        /// <summary>
        /// Tells movement input whether a click may go to the world while the dialog is up.
        /// </summary>
        static public bool CanClickToMove()
        {
            GUIButton firstChoiceButt = Dialog.choiceButts[0];
            // Choices also count as shown while any queued step, including a pending show or hide,
            // involves the first choice button.
            bool isShowingChoices = (firstChoiceButt.Mama != null && firstChoiceButt.IsShown)
                                    || Dialog.animQueue.FirstOrDefault((a) => a.allGUIs.Contains(firstChoiceButt)) != null;

            // while waiting for continue or showing choices, only allow movement clicks above the bottom blurb
            if (isWaitingForContinue || isShowingChoices)
            {
                // With the default layout, the bottom blurb's bottom is at .79, so clicks below
                // about 79% of the screen height are kept from moving.
                return Mouse.pos.Y / TheGraphics.ViewportBounds.Height < Dialog.bottomBlurb.LocalBounds.Bottom;
            }

            return true;
        }

        /// <summary>
        /// True while any step is queued, finished or not, until Update dequeues it.
        /// </summary>
        static public bool IsAnimatingBubbles
        {
            get
            {
                // Update uses this to block click-to-continue until every bubble has settled.
                return animQueue.Count > 0;
            }
        }

        /// <summary>
        /// Each element counts only when it is both adopted and shown.
        /// </summary>
        static public bool IsShowingAnything
        {
            get
            {
                return IsAnimatingBubbles || (choiceButts[0].Mama != null && choiceButts[0].IsShown)
                    || (continueButt.Mama != null && continueButt.IsShown)
                    || (topBlurb.Mama != null && topBlurb.IsShown)
                    || (bottomBlurb.Mama != null && bottomBlurb.IsShown);
            }
        }

        #region question

        // A timed text-entry question. The line said with it leaves its first line blank, and the
        // letters typed so far are shown there.
        public static bool questionIsUp = false;
        /// <summary>
        /// The letters typed so far, in capitals, read by scripts once IsAnswered is true.
        /// </summary>
        public static string Answer = "";
        /// <summary>
        /// This is the length of the expected answer; typing past it is ignored.
        /// </summary>
        static int answerMaxLength = 0;
        /// <summary>
        /// AnswerDuration is measured from this time, and it keeps counting after the question
        /// ends.
        /// </summary>
        static double questionStartTime = 0;

        /// <summary>
        /// This is also true before any question is asked.
        /// </summary>
        static public bool IsAnswered { get { return !questionIsUp; } }

        /// <summary>
        /// Seconds since the question went up.
        /// </summary>
        static public float AnswerDuration { get { return (float)(Game.CurrentTime - questionStartTime); } }

        /// <summary>
        /// Only the length of the expected answer is used: the entry takes at most that many
        /// letters. Enter gives the answer.
        /// </summary>
        static public void AskForString(string expectedAnswer)
        {
            // The expected text itself isn't kept, so checking the answer is the caller's job.
            Answer = "";
            answerMaxLength = expectedAnswer.Length;
            questionStartTime = Game.CurrentTime;
            questionIsUp = true;
        }

        /// <summary>
        /// Ends the question with whatever has been typed so far as the answer.
        /// </summary>
        static public void AbortQuestion()
        {
            // Whatever was typed stays in Answer.
            questionIsUp = false;
        }

        /// <summary>
        /// Reads typed letters, Backspace and Enter, then writes the answer into the blurb's first
        /// line.
        /// </summary>
        static void UpdateQuestion()
        {
            // Casting an XNA Keys value from A to Z to char gives its capital letter.
            for (Keys k = Keys.A; k <= Keys.Z; k++)
            {
                if (Keyboard.WasKeyPressedThisFrame(k) && Answer.Length < answerMaxLength) Answer += (char)k;
            }
            // Backspace removes one letter; on an empty answer it does nothing.
            if (Keyboard.WasKeyPressedThisFrame(Keys.Back) && Answer.Length > 0) Answer = Answer.Substring(0, Answer.Length - 1);
            // Enter ends the question, but this frame still writes the answer into the blurb
            // below.
            if (Keyboard.WasKeyPressedThisFrame(Keys.Enter)) questionIsUp = false;
            // The first line is replaced every frame. If the blurb text has no newline, the answer
            // isn't shown.
            int firstLineEnd = topBlurb.text.IndexOf('\n');
            if (firstLineEnd >= 0)
            {
                // For example, "\nWhat is it?" with Answer "CA" becomes "CA_\nWhat is it?". The
                // next frame replaces "CA_" again, because only the text before the first newline
                // is swapped.
                topBlurb.text = Answer + "_" + topBlurb.text.Substring(firstLineEnd);
            }
        }

        #endregion

        /// <summary>
        /// Skips the fade-in; the bars still fade out when showCinematicBars turns false.
        /// </summary>
        public static void FillCinematicBarsImmediately()
        {
            cinematicBarOpacity = 1f;
        }

        /// <summary>
        /// Reapplies speakerFont to the top blurb and refits it if it is on screen. It doesn't move
        /// the blurb.
        /// </summary>
        public static void RefreshSpeakerFontChange()
        {
            // This is applied even if the blurb is currently in narrator style.
            topBlurb.font = speakerFont;

            if (topBlurb.Mama != null)
            {
                topBlurb.ResizeToText(true, true);
            }


        }

        /// <summary>
        /// Used when NonPlayerSay gets a null speaker.
        /// </summary>
        public static GUI.PanelArt narratorPanelArt = null;
        public static SpriteFont narratorFont = null;

        /// <summary>
        /// The font for spoken lines. It is assigned when a line starts and by
        /// RefreshSpeakerFontChange.
        /// </summary>
        public static SpriteFont speakerFont = null;
        /// <summary>
        /// If set, choice buttons use it instead of their own font.
        /// </summary>
        public static SpriteFont smallSpeakerFont = null;
        public static SpriteFont bigSpeakerFont = null;

        /// <summary>
        /// These are built by Init. topBlurb holds spoken lines; bottomBlurb is positioned but not
        /// filled by any say call here.
        /// </summary>
        static GUIText topBlurb = null;
        static GUIText bottomBlurb = null;
        static GUIButton continueButt = null;
        /// <summary>
        /// Always holds four buttons, in the order of the 2x2 layout.
        /// </summary>
        static List<GUIButton> choiceButts = null;
        /// <summary>
        /// The label each button shows when not hovered, rewritten onto the button every Update.
        /// </summary>
        static string[] choiceLabels = null;
        /// <summary>
        /// Hover text, from either SetChoiceDisable or SetChoiceAltText; null means none.
        /// </summary>
        static string[] altChoiceLabels = null;
        /// <summary>
        /// What the player says when picking each option; null or "" says nothing.
        /// </summary>
        static string[] choiceResults = null;
        static GUIArrow topArrow = null;

        /// <summary>
        /// Layout sizes as fractions of the viewport: width for sideMargin, height for the rest.
        /// </summary>
        static float sideMargin = .2f;
        static float topBottomMargin = .05f;
        static float blurbHeight = .1f; // %of screen height
        static float choicesRectHeight = .15f;

        /// <summary>
        /// Animation lengths, in the units of Game.FrameDeltaTime. Hiding takes .15; showing takes
        /// .2, or .4 with the rise.
        /// </summary>
        static float animateUIHideDuration = .15f;
        static float animateUIGoUpDuration = .2f;
        static float animateUIShowDuration = .2f;

        /// <summary>
        /// Set by scripts as the target; cinematicBarOpacity eases toward it in Update.
        /// </summary>
        public static bool showCinematicBars = false;
        /// <summary>
        /// Runs from 0 to 1 and drives both the bars' fade and their slide.
        /// </summary>
        static float cinematicBarOpacity = 0f;

        /// <summary>
        /// The camera from the last FrameScene, or null. ComputeTopBlurbLocalBounds places the
        /// blurb above its target.
        /// </summary>
        public static FramedCam framedCam = null;
        /// <summary>
        /// When false, Clear leaves the framed camera in place.
        /// </summary>
        public static bool willFramedCamClearOnContinue = true;

        /// <summary>
        /// Public, so handlers set elsewhere are run by ChooseOption and ChooseContinue.
        /// </summary>
        public static OnChoiceDelegate onChoiceDelegate = null;
        public static OnContinueDelegate onContinueDelegate = null;

        /// <summary>
        /// Set by ShowContinue and cleared by ChooseContinue or ClearContinue; it gates click,
        /// Space and skip continues.
        /// </summary>
        static bool isWaitingForContinue = false;
        /// <summary>
        /// The frame ShowContinue ran on, used to reject input in that same frame and, for Space,
        /// in the next 20.
        /// </summary>
        static int showContinueFrame = 0;

        /// <summary>
        /// One show or hide step for a group of elements. A show step adopts its elements hidden,
        /// runs its callback, draws growing panels and calls Show at the end. A hide step disowns
        /// its elements at once and draws shrinking panels for those that were visible. time
        /// advances only while the step is at the head of the queue.
        /// </summary>
        class GUIAnim
        {
            /// <summary>
            /// Zero means not started; Restart sets it back to zero so a shared instance can run
            /// again.
            /// </summary>
            public float time;
            public bool isClosing;
            /// <summary>
            /// The first element stands for the group when deciding whether it is on screen.
            /// </summary>
            public List<GUIElement> allGUIs = new List<GUIElement>();
            /// <summary>
            /// The elements whose panels are drawn. For hides, only those that were visible when
            /// the step began.
            /// </summary>
            List<GUIElement> drawnGUIs = new List<GUIElement>();
            public delegate void OnCompleteDelegate();
            public OnCompleteDelegate onCompleteDelegate;
            /// <summary>
            /// Zero means grow in place; otherwise the bubble rises from this screen point.
            /// </summary>
            public Vector2 startScreenPos = Vector2.Zero;
            /// <summary>
            /// For a given closing flag, the step has no callback.
            /// </summary>
            public GUIAnim(GUIElement g, bool closing)
            {
                allGUIs.Add(g);
                isClosing = closing;
            }

            public GUIAnim(List<GUIElement> list, bool closing)
            {
                allGUIs.AddRange(list);
                isClosing = closing;
            }

            /// <summary>
            /// Always a show step, since isClosing keeps its default of false; the callback runs
            /// when the step begins.
            /// </summary>
            public GUIAnim(GUIElement g, OnCompleteDelegate ocd)
            {
                allGUIs.Add(g);
                onCompleteDelegate = ocd;
            }

            /// <summary>
            /// This stays false on the first frame until Update adds dt, so Draw skips that frame.
            /// </summary>
            public bool IsBegun { get { return time > 0f; } }

            /// <summary>
            /// .15 for hides, .2 for a plain show, and .4 for a show that rises.
            /// </summary>
            public float Duration
            {
                get
                {
                    if(isClosing) { return animateUIHideDuration; }
                    else
                    {
                        return startScreenPos == Vector2.Zero ? animateUIShowDuration : animateUIGoUpDuration + animateUIShowDuration;
                    }
                }
            }

            /// <summary>
            /// A step with time set straight to Duration counts as done without ever being drawn.
            /// </summary>
            public bool IsDone { get { return time >= Duration; } }

            /// <summary>
            /// Only the time is reset; drawnGUIs is rebuilt when the step starts again.
            /// </summary>
            public void Restart()
            {
                time = 0f;
            }

            /// <summary>
            /// Advances the step by dt. All setup happens on the first call, while time is still
            /// zero.
            /// </summary>
            public void Update(float dt)
            {
                // A zero dt doesn't start the step, so nothing happens on frames with no elapsed
                // time.
                if (dt > 0f && !IsDone)
                {
                    // The first element stands for the group's adopted and shown state.
                    GUIElement gui = allGUIs.First();
                    if (time == 0f)
                    {
                        // Clearing here keeps panels from a previous use of a shared instance from
                        // being drawn again.
                        drawnGUIs.Clear();
                        if (isClosing)
                        {
                            // Closing something already detached finishes at once below, with its
                            // callback.
                            if (gui.Mama != null)
                            {
                                foreach (GUIElement g in allGUIs)
                                {
                                    if (g.Mama != null)
                                    {
                                        g.Mama.Disown(g);
                                        if (g.IsShown)
                                        {
                                            // Only elements that were visible get a shrinking
                                            // panel, so hiding a blank choice button draws
                                            // nothing.
                                            drawnGUIs.Add(g);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This equals Duration for a closing step, so the step ends
                                // without drawing.
                                time = animateUIHideDuration;
                                if (onCompleteDelegate != null) { onCompleteDelegate.Invoke(); }
                                return;
                            }
                        }
                        else
                        {
                            // Show steps draw every element. They are held hidden while their
                            // panels grow, and Show is called at the end.
                            drawnGUIs.AddRange(allGUIs);
                            // A detached group is adopted under GUI.root and kept hidden until the
                            // step ends.
                            if (gui.Mama == null)
                            {
                                foreach (GUIElement g in allGUIs)
                                {
                                    GUI.root.Adopt(g);
                                    g.Hide();
                                }
                            }
                            else
                            {
                                // A group already on screen finishes at once, but its callback
                                // still runs, so the new text replaces the old in place.
                                if (gui.IsShown)
                                {
                                    // Leaving drawnGUIs filled is harmless, because Draw does
                                    // nothing once IsDone.
                                    time = Duration;
                                    if (onCompleteDelegate != null) { onCompleteDelegate.Invoke(); }
                                    return;
                                }
                                else
                                {
                                    foreach (GUIElement g in allGUIs)
                                    {
                                        g.Hide();
                                    }
                                }
                            }
                            // For show steps the callback runs before any drawing, so text, font
                            // and bounds are set before the panels are measured.
                            if (onCompleteDelegate != null) { onCompleteDelegate.Invoke(); }
                        }
                    }
                    // The step ends on the frame time reaches Duration; Update then dequeues it.
                    time += dt;

                    // Show steps reveal the real elements only at the end; hide steps run their
                    // callback at the end instead.
                    if (this.IsDone)
                    {
                        if (!isClosing)
                        {
                            foreach (GUIElement g in allGUIs)
                            {
                                g.Show();
                            }
                        }
                        else if (onCompleteDelegate != null) { onCompleteDelegate.Invoke(); }
                    }
                }
            }

            /// <summary>
            /// Paints each animated element's panel by itself. Buttons grow about their centre
            /// without rising; text blurbs may rise from startScreenPos and grow from where the
            /// arrow starts, so the bubble comes out of its pointer.
            /// </summary>
            public void Draw()
            {
                if (!IsDone)
                {
                    foreach (GUIElement gui in drawnGUIs)
                    {
                        // Buttons without their own art use the standard button art.
                        if (gui is GUIButton)
                        {
                            GUIButton b = (GUIButton)gui;
                            GUI.PanelArt panelArt = b != null && b.panelArt != null ? b.panelArt : GUI.button1Art;
                            FloatRectangle rect = gui.ComputeBounds();
                            DrawAnimatedElement(rect, panelArt, gui.ComputeLayer(), time, isClosing, Vector2.Zero, rect.Center);
                        }
                        else
                        {
                            // Text elements without their own panel art use the standard blurb
                            // art.
                            GUIText t = gui as GUIText;
                            GUI.PanelArt panelArt = t != null && t.panelArt != null ? t.panelArt : GUI.blurb1Art;
                            FloatRectangle rect = gui.ComputeBounds();
                            // For the top blurb with a speaker, growth is centred at the arrow's
                            // start x rather than the middle, so the bubble opens out of its
                            // pointer.
                            Vector2 start = rect.Center;
                            if (gui == topBlurb && topBlurbDude != null)
                            {
                                start.X = GUIArrow.GetArrowStartX(GetBlurbArrowAimWorldPosition(topBlurbDude), topArrow.ComputeBounds(), rect);
                            }
                            // The rectangle actually drawn is kept so the arrow can hang off the
                            // moving panel.
                            FloatRectangle movingRect = DrawAnimatedElement(rect, panelArt, gui.ComputeLayer(), time, isClosing, startScreenPos, start);

                            // On frames where the step has begun, the arrow is redrawn against the
                            // moving panel toward the speaker's current position.
                            if (time > 0f)
                            {
                                if (gui == topBlurb && topBlurbDude != null)
                                {
                                    Vector2 aimPos = GetBlurbArrowAimScreenPosition(topBlurbDude);
                                    Vector3 aimPoint = GetBlurbArrowAimWorldPosition(topBlurbDude, aimPos);
                                    FloatRectangle arrowBounds = topArrow.ComputeBounds(movingRect);
                                    GUIArrow.DrawArrow(aimPoint, arrowBounds, movingRect, topArrow.ComputeLayer());
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set in Init; ResizeTopBlurb and NonPlayerSayByName reset to it.
        /// </summary>
        static FloatRectangle topBlurbDefaultLocalBounds = FloatRectangle.Zero;

        /// <summary>
        /// A FIFO of steps; only the head updates and draws, so the steps play strictly one after
        /// another.
        /// </summary>
        static Queue<GUIAnim> animQueue;
        /// <summary>
        /// The shared hide steps built in Init and reused by the Clear methods.
        /// </summary>
        static GUIAnim hidePlayerSayAnim = null;
        static GUIAnim hideNonPlayerSayAnim = null;
        static GUIAnim showContinueAnim = null;
        static GUIAnim hideContinueAnim = null;

        /// <summary>
        /// Public so it can be replaced; PlaySaySound plays whatever it holds.
        /// </summary>
        public static SoundEffectContent saySfx = null;

        public static Random sayRand = new Random();

        /// <summary>
        /// The Dude the top blurb and arrow follow. When null, the arrow hides and the blurb stays
        /// at its default position.
        /// </summary>
        static Dude topBlurbDude = null;

        /// <summary>
        /// The visibility saved by OnPause for OnUnpause to restore.
        /// </summary>
        private struct PauseState { public bool isPaused, showTop, showBottom, showContinue, showChoices; }

        /// <summary>
        /// The default value means not paused, with nothing saved.
        /// </summary>
        static PauseState pauseState;
    }
}
