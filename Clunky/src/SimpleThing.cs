using System;
using System.Collections.Generic;
using System.Linq;

using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

using Microsoft.Xna.Framework;

namespace Clunky {
    /// <summary>
    /// A SimpleThing is a Thing with an animation and nothing else.
    /// </summary>
    public class SimpleThing : Thing {
        /// <summary>
        /// Animation to play upon OnSpawn()
        /// </summary>
        public Animation defaultAnim;

        /// <summary>
        /// LoopMode of the Animation to play upon OnSpawn()
        /// </summary>
        public LoopMode defaultLoopMode = LoopMode.Loop;

        /// <summary>
        /// The AnimPlayer is created here so OnSpawn can play defaultAnim straight away. The wiggly
        /// is drawn at half scale.
        /// </summary>
        public SimpleThing(string thingName, Animation anim, LoopMode loopMode) {
            myWiggly = new AnimPlayer();

            name = thingName;
            defaultAnim = anim;
            defaultLoopMode = loopMode;

            wigglyScale = 0.5f;
        }

        /// <summary>
        /// Spawns a SimpleThing at a RefPoint.
        /// </summary>
        public static void Spawn(RefPoint point, SimpleThing thing) {
            // Spawning twice is a no-op, and the list check keeps the thing from being added to
            // World.EveryInanimateThing a second time.
            if (!thing.isSpawned) {
                // A fresh SpawnPoint is built from the RefPoint, named after the thing, so the ref
                // point itself is never handed to OnSpawn.
                SpawnPoint spawnPoint = new SpawnPoint(thing.name, point.mapLayer, point.position);
                spawnPoint.facing = point.facing;
                spawnPoint.tag = point.tag;

                thing.OnSpawn(spawnPoint);
                
                // Spawn into array of Things
                if (!World.EveryInanimateThing.Contains(thing)) {
                    World.EveryInanimateThing.Add(thing);
                }
            }
        }

        /// <summary>
        /// Despawns a SimpleThing.
        /// </summary>
        public static void Despawn(SimpleThing thing) {
            // Despawning something that isn't spawned does nothing. It leaves the list before
            // OnDespawn runs its cleanup.
            if (thing.isSpawned) {
                // Remove from array of Things
                World.EveryInanimateThing.Remove(thing);

                // Clean up thing
                thing.OnDespawn();
            }
        }

        public override void OnSpawn(SpawnPoint spawnPoint) {
            base.OnSpawn(spawnPoint);

            // A null animation is allowed, and the thing then spawns with nothing playing.
            if (defaultAnim != null) {
                myWiggly.PlayNow(defaultAnim, defaultLoopMode, null);
            }
        }
    }
}
