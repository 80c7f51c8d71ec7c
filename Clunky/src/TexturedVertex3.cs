using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
    /// <summary>
    /// 3D vertex with position, normal and texture coordinate.
    /// </summary>
    public struct TexturedVertex3 : IVertexType
    {
        /// <summary>
        /// Position of the vertex.
        /// X axis : East
        /// Y axis : Up
        /// Z axis : North
        /// </summary>
        public Vector3 position;
        
        /// <summary>
        /// Normal direction at the vertex.
        /// </summary>
        public Vector3 normal;

        /// <summary>
        /// The texture coordinate of the the 3D vertex.
        /// </summary>
        public Vector2 uv;
        
        /// <summary>
        /// The expected vertex declaration for this structure.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );

        /// <summary>
        /// The offsets are in bytes: position takes 0-11 and the normal 12-23 (three 4-byte floats
        /// each), and uv starts at 24. They must match the field order of this struct.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
	}
}
