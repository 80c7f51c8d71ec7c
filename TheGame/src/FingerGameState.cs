/*
 * Runs a finger-picking minigame as a game state. Init creates the shared instance, OnStart loads
 * images and clears the choice, and RaiseHand starts a one-second rise of a hand from below the
 * screen. Draw places the palm and four finger frames, hit-tests the mouse against fingerRects
 * offset from the palm, and stores the hovered finger in mouseOverFingerIndex. Update reads that
 * field on a left press to set chosenFingerIndex, so a click uses what the previous Draw found.
 * With isEndOfGame set, the black background and side figure are skipped and states beneath are
 * drawn.
 */
using System;

using Clunky;

namespace TheGame
{
	/// <summary>
	/// Handles input and drawing during the finger-picking game
	/// </summary>
	public class FingerGameState : IGameState
	{
		public static void Init()
		{
			inst = new FingerGameState();
		}
		
		static public FingerGameState inst = null;
		
		/// <summary>
		/// Seconds the hand takes to reach its resting height; OnStart also adds it to the first
		/// hint delay.
		/// </summary>
		static readonly float handRiseDuration = 1.0f;
		static readonly float secondsBetweenHints = 6.0f;
		/// <summary>
		/// Each finger lights for 0.2 s in turn, so the five fingers fill the first 1.0 s of every
		/// 6 s hint cycle.
		/// </summary>
		static readonly float secondsPerFingerHint = 0.2f;
		
		public bool isEndOfGame = false;
		
		// The index of the finger which filled in (HeGotTheFinger for the test)
		public static int chosenFingerIndex = -1;
		
		// The middle finger should be at index 2.

		static int requiredMotivation = 5;

		static public bool HeGotTheFinger
		{
			// Draw uses this to swap fingerGuy1 for fingerGuy2.
			get { return chosenFingerIndex == 2; }
		}
		
		static public bool HeGotAnyFinger
		{
			get { return (chosenFingerIndex != -1); }
		}
		
		Image fingerGuy1 = null;
		Image fingerGuy2 = null;
		Image palm = null;
		Image thumbsUp = null;
		Animation fingers = null;

		/// <summary>
		/// Hit boxes in pixels relative to cornerPixel0, the palm's top-left raised 190 px; the
		/// array index is the finger index used by chosenFingerIndex, mouseOverFingerIndex and the
		/// hint cycle.
		/// </summary>
		static readonly FloatRectangle[] fingerRects = new FloatRectangle[] {
			new FloatRectangle(265, 180, 100, 160 ),	// thumb
			new FloatRectangle(200, 180,  60, 160 ),	// ring
			new FloatRectangle(140, 170,  55, 180 ),	// middle
			new FloatRectangle( 85, 200,  55, 180 ),	// pinky
			new FloatRectangle(  5, 200,  75, 150 ),	// index
		};

		private bool isLoaded = false;
		
		private int mouseOverFingerIndex = -1;
		/// <summary>
		/// Hints run only while the current time is past this; OnStart sets it 1.5 s ahead and
		/// hovering a finger pushes it 6 s ahead of the current time.
		/// </summary>
		private double hintStartTime = -1000.0;
		
		private bool startedHandRise = false;
		private double handRiseStartTime = 0.0;

		public FingerGameState()
			: base()
		{
			// nothing
		}

		public void Load()
		{
			// Makes repeated OnStart calls cheap; assets stay held until Unload.
			if (isLoaded)
			{
				return;
			}
			
			// The side figure images are not needed at end of game, and Draw skips them then too.
			if (!isEndOfGame)
			{
				Load( ref fingerGuy1, System.IO.Path.Combine( "Image", "fingers", "fingerGuy1" ) );
				Load( ref fingerGuy2, System.IO.Path.Combine( "Image", "fingers", "fingerGuy2" ) );
			}
			Load( ref palm      , System.IO.Path.Combine( "Image", "fingers", "palm" ) );
			Load( ref thumbsUp  , System.IO.Path.Combine( "Image", "fingers", "thumbsUp" ) );
			Load( ref fingers   , System.IO.Path.Combine( "Wiggloni", "Image", "fingers", "fingers" ) );
			
			isLoaded = true;
		}
		
		public void Unload()
		{
			// Releases in reverse load order; each helper skips fields that are null, such as
			// figure images never loaded at end of game.
			isLoaded = false;
			
			Unload( ref fingers    );
			Unload( ref thumbsUp   );
			Unload( ref palm       );
			Unload( ref fingerGuy2 );
			Unload( ref fingerGuy1 );
		}

		private void Load( ref Image img, string location )
		{
			// Acquires only when the field is empty, so an asset already held is not acquired
			// twice.
			if (img == null)
			{
				img = ImageDepot.AcquireImage( location );
			}
		}
            
		private void Unload( ref Image img )
		{
			if (img != null)
			{
				ImageDepot.ReleaseImage( ref img );
			}
		}
            
