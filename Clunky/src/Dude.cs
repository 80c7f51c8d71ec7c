using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Path = System.IO.Path;

namespace Clunky
{
	/// <summary>
	/// An NPC or character that walks along found paths, idles, sits and talks.
	/// </summary>
	public class Dude : Thing
	{
		public Locomotion myWalky;
		public PathFinder myPathy;
		public Talky myTalky;

		public Vector2 destination;
		public Vector2 destinationFacing;
		public Vector2 defaultFacing;
		public bool hasDestination;
		public bool moveWithUniformDirection;
		public bool moveWithSlideOnly;
		public bool isPlayingContextualAnimation;
		public Animation idleWiggle; //this could start out as a placeholder guy, which is why it's independent of wigglyAnimPlayer
		public bool isSitting;
		public bool isFlying;
		public bool hasShadow = true;
		public bool forceVisible = false; // drawn even on a hidden map layer
		public Color color = Color.Black;
		public bool pendingReturnToDefaultFacing = false;
		public float moveToDestinationTime = 0; // seconds to wait before setting off toward the destination
		public bool hasJudgeRuling = false; // set on the jurors once the judge's ruling is given
		public static Animation placeholderWiggle;

		public static bool debugPinDudes = false;
		public static bool debugDrawPaths = false;

		public Dude()
		{
			if( placeholderWiggle == null )
				placeholderWiggle = AnimDepot.AcquireAnim( Path.Combine( "Wiggloni", "fightReady" ) );
			
			name = "Some Dude";

			myBouncy = new ABouncy();
			myBouncy.radius = 0.5f;
			myBouncy.bounciness = 0.0f;

			myWiggly = new AnimPlayer();
			// Acquires its own reference so that Unload can always release idleWiggle.
			idleWiggle = AnimDepot.AcquireAnim( placeholderWiggle.fileLocation );
			isAnimDirectional = true;
			toWigglyOrigin = Vector3.Zero;
			wigglyScale = 0.5f;

			myWalky = new Locomotion();
			myPathy = new PathFinder( this );
		}

		public override void OnSpawn( SpawnPoint spawnPoint )
		{
			base.OnSpawn( spawnPoint );

			//if this dude is spawned at a seat, he's sitting.. otherwise he's not
			isSitting = spawnPoint.HasTag( "sit" );

			//look through the walky's animations for an idle animation, and use that as our idle wiggle.
			//this code's a member of OnSpawn() because we want FindIdleAnim() to call after AnimDepot has
			//altered all the animation paths to be absolute.
            Locomotion.DirectionalAnim[] walkerAnims = ( isSitting && myWalky.sitAnims != null ) || myWalky.standAnims == null ? myWalky.sitAnims : myWalky.standAnims;
			// Use the front-facing sit animation as the idle when sitting, otherwise the stand
			// animation, falling back to whichever set exists.
			if( walkerAnims != null )
			{
				Locomotion.DirectionalAnim closestDirAnim = Locomotion.GetClosestDirectionalAnim( walkerAnims, Locomotion.AnimDirection.Front );
				if( closestDirAnim.anim != null )
					AnimDepot.SetAnimRef( ref idleWiggle, closestDirAnim.anim );
			}
			if( idleWiggle != null && !isPlayingContextualAnimation ) myWiggly.PlayNow( idleWiggle, Clunky.LoopMode.Loop, null );

			if( myTalky != null )
			{
				Player.interacties.Add( this );
				myTalky.OnSpawn( this );
			}
		}

		public override void OnDespawn()
		{
			// Remove runs again inside the talky branch. Removing something that is not in the
			// list does nothing, so the repeat is harmless.
			Player.interacties.Remove( this );

			if( myTalky != null )
			{
				Player.interacties.Remove( this );
				myTalky.OnDespawn();
			}

			base.OnDespawn();
		}

		public override void Unload()
		{
			AnimDepot.ReleaseAnim( ref idleWiggle );
			base.Unload();
		}

		public override void Update()
		{
			if( isPlayingContextualAnimation && !myWiggly.IsAnimating )
				isPlayingContextualAnimation = false;

			if( !isPlayingContextualAnimation )
			{
				//if we just finished a contextual animation, face toward our default direction
				if( pendingReturnToDefaultFacing && !Player.IsMovementLocked() )
				{
					pendingReturnToDefaultFacing = false;
					faceDirection = defaultFaceDirection;
				}

				bool reachedEndOfPath = false;

				// A dude given a delay waits it out before setting off toward his destination.
				if( moveToDestinationTime > 0 ) moveToDestinationTime -= Game.FrameDeltaTime;

				//have we reached our destination yet?
				if( hasDestination && moveToDestinationTime <= 0 )
				{
					if( isFlying )
					{
						myWalky.SetWaypoint( destination, true );
						reachedEndOfPath = true;
					}
					else
					{
						// reachedEndOfPath is true only when nextWaypoint is the final destination
						// and not just the end of a segment.
						Vector2 nextWaypoint = myPathy.FindNextWaypoint( myBouncy.position, destination, moveWithUniformDirection, moveWithSlideOnly, out reachedEndOfPath );
						myWalky.SetWaypoint( nextWaypoint, reachedEndOfPath );
					}
				}
				else
				{
					myWalky.ClearWaypoint();
				}

				//make sure the walky's animation is up to date. This gets referenced by OnMove().
				myWalky.UpdateAnimation( this );

				// Sync the physics body to myPosition before moving, because something may have
				// changed myPosition since the last frame.
				myBouncy.position = myPosition.GetXy();
				myBouncy.obstagons = ( mapLayer != null ) ? mapLayer.obstagons : null;

				//move!
				MapLayer prevMapLayer = mapLayer;
				if( !debugPinDudes ) myWalky.Move( myBouncy, ref mapLayer, ref faceDirection, isFlying );
				// Cached path triangles belong to the old layer. Reset them so the path is
				// searched again on the new one.
				if( mapLayer != prevMapLayer )
				{
					myPathy.path.startingTri = -1;
					myPathy.path.destinationTri = -1;
				}


				// The walker clears its waypoint on arrival. Only the last waypoint counts as
				// reaching the destination.
				if( hasDestination && !myWalky.hasWaypoint )
				{
					if( reachedEndOfPath )
					{
						//if we reached the end of our path this frame (as opposed to the end of just a segment)
						//set our default facing to whatever direction we got to the destination by
						//and set our actual facing toward our desired destination direction
						if( destinationFacing.LengthSquared() > 0.001f )
						{
							faceDirection = Vector2.GetNormalized( destinationFacing );

							defaultFaceDirection = faceDirection;
						}

						OnReachedDestination();
					}
				}
			}

			// Position is copied back even during contextual animations, so the body stays the
			// source of truth.
			myPosition.X = myBouncy.position.X;
			myPosition.Y = myBouncy.position.Y;
			myPosition.Z = myBouncy.height;

			base.Update();
		}

