/*
 * Mutable sphere, defaulting to radius 1 at the origin.
 */
using Microsoft.Xna.Framework;

namespace Clunky {
    public class Sphere {
        public Vector3 center = Vector3.Zero;
        public float radius = 1.0f;

        public Sphere() {
        }
    }
}
