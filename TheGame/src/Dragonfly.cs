/*
 * Defines the template for a red, non-directional flying non-player character, and the flying
 * character type it spawns. That type eases its height toward a target and carries attached things
 * with it. The template loads a buzz sound with its assets. At spawn it sets a move speed of 10
 * and a fade value of 0. Each frame, FlyingDude.Update first steps its own height, then places
 * every attached thing at its position plus that thing's offset. AttachThing and DetachThing keep
 * one entry per thing and switch the flying flag on attached Dudes.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
	public class DragonflyTemplate : NonPlayerDudeTemplate
	{
		/// <summary>
		/// The Left entry reuses the right-facing animation file; only the Right entry passes true
		/// as the third argument.
		/// </summary>
		public static Locomotion.DirectionalAnim[] standSet = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("dragonfly","standFRAnim"), Locomotion.AnimDirection.Right, true ),
			new Locomotion.DirectionalAnim( Path.Combine("dragonfly","standFRAnim"), Locomotion.AnimDirection.Left ),
		};

		public static Locomotion.DirectionalAnim[] flySet = new Locomotion.DirectionalAnim[]{
			new Locomotion.DirectionalAnim( Path.Combine("dragonfly","flyFRAnim"), Locomotion.AnimDirection.Right, true ),
			new Locomotion.DirectionalAnim( Path.Combine("dragonfly","flyFRAnim"), Locomotion.AnimDirection.Left ),
		};

		public static SoundEffectContent buzzSound = null;

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			Acquire( ref buzzSound, "longBuzz" );
		}

		public override void ReleaseAssets()
		{
			// Releases in the reverse of AcquireAssets: its own sound first, then the base assets.
			Release( ref buzzSound );
			base.ReleaseAssets();
		}

		public DragonflyTemplate() :
			base( "Dragonfly", null, standSet, flySet )
		{}

	    public override Dude NewDude()
	    {
	        // Returning FlyingDude gives every spawned dragonfly the height and carrying logic
	        // below.
	        return new FlyingDude();
	    }

		public override void SetupForSpawn( Dude dude )
		{
			base.SetupForSpawn(dude);

			dude.isAnimDirectional = false;
			dude.myWalky.moveSpeed = 10f;
			dude.CutToFadeValue( 0f );
		    dude.color = Clunky.Color.Red;
		}
	}

	public class FlyingDude : Dude
	{
		/// <summary>
		/// Height that Update moves Bouncy.height toward. It is set from the spawn layer's z and
		/// from SetDestination3.
		/// </summary>
		public float destinationHeight = 0f;
		public List<Attachy> attachies = new List<Attachy>();

		public class Attachy
		{
			public Thing thing;
			public Vector3 worldOffset = Vector3.Zero;

			public Attachy( Thing t, Vector3 o )
			{
				thing = t;
				worldOffset = o;
			}
		}

	    public FlyingDude()
	    {
	        this.isFlying = true;
	    }

	    public override void OnSpawn(SpawnPoint spawnPoint)
	    {
	        base.OnSpawn(spawnPoint);
	        this.destinationHeight = spawnPoint.mapLayer.z;
	    }

		public void AttachThing( Thing thing, Vector3 worldOffset )
		{
			// Null and the dragonfly itself are rejected.
			if( thing == null || thing == this )
				return;

			// Attaching a thing a second time only replaces its offset, so the list never holds
			// duplicates.
			var a = attachies.FirstOrDefault( att => att.thing == thing );
			if( a == null )
				attachies.Add( new Attachy( thing, worldOffset ) );
			else
				a.worldOffset = worldOffset;

			// An attached Dude has its destination and waypoint cleared and is marked as flying.
			// DetachThing later resets only the flying flag.
			var d = thing as Dude;
			if( d != null )
			{
				d.ClearDestination();
				d.myWalky.ClearWaypoint();
				d.isFlying = true;
			}
		}

		public void DetachThing( Thing thing )
		{
			if( thing != null )
			{
				// isFlying is reset only when an entry was actually removed. Non-Dude things are
				// just dropped from the list.
				if( attachies.RemoveAll( att => att.thing == thing ) > 0 )
				{
					var d = thing as Dude;
					if( d != null )
					{
						d.isFlying = false;
					}
				}
			}
		}

		public override void Update()
		{
			base.Update();

			// Steps height by at most vh per frame and snaps to the target once closer than one
			// step. Example: target 5, height 2, moveSpeed 10, frame time 0.1 gives vh 1 and dh 3,
			// so height becomes 3.
			float dh = destinationHeight - Bouncy.height;
			float vh = myWalky.moveSpeed * Game.FrameDeltaTime;
			if( Math.Abs(dh) < vh )
				Bouncy.height = destinationHeight;
			else
				Bouncy.height += Math.Sign(dh) * vh;

			// Runs after the dragonfly's own move, so attached things follow this frame's
			// position. Their height is the dragonfly's height plus the offset's Z.
			foreach( var att in attachies )
			{
			    att.thing.Position = Position + att.worldOffset;
			    att.thing.Bouncy.height = Bouncy.height + att.worldOffset.Z;
			}
		}

		/// <summary>
		/// Splits a 3D point: the XY part goes to the ground destination and Z becomes
		/// destinationHeight.
		/// </summary>
		public void SetDestination3( Vector3 worldPos )
		{
			SetDestination( worldPos.GetXy() );
			destinationHeight = worldPos.Z;
		}
	}
}
