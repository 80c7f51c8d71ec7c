using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
  // ------------------------------------------- thing

  // a thing is something that exists in the world/space of the multiverse
  // usually it's represented by a template file somewhere in the depths of the game data directories.
  // For example, data/enemy/satyr.kvpt
  // 
  // But lots of game entities use them, jitterblob, the knights, the honey bees.
  // 
  // The spawn template is the stuff that goes into the map file, which the spawner reads to find and spawn all the things.
  // (which is above all, just a set of instructions of how to build the same thing you see on this screen you're reading this code with...)
  // 
  // An instance is a spawned thing instance. it may also have a few extra properties like which player has it, etc.
  //
  public abstract class Thing
  {
    // thing's file name from which it was built/spawned. as spawned, it contained this info, but now the 
    // .Animation, .Bouncy, etc, should already have been spawned from their own template files, so all we really need now
    // is a string and null-able resources to know what template built this instance.
    public string templateID;

    public string name = "Some Thing";

    public SpawnTemplate spawnTemplate; // saved to blueprints, so a mash of jitterblobs can also remember redblobs, eggblobs, etc

    protected MapLayer mapLayer; // nullable. not all things are based on a map layer I guess... ocean waves

    // we need to get these items' positions correctly, so we have to ask this info again, sometimes,
    // when this thing's movement is needed. :(
    protected Vector3 myPosition = Vector3.Zero;
    public Vector3 toWigglyOrigin = Vector3.Zero;
    protected ABouncy myBouncy;
    public float bounceT = 0;
    public static readonly float bounceDuration = 0.2f;
    public static readonly float bounceHeightScreenRatio = 0.005f;
    // ^ for things which usually bounce, ask them to do it now, while basically having the same state? Aww...
    //   yes. because the state is 'where you are', and it's gotta be used by both of them...

    protected AnimPlayer myWiggly;
    protected float wigglyScale = 1.0f;
    public bool isAnimDirectional = true; // overridable by non-directional animations, like boomstick, weapons, etc...

    protected Vector3 lastUnchangedPosition = Vector3.Zero;
    protected bool hasPositionChanged = true;

    protected bool isSpawned;

    public Player interactingPlayer;

    protected bool pendingReturnToDefaultFacingAfterScript = false;


    #region public interface

    public MapLayer MapLayer
    {
      get { return mapLayer; }
      set
      {
        mapLayer = value;
      }
    }

    public bool IsSpawned { get { return isSpawned; } }

    public ABouncy Bouncy { get { return myBouncy; } }
    public AnimPlayer Wiggly { get { return myWiggly; } }


    public Vector3 Position
    {
      get
      {
        return myPosition;
      }
      set
      {
        myPosition = value;

        // if I have a wiggly, and a bouncy, remember to put the bouncy here too...
        if (myBouncy != null)
        {
          // Keeps the physics body in step with the position, with Z stored as its height.
          myBouncy.position = myPosition.GetXy();
          myBouncy.height = myPosition.Z;
        }
      }
    }

    protected Vector2 faceDirection = Vector2.UnitX;
    protected Vector2 defaultFaceDirection = Vector2.UnitX;

    public Vector2 FaceDirection
    {
      get { return faceDirection; }
      set
      {
        Vector2 lastFace = faceDirection;

        Vector2 newFace = value;
        // A vector too short to normalize keeps the previous facing instead of becoming zero.
        newFace.SafeNormalize(0.001f, lastFace);

        faceDirection = newFace;
        // Setting facing through the property also makes it the default that ReturnToDefaultFacing
        // restores.
        defaultFaceDirection = newFace;
      }
    }

    public Vector2 WigglyScreenOrigin
    {
      get
      {
        if (myWiggly.currentAnimation == Dude.placeholderWiggle)
          return Camera.WorldToPixel(myPosition + new Vector3(-1, -1, 0)); // the -1s are just a little nudge, so the animation doesn't go in the top left (mostly by 1 pixel).

        return Camera.WorldToPixel(myPosition + toWigglyOrigin);
      }
    }
    public float WigglyDepth
    {
      get
      {
        return Camera.WorldToDrawDepth(myPosition + new Vector3(0, 0, 1));
      }
    }

    public Player InteractingPlayer { get { return interactingPlayer; } }

    public float pitch = 1; // 1 is the normal pitch
    public object customData = null; // data a script keeps on this thing

    /// <summary>
    /// Every Thing in the world but the player.
    /// </summary>
    public static IEnumerable<Thing> allExtantExcludingPlayer { get { return World.Everything.Where(t => t != Player.ThePlayer); } }

    public float fade = 1;
    public float fadeGoal = 1;
    public float fadeDuration = 0.5f;
    public bool isShattered = false;
    #endregion

    public virtual void Update()
    {
      UpdateFade();

      if (bounceT > 0)
        bounceT = Math.Max(0, bounceT - Game.FrameDeltaTime / bounceDuration);

      // set the hasPositionChanged value
      if (Vector3.DistanceSquared(lastUnchangedPosition, myPosition) > float.Epsilon)
      {
        hasPositionChanged = true;
        lastUnchangedPosition = myPosition;
      }
      else
        hasPositionChanged = false;
    }

    public float GetDrawPlaneY()
    {
      // A physics body pushes the sort plane forward by 2.5 radii; without one a fixed 0.5 is
      // used.
      return myPosition.Y + ((Bouncy != null) ? 2.5f * Bouncy.radius : 0.5f);
    }

    public virtual void Draw()
    {
      if (isSpawned && fade > float.Epsilon && myWiggly != null)
      {
        myWiggly.drawDepth = WigglyDepth;
        myWiggly.drawScale = Camera.Zoom * wigglyScale;

        float drawPlaneValue = hasCustomDrawPlane ? customDrawPlaneValue : GetDrawPlaneY();
        bool customDrawPlaneIsZ = hasCustomDrawPlane ? isCustomDrawPlaneZ : false;

        IsoRender.ShadowMode shadowMode = IsoRender.ShadowMode.FullyLit;
        // The shade test runs on every frame, moving or still, so a standing thing keeps its
        // shading.
        if (mapLayer != null)
        {
          Vector3 pseudoPosition = myPosition;
          // The test uses the layer's Z, while the height check uses the real Z, so only
          // placements at least one unit above the feet can shade.
          pseudoPosition.Z = mapLayer.z;

          foreach (var placement in mapLayer.freePlacements)
            if (placement.mySelf.autoHideIfObscuringPlayer)
              if (myPosition.Z + 1 <= placement.TileBounds.MaxZ)
                if (placement.mySelf.DetectOverlappingShadow(pseudoPosition, placement.location.ToVector3()))
                {
                  shadowMode = IsoRender.ShadowMode.FullyShaded;
                  break;
                }
        }

        Vector2 screenOrigin = WigglyScreenOrigin;

        if (bounceT > float.Epsilon)
          screenOrigin.Y = screenOrigin.Y - TheGraphics.ViewportBounds.Height * bounceHeightScreenRatio * (float)Math.Sin(bounceT * Math.PI);

        Vector3 drawPlaneNormal = customDrawPlaneIsZ ? Vector3.UnitZ : Vector3.UnitY;
        DrawInWorld(screenOrigin, drawPlaneNormal, drawPlaneValue, shadowMode);
      }
    }

    public virtual void DrawInWorld(Vector2 screenOrigin, Vector3 drawPlaneNormal, float drawPlaneValue, IsoRender.ShadowMode shadowMode)
    {
      if (isAnimDirectional)
      {
        bool flipXZ = false;
        int directionalFrameIndex = GetCurrentAnimationFrameIndex(out flipXZ);
        myWiggly.currentAnimation.DrawFrameInWorld(directionalFrameIndex, screenOrigin, new Vector2(myWiggly.drawScale, myWiggly.drawScale), Color.White, fade, drawPlaneNormal, drawPlaneValue, flipXZ, false, true, shadowMode);
      }
      else
      {
        if (isShattered)
          myWiggly.DrawInWorldShattered(screenOrigin, drawPlaneNormal, drawPlaneValue, shadowMode, fade);
        else
          myWiggly.DrawInWorld(screenOrigin, drawPlaneNormal, drawPlaneValue, shadowMode, fade);
      }
    }

    public static int GetDirectionalFrameIndex(Vector2 faceDirection, Animation anim, out bool flipX)
    {
      flipX = false;

      int directionCount = 6;
      // Splits the full circle into six 60-degree sectors; atan2 lies in -pi..pi, so negative
      // sectors wrap, e.g. -1 becomes 5.
      float floatIndex = (float)(Math.Atan2(faceDirection.Y, faceDirection.X) / (2 * Math.PI) * directionCount);
      int intIndex = (int)Math.Round(floatIndex) % directionCount;
      if (intIndex < 0)
        intIndex += directionCount;

      int directionalFrameIndex = intIndex;
      // Three-frame animations cover six directions by mirroring: sectors 2, 3 and 5 reuse frames
      // 1, 0 and 2 flipped.
      if (anim.FrameCount == 3)
      {
        switch (intIndex)
        {
          case 0:
          case 1: break;
          case 2: directionalFrameIndex = 1; flipX = true; break;
          case 3: directionalFrameIndex = 0; flipX = true; break;
          case 4: directionalFrameIndex = 2; break;
          case 5: directionalFrameIndex = 2; flipX = true; break;
        }
      }
      // Clamped so animations with fewer frames than directions never index past their last frame.
      directionalFrameIndex = TheMath.Limit(directionalFrameIndex, 0, anim.FrameCount - 1);
      return directionalFrameIndex;
    }

    protected int animatedFaceDirection;
    protected float lastFaceChangeTime;
    public virtual int GetCurrentAnimationFrameIndex(out bool flipX)
    {
      flipX = false;

      if (isAnimDirectional)
      {
        int directionCount = 6;
        float floatIndex = (float)(Math.Atan2(faceDirection.Y, faceDirection.X) / (2 * Math.PI) * directionCount);
        int intIndex = (int)Math.Round(floatIndex) % directionCount;
        if (intIndex < 0)
          intIndex += directionCount;

        if (intIndex != animatedFaceDirection)
          if (Game.CurrentTime > lastFaceChangeTime + 0.3f) // you have to 'linger' somewhere for the animation face to change... to avoid crazy flickering
          {
            animatedFaceDirection = intIndex;
            lastFaceChangeTime = (float)Game.CurrentTime;
          }

        int directionalFrameIndex = animatedFaceDirection;
        if (myWiggly.currentAnimation.FrameCount == 3)
        {
          switch (animatedFaceDirection)
          {
            case 0:
            case 1: break;
            case 2: directionalFrameIndex = 1; flipX = true; break;
            case 3: directionalFrameIndex = 0; flipX = true; break;
            case 4: directionalFrameIndex = 2; break;
            case 5: directionalFrameIndex = 2; flipX = true; break;
          }
        }
        directionalFrameIndex = TheMath.Limit(directionalFrameIndex, 0, myWiggly.currentAnimation.FrameCount - 1);
        return directionalFrameIndex;
      }
      else
        return myWiggly.CurrentAnimationFrameIndex;
    }

    public int CurrentAnimationFrameIndex
    {
      get
      {
        bool fakeFlipX = false;
        return GetCurrentAnimationFrameIndex(out fakeFlipX);
      }
    }

    public virtual void DebugDraw()
    {
    }

    public virtual void OnSpawn(SpawnPoint spawnPoint)
    {
      this.templateID = spawnPoint.id;
      this.mapLayer = spawnPoint.mapLayer;

      float spawnZ = mapLayer != null ? mapLayer.z : 0;
      this.myPosition = Vector3.FromXyAndZ(spawnPoint.position, spawnZ);
      float faceMag = spawnPoint.facing.Length();
      // A facing shorter than 0.001 is ignored and the previous facing kept.
      if (faceMag > 0.001f)
      {
        this.faceDirection = spawnPoint.facing / faceMag;
        this.defaultFaceDirection = faceDirection;
      }

      if (myBouncy != null)
      {
        myBouncy.height = spawnZ;
        myBouncy.position = spawnPoint.position;

        // Registering with the global lists is what makes physics and animation update this thing;
        // OnDespawn must remove the same objects.
        Physics.theBouncies.Add(myBouncy);
      }
      if (myWiggly != null)
      {
        AnimPlayer.theWigglies.Add(myWiggly);
      }

      isSpawned = true;

      World.Everything.Add(this);
    }

    public virtual void OnDespawn()
    {
      World.Everything.Remove(this);
      isSpawned = false;

      if (myWiggly != null)
      {
        AnimPlayer.theWigglies.Remove(myWiggly);
      }
      if (myBouncy != null)
      {
        Physics.theBouncies.Remove(myBouncy);
      }
    }

    // assuming this eats the memory
    public virtual void Unload()
    {
      // Unload requires OnDespawn first so no global list still holds this thing.
      if (isSpawned)
        throw new Exception("program is unloading a thing before it is despawned? who made this crap?");
    }


    // tests the wiggly box only...
    // actually, should we test bouncy subset of the wiggly bounds?
    public FloatRectangle GetDrawBounds()
    {
      if (myWiggly != null)
      {
        float zoom = Camera.Zoom * wigglyScale;

        if (isAnimDirectional)
          return myWiggly.currentAnimation.GetDrawBounds(CurrentAnimationFrameIndex, WigglyScreenOrigin, new Vector2(zoom, zoom), false, false, false, false); // directionality?
        else
          return myWiggly.GetDrawBounds(WigglyScreenOrigin, zoom);
      }
      else
      {
        Vector2 pos = Camera.WorldToPixel(myPosition);
        return new FloatRectangle(pos, pos);
      }
    }

    public FloatRectangle GetLocalDrawBoundsNoZoom()
    {
      if (myWiggly != null)
      {
        Vector2 origin = Camera.WorldOffsetToViewNoZoom(toWigglyOrigin); // note local, not screen...
        return myWiggly.GetDrawBounds(origin, wigglyScale);
      }

      return new FloatRectangle(Vector2.Zero, Vector2.Zero);
    }

    public virtual bool TestMouseOver()
    {
      FloatRectangle bounds = GetDrawBounds();
      // A 15-pixel margin makes small sprites easier to hover.
      bounds.ExpandBy(15, true);
      return Intersect.PointRectangle(Mouse.pos, bounds);
    }

    public virtual void TryInteract(Player player)
    {
      // Switching players ends the old interaction first, which notifies the previous player.
      if (player != interactingPlayer)
        EndInteract();

      interactingPlayer = player;
    }

    public virtual bool TryBreakInteract(Player player)
    {
      return true; // decided to honor it.
    }
    public virtual void EndInteract()
    { // default: overriders must call this.
      if (interactingPlayer != null)
        interactingPlayer.OnInteractingThingIsDoneWithMe(this);

      interactingPlayer = null;
    }

    public virtual void TeleportToRefPoint(RefPoint rp)
    {
      if (rp != null)
      {
        MapLayer = rp.mapLayer;
        // Reads rp.mapLayer.z, so a reference point needs a map layer.
        Position = Vector3.FromXyAndZ(rp.position, rp.mapLayer.z);
        FaceDirection = rp.facing;

        if (rp.hasCustomPlane)
          SetCustomDrawPlane(rp.customPlane);
        else
          ClearCustomDrawPlane();
      }
    }

    public void ReturnToDefaultFacing()
    {
      faceDirection = defaultFaceDirection;
    }

    public void FacePosition(Vector3 pos, bool setDefaultToo = false)
    {
      // don't decouple it yetm, do that in derived classes, if you don't want the height to be compared
      Vector2 worldDirection = pos.GetXy() - myPosition.GetXy();
      float getNormalMag = worldDirection.Length();
      // A target at the same spot leaves the facing unchanged.
      if (getNormalMag > 1e-5)
      {
        faceDirection = worldDirection / getNormalMag;

        if (setDefaultToo)
          defaultFaceDirection = faceDirection;
      }
    }

    public virtual void PlayAnimation(Animation animation, LoopMode loopMode)
    {
      if (animation != null)
      {
        // Explicit animations switch off directional frame selection; nothing here turns it back
        // on.
        isAnimDirectional = false;
        myWiggly.PlayNow(animation, loopMode, null);
      }
    }

    public void UpdateFade()
    {
      // Zero duration or script skipping jumps straight to the goal.
      if (fadeDuration > float.Epsilon && !Script.isSkipping)
      {
        float goal = TheMath.Limit(fadeGoal, 0, 1);

        if (fade < goal)
          fade = TheMath.Limit(fade + Game.FrameDeltaTime / fadeDuration, 0, fadeGoal);
        else if (fade > goal)
          fade = TheMath.Limit(fade - Game.FrameDeltaTime / fadeDuration, fadeGoal, 1);
        else
          fade = fadeGoal;
      }
      else
        fade = fadeGoal;
    }
    public bool IsFadingComplete { get { return fade == fadeGoal; } }

    public void FadeOut(float duration = 0.5f)
    {
      if (duration > float.Epsilon)
      {
        fadeDuration = duration;
        fadeGoal = 0;
      }
      else
      {
        fade = fadeGoal = 0;
        fadeDuration = 0;
      }
    }

    public void FadeIn(float duration = 0.5f)
    {
      if (duration > float.Epsilon)
      {
        fadeDuration = duration;
        fadeGoal = 1;
      }
      else
      {
        fade = fadeGoal = 1;
        fadeDuration = 0;
      }
    }

    public void CutToFadeValue(float value)
    {
      fadeGoal = fade = TheMath.Limit(value, 0, 1);
      fadeDuration = 0;
    }


    // draw plane stuff

    protected bool hasCustomDrawPlane;
    protected float customDrawPlaneValue;
    protected bool isCustomDrawPlaneZ;


    public void SetCustomDrawPlane(float planeValue, bool isZ = false)
    {
      hasCustomDrawPlane = true;
      customDrawPlaneValue = planeValue;
      isCustomDrawPlaneZ = isZ;
    }

    public void ClearCustomDrawPlane()
    {
      hasCustomDrawPlane = false;
    }

    public void SetCustomDrawPlaneInFrontOf(Model.Placement placement)
    {
      if (placement.mySelf != null)
      {
        // Sorts two nudge steps past the placement's own nudge at its far Y edge, so this thing
        // draws in front of it.
        float customPlaneValue = placement.TileBounds.MaxY + (placement.mySelf.myPiece.depthNudge + 2) * MapDraw.depthPerNudge;
        SetCustomDrawPlane(customPlaneValue);
      }
    }

    public void SetCustomDrawPlaneInFrontOf(string layerName, string placementNameSubstring)
    {
      Model.Placement otherPlacement = Map.GetModelPlacement(layerName, placementNameSubstring);
      if (otherPlacement.mySelf != null)
        SetCustomDrawPlaneInFrontOf(otherPlacement);
    }

    public void DoBounce()
    {
      bounceT = 1;
    }
  }
}
