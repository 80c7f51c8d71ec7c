/*
 * Defines a vertex of position, normal and color, each three floats, plus the vertex declaration
 * that tells the XNA graphics API how to read it from a buffer.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Clunky
{
    public struct ColoredVertex3 : IVertexType
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector3 color;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        /// <summary>
        /// Offsets 0, 12 and 24 follow the field order because each Vector3 is 12 bytes, so
        /// reordering the fields would break the declaration.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Color, 0));

    }
}
