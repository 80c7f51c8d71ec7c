/*
 * A GUIElement that lays out its children along one axis each time Arrange runs, writing their
 * LocalBounds in units of its own size. With fitInside the children share the unit square in equal
 * slots; otherwise each child gets its own unit cell, so the row or column extends past the list.
 * firstIsContainer makes the first child a backdrop spanning the others on a separate localLayer.
 * OnWheelOver scrolls by shifting the list's own LocalBounds, kept within a margin of the
 * viewport.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky {
   public class GUIList : GUIElement {
      public enum LayoutAlign {
         LeftToRight,
         RightToLeft,
         TopToBottom
      }

      /// <summary>
      /// Positive increments move the list toward +X or +Y and negative ones move it back, by
      /// increment times one twentieth of the viewport, but never so far that the leading edge
      /// passes that margin: with an 800-wide viewport the margin is 40, so a list whose left edge
      /// is at 10 moves at most 30. Only LeftToRight scrolls horizontally; every other align moves
      /// along Y.
      /// </summary>
      protected override void OnWheelOver(float increment) {
         if(!allowScrollWheel) return;  // May not want to scroll parent's entire Local coordinate system exposed
         FloatRectangle r=LocalBounds;
         IntRectangle lb=IntRectangle.FromFloatRectangle(ComputeBounds(),FloatToIntConversion.Round);
         IntRectangle vb=TheGraphics.ViewportBounds;
         Vector2 localShift=Vector2.Zero;
         if(increment>0) {
            float spare=vb.Width/20.0f;
            if(align==LayoutAlign.LeftToRight) {
               localShift.X=Math.Max(0,Math.Min(increment*spare,spare-lb.Left));
            } else {
               localShift.Y=Math.Max(0,Math.Min(increment*spare,spare-lb.Top));
            }
         } else {
            float spare=vb.Height/20.0f;
            if(align==LayoutAlign.LeftToRight) {
               localShift.X=Math.Min(0,Math.Max(increment*spare,vb.Right-spare-lb.Right));
            } else {
               localShift.Y=Math.Min(0,Math.Max(increment*spare,vb.Bottom-spare-lb.Bottom));
            }
         }
         if(localShift!=Vector2.Zero) {
            // Converts the shifted screen corner into the parent's local space and moves
            // LocalBounds by the difference, so its size is kept.
            Vector2 newVec=Mama.ScreenToLocal(lb.corner0.ToVector2()+localShift)-r.corner0;
            r.Offset(newVec);
            LocalBounds=r;
         }
      }
      
      public LayoutAlign align=LayoutAlign.TopToBottom;
      public bool fitInside=true;  // All elements fill entire group, otherwise they line up to extend infinitely
      public float fMargin=0.02f;  // Percentage of space between elements
      /// <summary>
      /// When true, the first child is sized to cover the others and given localLayer 0.1 instead
      /// of the 0.2 given to the items.
      /// </summary>
      public bool firstIsContainer=false;
      public bool allowScrollWheel=false;

      /// <summary>
      /// F is the total child count, container included, so with firstIsContainer and 4 children
      /// the 3 items fill slots 0 to 2 of 4 in fit mode.
      /// </summary>
      public override void Arrange() {
         int bab=0;
         int sub=0;
         int base_=BabyCount;
         float F=base_;
         GUIElement[] grand=Babies;
         GUIElement gr=(Babies!=null ? Babies.FirstOrDefault() : null);
         if(gr!=null) {
            if(fitInside) {
               if(firstIsContainer) {
                  gr.LocalBounds=new FloatRectangle(new Vector2(0,0),new Vector2(1.0f,1.0f)); gr.localLayer=0.1f;
                  bab++;
               }
               switch(align) {
                  case LayoutAlign.LeftToRight:
                     while(bab<base_) {
                        // Slot sub spans sub/F to (sub+1)/F, inset by half a margin on each side:
                        // with 4 slots and fMargin 0.02, slot 1 runs from 0.2525 to 0.495, and
                        // from 0.02 to 0.98 across.
                        float x_srt=(sub+0.5f*fMargin)/F;
                        float x_max=(sub+1.0f-0.5f*fMargin)/F;
                        GUIElement rob=grand[bab];
                        rob.LocalBounds=new FloatRectangle(new Vector2(x_srt,0f+fMargin),new Vector2(x_max,1.0f-fMargin));
                        rob.localLayer=0.2f;
                        sub++;
                        bab++;
                     }
                     break;
                  case LayoutAlign.RightToLeft:
                     while(bab<base_) {
                        float x_srt=(sub+0.5f*fMargin)/F;
                        float x_max=(sub+1.0f-0.5f*fMargin)/F;
                        GUIElement rob=grand[bab];
                        // Uses the same slots mirrored about 1, so slot 0 lands at the right end.
                        rob.LocalBounds=new FloatRectangle(new Vector2(1.0f-x_max,0f+fMargin),new Vector2(1.0f-x_srt,1.0f-fMargin));
                        rob.localLayer=0.2f;
                        sub++;
                        bab++;
                     }
                     break;
                  case LayoutAlign.TopToBottom:
                     while(bab<base_) {
                        float y_srt=(sub+0.5f*fMargin)/F;
                        float y_max=(sub+1.0f-0.5f*fMargin)/F;
                        GUIElement rob=grand[bab];
                        rob.LocalBounds=new FloatRectangle(new Vector2(0f+fMargin,y_srt),new Vector2(1.0f-fMargin,y_max));
                        rob.localLayer=0.2f;
                        sub++;
                        bab++;
                     }
                     break;
               }
            } else {
               if(firstIsContainer) {
                  switch(align) {
                     case LayoutAlign.LeftToRight:
                        // Outside fit mode the container spans the F-1 unit cells the items
                        // occupy; RightToLeft cells run leftward from 0, hence the negative start,
                        // and TopToBottom adds 4 margins of height to cover the 2-margin shift
                        // applied to each item below.
                        gr.LocalBounds=new FloatRectangle(new Vector2(0,0),new Vector2(F-1.0f,1.0f));
                        break;
                     case LayoutAlign.RightToLeft:
                        gr.LocalBounds=new FloatRectangle(new Vector2(-(F-2.0f),0),new Vector2(1.0f,1.0f));
                        break;
                     case LayoutAlign.TopToBottom:
                        gr.LocalBounds=new FloatRectangle(new Vector2(0,0),new Vector2(1.0f,F-1.0f+fMargin*4));
                        break;
                  } gr.localLayer=0.1f;
                  bab++;
               }
               switch(align) {
                  case LayoutAlign.LeftToRight:
                     while(bab<base_) {
                        GUIElement rob=grand[bab];
                        // Item sub fills unit cell sub, inset by half a margin horizontally and a
                        // full margin vertically.
                        rob.LocalBounds=new FloatRectangle(new Vector2(sub+0.5f*fMargin,0f+fMargin),new Vector2(sub+1-0.5f*fMargin,1.0f-fMargin));
                        rob.localLayer=0.2f;
                        sub++;
                        bab++;
                     }
                     break;
                  case LayoutAlign.RightToLeft:
                     while(bab<base_) {
                        GUIElement rob=grand[bab];
                        rob.LocalBounds=new FloatRectangle(new Vector2(-sub+0.5f*fMargin,0f+fMargin),new Vector2(-sub+1-0.5f*fMargin,1.0f-fMargin));
                        rob.localLayer=0.2f;
                        sub++;
                        bab++;
                     }
                     break;
                  case LayoutAlign.TopToBottom:
                     while(bab<base_) {
                        GUIElement rob=grand[bab];
                        // Each vertical cell is pushed down by 2*fMargin beyond the usual
                        // half-margin inset.
                        rob.LocalBounds=new FloatRectangle(new Vector2(0f+fMargin,sub+0.5f*fMargin+fMargin*2.0f),new Vector2(1.0f-fMargin,sub+1-0.5f*fMargin+fMargin*2.0f));
                        rob.localLayer=0.2f;
                        sub++;
                        bab++;
                     }
                     break;
               }
            }
         }
         // Runs after every child's LocalBounds has been set here.
         base.Arrange();
      }
   }
}
