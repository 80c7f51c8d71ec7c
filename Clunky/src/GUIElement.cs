using System;
using System.Linq;

namespace Clunky
{
  public delegate string GetStringDelegate();
  public delegate bool GetBoolDelegate();

  // ------------------------------------------- gui elements

  public class GUIElement : Tree<GUIElement>
  {
    bool isShown = true;
    bool isEnabled = true;
    // for fancy gizmos, this value might not make sense, so use IsMouseOver in artsy code unless you know what you're doing.
    bool isMouseOver;
    bool isMouseOverDescendant;
    bool isPressed;

    // this isn't just about what the local bounds pass into this thing.
    // 0-1 means you pass 50% of the width into this element.
    // -1,0-1,1 means you pass 50% past the right border.
    // Basically it's 'localWindow' for things you pass into this element.
    FloatRectangle localBounds = new FloatRectangle
    (
      new Vector2(0, 0),
      new Vector2(1, 1)
    );

    bool isSolid; // defaults to false. You can set this to true so that the element blocks mouse clicks to things you draw in the same place.

    public float localLayer = 0.5f; // between 0 and 1, just like z-coordinates, but local to a gui element's bounds... :(

    object context;

    #region events

    // these events get called when the element is pressed down and pressed up, even if one of its descendants takes input.
    // Down is called if the Press didn't start outside earlier. so while Down means you can begin an automatic drag on the object,
    // Release means the mouse is definitely released no matter what before this was fired.

    protected virtual void OnPressDown()
    {
    }
    protected virtual void OnPressDownWhileDisabled()
    {
    }
    protected virtual void OnPressRelease()
    {
    }
    protected virtual void OnWheelOver(float increment)
    {
    }
    // Press elsewhere means there was a mouse click but no element had mouseover to steal it. I guess you could implement
    // a modal window by covering the whole screen with a clickable button/window and capturing the Press elsewhere event. I think that works.
    protected virtual void OnPressElsewhere()
    {
    }
    protected virtual void OnMouseOver()
    {
    }
    protected virtual void OnMouseAway()
    {
    }

    // Baby events get called on the parent, not the child. They notify that something is either pressed or released in a baby.
    protected virtual void OnPressDownBaby(GUIElement baby)
    {
    }
    protected virtual void OnPressReleaseBaby(GUIElement baby)
    {
    }

    // For parents only, this function decides if the event been detected by us OR the child
    // if false then mouseover is false regardless. you need to override this to still achieve 
    protected virtual bool DetectMouseOverBabiesOutsideMyself()
    {
      return true;
    }


    // shown, enabled checks and changes, which also notifies via the events

    protected virtual bool CanShow()
    {
      return true;
    }
    protected virtual bool CanHide()
    {
      return true;
    }
    protected virtual void OnShown()
    {
    }
    protected virtual void OnHidden()
    {
    }
    protected virtual bool CanEnable()
    {
      return true;
    }
    protected virtual bool CanDisable()
    {
      return true;
    }
    protected virtual void OnEnabled()
    {
    }
    protected virtual void OnDisabled()
    {
    }
    protected virtual void OnResized()
    {
    }
    #endregion

    #region public interface

    public bool IsShown { get { return isShown; } }
    public bool IsEnabled { get { return isEnabled; } }
    public bool IsSolid // if a rectangle is solid, you cannot click through it, nor can you drag clicks past it. so clicks are blocked from being detectable below it, even if not over it.
    {
      get { return isSolid; }
      set { isSolid = value; }
    }
    public bool IsMouseOver { get { return isMouseOver; } }
    public bool IsMouseOverDescendant { get { return isMouseOverDescendant; } }
    public bool IsPressed { get { return isPressed; } }

    public FloatRectangle LocalBounds
    {
      get
      {
        return localBounds;
      }
      set
      {
        localBounds = value;
        OnResized();
      }
    }

    // handling this is totally optional
    public virtual object Context
    {
      get
      {
        return context;
      }
      set
      {
        context = value;
      }
    }

    public FloatRectangle ComputeBounds(FloatRectangle mamaBounds)
    {
      return MamaToScreenBounds(localBounds, mamaBounds);
    }

    public FloatRectangle ComputeBounds()
    {
      return MamaToScreenBounds(localBounds);
    }