		private void Load( ref Animation anim, string location )
		{
			if (anim == null)
			{
				anim = AnimDepot.AcquireAnim( location );
			}
		}
            
		private void Unload( ref Animation anim )
		{
			if (anim != null)
			{
				AnimDepot.ReleaseAnim( ref anim );
			}
		}

		public override void OnStart()
		{
			Load();
			
			chosenFingerIndex = -1;
			mouseOverFingerIndex = -1;
			startedHandRise = false;
			
			// Measured from OnStart, not from RaiseHand, so hints may begin before the hand has
			// risen if RaiseHand comes late.
			hintStartTime = Game.CurrentTime + handRiseDuration + 0.5;
		}
		
		public override void OnStop()
		{
			Unload();
		}
		
		public override void Update()
		{
			if (!Game.HasFocus)
			{
				return;
			}
				
			// Clicks are ignored while another state is on top of this one.
			if (!IsTopState)
			{
				return;
			}

			if (Mouse.LBP())
			{
				// Once a finger is chosen, later clicks do nothing until OnStart resets the
				// choice.
				if (chosenFingerIndex == -1)
				{
					// The middle finger stays locked until motivation reaches requiredMotivation,
					// except at end of game; clicking it then only plays a refusal sound.
					if (mouseOverFingerIndex == 2 && Bravelix.motivation < requiredMotivation && !isEndOfGame)
					{
						GUI.PlayMousePressDeactiveSound();
					}
					else
					{
						// Copies the hover result from the last Draw; a click off the hand copies
						// -1, so nothing is chosen.
						chosenFingerIndex = mouseOverFingerIndex;
						
						if (chosenFingerIndex != -1)
						{
							Sound.Play(TheGaryverse.motivationUpSequence.tracks[0].soundEffect, 1.0f); // same sound as TheGaryverse
							if (chosenFingerIndex == 2)
							{
								Sound.Play(BravelixTemplate.surpriseSound, 1.0f);
							}
						}
					}
				}
			}					
		}
		
		public override void BeginDraw()
		{
			if (!ShouldAllowDrawBeneath)
			{
				World.BeginDraw();
			}
		}
            
		public override void EndDraw()
		{
			if (!ShouldAllowDrawBeneath)
			{
				World.EndDraw();
			}
		}
		
