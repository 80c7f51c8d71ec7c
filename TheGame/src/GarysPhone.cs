 /*
  * Draws a phone overlay that slides in vertically over a dimmed screen and shows a scrolling
  * thread of text-message bubbles under a contact name. AddMessage lays out each message once,
  * stacking bubble heights plus margin into pageHeight. Update eases scrollY toward the bottom of
  * that page, and Draw shows only the bubbles inside the visible window. StartOpening and
  * StartClosing stamp the times that drive the slide in Draw and the IsFinishedOpening and
  * IsFinishedClosing checks. Load must run before AddMessage or Draw, because the bubble panel and
  * line height come from it.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using Clunky;
using System.IO;

namespace TheGame
{
    public static class GarysPhone
    {
        public class TextMessage
        {
            public string message;
            /// <summary>
            /// Top of the bubble within the whole thread, set by AddMessage to the page height at
            /// the moment it was added; Draw subtracts scrollY from it.
            /// </summary>
            public float y = 0;
            /// <summary>
            /// Outgoing bubbles sit on the right in green with white text, incoming ones on the
            /// left in near-white with black text.
            /// </summary>
            public bool isOutgoing;
            public TextMessage(string msg, bool fromBravelix)
            {
                message = msg;
                isOutgoing = fromBravelix;
            }
        }

        /// <summary>
        /// Black replaces the message list and contact name with a plain black screen.
        /// </summary>
        public enum Screen { Black, TextMessage }

        /// <summary>
        /// Seconds for both the slide-in and the slide-out, and the wait before IsFinishedOpening
        /// or IsFinishedClosing turns true.
        /// </summary>
        static readonly float revealTime = 0.66f;
        static readonly float margin = 10f;
        static readonly float messageAreaWidth = 364f;
        /// <summary>
        /// Visible message window: Update scrolls so the page bottom sits at this height, and Draw
        /// stops at the first bubble starting below it.
        /// </summary>
        static readonly float messageAreaHeight = 325;
        /// <summary>
        /// Scroll speed in units per second; at 60 frames per second each frame moves about 2.7.
        /// </summary>
        static readonly float autoScrollSpeed = 160f;

        static List<TextMessage> messages = new List<TextMessage>();

        static Image textScreenImage = null;
        static Image phoneImage = null;
        static Image textBubbleImage = null;
        static GUI.PanelArt textBubblePanel = null;
        /// <summary>
        /// Replaced in Load by the speak font's height for "I"; GetTextMessageBounds trims half of
        /// it from every bubble's height.
        /// </summary>
        static float lineHeight = 10f;

        static Vector2 msgOffset = new Vector2(15f, 10f);
        static double timeOfLastMessage = 0;
        static double timeOfOpenPhone = 0;
        static double timeOfClosePhone = 0;
        static bool isClosing = false;
        static bool isOpen = false;
        /// <summary>
        /// Total height of all stacked bubbles and margins; it grows only in AddMessage and resets
        /// in ClearMessages.
        /// </summary>
        static float pageHeight = 0;
        static float scrollY = 0;

        public static SoundEffectContent buzzSound = null;
        static SoundEffectContent openSound = null;
        static SoundEffectContent closeSound = null;
        static SoundEffectContent inMessageSound = null;
        static SoundEffectContent outMessageSound = null;

        public static Screen currentScreen = Screen.TextMessage;
        /// <summary>
        /// Drawn centered above the messages in the big speak font.
        /// </summary>
        public static string texterName = "Dave";
        
        /// <summary>
        /// Turns true once revealTime has passed since StartClosing; GarysPhoneState stops itself
        /// when it sees this.
        /// </summary>
        public static bool IsFinishedClosing
        {
            get { return isClosing && (float)(Game.CurrentTime - timeOfClosePhone) > revealTime; }
        }

        public static bool IsFinishedOpening
        {
            get { return isOpen && (float)(Game.CurrentTime - timeOfOpenPhone) > revealTime; }
        }

        /// <summary>
        /// Each image and sound is acquired only while its field is null, so a repeated Load takes
        /// no second reference. The bubble panel is rebuilt and lineHeight remeasured on every
        /// call. The open and close sounds share one asset, as do the incoming and outgoing ones.
        /// </summary>
        public static void Load()
        {
            if (phoneImage == null)
            {
                phoneImage = ImageDepot.AcquireImage(Path.Combine("Image", "house", "phone"));
            }

            if (textScreenImage == null)
            {
                textScreenImage = ImageDepot.AcquireImage(Path.Combine("Image", "gui", "textScreen"));
            }

            if (textBubbleImage == null)
            {
                textBubbleImage = ImageDepot.AcquireImage(Path.Combine("Image", "gui", "textBubble"));
            }

            textBubblePanel = new GUI.PanelArt();
            textBubblePanel.image = textBubbleImage;
            textBubblePanel.centerBounds = new FloatRectangle(new Vector2(35f, 21f), new Vector2(240f, 28f));

            lineHeight = PlayGameState.speakFont.MeasureString("I").Y;

            if (openSound == null)
            {
                openSound = SoundEffectDepot.AcquireSound(Path.Combine("fight", "parry1"));
            }
            if (closeSound == null)
            {
                closeSound = SoundEffectDepot.AcquireSound(Path.Combine("fight", "parry1"));
            }
            if (inMessageSound == null)
            {
                inMessageSound = SoundEffectDepot.AcquireSound(Path.Combine("sayC5"));
            }
            if (outMessageSound == null)
            {
                outMessageSound = SoundEffectDepot.AcquireSound(Path.Combine("sayC5"));
            }
        }

        /// <summary>
        /// Releases each asset still set, then drops the bubble panel. textBubblePanel is
        /// dereferenced without a check, so Unload must follow a Load. buzzSound is left alone
        /// because GarysPhoneState.Init acquires it.
        /// </summary>
        public static void Unload()
        {
            if (outMessageSound != null)
            {
                SoundEffectDepot.ReleaseSound(ref outMessageSound);
            }
            if (inMessageSound != null)
            {
                SoundEffectDepot.ReleaseSound(ref inMessageSound);
            }
            if (closeSound != null)
            {
                SoundEffectDepot.ReleaseSound(ref closeSound);
            }
            if (openSound != null)
            {
                SoundEffectDepot.ReleaseSound(ref openSound);
            }

            if(textBubbleImage != null)
            {
                ImageDepot.ReleaseImage(ref textBubbleImage);
            }

            if (textScreenImage != null)
            {
                ImageDepot.ReleaseImage(ref textScreenImage);
            }

            if (phoneImage != null)
            {
                ImageDepot.ReleaseImage(ref phoneImage);
            }

            textBubblePanel.image = null;
            textBubblePanel = null;
        }

        /// <summary>
        /// Moves scrollY toward max(0, pageHeight - messageAreaHeight), the lowest scroll that
        /// still shows the last bubble, without overshooting. For example, pageHeight 400 gives a
        /// target of 75, reached from 0 in about 0.47 seconds. A page shorter than 325 keeps the
        /// target at 0.
        /// </summary>
        public static void Update()
        { 
            float max = Math.Max(0, pageHeight - messageAreaHeight);

            if(Math.Abs(max - scrollY) > float.Epsilon)
            {
                float dt = Game.FrameDeltaTime;
                if (max > scrollY)
                {
                    scrollY = Math.Min(scrollY + autoScrollSpeed * dt, max);
                }
                else
                {
                    scrollY = Math.Max(scrollY - autoScrollSpeed * dt, max);
                }
            }
            else
            {
                // Within float.Epsilon the value snaps onto the target so it stops drifting.
                scrollY = max;
            }
        }

        public static void Draw()
        {
            if (isOpen == false && isClosing == false)
            {
                return;
            }

            // Returns early when the images are missing, as before Load or after Unload.
            if (phoneImage == null || textScreenImage == null || textBubbleImage == null)
            {
                return;
            }
            
            FloatRectangle view = TheGraphics.ViewportBounds.ToFloatRectangle();
            FloatRectangle phoneBounds = phoneImage.texture.Bounds;
            FloatRectangle textScreenBounds = textScreenImage.texture.Bounds;

            Vector2 textMarginOffset = new Vector2(104f, 94f);
            double now = Game.CurrentTime;
            // Positions the phone so that the text screen, which sits textMarginOffset inside the
            // phone image, is centred in the view.
            phoneBounds.Offset(view.Center - textScreenBounds.corner1 * 0.5f - textMarginOffset);
            Vector2 offscreen = view.corner1;
            offscreen.X = 0;

            // Slide-in progress runs from 0 to 1 over revealTime with sinusoidal easing. During
            // closing it is scaled down linearly by close progress. For example, 0.3 s into
            // closing after a full slide-in gives about 1 - 0.45 = 0.55.
            float revealOpen = TheMath.Limit((float)(now - timeOfOpenPhone) / revealTime, 0f, 1f);
            revealOpen = TheMath.SinusoidalEaseInOut(0f, 1f, revealOpen);
            
            if (isClosing)
            {
                float revealClose = TheMath.Limit((float)(now - timeOfClosePhone) / revealTime, 0f, 1f);
                revealOpen *= (1f - revealClose);
            }

            if (revealOpen < 1f)
            {
                // Offsets the phone along Y only, by the view's corner1.Y times the still-hidden
                // fraction.
                phoneBounds.Offset(offscreen * (1f - revealOpen));
            }

            // The dimming layer fades with the same reveal value and reaches 0.75 alpha when fully
            // open. Each later layer uses a larger depth value than the one before it.
            GUI.DrawRect(GUI.theSpriteBatch, view, new Color(0.1f, 0.1f, 0.2f, 0.75f * revealOpen), 0.01f);

            if (phoneBounds.Bottom < view.Bottom)
            {
                GUI.DrawRect(GUI.theSpriteBatch, new FloatRectangle(0, 0, view.Width, view.Bottom - phoneBounds.Bottom), Color.Black, 0.02f);
            }

            textScreenBounds.Offset(phoneBounds.TopLeft + textMarginOffset);

            //Print Messages
            if (currentScreen == Screen.TextMessage)
            {
                GUI.DrawRect(GUI.theSpriteBatch, textScreenBounds, Color.White, 0.03f);

                // Finds the first message starting below scrollY and steps back one, so a bubble
                // partly scrolled past the top still draws. With bubbles at 0, 60 and 120 and
                // scrollY 70, the loop stops at index 2 and drawing starts at index 1, 10 units
                // above the window. With no messages, i ends at 0 and nothing draws.
                int i = 1;
                for(; i < messages.Count; i++)
                {
                    if(messages[i].y > scrollY)
                    {
                        break;
                    }
                }
                i--;

                // Bubbles start 120 units below the text screen's top-left, and each message's
                // scrolled y is added to this.
                Vector2 cursor = phoneBounds.TopLeft + textMarginOffset + new Vector2(0f, 120f);
                FloatRectangle msgBounds = new FloatRectangle();
                for (; i < messages.Count; i++)
                {
                    TextMessage msg = messages[i];
                    float y = msg.y - scrollY;
                    // Later bubbles start further down, so the first one starting below the window
                    // ends the loop.
                    if(y > messageAreaHeight)
                    {
                        break;
                    }
                    Vector2 textBounds = GetTextMessageBounds(msg.message);
                    msgBounds.corner0.Y = y + cursor.Y;
                    msgBounds.corner1.Y = y + cursor.Y + textBounds.Y;
                    Color textColor;
                    Color bubbleColor;
                    // Outgoing bubbles are right-aligned margin inside messageAreaWidth; incoming
                    // ones start margin from the left edge. Both take their size from
                    // GetTextMessageBounds.
                    if (msg.isOutgoing)
                    {
                        msgBounds.corner1.X = cursor.X + messageAreaWidth - margin;
                        msgBounds.corner0.X = msgBounds.corner1.X - textBounds.X;
                        textColor = Color.White;
                        bubbleColor = new Color(0.1f, 0.6f, 0.1f);
                    }
                    else
                    {
                        msgBounds.corner0.X = cursor.X + margin;
                        msgBounds.corner1.X = msgBounds.corner0.X + textBounds.X;
                        textColor = Color.Black;
                        bubbleColor = new Color(0.9f, 0.95f, 0.9f);
                    }

                    GUI.DrawPanel(msgBounds, textBubblePanel, bubbleColor, 0.035f, msg.isOutgoing, false);

                    // Text starts at the panel's inner corner less msgOffset and is snapped to
                    // integer coordinates.
                    Vector2 pos = msgBounds.corner0 + textBubblePanel.centerBounds.corner0 - msgOffset;
                    pos = IntVector2.FromVector2(pos).ToVector2();
                    GUI.theSpriteBatch.DrawString(PlayGameState.speakFont, msg.message, pos, textColor, 0.038f);
                }
                


                // The text-screen image goes above the bubbles, at the same bounds as the white
                // backdrop.
                GUI.theSpriteBatch.DrawTexture2D(textScreenImage.texture, textScreenBounds, textScreenImage.texture.Bounds, Color.White, 0.04f);

                Vector2 textWidth = PlayGameState.bigSpeakFont.MeasureString(texterName);
                Vector2 rollcenter = textScreenBounds.Center;
                // Centres the name horizontally on the text screen, 65 units below its top edge.
                Vector2 pos2 = new Vector2(rollcenter.X - textWidth.X * 0.5f, phoneBounds.TopLeft.Y + textMarginOffset.Y + 65f);
                pos2 = IntVector2.FromVector2(pos2).ToVector2();
                GUI.theSpriteBatch.DrawString(PlayGameState.bigSpeakFont, texterName, pos2, new Color(0.1f, 0.2f, 0.1f), 0.05f);
                
            }
            else
            {
                GUI.DrawRect(GUI.theSpriteBatch, textScreenBounds, Color.Black, 0.03f);
            }

            //Draw Frame
            GUI.theSpriteBatch.DrawTexture2D(phoneImage.texture, phoneBounds, phoneImage.texture.Bounds, Color.White, 0.06f);

            // When the frame stops short of the view's bottom, fills from the phone's bottom edge
            // down to it, above the frame.
            if(phoneBounds.Bottom < view.Bottom)
            {
                GUI.DrawRect(GUI.theSpriteBatch, new FloatRectangle(0, phoneBounds.Bottom, view.Width, view.Bottom - phoneBounds.Bottom), Color.Black, 0.07f); 
            }
        }

        /// <summary>
        /// Bubble size is the text size plus the panel border on each side. The near border is
        /// centerBounds.corner0 less msgOffset, (35,21) - (15,10) = (20,11). The far border is the
        /// bubble image's extent beyond centerBounds.corner1. Half a line height comes off Y. Needs
        /// Load for textBubblePanel.
        /// </summary>
        static Vector2 GetTextMessageBounds(string message)
        {
            Vector2 textBounds = textBubblePanel.centerBounds.corner0 - msgOffset + PlayGameState.speakFont.MeasureString(message) +
                new Vector2(0f, -0.5f * lineHeight) + textBubbleImage.texture.Bounds.corner1 - textBubblePanel.centerBounds.corner1;
            return textBounds;
        }

        /// <summary>
        /// Each bubble's y is the page height before it, and the page then grows by the bubble
        /// height plus margin: a first bubble 40 high lands at 0 and the next at 50. Sound plays
        /// only while fully open and not closing, so messages added during the slide-in arrive
        /// silently.
        /// </summary>
        public static void AddMessage(string msg, bool isFromBravelix)
        {
            var message = new TextMessage(msg, isFromBravelix);
            message.y = pageHeight;
            pageHeight += GetTextMessageBounds(msg).Y + margin;
            messages.Add(message);
            timeOfLastMessage = Game.CurrentTime;
            if(isClosing == false && IsFinishedOpening)
            {
                if (isFromBravelix)
                {
                    Sound.Play(outMessageSound, 1f, 1f, 0);
                }
                else
                {
                    Sound.Play(inMessageSound, 1f, 0.5f, 0);
                }
            }
        }

        /// <summary>
        /// Resets scrolling together with the list, so Update has nothing left to scroll toward.
        /// </summary>
        public static void ClearMessages()
        {
            messages.Clear();
            pageHeight = 0;
            scrollY = 0;
        }
        /// <summary>
        /// Does nothing while already open. Clearing isClosing and restamping the open time means
        /// reopening during a close restarts the slide from fully hidden.
        /// </summary>
        public static void StartOpening()
        {
            if (isOpen == false)
            {
                isOpen = true;
                isClosing = false;
                timeOfOpenPhone = Game.CurrentTime;
                Sound.Play(openSound, 0.5f, -0.5f, 0);
            }
        }

        /// <summary>
        /// Acts only while open and not yet closing, so repeated calls keep the first close time.
        /// </summary>
        public static void StartClosing()
        {
            if (isOpen && isClosing == false)
            {
                isOpen = false;
                isClosing = true;
                timeOfClosePhone = Game.CurrentTime;
                Sound.Play(closeSound, 0.5f, 0f, 0);
            }
        }
    }
}