    // you first make a linear mapping from full 0 to 1 range to the given local bounds created by giving 4 numbers between 0 and 1 like x0,y0,x1,y1.
    // but then, all the rectangles you have in canvas space map nonlinearly with that. you would have to map the parent further into the more real 'mamaBounds' here, etc.
    // it's a bit of an odd standard you're picking up here. haven't found a good way around it yet...
    // for ease of use though, you can use MamaToScreenBounds(), which does everything for you anyway, just sets the final bounds of the element, if you need that.
    public static FloatRectangle MamaToScreenBounds(FloatRectangle bounds, FloatRectangle mamaScreenBounds)
    {
      // I think we need to convert the local bounds to mama screen bounds, not just to the local 01 space
      bounds.corner0.X = TheMath.Lerp(mamaScreenBounds.corner0.X, mamaScreenBounds.corner1.X, bounds.corner0.X);
      bounds.corner0.Y = TheMath.Lerp(mamaScreenBounds.corner0.Y, mamaScreenBounds.corner1.Y, bounds.corner0.Y);
      bounds.corner1.X = TheMath.Lerp(mamaScreenBounds.corner0.X, mamaScreenBounds.corner1.X, bounds.corner1.X);
      bounds.corner1.Y = TheMath.Lerp(mamaScreenBounds.corner0.Y, mamaScreenBounds.corner1.Y, bounds.corner1.Y);

      return bounds;
    }

    public FloatRectangle MamaToScreenBounds(FloatRectangle bounds)
    {
      GUIElement parent = Mama;

      while (parent != null)
      {
        FloatRectangle mamaBounds = parent.LocalBounds;
        bounds.corner0.X = TheMath.Lerp(mamaBounds.corner0.X, mamaBounds.corner1.X, bounds.corner0.X);
        bounds.corner0.Y = TheMath.Lerp(mamaBounds.corner0.Y, mamaBounds.corner1.Y, bounds.corner0.Y);
        bounds.corner1.X = TheMath.Lerp(mamaBounds.corner0.X, mamaBounds.corner1.X, bounds.corner1.X);
        // Each pass maps the rectangle from a parent's 0-1 space into that parent's own local
        // bounds, walking outward until there is no parent; the order matters because lerps do not
        // commute across levels.
        bounds.corner1.Y = TheMath.Lerp(mamaBounds.corner0.Y, mamaBounds.corner1.Y, bounds.corner1.Y);

        parent = parent.Mama;
      }

      // After all ancestors are applied the result is still in 0-1 screen units, so it is finally
      // stretched over the viewport. With local (0.5,0,1,1) under a parent at (0,0,0.5,1) on an
      // 800-wide viewport, x becomes 0.25..0.5 then 200..400 pixels.
      FloatRectangle screenBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
      bounds.corner0.X = TheMath.Lerp(screenBounds.corner0.X, screenBounds.corner1.X, bounds.corner0.X);
      bounds.corner0.Y = TheMath.Lerp(screenBounds.corner0.Y, screenBounds.corner1.Y, bounds.corner0.Y);
      bounds.corner1.X = TheMath.Lerp(screenBounds.corner0.X, screenBounds.corner1.X, bounds.corner1.X);
      bounds.corner1.Y = TheMath.Lerp(screenBounds.corner0.Y, screenBounds.corner1.Y, bounds.corner1.Y);

      return bounds;
    }

    public Vector2 LocalToScreen(Vector2 pos)
    {
      // Unlike MamaToScreenBounds this starts at the element itself and never applies the
      // viewport, so the result stays in normalized root space rather than pixels.
      GUIElement parent = this;
      while (parent != null)
      {
        FloatRectangle localBounds = parent.LocalBounds;
        pos.X = TheMath.Lerp(localBounds.corner0.X, localBounds.corner1.X, pos.X);
        pos.Y = TheMath.Lerp(localBounds.corner0.Y, localBounds.corner1.Y, pos.Y);

        parent = parent.Mama;
      }

      return pos;
    }

    // used to make use of local bounds smarter when dealing with complex canvas layout. gets you from [0,0]-[1,1] local coords to real-dimensions based on your themed/padded layout.
    public Vector2 ScreenToLocal(Vector2 pos)
    {
      return ScreenToLocal(pos, ComputeBounds());
    }

    // used to make use of local bounds smarter when dealing with complex canvas layout
    public Vector2 ScreenToLocal(Vector2 pos, FloatRectangle screenBounds)
    {
      pos -= screenBounds.TopLeft;
      // A zero or negative size collapses the coordinate to 0 instead of dividing by zero.
      pos.X = screenBounds.Width > 0 ? pos.X / screenBounds.Width : 0;
      pos.Y = screenBounds.Height > 0 ? pos.Y / screenBounds.Height : 0;

      return pos;
    }

