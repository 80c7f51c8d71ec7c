/*
 * Plain data types for bounce simulation: a material with an elasticity value, a moving body with
 * obstacle polygons, size, mass, bounciness and motion state, and records of an impact and of a
 * pass-through, each with a position and a normal.
 */
using System.Collections.Generic;

namespace Clunky
{
    public struct BouncyMaterial
    {
        /// <summary>
        /// Builds a new value on each access with elasticity 0, so changing a copy never alters
        /// later defaults.
        /// </summary>
        public static BouncyMaterial Default
        {
            get
            {
                return new BouncyMaterial()
                {
                    elasticity = 0.00f
                };
            }
        }
        public float elasticity;
    }

    public class ABouncy
    {
        public List<Polygon> obstagons;
        public float bounciness = 3.0f;
        public float mass = 1.0f;
        public float radius;
        public float height;
        public bool collideWithOtherBouncies = true;

        public Vector2 position = Vector2.Zero;
        public Vector2 velocity = Vector2.Zero;
    };

    public class ABouncening
    {
        public Vector2 position = Vector2.Zero;
        public Vector2 normal = Vector2.UnitX;
        public Vector2 impactVelocity = Vector2.Zero;
    };

    public class APassingThrough
    {
        public Vector2 position = Vector2.Zero;
        public Vector2 normal = Vector2.UnitX;
        public float moveRatio = -1.0f;
    }


}
