/*
 * Rigid transform made of a position and a rotation quaternion. The direction properties rotate
 * the unit axes, Matrix converts to and from an XNA matrix, and LocalToWorld and WorldToLocal map
 * points between the two spaces.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Clunky {
	public struct Location3 {
		private Vector3 position;
		private Quaternion rotation;

		public Vector3 Position { get { return position; } set { position = value; } }
		public Quaternion Rotation { get { return rotation; } set { rotation = value; } }

		public Vector3 Right { get { return Vector3.Transform (Vector3.Right, rotation); } }
		public Vector3 Up { get { return Vector3.Transform (Vector3.Up, rotation); } }
		public Vector3 Forward { get { return Vector3.Transform (Vector3.Forward, rotation); } }

		/// <summary>
		/// The getter builds a rotation matrix and sets its translation; the setter splits a matrix
		/// back into translation and rotation.
		/// </summary>
		public Microsoft.Xna.Framework.Matrix Matrix
		{
			get
			{
				var m = Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(rotation.ToXnaQuaternion());
				m.Translation = position.ToXnaVector3();
				return m;
			}
			set
			{
				position = Vector3.FromXnaVector3(value.Translation);
				rotation = Quaternion.CreateFromRotationMatrix (value);
			}
		}

		public Vector3 LocalToWorld(Vector3 vec) {
			// Convert from local space to world space by rotating and translating.
			return Vector3.Transform(vec, rotation) + position;
		}

		/// <summary>
		/// Undoes LocalToWorld, so WorldToLocal(LocalToWorld(v)) gives back v, up to float
		/// rounding, for a unit rotation.
		/// </summary>
		public Vector3 WorldToLocal(Vector3 vec) {
			// Convert from world space to local space by subtracting our world position and rotating.
			return Vector3.Transform(vec - position, Quaternion.Inverse(rotation));
		}

		/// <summary>
		/// Identity transform: zero position and identity rotation.
		/// </summary>
		public static Location3 Origin
		{
			get {
				return new Location3 () {
					position = Vector3.Zero,
					rotation = Quaternion.Identity,
				};
			}
		}
	}
}