    // basically it makes the draw depth for descendants normalized to be between the parent's draw depth,
    // after counting the number of babies + the parent's draw depth, so that no baby is compared as deeper than any other baby.
    // based on the local layer draw depths... basically counting how many others there are in the list that are closer in depth than you.
    // also lerps the parent's local depth by the baby's relative z order so that there's no arbitrary z fighting. Basically babies are 'placed' around the parent
    // on the innards of a sphere that extends from the viewer.
    public float ComputeLayer()
    {
      // The walk starts from this element's layer and, at each level, ranks the current node among
      // its siblings by localLayer, narrowing a 0-1 slot inside the parent's slot.
      float minDepth = localLayer;
      GUIElement parent = Mama;

      // count from 0 to 1
      float minDepthNormalizedLower = 0;
      float minDepthNormalizedUpper = 1;

      while (parent != null)
      {
        if (parent.Babies.Count() > 0)
        {
          // Starts at 1 so slot 0 stays reserved below every baby; equal layers share a rank, so
          // siblings with the same localLayer get the same slot.
          int numInPathBelow = 1;
          foreach (var baby in parent.Babies)
          {
            if (baby.localLayer < minDepth)
              ++numInPathBelow;
          }

          // With 3 babies and this one having 1 sibling lower, numInPathBelow is 2, giving the
          // slot 2/4..3/4 of the parent's range.
          float tLower = (float)numInPathBelow / (float)(parent.Babies.Count() + 1);
          float tUpper = (float)(numInPathBelow + 1) / (float)(parent.Babies.Count() + 1);

          float nextMinLower = TheMath.Lerp(tLower, tUpper, minDepthNormalizedLower);
          float nextMinUpper = TheMath.Lerp(tLower, tUpper, minDepthNormalizedUpper);

          minDepthNormalizedLower = nextMinLower;
          minDepthNormalizedUpper = nextMinUpper;
        }

        // The next level up ranks the parent, not this element, among its own siblings.
        minDepth = parent.localLayer;

        parent = parent.Mama;
      }

      int totalBabyOnlyNum = Babies.Count();
      // Own babies need room inside this slot, so the element takes the midpoint of the first
      // 1/(n+1) piece; with no babies that is the lower half of the slot.
      float lowestThisShouldEverBecome = TheMath.Lerp(minDepthNormalizedLower, minDepthNormalizedUpper, 1f / (totalBabyOnlyNum + 1));
      return TheMath.Lerp(minDepthNormalizedLower, lowestThisShouldEverBecome, 0.5f);
    }

    // public interface functions intended to set the above values behind the scenes

    public void Show()
    {
      if (CanShow())
      {
        isShown = true;
        OnShown();
      }
    }

    /// <summary>
    /// Clears hover and press state without touching isShown, so a descendant keeps its own shown
    /// flag and reappears when the ancestor is shown again.
    /// </summary>
    public void OnFamilyHide()
    {
      bool wasMouseOver = isMouseOver;

      isPressed = false;
      isMouseOver = false;
      isMouseOverDescendant = false;

      // OnMouseAway only fires if hover was actually set, so hiding never sends an away without a
      // prior over.
      if (wasMouseOver)
        OnMouseAway();

      if (Babies != null)
        foreach (var baby in Babies)
          baby.OnFamilyHide();
    }

    public void Hide()
    {
      if (CanHide())
      {
        bool wasMouseOver = isMouseOver;

        isShown = false;
        isPressed = false;
        isMouseOver = false;
        isMouseOverDescendant = false;

        OnHidden();

        // State is cleared before the callbacks so handlers observe the element as already hidden
        // and unpressed.
        if (wasMouseOver)
          OnMouseAway();

        if (Babies != null)
          foreach (var baby in Babies)
            baby.OnFamilyHide();
      }
    }

    public void Enable()
    {
      if (CanEnable())
      {
        isEnabled = true;
        OnEnabled();
      }
    }

    public void Disable()
    {
      if (CanDisable())
      {
        isEnabled = false;
        // A press cannot survive disabling; otherwise a later release would fire on a disabled
        // element.
        isPressed = false;

        OnDisabled();
      }
    }

    // stuff you might override, basically component based style

    // override this if you don't want the default horizontal/vertical child layout.
    public virtual void Arrange()
    {
      if (isShown)
        foreach (var baby in Babies)
          baby.Arrange();
    }

    // override this for drawing, but in general you draw bottom up. BUT you CAN draw top down as well, as long as you draw locally and then recursively down the hierarchy rather than inline
    // with thist loop.
    public virtual void Draw()
    {
      if (isShown)
        foreach (var baby in Babies)
          baby.Draw();
    }

    public virtual void Animate()
    {
      if (isShown)
        foreach (var baby in Babies)
          baby.Animate();
    }
    #endregion

    #region internal mechanisms

    public void ProcessInput()
    {
      ProcessInput(TheGraphics.ViewportBounds.ToFloatRectangle(), false);
    }

    protected virtual bool DetectMouseOver(bool isOverBounds)
    {
      if (isSolid)
        return isOverBounds;
      return false;
    }