		public override void Draw()
		{
			// Cleared every frame so hover holds only when the hit test below finds a finger this
			// frame.
			mouseOverFingerIndex = -1;
			
			double now = Game.CurrentTime;
			
			FloatRectangle bounds = TheGraphics.ViewportBounds.ToFloatRectangle();
			
			if (!isEndOfGame)
			{
				World.spriteBatch.DrawTexture2D( GUI.blankTexture, bounds, GUI.blankTexture.Bounds, Color.Black, 0.0f );
			}
            
			Color hue = Color.White;
			
			Vector2 scale1 = new Vector2(1.0f, 1.0f);
			
			Image fGuy = (HeGotTheFinger ? fingerGuy2 : fingerGuy1);
			if (fGuy != null && !isEndOfGame)
			{
				FloatRectangle map = fGuy.texture.Bounds;
				FloatRectangle position = map;
				position.CenterAtPoint( bounds.Center );
                    
				double s = 8.0f;
				float offset = position.Width * 0.03f;
				// Sways sideways by 3% of the image width on an 8 s cosine; a 400 px wide image
				// moves ±12 px.
				position.Offset( offset * (float) System.Math.Cos( ((double) now * System.Math.PI * 2.0 / s) ), 0.0f );

				World.spriteBatch.DrawTexture2D( fGuy.texture, position, map, hue, 0.1f );
			}
            
			float palmDepth = 0.95f;
				
			// The finger animation needs two frames per finger for its four fingers, eight in all.
			if (startedHandRise && palm != null && fingers != null && fingers.FrameCount >= 2*4)
			{
				// Fraction of the rise, clamped to 0..1; 0.5 s in on a 720 px viewport gives yPos
				// = lerp(792, 540, 0.5) = 666.
				float rise = ((float) (now - handRiseStartTime) / handRiseDuration).Limit(0.0f, 1.0f);
				
				float rise0 = bounds.Height * 1.10f;
				float rise1 = bounds.Height * 0.75f;
				
				float yPos = TheMath.Lerp( rise0, rise1, rise );
				float xPos = bounds.Center.X;
                
				// Choosing the thumb replaces the whole hand with the thumbs-up image, drawn 240
				// px above the hand's height.
				if (chosenFingerIndex == 0 && thumbsUp != null)
				{
					FloatRectangle tuMap = thumbsUp.texture.Bounds;

					FloatRectangle tuRect = tuMap;
					tuRect.corner0.X = xPos - tuMap.Width * 0.5f;
					tuRect.corner1.X = xPos + tuMap.Width * 0.5f;
					tuRect.corner0.Y = yPos - 240.0f;
					tuRect.corner1.Y = tuRect.corner0.Y + tuMap.Height;
					
					GUI.theSpriteBatch.DrawTexture2D( thumbsUp.texture, tuRect, tuMap, hue, palmDepth );
				}
				else
				{
					FloatRectangle palmMap = palm.texture.Bounds;
             
					FloatRectangle palmRect = palmMap;
					palmRect.corner0.X = xPos - palmMap.Width * 0.5f;
					palmRect.corner1.X = xPos + palmMap.Width * 0.5f;
					palmRect.corner0.Y = yPos;
					palmRect.corner1.Y = palmRect.corner0.Y + palmMap.Height;
                     
					Vector2 cornerPixel0 = palmRect.TopLeft + new Vector2( 0.0f, -190.0f );
					
					int hintedFingerIndex = -1;

					// Hover and hints start only after the rise ends and while no finger is
					// chosen.
					if (IsHandFullyRisen && chosenFingerIndex == -1)
					{
						Vector2 mousePos = Mouse.pos;
						
						// Scans from the last box down, so where boxes overlap the higher index
						// wins.
						for (int f = fingerRects.Length-1; f >= 0; f--)
						{
							FloatRectangle fingerRect = fingerRects[f];
							fingerRect.Offset( cornerPixel0 );
							
							if (Intersect.PointRectangle( mousePos, fingerRect ))
							{
								mouseOverFingerIndex = f;
								hintStartTime = now + secondsBetweenHints;
								break;
							}
						}
						
						float timeSinceHintStart = (float) (now - hintStartTime);
						
						if (timeSinceHintStart > 0.0f && mouseOverFingerIndex == -1)
						{
							// Time within the current 6 s cycle; 6.5 s since start leaves 0.5 s,
							// giving hinted index 2.
							float moreThanHintStart = timeSinceHintStart - secondsBetweenHints * (timeSinceHintStart/secondsBetweenHints).FloatToInt(FloatToIntConversion.Floor);
							hintedFingerIndex = (moreThanHintStart/secondsPerFingerHint).FloatToInt(FloatToIntConversion.Floor);
							
							// Past 1 s into the cycle the index reaches 5 or more, so no finger is
							// hinted for the rest of it.
							if (hintedFingerIndex >= 5)
							{
								hintedFingerIndex = -1;
							}
						}
					}
            
					Color highlight = new Color( 0.5f, 0.5f, 1.0f );
					
					// The palm texture stands for finger 0 and is tinted when that finger is
					// hovered or hinted.
					Color palmHue = (mouseOverFingerIndex == 0 || hintedFingerIndex == 0) ? highlight : hue;
					GUI.theSpriteBatch.DrawTexture2D( palm.texture, palmRect, palmMap, palmHue, palmDepth );
					for (int f = 1; f <= 4; f++)
					{
						// Even frames show a finger normally and odd frames show it chosen; finger
						// 3 chosen uses frame 5.
						int fMap = (f-1) * 2 + (chosenFingerIndex == f ? 1 : 0);
						
						Color fingerHue = (f == mouseOverFingerIndex || f == hintedFingerIndex) ? highlight : hue;
						// Depth grows 0.01 per finger so the fingers layer above the palm.
						fingers.DrawFrame( GUI.theSpriteBatch, fMap, cornerPixel0, palmDepth + f * 0.01f, scale1, fingerHue, 1.0f, false, false, false );
					}
						
					if (mouseOverFingerIndex == 2 && !isEndOfGame)
					{
						string s;
						if (Bravelix.motivation >= requiredMotivation)
						{
							s = "Sufficient Motivation ("+Bravelix.motivation+"/"+requiredMotivation+")";
						}
						else
						{
							s = "Insufficient Motivation ("+Bravelix.motivation+"/"+requiredMotivation+")";
						}
						
						// Centers the motivation label above the middle finger's box, 20 px over
						// its top.
						Vector2 pSpeak = cornerPixel0 + new Vector2( fingerRects[2].Center.X, fingerRects[2].Top - 20.0f );
						Vector2 dim = PlayGameState.speakFont.MeasureString(s);
						GUI.theSpriteBatch.DrawString( PlayGameState.speakFont, s, pSpeak + new Vector2( -dim.X/2.0f, -dim.Y ), Color.White, 0.9f );
					}
				}
			}
		}
    
		public override bool ShouldAllowUpdateBeneath
		{
			get { return true; }
		}
			
		public override bool ShouldAllowDrawBeneath
		{
			// At end of game states beneath are drawn, and BeginDraw and EndDraw leave the World
			// batch alone.
			get { return isEndOfGame; }
		}

		public void RaiseHand()
		{
			// Only the first call records the start time; OnStart clears the flag so a later round
			// can rise again.
			if (!startedHandRise)
			{
				startedHandRise = true;
				handRiseStartTime = Game.CurrentTime;
			}
		}
		
		private bool IsHandFullyRisen
		{
			get { return (startedHandRise && Game.CurrentTime > handRiseStartTime + handRiseDuration); }
		}
	}
}
