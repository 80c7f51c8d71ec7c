/*
 * Static collision and motion for circular bouncies. Probe tests a move against the registered
 * detectors and the other bouncies. StepSimulate advances one bouncy over a time step: it stops
 * short of obstacles, reflects the velocity and slides the rest of the move along the surface.
 * Init must run before the Enable methods, Probe or StepSimulate, since detectors and theBouncies
 * start null. Probe results are distances along the move, with -1 meaning nothing was hit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky {
    public static class Physics {
        public static float     maxSpeed   = 100000;
        public static int       maxBouncesPerStepSimulation = 2;
        public static List<ABounceDetector> detectors = null;
        /// <summary>
        /// This is the gap kept between a bouncy and what it touches. It also lengthens each step
        /// probe and widens the obstagrid row and column scans.
        /// </summary>
        public static float     keepApartDist = 0.0001f;

        public static ObstagridDetector obstagrid = null;
        public static ObstagonDetector obstagonDetector = null;

        public static List<ABouncy>     theBouncies = null;


        public static void Init () {
            detectors = new List<ABounceDetector>();
            theBouncies = new List<ABouncy>();
        }
        /// <summary>
        /// Repeated calls add the detector only once.
        /// </summary>
        public static void EnableObstagons () {
            if ( obstagonDetector == null ) {
                obstagonDetector = new ObstagonDetector();
                detectors.Add(obstagonDetector);
            }
        }
        public static void EnableObstagrid () {
            if ( obstagrid == null ) {
                obstagrid = new ObstagridDetector();
                detectors.Add(obstagrid);
            }
        }

        public static float Probe ( ABouncy bouncy, Vector2 move, List<APassingThrough> passThroughList, out ABouncening details ) {
            float firstObstructionRatio = -1;
            ABouncening firstObscteepnDeets = null;

            foreach ( var item in detectors ) {
                var deets = new ABouncening();
                float fo = item.DetectCollision(bouncy, move, deets, passThroughList);
                // Keeps the shortest reported distance and the details filled by the detector that
                // reported it.
                if ( fo != -1 && ( firstObstructionRatio == -1 || fo < firstObstructionRatio ) ) {
                    firstObstructionRatio = fo;
                    firstObscteepnDeets = deets;
                }
            }
            if ( bouncy.collideWithOtherBouncies ) {
                Vector2 startBouncyPos = bouncy.position;
                float length = move.Length();
                // The detector distance becomes a fraction of the move so it can be compared with
                // testRatio, which is used below as a fraction of move. A near-zero move counts as
                // fraction 0, and no hit stays -1.
                float firstObstructionRatioBouncy = (firstObstructionRatio>=0)
                    ? ( length > float.Epsilon ) ? TheMath.Limit(firstObstructionRatio / length, 0, 1) : 0
                    : -1;
                var deets = new ABouncening();
                foreach ( var other in theBouncies ) {
                    if ( bouncy != other ) {
                        // Only bouncies whose center lies ahead of or beside the move direction
                        // are tested.
                        if ( Vector2.Dot(move, other.position-startBouncyPos) >= 0 ) {
                            float testRatio;
                            // The sum of radii lets the circle test treat the mover as a point.
                            if ( Intersect.RayCircle(startBouncyPos, move, other.position, bouncy.radius + other.radius, out testRatio) ) {
                                if ( firstObstructionRatioBouncy == -1 || testRatio < firstObstructionRatioBouncy ) {
                                    firstObstructionRatioBouncy = testRatio;
                                    firstObstructionRatio = length * testRatio;
                                    // One details object is shared by all bouncies, and each
                                    // closer hit overwrites it.
                                    firstObscteepnDeets = deets;
                                    firstObscteepnDeets.position = startBouncyPos + move*testRatio;
                                    firstObscteepnDeets.normal = Vector2.GetNormalized(firstObscteepnDeets.position-other.position);
                                    firstObscteepnDeets.impactVelocity = bouncy.velocity;
                                }
                            }
                        }
                    }
                }
            }
            details = firstObscteepnDeets;
            return firstObstructionRatio;
        }
        /// <summary>
        /// Runs the same detector and bouncy tests as Probe without Probe's direction filter,
        /// returns false at the first hit of any kind, and keeps no details.
        /// </summary>
        public static bool IsProbeClear ( ABouncy bouncy, Vector2 move ) {
            foreach ( var item in detectors ) {
                var deets = new ABouncening();
                float fo = item.DetectCollision(bouncy, move, deets);
                if ( fo != -1 ) return false;
            }
            if ( bouncy.collideWithOtherBouncies ) {
                Vector2 startBouncyPos = bouncy.position;
                foreach ( var other in theBouncies ) {
                    if ( bouncy != other ) {
                        float distAsFractionOfBouncyRadius;
                        if ( Intersect.RayCircle(startBouncyPos, move, other.position,bouncy.radius+other.radius,out distAsFractionOfBouncyRadius) ) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public static void StepSimulate ( ABouncy bouncy, float secondsElapsed, List<ABouncening> bounces ) {
            if ( float.IsNaN(bouncy.velocity.X) ) {
                throw new Exception("bad velocity :'(");
            }

            if ( bouncy.velocity.LengthSquared() > maxSpeed * maxSpeed ) {
                bouncy.velocity = TheMath.Vector2Resize(bouncy.velocity, maxSpeed);
            }

            Vector2 stepProbe = bouncy.velocity * secondsElapsed;
            float minmove = stepProbe.Length();
            // Moves shorter than keepApartDist leave the bouncy where it is.
            if ( minmove < keepApartDist ) return;

            // Lengthens the probe by exactly keepApartDist: a length of 0.5 becomes 0.5001.
            stepProbe *= (1f + (keepApartDist / (minmove)));


            float tReserved = secondsElapsed;

            // Runs at most maxBouncesPerStepSimulation sweeps. Each hit uses up the fraction of
            // the remaining time that the distance moved covers of the probe.
            for ( int stepSweepCount = 0; tReserved > 0f && stepSweepCount < maxBouncesPerStepSimulation; stepSweepCount++ ) {
                ABouncening obstructionDetails = null;
                float firstObstrctionRatio = Probe(bouncy, stepProbe, null, out obstructionDetails);
                if ( firstObstrctionRatio != -1 ) {
                    bounces.Add(obstructionDetails);

                    float angleOfIncidence = Vector2.Dot(Vector2.GetNormalized(stepProbe), obstructionDetails.normal);

                    // The cosine between move and normal sets the back-off: keepApartDist divided
                    // by its magnitude, measured along the move, leaves a perpendicular gap of
                    // keepApartDist. For example, a hit at 0.3 with cosine -0.5 backs off 0.0002,
                    // so cd is 0.2998.
                    float penetration = keepApartDist / Math.Max(Math.Abs(angleOfIncidence), 0.0001f);
                    float cd = Math.Max(-keepApartDist, firstObstrctionRatio - penetration); //Tolerance is how close we stop from an obstacle
                    float moveRatioOfNormalStepProbe = TheMath.Limit(cd / stepProbe.Length(), 0, 1);
                    tReserved -= tReserved * moveRatioOfNormalStepProbe;
                    Vector2 moveOfNormalStepProbe = TheMath.Vector2Resize(stepProbe, cd);
                    bouncy.position += moveOfNormalStepProbe;
                    if ( float.IsNaN(bouncy.position.X) ) {
                        throw new Exception("My physics broke");
                    }
                    //Bounce
                    bouncy.velocity -= (bouncy.bounciness + 1) * obstructionDetails.normal * Math.Min(Vector2.Dot(obstructionDetails.normal, bouncy.velocity), 0);

                    //Slide
                    stepProbe *= (1 - moveRatioOfNormalStepProbe);
                    // The velocity above changes only when heading into the surface: bounciness 0
                    // removes the inward part and 1 mirrors it. The rest of the probe, scaled by
                    // the unused fraction, loses its inward component and gains keepApartDist
                    // along the normal, so it slides along the surface.
                    float angle = Math.Min(Vector2.Dot(obstructionDetails.normal, stepProbe), 0) - keepApartDist;
                    stepProbe -= obstructionDetails.normal * angle;
                    if ( stepProbe.LengthSquared() < 0.00001f ) break; // No momentum left. break and save some computations

                } else {
                    // With no hit, the whole probe is taken and the loop ends.
                    tReserved = 0;
                    bouncy.position += stepProbe;
                    if ( float.IsNaN(bouncy.position.X) ) {
                        throw new Exception("My physics broke");
                    }
                }
            }
        }
    }
}
