/*
 * Wraps an XNA quaternion in a value type so engine code can build, combine and interpolate
 * rotations without naming XNA types. Each operator and static method unwraps its arguments to the
 * one private XNA field, calls the matching XNA operation and rewraps the result through
 * FromXnaQuat. The ref/out overloads instead pass that field by reference, so XNA writes straight
 * into the result. Because the type is a struct, the component setters and the instance Conjugate
 * and Normalize change only the copy they are called on.
 */
using System;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;
using XnaQuaternion = Microsoft.Xna.Framework.Quaternion;

namespace Clunky
{
    /// <summary>
    /// A simple wrapper for the XNA quaternion.
    /// </summary>
    public struct Quaternion
    {
        /// <summary>
        /// Sole state of the wrapper; a default-constructed Quaternion holds all zeros, not the
        /// identity (0,0,0,1).
        /// </summary>
        private XnaQuaternion q;

        /// <summary>
        /// Copies the given XNA quaternion into a fresh wrapper; both are structs, so later changes
        /// to one do not reach the other.
        /// </summary>
        public static Quaternion FromXnaQuat(XnaQuaternion q)
        {
            Quaternion toReturn = new Quaternion();
            toReturn.q = q;
            return toReturn;
        }

        public XnaQuaternion ToXnaQuaternion()
        {
            return q;
        }

        /// <summary>
        /// Component setters change this instance in place; applied to a copy, such as one read
        /// from another object's property, the change is lost.
        /// </summary>
        public float W
        {
            get
            {
                return q.W;
            }
            set
            {
                q.W = value;
            }
        }

        public float X
        {
            get
            {
                return q.X;
            }
            set
            {
                q.X = value;
            }
        }

        public float Y
        {
            get
            {
                return q.Y;
            }
            set
            {
                q.Y = value;
            }
        }

        public float Z
        {
            get
            {
                return q.Z;
            }
            set
            {
                q.Z = value;
            }
        }

        /// <summary>
        /// The vector part becomes X, Y and Z and the scalar becomes W, so vector (1,2,3) with
        /// scalar 4 equals new Quaternion(1, 2, 3, 4).
        /// </summary>
        public Quaternion(Vector3 vectorPart, float scalarPart)
        {
            q = new XnaQuaternion(vectorPart.ToXnaVector3(), scalarPart);
        }

        public Quaternion(float x, float y, float z, float w)
        {
            q = new XnaQuaternion(x, y, z, w);
        }

        /// <summary>
        /// Negates all four components, e.g. (1,2,3,4) becomes (-1,-2,-3,-4), which still describes
        /// the same rotation.
        /// </summary>
        public static Quaternion operator -(Quaternion quaternion)
        {
            return FromXnaQuat(-quaternion.q);
        }

        public static Quaternion operator -(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(quaternion1.q - quaternion2.q);
        }

        /// <summary>
        /// Equality and inequality compare the four components exactly, with no tolerance, so q and
        /// -q compare unequal although they rotate alike.
        /// </summary>
        public static bool operator !=(Quaternion quaternion1, Quaternion quaternion2)
        {
            return (quaternion1.q != quaternion2.q);
        }

        public static Quaternion operator *(Quaternion quaternion1, float scaleFactor)
        {
            return FromXnaQuat(quaternion1.q * scaleFactor);
        }

        /// <summary>
        /// This is the quaternion product, not a component-wise one; swapping the operands
        /// generally gives a different rotation.
        /// </summary>
        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(quaternion1.q * quaternion2.q);
        }

        /// <summary>
        /// XNA divides by multiplying quaternion1 by the inverse of quaternion2.
        /// </summary>
        public static Quaternion operator /(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(quaternion1.q / quaternion2.q);
        }

        public static Quaternion operator +(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(quaternion1.q + quaternion2.q);
        }

        public static bool operator ==(Quaternion quaternion1, Quaternion quaternion2)
        {
            return quaternion1.q == quaternion2.q;
        }


        /// <summary>
        /// Yields (0,0,0,1), the no-rotation value; prefer it over default(Quaternion), which is
        /// all zeros.
        /// </summary>
        public static Quaternion Identity
        {
            get
            {
                return FromXnaQuat(XnaQuaternion.Identity);
            }
        }

        
        public static Quaternion Add(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(XnaQuaternion.Add(quaternion1.q, quaternion2.q));
        }