		public override void Draw()
		{
			base.Draw();

			if( hasShadow && !isSitting && !isFlying && fade > float.Epsilon )
			{
				// The shadow sits just behind the draw plane so it is drawn beneath the dude.
				IsoRender.DrawShadowCircle( Camera.WorldToPixel( myPosition ), Camera.Zoom * 35, GetDrawPlaneY() - 0.001f, myPosition.Z + 2.0f );
			}
		}

		public override void DebugDraw()
		{
			//to help us visualize the path we're taking
			if( debugDrawPaths && myPathy != null )
			{
				float z = ( mapLayer != null ) ? mapLayer.z : 0;

				for( int i = 0; i < myPathy.path.points.Count - 1; i++ )
				{
					Color lineColor = moveWithSlideOnly ? Color.Yellow : Color.White;

					GUI.theCanvas.AddLine( Camera.WorldToPixel( Vector3.FromXyAndZ( myPathy.path.points[i], z ) ),
								 Camera.WorldToPixel( Vector3.FromXyAndZ( myPathy.path.points[i + 1], z ) ),
								 1.0f, lineColor, 2.0f );

					//something to help you see the order we're passing through the points
					GUI.DrawText( ( i + 1 ).ToString(), Camera.WorldToPixel( Vector3.FromXyAndZ( myPathy.path.points[i + 1], z ) ), 0.0f );
				}

				if( mapLayer != null && mapLayer.pathMesh != null && myPathy.path.tris.Count > 0 )
					mapLayer.pathMesh.DebugDraw( z - 0.1f, myPathy.path.tris.ToArray() );
			}
		}

		/// <summary>
		/// Clears any earlier destinationFacing. Callers that want a facing must set it after this
		/// call.
		/// </summary>
		public virtual void SetDestination( Vector2 p, bool constrainDirection = false, bool slideOnly = false )
		{
			hasDestination = true;
			destination = p;
			destinationFacing = Vector2.Zero;
			moveWithUniformDirection = constrainDirection;
			moveWithSlideOnly = slideOnly;
		}

		public virtual void ClearDestination()
		{
			hasDestination = false;
			myPathy.path.startingTri = -1;
			myPathy.path.destinationTri = -1;
			myPathy.path.points.Clear();
			myPathy.path.tris.Clear();
			moveWithUniformDirection = false;
			moveWithSlideOnly = false;
		}

		public void MoveToRefPoint( RefPoint rp )
		{
			// A ref point on another map layer is ignored, because path finding works within a
			// single layer.
			if( rp.mapLayer == mapLayer )
			{
				SetDestination( rp.position );
				destinationFacing = rp.facing;
			}
		}

		/// <summary>
		/// True while the dude is still walking to his destination or fading.
		/// </summary>
		public bool IsSceneBusy()
		{
			return hasDestination || !IsFadingComplete;
		}

		public virtual void OnReachedDestination()
		{
			hasDestination = false;
		}

		public override void TryInteract( Player player )
		{
			if( myTalky != null )
			{
				// A sitting dude keeps facing where he sits. Otherwise he turns to the player and
				// turns back once movement unlocks.
				if( !isSitting )
				{
					pendingReturnToDefaultFacing = true;
					FacePosition( player.Position, false );
				}
				
				base.TryInteract( player );
				myTalky.OnInteract( player );
			}
		}

		public override bool TryBreakInteract( Player player )
		{
			base.TryBreakInteract( player );

			return myTalky == null || myTalky.TryBreakInteract( player );
		}

		public override void TeleportToRefPoint( RefPoint rp )
		{
			base.TeleportToRefPoint( rp );
			ClearDestination();
			myWalky.ClearWaypoint();

			//hackish, but as long as other people are still referencing RefPoint.facing as a dual
			//purpose variable 
			isSitting = ( rp != null && rp.HasTag( "sit" ) );
		}

		/// <summary>
		/// Stops pathing so the contextual animation is not overridden by walk animations. Update
		/// clears the flag when playback ends.
		/// </summary>
		public override void PlayAnimation( Animation animation, Clunky.LoopMode loopMode )
		{
			base.PlayAnimation( animation, loopMode );
			ClearDestination();
			myWalky.ClearWaypoint();
			isPlayingContextualAnimation = true;
		}

		public virtual void StopContextualAnimation()
		{
			isPlayingContextualAnimation = false;
		}

		public virtual void Sit()
		{
			ClearDestination();
			myWalky.ClearWaypoint();
			isSitting = true;
		}

		public virtual void Stand()
		{
			isSitting = false;
		}
	}
}
