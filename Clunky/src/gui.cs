/*
 * Static hub for the 2D interface: Init builds the shared sprite batches, polygon canvas,
 * off-screen target, fonts, nine-slice panel art and UI sounds, and must run before anything else
 * here. Each frame, Update feeds input to the root element tree and animates it, then BeginDraw
 * and EndDraw bracket drawing, with EndDraw arranging and drawing the tree and flushing both
 * polygon layers. The drawing helpers all write through theSpriteBatch, which BeginDrawToWindow
 * and EndDrawToWindow temporarily redirect to an off-screen render target whose contents are then
 * copied back into a screen rectangle.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky {
    // GUI: Static manager for top-level objects and convenient info for drawing 2D rasterized GUI elements.
   public static class GUI {
      /// <summary>
      /// Batch every helper here draws through; it points at the primary batch except between the
      /// outermost BeginDrawToWindow and EndDrawToWindow, when it points at the off-screen batch.
      /// </summary>
      public static SpriteBatch theSpriteBatch=null;
      public static PolygonCanvas theCanvas=null;  // For 3D stuff like extra opaque layering
      /// <summary>
      /// Top of the element tree; Update, EndDraw and the tooltip search all start from here.
      /// </summary>
      public static GUIElement root=new GUIElement();
      // Drawing and rendering
      static RenderTarget2D altDrawTarget=null;
      /// <summary>
      /// primarySpriteBatch draws to the screen and altSpriteBatch to altDrawTarget; keeping both
      /// lets theSpriteBatch be swapped to the off-screen one and restored.
      /// </summary>
      static SpriteBatch primarySpriteBatch=null,altSpriteBatch=null;
      /// <summary>
      /// How many BeginDrawToWindow calls are open; only the step from 0 to 1 and the step back to
      /// 0 switch render targets.
      /// </summary>
      static int nestedDrawToWindowCount=0;
      
      /// <summary>
      /// 1x1 white texture made in Init; drawing it with a colour tint and a (0,0,1,1) source fills
      /// any rectangle with that colour.
      /// </summary>
      public static Texture2D blankTexture=null;
      
      
      /// <summary>
      /// When set, EndDraw still arranges the tree and draws the canvas but skips root.Draw.
      /// </summary>
      public static bool hideAllGUIElements=false;

      //  Default settings for colors
      public static Color defaultButtonColor=new Color(0.1f,0.1f,0.75f,0.75f);
      public static Color defaultHighlightedButtonColor=new Color(0.5f,0.5f,1.0f,0.75f);
      public static Color defaultDisabledButtonColor=new Color(0.5f,0.5f,0.5f,0.75f);
      public static Color defaultHeaderColor=new Color(0.4f,0.3f,0.2f);
      public static readonly Color defaultFrameHeaderColor=new Color(0,0.5f,0.5f),
                                   defaultFrameItemColor=new Color(0,0.5f,0.5f);
      
      // Default fonts
      public static SpriteFont primaryFont=null,bigFont=null;

      public static PanelArt button1Art=null,blurb1Art=null,frameArt=null;
      public static Image defaultTickImage=null;

      public static SoundEffectContent mouseOverSound=null,mouseAwaySound=null,pressButtonSound=null,pressDisabledButtonSound=null;
      
      /// <summary>
      /// Nine-slice description for DrawPanel: centerBounds, in the image's pixel coordinates,
      /// splits the texture into four corners, four edge strips and a stretchable center;
      /// tileXEdges and tileYEdges make the top/bottom and left/right strips repeat instead of
      /// stretch.
      /// </summary>
      public class PanelArt {
         public Image image;
         public FloatRectangle centerBounds;   // Coordinates for expandable centerpiece
         public bool tileXEdges,tileYEdges;
      }

      /// <summary>
      /// Holds the four UI sounds at fixed positions; the Play methods at the end address them by
      /// index, so the entry order in Init must stay in step with them.
      /// </summary>
      public static SoundEffectSet uiSfxSet=null;
      public static readonly float uiVolume=0.5f;


      /// <summary>
      /// Must run once before Update or any drawing, and after TheGraphics has a viewport, since
      /// the off-screen target is sized to the viewport at this moment.
      /// </summary>
      public static void Init() {
         theSpriteBatch=primarySpriteBatch=new SpriteBatch();
         altSpriteBatch=new SpriteBatch();
         theCanvas=new PolygonCanvas();
         theCanvas.depthOffset=1;
         altDrawTarget=new RenderTarget2D(TheGraphics.ViewportBounds.Width,TheGraphics.ViewportBounds.Height);

         primaryFont=AssetStorage.LoadSpriteFont("Fonts/Kelvinch14");
         bigFont=AssetStorage.LoadSpriteFont("Fonts/Kelvinch24");

         // Set up a blank texture for drawing polygons
         blankTexture=new Texture2D(1,1);
         blankTexture.SetData(new Microsoft.Xna.Framework.Color[] {Color.White.ToXnaColor()});

         // Each centerBounds is built from the top-left and bottom-right corners of the image's
         // stretchable center, in that image's pixels.
         button1Art=new PanelArt();button1Art.image=ImageDepot.AcquireImage(Path.Combine("Image","gui","flowerButton1"));
         button1Art.centerBounds=new FloatRectangle(new Vector2(127,34),new Vector2(136,36));button1Art.tileYEdges=true;
         blurb1Art=new PanelArt();blurb1Art.image=ImageDepot.AcquireImage(Path.Combine("Image","gui","blurb1"));
         blurb1Art.centerBounds=new FloatRectangle(new Vector2(38,32),new Vector2(50,41));
         frameArt=new PanelArt();frameArt.image=ImageDepot.AcquireImage(Path.Combine("Image","gui","cloudFrame"));
         frameArt.centerBounds=new FloatRectangle(new Vector2(184,158),new Vector2(218,178));

         defaultTickImage=ImageDepot.AcquireImage(Path.Combine("Image","gui","spIcon"));

         mouseOverSound=SoundEffectDepot.AcquireSound("mouseOver1");
         mouseAwaySound=SoundEffectDepot.AcquireSound("mouseAway1");
         pressButtonSound=SoundEffectDepot.AcquireSound("buttonPress1");
         pressDisabledButtonSound=SoundEffectDepot.AcquireSound("buttonPressDisabled1");
         // Entry order fixes the indices 0 to 3 used by PlayMousePressSound,
         // PlayMousePressDeactiveSound, PlayMouseOverSound and PlayMouseAwaySound.
         uiSfxSet=new SoundEffectSet(new SoundEffectSet.Entry[] {
            new SoundEffectSet.Entry { effect=pressButtonSound,priority=4 },
            new SoundEffectSet.Entry { effect=pressDisabledButtonSound,priority=3 },
            new SoundEffectSet.Entry { effect=mouseOverSound,priority=2 },
            new SoundEffectSet.Entry { effect=mouseAwaySound,priority=1 }
         });
      }
      /// <summary>
      /// Input is only processed while the game has focus, but animation and the sound set update
      /// every frame.
      /// </summary>
      public static void Update() {
         if(Game.HasFocus) root.ProcessInput();
         root.Animate();

         uiSfxSet.Update();
      }

      public static void BeginDraw() {
         // Drops last frame's polygons so the canvas only holds what this frame's elements add
         // between here and EndDraw.
         theCanvas.allThePrettyGons.Clear();
         theSpriteBatch.Begin();
      }

      /// <summary>
      /// Clearing depth first keeps the interface from being hidden by the scene's depth values;
      /// Arrange runs before Draw so layouts such as GUIList place children before they are drawn;
      /// canvas group 0 is drawn before the batch ends, and group 1 gets its own depth clear
      /// afterwards so earlier drawing cannot occlude it.
      /// </summary>
      public static void EndDraw() {
         TheGraphics.ClearDepthBuffer();
         root.Arrange();
         if(!hideAllGUIElements) root.Draw();
         theCanvas.Draw(0);
         theSpriteBatch.End();

         // Check if there are any GUI polygons from the second layer
         if(theCanvas.allThePrettyGons.Exists((PolygonFace face) => {return face.group==1;})) {
            TheGraphics.ClearDepthBuffer();
            theCanvas.Draw(1);
         }
      }

      /// <summary>
      /// The unit source rectangle covers the single pixel of blankTexture, which the colour tints.
      /// </summary>
      public static void DrawRect(SpriteBatch batch,FloatRectangle rect,Color color,float depth) {
         batch.DrawTexture2D(blankTexture,rect,new FloatRectangle(0,0,1,1),color,depth);
      }
      // "outlineSize" applies outward from the original outside edges of the rectangle
      public static void DrawRectOutline(SpriteBatch batch,FloatRectangle rect,float outlineSize,Color color,float depth=0) {
         // Each strip starts at an edge of rect and runs inward, outlineSize+0.5 thick: for rect
         // (10,10)-(110,60) with outlineSize 2 the top strip covers y 10 to 12.5 and the right
         // strip x 108 to 110.5.
         FloatRectangle source=new FloatRectangle(0,0,1,1);  // Used for sourceRectangle when drawing texture
         batch.DrawTexture2D(blankTexture,new FloatRectangle(rect.corner0.X,rect.corner0.Y,
            rect.Width,outlineSize+0.5f),source,color,depth);  // Top border (plus a little bit of overlap
         batch.DrawTexture2D(blankTexture,new FloatRectangle(rect.corner1.X-outlineSize,rect.corner0.Y,
            outlineSize+0.5f,rect.Height),source,color,depth);  // Right border (plus a little bit of overlap
         batch.DrawTexture2D(blankTexture,new FloatRectangle(rect.corner0.X,rect.corner1.Y-outlineSize,
            rect.Width,outlineSize+0.5f),source,color,depth);  // Bottom border (plus a little bit of overlap
         batch.DrawTexture2D(blankTexture,new FloatRectangle(rect.corner0.X,rect.corner0.Y,
            outlineSize+0.5f,rect.Height),source,color,depth);  // Left border (plus a little bit of overlap
      }
      /// <summary>
      /// Fills rect, then draws the outline at depth+0.001 so fill and outline sit at different
      /// depths.
      /// </summary>
      public static void DrawRectAndOutline(SpriteBatch batch,FloatRectangle rect,float outlineSize,Color color,Color outlineColor,float depth) {
         FloatRectangle source=new FloatRectangle(0,0,1,1);  // Used for sourceRectangle when drawing texture
         batch.DrawTexture2D(blankTexture,rect,source,color,depth);
         DrawRectOutline(batch,rect,outlineSize,outlineColor,depth+0.001f);
      }

      /// <summary>
      /// Draws a black copy at the rounded position and the coloured text one pixel down and right,
      /// giving a drop shadow. The shadow's alpha is the text alpha squared, so alpha 128 gives
      /// about 64; its depth is depth-0.0001 clamped at 0, and the face sits 0.0001 above that.
      /// </summary>
      public static void DrawText(string text,Vector2 screenPosition,Color color,SpriteFont font,float depth=0) {
         Color drawColor=Color.Black;
         drawColor.A=(byte)((color.A/255.0f)*(color.A/255.0f)*255);
         screenPosition.X=TheMath.FloatToInt(screenPosition.X,FloatToIntConversion.Round);  // Round to nearest pixel
         screenPosition.Y=TheMath.FloatToInt(screenPosition.Y,FloatToIntConversion.Round);
         float drawDepth=Math.Max(depth-0.0001f,0);
         theSpriteBatch.DrawString(font,text,screenPosition,drawColor,drawDepth);                   // Outline
         theSpriteBatch.DrawString(font,text,screenPosition+new Vector2(1,1),color,drawDepth+0.0001f); // Face of letters
      }
        
      public static void DrawText(string text,Vector2 screenPosition,Color color,float depth=0)
      {
         DrawText(text,screenPosition,color,primaryFont,depth);
      }
      public static void DrawText(string text,Vector2 screenPosition,float depth=0)
      {
         DrawText(text,screenPosition,Color.White,depth);
      }

      // WrapText: Inject newlines into a string of text as needed so no line exceeds maxLineWidth.
      public static string WrapText(SpriteFont spriteFont,string text,float maxLineWidth) {
         StringBuilder sb=new StringBuilder();
         float spaceWidth=spriteFont.MeasureString(" ").X;
         string[] lines=text.Split(new char[] {'\n'});
         int endOfLineCount=0;
         foreach(var line in lines) {
            string[] words=line.Split(new char[] {' '});
            float lineWidth=0;
            foreach(string word in words) {
               Vector2 size=spriteFont.MeasureString(word);
               if(lineWidth+size.X<maxLineWidth) {
                  sb.Append(word+" ");
                  lineWidth+=size.X+spaceWidth;
               } else {
                  sb.Append("\n"+word+" ");
                  lineWidth=size.X+spaceWidth;
               }
            }
            // Puts back the newline between input lines, but not after the last one.
            if(endOfLineCount!=lines.Length-1) sb.Append('\n');
            endOfLineCount++;
         }
         return sb.ToString();
      }

      // This stuff is for drawing to a window.  Enables recursive calls, which is cool.
      public static void BeginDrawToWindow() {
         nestedDrawToWindowCount++;
         if(nestedDrawToWindowCount>1) return;
         TheGraphics.SetRenderTarget(altDrawTarget);
         TheGraphics.ClearScreen();
         theSpriteBatch=altSpriteBatch;
         altSpriteBatch.Begin();
      }
      public static void EndDrawToWindow(FloatRectangle bounds,float depth) {
         // The count is clamped at 0 so an extra End cannot make it negative; only the outermost
         // End finishes the off-screen batch, restores the screen target and primary batch, and
         // copies the bounds region of the target to the same bounds on screen, so pixels stay
         // where they were drawn.
         nestedDrawToWindowCount=Math.Max(0,nestedDrawToWindowCount-1);
         if(nestedDrawToWindowCount>0) return;
         altSpriteBatch.End();
         TheGraphics.SetRenderTarget(null);
         theSpriteBatch=primarySpriteBatch;
         primarySpriteBatch.DrawTexture2D(altDrawTarget.GetAsTexture2D(),bounds,bounds,Color.White,depth);
      }

      /// <summary>
      /// Returns the element whose tooltip should show under the mouse, or null when the game is
      /// unfocused or nothing matches.
      /// </summary>
      public static GUIElement GetToolTipSource() {
         if(Game.HasFocus) return RecurseGetToolTipSource(root);
         return null;
      }
      /// <summary>
      /// Checks children front-most first: the first one under the mouse with a getToolTip wins;
      /// otherwise a child with the mouse over one of its descendants is searched recursively, and
      /// if that finds nothing the scan continues with the siblings behind it.
      /// </summary>
      static GUIElement RecurseGetToolTipSource(GUIElement guiy) {
         if(guiy.Babies!=null) {
            foreach(GUIElement g in guiy.Babies.Reverse()) {  // The reverse makes the front-most object get first dibs on the mouse
               if(g.IsMouseOver && g.getToolTip!=null) return g;
               if(g.IsMouseOverDescendant) {
                  GUIElement sub=RecurseGetToolTipSource(g);
                  if(sub!=null) return sub;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Draws art as a nine-slice panel filling rect and returns the center region, unflipped,
      /// where callers can place content. Corner sizes come from centerBounds: with a 200-wide
      /// texture and centerBounds x 40..60, the left corner is 40 and the right 140. If the corners
      /// together are wider or taller than rect, both are scaled by rect size over their sum and
      /// rounded up, so 180 in a 90-wide rect becomes 20 and 70.
      /// </summary>
      public static FloatRectangle DrawPanel(FloatRectangle rect,PanelArt art,Color tint,float depth,bool flipX=false,bool flipY=false) {
         FloatRectangle artRect=art.image.texture.Bounds;
         int cornerHeightTop=TheMath.FloatToInt(art.centerBounds.corner0.Y,FloatToIntConversion.Round);
         int cornerHeightBottom=TheMath.FloatToInt(artRect.Height-art.centerBounds.corner1.Y,FloatToIntConversion.Round);
         int cornerWidthLeft=TheMath.FloatToInt(art.centerBounds.corner0.X,FloatToIntConversion.Round);
         int cornerWidthRight=TheMath.FloatToInt(artRect.Width-art.centerBounds.corner1.X,FloatToIntConversion.Round);
         // First need to compute how artRect was scaled to fit into rect since size of corners are not fixed 
         if(cornerWidthLeft+cornerWidthRight>rect.Width) {
            float scale=rect.Width/(cornerWidthLeft+cornerWidthRight);
            cornerWidthLeft=TheMath.FloatToInt(cornerWidthLeft*scale,FloatToIntConversion.Ceil);
            cornerWidthRight=TheMath.FloatToInt(cornerWidthRight*scale,FloatToIntConversion.Ceil);
         }
         if(cornerHeightTop+cornerHeightBottom>rect.Height) {
            float scale=rect.Height/(cornerHeightTop+cornerHeightBottom);
            cornerHeightTop=TheMath.FloatToInt(cornerHeightTop*scale,FloatToIntConversion.Ceil);
            cornerHeightBottom=TheMath.FloatToInt(cornerHeightBottom*scale,FloatToIntConversion.Ceil);
         }
         // Edges and middle sizes are whole pixels so the pieces line up on pixel boundaries; the
         // middle sizes are clamped at 0 when the corners fill the rect.
         int topEdge=TheMath.FloatToInt(rect.corner0.Y,FloatToIntConversion.Round);
         int leftEdge=TheMath.FloatToInt(rect.corner0.X,FloatToIntConversion.Round);
         int middleVert=Math.Max(0,TheMath.FloatToInt(rect.Height,FloatToIntConversion.Round)-cornerHeightTop-cornerHeightBottom);
         int middleHori=Math.Max(0,TheMath.FloatToInt(rect.Width,FloatToIntConversion.Round)-cornerWidthLeft-cornerWidthRight);

         // When flipX or flipY is set, each destination rectangle is passed through FlipXOverLine
         // or FlipYOverLine about the rect's center, while the source regions stay unchanged.
         Vector2 flipLine=rect.Center;

         FloatRectangle ul=new FloatRectangle(leftEdge,topEdge,
            cornerWidthLeft,cornerHeightTop);
         FloatRectangle ur=new FloatRectangle(leftEdge+cornerWidthLeft+middleHori,topEdge,
            cornerWidthRight,cornerHeightTop);
         FloatRectangle ll=new FloatRectangle(leftEdge,topEdge+cornerHeightTop+middleVert,
            cornerWidthLeft,cornerHeightBottom);
         FloatRectangle lr=new FloatRectangle(leftEdge+cornerWidthLeft+middleHori,topEdge+cornerHeightTop+middleVert,
            cornerWidthRight,cornerHeightBottom);
         if(flipX) {
            ul.FlipXOverLine(flipLine.X); ur.FlipXOverLine(flipLine.X); ll.FlipXOverLine(flipLine.X); lr.FlipXOverLine(flipLine.X);
         }
         if(flipY) {
            ul.FlipYOverLine(flipLine.Y); ur.FlipYOverLine(flipLine.Y); ll.FlipYOverLine(flipLine.Y); lr.FlipYOverLine(flipLine.Y);
         }
         // Draw corners
         theSpriteBatch.DrawTexture2D(art.image.texture,ul,
            new FloatRectangle(Vector2.Zero,art.centerBounds.corner0),
            tint,depth);
         theSpriteBatch.DrawTexture2D(art.image.texture,ur,
            new FloatRectangle(new Vector2(art.centerBounds.corner1.X,0),new Vector2(artRect.corner1.X,art.centerBounds.corner0.Y)),
            tint,depth);
         theSpriteBatch.DrawTexture2D(art.image.texture,ll,
            new FloatRectangle(new Vector2(0,art.centerBounds.corner1.Y),new Vector2(art.centerBounds.corner0.X,artRect.corner1.Y)),
            tint,depth);
         theSpriteBatch.DrawTexture2D(art.image.texture,lr,
            new FloatRectangle(art.centerBounds.corner1,artRect.corner1),
            tint,depth);
         // Handle horizontal stretch areas
         if(middleHori>0) {
            // tileScale is how much the left corner was scaled, and each tile is the source center
            // width at that scale; numTile is rounded up, and the tile width is middleHori/numTile
            // rounded up. A source corner of 20 drawn at 20, a center width of 10 and middleHori
            // 35 give 4 tiles of 9 pixels.
            if(art.tileXEdges) {
               // Top and bottom
               float tileScale=(float)cornerWidthLeft/art.centerBounds.Left;  // Relationship between width of actual corner and how much of u.i. texture we used for corner
               float horiStretch=art.centerBounds.Width*tileScale;
               int numTile=TheMath.FloatToInt(middleHori/horiStretch,FloatToIntConversion.Ceil);
               int roundTileWidth=TheMath.FloatToInt(middleHori/(float)numTile,FloatToIntConversion.Ceil);
               bool horiFlip=false;
               for(int x=0;x<numTile;x++) {
                  FloatRectangle stretchTop=new FloatRectangle(leftEdge+cornerWidthLeft+x*roundTileWidth,topEdge,
                     roundTileWidth,cornerHeightTop);
                  FloatRectangle stretchBottom=new FloatRectangle(leftEdge+cornerWidthLeft+x*roundTileWidth,topEdge+cornerHeightTop+middleVert,
                     roundTileWidth,cornerHeightBottom);
                  if(horiFlip) {  // Depending on whether or not the source rectangle is flipped, could seam at any one point.
                     stretchTop.FlipX(); stretchBottom.FlipX();
                  }
                  if(flipX) {
                     stretchTop.FlipXOverLine(flipLine.X);
                     stretchBottom.FlipXOverLine(flipLine.X);
                  }
                  if(flipY) {
                     stretchTop.FlipYOverLine(flipLine.Y);
                     stretchBottom.FlipYOverLine(flipLine.Y);
                  }
                  theSpriteBatch.DrawTexture2D(art.image.texture,stretchTop,
                     new FloatRectangle(new Vector2(art.centerBounds.corner0.X,0),new Vector2(art.centerBounds.corner1.X,art.centerBounds.corner0.Y)),
                     tint,depth);
                  theSpriteBatch.DrawTexture2D(art.image.texture,stretchBottom,
                     new FloatRectangle(new Vector2(art.centerBounds.corner0.X,art.centerBounds.corner1.Y),new Vector2(art.centerBounds.corner1.X,artRect.corner1.Y)),
                     tint,depth);
                  // Alternates the mirroring so consecutive tiles are mirror images of one
                  // another.
                  horiFlip=!horiFlip;
               }
            } else {
               // Top and bottom
               FloatRectangle stretchTop=new FloatRectangle(leftEdge+cornerWidthLeft,topEdge,
                  middleHori,cornerHeightTop);
               FloatRectangle stretchBottom=new FloatRectangle(leftEdge+cornerWidthLeft,topEdge+cornerHeightTop+middleVert,
                  middleHori,cornerHeightBottom);
               if(flipX) {
                  stretchTop.FlipXOverLine(flipLine.X);
                  stretchBottom.FlipXOverLine(flipLine.X);
               }
               if(flipY) {
                  stretchTop.FlipYOverLine(flipLine.Y);
                  stretchBottom.FlipYOverLine(flipLine.Y);
               }
               // Without tiling, the edge strips' source regions are stretched across the whole
               // middle span.
               theSpriteBatch.DrawTexture2D(art.image.texture,stretchTop,
                  new FloatRectangle(new Vector2(art.centerBounds.corner0.X,0),new Vector2(art.centerBounds.corner1.X,art.centerBounds.corner0.Y)),
                  tint,depth);
               theSpriteBatch.DrawTexture2D(art.image.texture,stretchBottom,
                  new FloatRectangle(new Vector2(art.centerBounds.corner0.X,art.centerBounds.corner1.Y),new Vector2(art.centerBounds.corner1.X,artRect.corner1.Y)),
                  tint,depth);
            }
         }
         // Handle vertical stretch areas
         if(middleVert>0) {
            // Same scheme as the horizontal tiling, scaled from the top corner's height, with
            // alternate tiles flipped vertically.
            if(art.tileYEdges) {
               // Left and right
               float tileScale=(float)cornerHeightTop/art.centerBounds.Top;  // Relationship between height of actual corner and how much of u.i. texture we used for corner
               float vertStretch=art.centerBounds.Height*tileScale;
               int numTile=TheMath.FloatToInt(middleVert/vertStretch,FloatToIntConversion.Ceil);
               int roundTileHeight=TheMath.FloatToInt(middleVert/(float)numTile,FloatToIntConversion.Ceil);
               bool vertFlip=false;
               for(int x=0;x<numTile;x++) {
                  FloatRectangle stretchLeft=new FloatRectangle(leftEdge,topEdge+cornerHeightTop+x*roundTileHeight,
                     cornerWidthLeft,roundTileHeight);
                  FloatRectangle stretchRight=new FloatRectangle(leftEdge+cornerWidthLeft+middleHori,topEdge+cornerHeightTop+x*roundTileHeight,
                     cornerWidthRight,roundTileHeight);
                  if(vertFlip) {
                     stretchLeft.FlipY(); stretchRight.FlipY();
                  }
                  if(flipX) {
                     stretchLeft.FlipXOverLine(flipLine.X);
                     stretchRight.FlipXOverLine(flipLine.X);
                  }
                  if(flipY) {
                     stretchLeft.FlipYOverLine(flipLine.Y);
                     stretchRight.FlipYOverLine(flipLine.Y);
                  }
                  theSpriteBatch.DrawTexture2D(art.image.texture,stretchLeft,
                     new FloatRectangle(new Vector2(0,art.centerBounds.corner0.Y),new Vector2(art.centerBounds.corner0.X,art.centerBounds.corner1.Y)),
                     tint,depth);
                  theSpriteBatch.DrawTexture2D(art.image.texture,stretchRight,
                     new FloatRectangle(new Vector2(art.centerBounds.corner1.X,art.centerBounds.corner0.Y),new Vector2(artRect.corner1.X,art.centerBounds.corner1.Y)),
                     tint,depth);
                  vertFlip=!vertFlip;
               }
            } else {
               // Left and right
               FloatRectangle stretchLeft=new FloatRectangle(leftEdge,topEdge+cornerHeightTop,
                  cornerWidthLeft,middleVert);
               FloatRectangle stretchRight=new FloatRectangle(leftEdge+cornerWidthLeft+middleHori,topEdge+cornerHeightTop,
                  cornerWidthRight,middleVert);
               if(flipX) {
                  stretchLeft.FlipXOverLine(flipLine.X);
                  stretchRight.FlipXOverLine(flipLine.X);
               }
               if(flipY) {
                  stretchLeft.FlipYOverLine(flipLine.Y);
                  stretchRight.FlipYOverLine(flipLine.Y);
               }
               theSpriteBatch.DrawTexture2D(art.image.texture,stretchLeft,
                  new FloatRectangle(new Vector2(0,art.centerBounds.corner0.Y),new Vector2(art.centerBounds.corner0.X,art.centerBounds.corner1.Y)),
                  tint,depth);
               theSpriteBatch.DrawTexture2D(art.image.texture,stretchRight,
                  new FloatRectangle(new Vector2(art.centerBounds.corner1.X,art.centerBounds.corner0.Y),new Vector2(artRect.corner1.X,art.centerBounds.corner1.Y)),
                  tint,depth);
            }
         }
         // Handle center stretch areas
         FloatRectangle unstretchedCenter=new FloatRectangle(leftEdge+cornerWidthLeft,topEdge+cornerHeightTop,
            middleHori,middleVert);
         // The returned center is built before any flip and is returned even when it has zero
         // width or height and nothing is drawn there.
         if(middleHori>0 && middleVert>0) {
            FloatRectangle centrex=new FloatRectangle(leftEdge+cornerWidthLeft,topEdge+cornerHeightTop,
               middleHori,middleVert);
            if(flipX)
               centrex.FlipXOverLine(flipLine.X);
            if(flipY)
               centrex.FlipYOverLine(flipLine.Y);
            // The whole centerBounds source is stretched over the middle; it is never tiled.
            theSpriteBatch.DrawTexture2D(art.image.texture,centrex,
               art.centerBounds,tint,depth);
         }
         return unstretchedCenter;
      }

      /// <summary>
      /// Plays entry 0 of uiSfxSet, the button-press sound, at uiVolume, passing the two trailing
      /// zeros through to PlayByIndex.
      /// </summary>
      public static void PlayMousePressSound() {
         uiSfxSet.PlayByIndex(0,uiVolume,0,0);
      }

      public static void PlayMousePressDeactiveSound() {
         uiSfxSet.PlayByIndex(1,uiVolume,0,0);
      }

      public static void PlayMouseOverSound() {
         uiSfxSet.PlayByIndex(2,uiVolume,0,0);
      }

      public static void PlayMouseAwaySound() {
         uiSfxSet.PlayByIndex(3,uiVolume,0,0);
      }
   }
}