        /// <summary>
        /// Ref/out overloads hand the wrapped fields to XNA by reference, so no wrapper copies are
        /// made and result is filled through its only field.
        /// </summary>
        public static void Add(ref Quaternion quaternion1, ref Quaternion quaternion2, out Quaternion result)
        {
            XnaQuaternion.Add(ref quaternion1.q, ref quaternion2.q, out result.q);
        }


        /// <summary>
        /// XNA's Concatenate gives the rotation value1 followed by value2.
        /// </summary>
        public static Quaternion Concatenate(Quaternion value1, Quaternion value2)
        {
            return FromXnaQuat(XnaQuaternion.Concatenate(value1.q, value2.q));
        }

        
        public static void Concatenate(ref Quaternion value1, ref Quaternion value2, out Quaternion result)
        {
            XnaQuaternion.Concatenate(ref value1.q, ref value2.q, out result.q);
        }

        /// <summary>
        /// Negates X, Y and Z in place, e.g. (1,2,3,4) becomes (-1,-2,-3,4); for a unit quaternion
        /// this is the inverse rotation.
        /// </summary>
        public void Conjugate()
        {
            q.Conjugate();
        }

        
        public static Quaternion Conjugate(Quaternion value)
        {
            return FromXnaQuat(XnaQuaternion.Conjugate(value.q));
        }


