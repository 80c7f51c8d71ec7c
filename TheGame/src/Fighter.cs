/*
 * Models one combatant in a turn-based hex fight: its fixed setup (stats, team, orders, specials)
 * and a TurnState snapshot of pose, position, velocity, meters and active magic effects. The
 * static helpers change pose and meters and resolve strikes and grabs on TurnStates. Each change
 * passes through the state's magic effects first, and they may veto or rewrite it. While an
 * effect's hook runs, that effect is flagged isSuppressed, so changes made from inside the hook
 * skip it rather than recursing. Strikes and grabs resolve in two steps: a Determine method sets
 * the hit, receiver, blocked and countered flags on the AttackEffect, then the matching Apply
 * method reads those flags to run hooks, adjust meters and poses, and record narratives and totals
 * in the TurnTransition by fighter index.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;

using Clunky;
using Color = Clunky.Color;

namespace TheGame
{
public class Fighter
{
  public string name = "unnamed";

  public class Stats
  {
    public int maxStamina = 5;
    public int maxHp = 5;

    public Stats() {}
    public Stats( Stats rhs )
    {
      maxStamina = rhs.maxStamina;
      maxHp = rhs.maxHp;
    }

    /// <summary>
    /// Zero is returned as is, since it has no direction to convert; any other velocity is replaced
    /// by whatever Hexy.GetIncrementFromDirection returns for it as a Vector2.
    /// </summary>
    public IntVector2 BoundVelocity( IntVector2 vel )
    {
      if (vel == IntVector2.Zero)
        return vel;
      return Hexy.GetIncrementFromDirection( vel.ToVector2() );
    }
  }

  public class Ghost
  {
    public Fighter fighter;
    public Vector3 position = Vector3.Zero;
    public Vector2 facing = Vector2.UnitX;
    public Vector3 velocity = Vector3.Zero;
  }

  public enum Pose
  {
    Ready,
    Blocking,
    Parrying,
    Jabbing,
    WindingUp,
    StrongPunching,
    Sweeping,
    Staggering,
    Winded,
    KOed,
    Grabbing,
    Holding,
    Held,
    Throwing,
    Channeling,
    Charging,
    Casting,
    Leaping,
    Stepping,
    QuickCasting,
  }
  
  public enum TargetMode
  {
    NoOne,
    ManualFacing,
    AllyOnly,
    EnemyOnly,
    AdjacentEnemyOnly,
    Anyone,
  }
  
  public enum StateMeter
  {
    Hp,
    Stamina,
    
  }
  
  // Sprite layers of a grapple, back to front. The holder's and the held fighter's layers are
  // drawn interleaved; FighterContent.numGrappleLayers gives the number of layers.
  public enum GrabLayer
  {
    Bottom,
    Under,
    Over,
    Top,
  }

  /// <summary>
  /// One fighter's state for a turn; the copy constructor gives the copy its own magicEffects list,
  /// so adding or removing effects on one state leaves the other alone.
  /// </summary>
  public class TurnState
  {
    public Fighter fighter;
    public FightMove move;
    public int moveTurnIndex;
    public Fighter target;
    public Pose pose;
    public IntVector2 facing = IntVector2.UnitX;
    public IntVector2 intendedFacing = IntVector2.UnitX;
    public IntVector2 velocity = IntVector2.Zero;
    public IntVector2 position = IntVector2.Zero;
    public int stamina;
    public int hp;
    public IntVector2 leapStart = IntVector2.Zero;
    public bool isInAir;
    public bool isOffBoard;
    public bool isMovingFast;
    public List<FightMagic.EffectInstance> magicEffects
      = new List<FightMagic.EffectInstance>();
    
    /// <summary>
    /// Copied by reference in the copy constructor, so both states see the same memory object.
    /// </summary>
    public object memory;
    
    public TurnState( Fighter f )
      {  fighter = f;  }
    
    public TurnState( TurnState rhs )
    {
      fighter = rhs.fighter;
      move = rhs.move;
      moveTurnIndex = rhs.moveTurnIndex;
      target = rhs.target;
      pose = rhs.pose;
      facing = rhs.facing;
      intendedFacing = rhs.intendedFacing;
      velocity = rhs.velocity;
      position = rhs.position;
      stamina = rhs.stamina;
      hp = rhs.hp;
      leapStart = rhs.leapStart;
      isInAir = rhs.isInAir;
      isOffBoard = rhs.isOffBoard;
      // The list is new but the EffectInstance objects are shared, so isSuppressed and any other
      // per-instance data stay common to both states.
      magicEffects.AddRange( rhs.magicEffects );
      memory = rhs.memory;
    }
  }

  public FightField field;
  public TurnState state;
  public FightMove moveOrder;
  public Stats stats;
  public int team;
  public bool needsPlayerOrder;
  public FighterAI.Brain brain;
  public Clunky.Color color = Color.White;
  public int facingOrder = -1;
  public Vector3 lastDrawPosition = Vector3.Zero;
  public List<SpecialMove> specials = new List<SpecialMove>();
  public Fighty.Profile profile;
  public IntVector2 initialPosition = IntVector2.Zero;
  public int initialFacingSixth;


  public Fighter()
  {
    state = new TurnState( this );
  }
  
  /// <summary>
  /// In network play team 0 belongs to the host and every other team to the client; offline, team 0
  /// is always controllable and other teams only when Fighty.canControlEnemies is set.
  /// </summary>
  public bool CanControl
  {
    get
    {
      if (FightyNet.IsOn)
        return (team==0) == Net.IsHost;
      else
        return Fighty.canControlEnemies || team==0;
    }
  }
  
  /// <summary>
  /// True mid-way through a multi-turn move (past its first turn) as long as no different move has
  /// been ordered; a null order counts as continuing.
  /// </summary>
  public bool IsContinuingMove
  {
    get
    {
      return state.move != null && state.moveTurnIndex > 0
        && (state.move == moveOrder || moveOrder == null);
    }
  }
  
  public TargetMode CurrentTargetMode
  {
    get
    {
      // With no order, targeting falls back to manual facing.
      if (moveOrder == null)
        return TargetMode.ManualFacing;
      return moveOrder.GetUIHooks().TargetMode;
    }
  }
  
  
  public static string GetPoseString( Pose p )
  {
    switch (p)
    {
    case Pose.WindingUp: return "Winding Up";
    case Pose.StrongPunching: return "Strong Punching";
    case Pose.KOed: return "Knocked Out";
    default: return p.ToString();
    }
  }
  
  /// <summary>
  /// Any meter other than Hp is labelled SP.
  /// </summary>
  public static string GetMeterName( StateMeter m )
  {
    switch (m)
    {
    case StateMeter.Hp: return "HP";
    default: return "SP";
    }
  }
  
  
  /// <summary>
  /// Does nothing if the pose is unchanged or the fighter is KOed, so KO cannot be left through
  /// this method. Each unsuppressed effect, in list order, may replace the requested pose, and the
  /// next effect sees the replacement. The early check compares only the original request.
  /// </summary>
  public static void ChangePose( TurnState s, Pose pose,
    Fighty.TurnTransition turnTransition )
  {
    if (s.pose == pose || s.pose == Pose.KOed)
      return;
    
    foreach (var efx in s.magicEffects)
    {
      if (!efx.isSuppressed)
      {
        efx.isSuppressed = true;
        pose = efx.effect.OnChangingPose( efx, s, pose, turnTransition );
        efx.isSuppressed = false;
      }
    }
    s.pose = pose;
  }
  
  public static int ChangeMeter( TurnState s, StateMeter meter, int diff,
    Fighty.TurnTransition turnTransition )
  {
    foreach (var efx in s.magicEffects)
    {
      // Any single effect can veto the change, and it then returns 0 with nothing altered; this
      // loop ignores isSuppressed, so even an effect whose own hook is running is asked.
      if (!efx.effect.AllowChangingMeter( efx, s, diff, meter, turnTransition ))
        return 0;
    }
    
    foreach (var efx in s.magicEffects)
      if (!efx.isSuppressed)
      {
        efx.isSuppressed = true;
        diff = efx.effect.OnChangingMeter( efx, s, diff, meter, turnTransition );
        efx.isSuppressed = false;
      }
    
    // The meter is clamped to 0..max and the actual change is returned. Example: hp 2, maxHp 5,
    // diff -4 gives hp 0 and returns -2; hp 4, diff +10 gives hp 5 and returns +1.
    int v = 0;
    int adj = 0;
    switch (meter)
    {
    case StateMeter.Hp:
      v = s.hp;
      s.hp = TheMath.Limit( v + diff, 0, s.fighter.stats.maxHp );
      adj = s.hp;
      // Reaching 0 HP requests KO; effects inside ChangePose may still redirect it, so the pose is
      // not guaranteed to end as KOed.
      if (adj <= 0 && s.pose != Pose.KOed)
      {
        ChangePose( s, Pose.KOed, turnTransition );
      }
      break;
    case StateMeter.Stamina:
      v = s.stamina;
      s.stamina = TheMath.Limit( v + diff, 0, s.fighter.stats.maxStamina );
      adj = s.stamina;
      break;
    }
    
    return adj - v;
  }
  
  
  /// <summary>
  /// Every unsuppressed effect is consulted even after one refuses; a single refusal blocks the
  /// move. The flag is only ever set here, never cleared.
  /// </summary>
  public static void TryMoveFast( TurnState state,
    Fighty.TurnTransition turnTransition )
  {
    bool allowMove = true;
    foreach (var efx in state.magicEffects)
      if (!efx.isSuppressed)
      {
        efx.isSuppressed = true;
        if (!efx.effect.OnTryFastMove( efx, state, turnTransition ))
          allowMove = false;
        efx.isSuppressed = false;
      }
    
    if (allowMove)
      state.isMovingFast = true;
  }
  
  
  /// <summary>
  /// A parry needs four things: the attack allows it, the attacker (read through atk.source) is not
  /// in the air, the target was parrying before the attack, and the target faces the attacker's
  /// square. Example: target at (3,3) facing (1,0) matches an attacker at (4,3). Without a counter,
  /// a block needs a blocking target struck head-on, meaning the attack direction is opposite the
  /// target's facing, or an airborne attacker, which can be blocked from any side.
  /// </summary>
  public static void DetermineStrikeOutcome( FightMove.AttackEffect atk,
    TurnState sourceState, TurnState targetState, Pose targetPreAttackPose )
  {
    if (targetState != null)
    {
        atk.hit = true;
        atk.receiver = targetState.fighter;
        
        if (atk.allowParry && !atk.source.state.isInAir
              && targetPreAttackPose == Pose.Parrying
              && targetState.position+targetState.facing == sourceState.position)
        {
          atk.countered = true;
          atk.hit = false;
          atk.blocked = false;
        }
        
        if (!atk.countered)
        {
          atk.blocked = targetPreAttackPose == Pose.Blocking
            && (atk.direction == -targetState.facing || atk.source.state.isInAir);
        }
    }
    else
    {
        atk.hit = false;
        atk.receiver = null;
    }
  }
  
  /// <summary>
  /// Attacker hooks run before receiver hooks, and both may alter atk before its flags and damage
  /// are read. Narrative texts are lambdas, so names are read when the text is produced; the texts
  /// quote atk.damage, not the amount actually lost.
  /// </summary>
  public static void ApplyStrike( FightMove.AttackEffect atk, TurnState sourceState,
    TurnState receiverState, Fighty.TurnTransition turnTransition, Pose targetPreAttackPose )
  {
    foreach (var efx in sourceState.magicEffects)
      if (!efx.isSuppressed)
      {
        efx.isSuppressed = true;
        efx.effect.OnAttacking( efx, atk, sourceState, receiverState, turnTransition );
        efx.isSuppressed = false;
      }
    
    if (receiverState != null)
    {
      foreach (var efx in receiverState.magicEffects)
        if (!efx.isSuppressed)
        {
          efx.isSuppressed = true;
          efx.effect.OnAttacked( efx, atk, sourceState, receiverState, turnTransition );
          efx.isSuppressed = false;
        }
    }
    
    
    int sourceIndex = turnTransition.GetIndex( sourceState.fighter );
      
      if (atk.receiver != null)
      {
        int receiverIndex = turnTransition.GetIndex( receiverState.fighter );
        // A counter only produces narratives: no meter change, pose change or push.
        if (atk.countered)
        {
          turnTransition.narratives[sourceIndex].Add( () =>
            sourceState.fighter.name+" is parried by "+receiverState.fighter.name+"." );
          turnTransition.narratives[receiverIndex].Add( () =>
            receiverState.fighter.name+" parries "+sourceState.fighter.name+"'s attack." );
          return;
        }
        else if (atk.hit)
        {
          if (atk.blocked)
          {
            turnTransition.narratives[sourceIndex].Add( () =>
              sourceState.fighter.name+" is blocked by "+receiverState.fighter.name+"." );
            turnTransition.narratives[receiverIndex].Add( () =>
              receiverState.fighter.name+" blocks "+sourceState.fighter.name+"'s attack." );
            
            // Damage drains stamina instead of HP. The negated result is what was actually lost,
            // floored at 0 in case effects turned it into a gain. Example: stamina 3, damage 5
            // gives stamina 0, v = 3, and the receiver staggers.
            int v = -ChangeMeter( receiverState, StateMeter.Stamina, -atk.damage, turnTransition );
            if (v < 0)
              v = 0;
            turnTransition.staminaStolen[receiverIndex] += v;
              
            if (receiverState.stamina <= 0)
            {
              turnTransition.narratives[receiverIndex].Add( () =>
                receiverState.fighter.name+" staggers due to "+sourceState.fighter.name+"'s attack." );
              ChangePose( receiverState, Pose.Staggering, turnTransition );
            }
          }
          else
          {
            turnTransition.narratives[sourceIndex].Add( () =>
              sourceState.fighter.name+" hits "+receiverState.fighter.name
              +" for "+atk.damage+" damage." );
            turnTransition.narratives[receiverIndex].Add( () =>
              receiverState.fighter.name+" is hit by "+sourceState.fighter.name
              +" for "+atk.damage+" damage." );
            
            // d is the HP actually lost, floored at 0, so damageTaken never goes down. A receiver
            // that survives is staggered; a knocked-out one is only narrated.
            int d = -ChangeMeter( receiverState, StateMeter.Hp, -atk.damage, turnTransition );
            if (d < 0)
              d = 0;
            turnTransition.damageTaken[receiverIndex] += d;
              
            if (receiverState.pose != Pose.KOed)
            {
              turnTransition.narratives[sourceIndex].Add( () =>
                sourceState.fighter.name+"'s attack causes "+receiverState.fighter.name+" to stagger." );
              turnTransition.narratives[receiverIndex].Add( () =>
                receiverState.fighter.name+" staggers due to "+sourceState.fighter.name+"'s attack." );
              ChangePose( receiverState, Pose.Staggering, turnTransition );
            }
            else
            {
              turnTransition.narratives[sourceIndex].Add( () =>
                sourceState.fighter.name+"'s attack knocks out "+receiverState.fighter.name+"." );
              turnTransition.narratives[receiverIndex].Add( () =>
                receiverState.fighter.name+" is knocked out by "+sourceState.fighter.name+"'s attack." );
            }
          }
          
          // Blocked and unblocked hits both push. Example: push 2 along (1,0) onto zero velocity
          // gives (2,0), which is then passed through BoundVelocity.
          receiverState.velocity += atk.push * atk.direction;
          receiverState.velocity = receiverState.fighter.stats.BoundVelocity(
            receiverState.velocity );
        }
      }
  }
  
  
  /// <summary>
  /// A grab misses when there is no target or the grabber is not in the Grabbing pose. It also
  /// misses when the target was grabbing too while facing the grabber's square, so facing mutual
  /// grabs cancel each other.
  /// </summary>
  public static void DetermineGrabOutcome( FightMove.AttackEffect atk,
    TurnState sourceState, TurnState targetState, Pose targetPreAttackPose )
  {
    if (targetState == null || sourceState.pose != Pose.Grabbing
    || (targetPreAttackPose == Pose.Grabbing
        && targetState.facing + targetState.position == sourceState.position ))
    {
      atk.hit = false;
      atk.receiver = null;
    }
    else
    {
      atk.hit = true;
      atk.receiver = targetState.fighter;
    }
  }
  
  /// <summary>
  /// After the hooks, a hit relies on targetState being non-null, as DetermineGrabOutcome
  /// guarantees when it sets hit.
  /// </summary>
  public static void ApplyGrab( FightMove.AttackEffect atk, TurnState sourceState,
    TurnState targetState, Fighty.TurnTransition turnTransition, Pose targetPreAttackPose )
  {
    foreach (var efx in sourceState.magicEffects)
      if (!efx.isSuppressed)
      {
        efx.isSuppressed = true;
        efx.effect.OnGrabbing( efx, atk, sourceState, targetState, turnTransition );
        efx.isSuppressed = false;
      }
    
    if (targetState != null)
    {
      foreach (var efx in targetState.magicEffects)
        if (!efx.isSuppressed)
        {
          efx.isSuppressed = true;
          efx.effect.OnGrabbed( efx, atk, sourceState, targetState, turnTransition );
          efx.isSuppressed = false;
        }
    }
    
    if (!atk.hit)
      return;
    
    // Found before any pose changes, so it is whoever already held this target at the start of
    // resolution.
    TurnState currentHolderState = turnTransition.finalStates.FirstOrDefault(
      (s) => (s.pose == Pose.Holding && targetState != null
        && s.target == targetState.fighter) );
    
    // Effects may redirect either pose change. If the grabber does not end up Holding, the grab
    // fails; if the target does not end up Held, the grabber is returned to Grabbing.
    ChangePose( sourceState, Pose.Holding, turnTransition );
    
    if (sourceState.pose == Pose.Holding)
    {
      ChangePose( targetState, Pose.Held, turnTransition );
      if (targetState.pose == Pose.Held)
      {
        int index1 = turnTransition.GetIndex( sourceState.fighter );
          int index2 = turnTransition.GetIndex( targetState.fighter );
          turnTransition.narratives[index1].Add( () =>
            sourceState.fighter.name+" grabs "+targetState.fighter.name+"." );
          turnTransition.narratives[index2].Add( () =>
            targetState.fighter.name+" is grabbed by "+sourceState.fighter.name+"." );
          
          // The grabber's entry in finalStates is looked up separately and may be a different
          // object from sourceState; that entry receives the target link.
          TurnState sourceFinalState = turnTransition.finalStates.First(
            (otherState) => (otherState.fighter == atk.source) );
          targetState.target = atk.source;
          sourceFinalState.target = targetState.fighter;
          
          // Both velocities are summed and bounded, then both states are given the same value so
          // the pair moves together.
          IntVector2 vel = sourceState.velocity + targetState.velocity;
          vel = sourceState.fighter.stats.BoundVelocity( vel );
          sourceState.velocity = vel;
          targetState.velocity = vel;
          
          // A previous holder loses the target to the new grabber and is returned to Ready;
          // re-grabbing by the same holder is skipped.
          if (currentHolderState != null && currentHolderState != sourceState)
          {
            int index = turnTransition.GetIndex( currentHolderState.fighter );
            turnTransition.narratives[index].Add( () =>
              currentHolderState.fighter.name+" releases "
              +targetState.fighter.name+" as "+targetState.fighter.name
              +" is grabbed by "+sourceState.fighter.name+"." );
            ChangePose( currentHolderState, Pose.Ready, turnTransition );
          }
      }
      else
      {
        ChangePose( sourceState, Pose.Grabbing, turnTransition );
        atk.hit = false;
        return;
      }
    }
    else
    {
      atk.hit = false;
    }
  }
}
}
