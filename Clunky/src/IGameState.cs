/*
 * Base class for game states: every lifecycle, update, draw and map hook is a virtual no-op that
 * subclasses override as needed, and both "allow beneath" properties default to false. IsTopState
 * and IsOnStack look this instance up in the state stack held by Game.
 */
using System;
using System.IO;

namespace Clunky
{
  public abstract class IGameState
  {
    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Methods

    protected IGameState()
    {
    }

    public virtual void OnStart()
    {
    }

    public virtual void OnStop()
    {
    }

    public virtual void OnSuspend()
    {
    }

    public virtual void OnResume()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void BeginDraw()
    {
    }

    public virtual void Draw()
    {
    }

    public virtual void EndDraw()
    {
    }

    public virtual void OnStartMap()
    {
    }

    public virtual void OnStopMap()
    {
    }

    public virtual void WriteCrashInfo(StreamWriter dumpFile)
    {
    }

    ////////////////////////////////////////////////////////////////////////////////////////////////
    // Properties

    public virtual bool ShouldAllowDrawBeneath
    {
      get { return false; }
    }

    public virtual bool ShouldAllowUpdateBeneath
    {
      get { return false; }
    }

    public bool IsTopState
    {
      get {
        // The object casts force a reference comparison; an empty or missing stack means no state
        // is on top.
        return Game.theFuckShitStack != null && Game.theFuckShitStack.Count > 0
          && (object)Game.theFuckShitStack.Peek() == (object)this;
      }
    }

    public bool IsOnStack
    {
      get {
        return Game.theFuckShitStack != null && Game.theFuckShitStack.Contains(this);
      }
    }
  }
}