        public static void Conjugate(ref Quaternion value, out Quaternion result)
        {
            XnaQuaternion.Conjugate(ref value.q, out result.q);
        }

        
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return FromXnaQuat(XnaQuaternion.CreateFromAxisAngle(axis.ToXnaVector3(), angle));
        }


        /// <summary>
        /// The XNA call needs a ref to an XNA vector, so the axis is converted into a local first
        /// and that local is copied back into axis afterwards, reassigning the caller's variable.
        /// </summary>
        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            Microsoft.Xna.Framework.Vector3 ax = axis.ToXnaVector3();
            XnaQuaternion.CreateFromAxisAngle(ref ax, angle, out result.q);
            axis = Vector3.FromXnaVector3(ax);
        }


        public static Quaternion CreateFromRotationMatrix(XnaMatrix matrix)
        {
            return FromXnaQuat(XnaQuaternion.CreateFromRotationMatrix(matrix));
        }


        public static void CreateFromRotationMatrix(ref Microsoft.Xna.Framework.Matrix matrix, out Quaternion result)
        {
            XnaQuaternion.CreateFromRotationMatrix(ref matrix, out result.q);
        }


        /// <summary>
        /// Angles are in radians; in XNA's convention yaw turns about Y, pitch about X and roll
        /// about Z.
        /// </summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return FromXnaQuat(XnaQuaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }


        public static void CreateFromYawPitchRoll(float yaw, float pitch, float roll, out Quaternion result)
        {
            XnaQuaternion.CreateFromYawPitchRoll(yaw, pitch, roll, out result.q);
        }


        public static Quaternion Divide(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(XnaQuaternion.Divide(quaternion1.q, quaternion2.q));
        }


        public static void Divide(ref Quaternion quaternion1, ref Quaternion quaternion2, out Quaternion result)
        {
            XnaQuaternion.Divide(ref quaternion1.q, ref quaternion2.q, out result.q);
        }

        
        /// <summary>
        /// Sum of the four component products; for unit quaternions a result near 1 or -1 means
        /// nearly the same rotation.
        /// </summary>
        public static float Dot(Quaternion quaternion1, Quaternion quaternion2)
        {
            return XnaQuaternion.Dot(quaternion1.q, quaternion2.q);
        }


        public static void Dot(ref Quaternion quaternion1, ref Quaternion quaternion2, out float result)
        {
            XnaQuaternion.Dot(ref quaternion1.q, ref quaternion2.q, out result);
        }

        
        /// <summary>
        /// A boxed Quaternion is compared by components; any other object is passed to the wrapped
        /// XNA value's own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Quaternion)
            {
                return Equals((Quaternion)obj);
            }
            return q.Equals(obj);
        }

        
        public bool Equals(Quaternion other)
        {
            return q.Equals(other.q);
        }

        /// <summary>
        /// Hashes the wrapped value, so wrappers that are Equal also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return q.GetHashCode();
        }


        /// <summary>
        /// The inverse is the conjugate divided by the squared length, e.g. (0,0,0,2) gives
        /// (0,0,0,0.5).
        /// </summary>
        public static Quaternion Inverse(Quaternion quaternion)
        {
            return FromXnaQuat(XnaQuaternion.Inverse(quaternion.q));
        }


        public static void Inverse(ref Quaternion quaternion, out Quaternion result)
        {
            XnaQuaternion.Inverse(ref quaternion.q, out result.q);
        }


        /// <summary>
        /// Square root of X²+Y²+Z²+W², e.g. (1,2,3,4) gives the square root of 30, about 5.477;
        /// LengthSquared skips the root and returns 30.
        /// </summary>
        public float Length()
        {
            return q.Length();
        }


        public float LengthSquared()
        {
            return q.LengthSquared();
        }


        /// <summary>
        /// Lerp blends the components and normalizes the blend, while Slerp follows the arc between
        /// the two at a steady rate; amount 0 leans fully on quaternion1 and 1 on quaternion2.
        /// </summary>
        public static Quaternion Lerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            return FromXnaQuat(XnaQuaternion.Lerp(quaternion1.q, quaternion2.q, amount));
        }


        public static void Lerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            XnaQuaternion.Lerp(ref quaternion1.q, ref quaternion2.q, amount, out result.q);
        }


        public static Quaternion Multiply(Quaternion quaternion1, float scaleFactor)
        {
            return FromXnaQuat(XnaQuaternion.Multiply(quaternion1.q, scaleFactor));
        }


        public static Quaternion Multiply(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(XnaQuaternion.Multiply(quaternion1.q, quaternion2.q));
        }


        public static void Multiply(ref Quaternion quaternion1, float scaleFactor, out Quaternion result)
        {
            XnaQuaternion.Multiply(ref quaternion1.q, scaleFactor, out result.q);
        }


        public static void Multiply(ref Quaternion quaternion1, ref Quaternion quaternion2, out Quaternion result)
        {
            XnaQuaternion.Multiply(ref quaternion1.q, ref quaternion2.q, out result.q);
        }


        public static Quaternion Negate(Quaternion quaternion)
        {
            return FromXnaQuat(XnaQuaternion.Negate(quaternion.q));
        }


        public static void Negate(ref Quaternion quaternion, out Quaternion result)
        {
            XnaQuaternion.Negate(ref quaternion.q, out result.q);
        }

        /// <summary>
        /// Scales this instance in place to length 1, e.g. (0,0,0,2) becomes (0,0,0,1).
        /// </summary>
        public void Normalize()
        {
            q.Normalize();
        }
       
        
        public static Quaternion Normalize(Quaternion quaternion)
        {
            return FromXnaQuat(XnaQuaternion.Normalize(quaternion.q));
        }


        public static void Normalize(ref Quaternion quaternion, out Quaternion result)
        {
            XnaQuaternion.Normalize(ref quaternion.q, out result.q);
        }

        
        public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            return FromXnaQuat(XnaQuaternion.Slerp(quaternion1.q, quaternion2.q, amount));
        }


        public static void Slerp(ref Quaternion quaternion1, ref Quaternion quaternion2, float amount, out Quaternion result)
        {
            XnaQuaternion.Slerp(ref quaternion1.q, ref quaternion2.q, amount, out result.q);
        }


        public static Quaternion Subtract(Quaternion quaternion1, Quaternion quaternion2)
        {
            return FromXnaQuat(XnaQuaternion.Subtract(quaternion1.q, quaternion2.q));
        }


        public static void Subtract(ref Quaternion quaternion1, ref Quaternion quaternion2, out Quaternion result)
        {
            XnaQuaternion.Subtract(ref quaternion1.q, ref quaternion2.q, out result.q);
        }


        /// <summary>
        /// Text comes from XNA's own formatting of the four components.
        /// </summary>
        public override string ToString()
        {
            return q.ToString();
        }
    }
}