    bool ProcessInput(FloatRectangle mamaBounds, bool inputTaken)
    {
      // unlike drawing or arranging, you don't check isShown and early out at the end of the child loop... you early out before all of it.
      if (!isShown)
        return false; // pass input untaken

      // compute screen bounds
      FloatRectangle bounds = ComputeBounds(mamaBounds);

      // still record these values even if it's an invisible element 
      MouseState mouse = MouseState.GetCurrent();

      GUIElement positiveChild = null;

      // mouse events don't go through at all unless you are over yourself.
      bool localIsOver = Intersect.PointRectangle(Mouse.pos, bounds);
      // Once a sibling or ancestor has claimed the mouse, this element cannot become mouse-over
      // even if the cursor is inside its bounds.
      bool isMouseOverNow = !inputTaken && DetectMouseOver(localIsOver);

      // if you here are mouseover, you pass the input into your babies recursively
      if (isEnabled)
      {
        // should we detect anything in our children?
        // should we detect a baby getting mouseover but us not getting mouseover?
        // should we still detect a baby positive after we are positive?
        bool shouldDetectMouseOver = isMouseOverNow || (!inputTaken && DetectMouseOverBabiesOutsideMyself());

        // Babies are visited last-adopted first, which is the topmost in draw order, so the front
        // element gets first claim on the mouse.
        foreach (var baby in Babies.Reverse())
        {
          // Every baby still runs so it can update and clear its own hover state, but after one
          // has claimed input the rest are told input is taken.
          if (baby.ProcessInput(bounds, !shouldDetectMouseOver)) // only let the first baby claim responsibility
            if (shouldDetectMouseOver)
              if (positiveChild == null) // only grab the first
              {
                positiveChild = baby;
                shouldDetectMouseOver = false;
              }
        }

        // A parent counts as hovered through a claiming baby only if it allows detection outside
        // itself.
        isMouseOverNow = isMouseOverNow || (DetectMouseOverBabiesOutsideMyself() && (positiveChild != null));
      }

      ProcessInputNoRecurse(isMouseOverNow, localIsOver, positiveChild);

      // return value
      return isMouseOverNow || (positiveChild != null);
    }

    private void ProcessInputNoRecurse(bool isMouseOverNow, bool isOverBounds, GUIElement babyTookInput)
    {
      isMouseOverDescendant = (babyTookInput != null);

      // do mouseover, press and release events here
      if (isMouseOverNow)
      {
        if (!isMouseOver)
        {
          isMouseOver = true;
          OnMouseOver();
        }
      }
      else if (isMouseOver)
      {
        isMouseOver = false;
        isPressed = false;

        // No away event when hover moved to a baby, so a container does not flicker away while the
        // cursor is over its child.
        if (babyTookInput == null)
          OnMouseAway();
      }

      // Wheel uses the raw bounds, not the hover claim, so overlapping elements all get the
      // scroll. One standard notch of 120 gives an increment of 1.
      if (isOverBounds && Mouse.mouseState.ScrollWheelValue != Mouse.previousState.ScrollWheelValue)
      {
        OnWheelOver((Mouse.mouseState.ScrollWheelValue - Mouse.previousState.ScrollWheelValue) / (120.0f));
      }

      if (isMouseOverNow)
      {
        if (Mouse.LBP())
        {
          if (isEnabled)
          {
            if (!isPressed)
            {
              isPressed = true;

              // The press is reported once per press, either to this element or as a baby event,
              // never both.
              if (babyTookInput == null)
                OnPressDown();
              else
                OnPressDownBaby(babyTookInput);
            }
          }
          else
          {
            // clicking on a disabled button
            OnPressDownWhileDisabled();
          }
        }
        else if (isPressed && (!Mouse.LBHeld() || (!isEnabled)))
        {
          isPressed = false;

          if (isEnabled)
          {
            if (babyTookInput == null)
              OnPressRelease();
            else
              OnPressReleaseBaby(babyTookInput);
          }
        }
      }
      else if (Mouse.LBP() && (babyTookInput == null) && isEnabled)
      {
        OnPressElsewhere();
      }
    }


    public void ArtificialClick()
    {
      // Fires the events directly without touching isPressed or checking enabled or shown state.
      OnPressDown();
      OnPressRelease();
    }

    public void ArtificialMouseOver()
    {
      if (!isMouseOver)
      {
        isMouseOver = true;
        OnMouseOver();
      }
    }

    public void ArtificialMouseAway()
    {
      if (isMouseOver)
      {
        isMouseOver = false;
        OnMouseAway();
      }
    }
    #endregion

    // can be set, not final, but usually not changed.
    public GetStringDelegate getToolTip;
  }

}
