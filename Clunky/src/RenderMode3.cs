/*
 * Bundles a BasicEffect with the rasterizer state, depth-stencil state and projection mode that a
 * draw runs under. CameraMode and ScreenSpaceMode each build a new instance with its own new
 * BasicEffect on every read. ApplyMaterial then rewrites that effect's settings for each material
 * before it is used.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public class RenderMode3
	{
		public enum ProjectionMode
		{
			Camera,
			ScreenSpace
		}

		public BasicEffect effect;
		public RasterizerState rasterizerState = new RasterizerState();
		public DepthStencilState depthStencilState = new DepthStencilState();
		public ProjectionMode projectionMode;

		/// <summary>
		/// Ambient, diffuse and specular are reset to white, overwriting any colors set earlier;
		/// only shininess, opacity, lighting and texture come from the material.
		/// </summary>
		public void ApplyMaterial( RenderMaterial material )
		{
			effect.AmbientLightColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
			effect.DiffuseColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
			effect.SpecularColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
			effect.SpecularPower = material.shininess;
			effect.Alpha = material.opacity;
			effect.LightingEnabled = material.isLit;
			effect.Texture = (material.texture != null) ? material.texture.XnaTexture2D : null;

			// Blank uses neither vertex colors nor texture, Colored uses vertex colors and
			// Textured uses the texture. Any other modey value leaves both flags as the previous
			// material set them.
			switch( material.modey )
			{
				case RenderMaterial.Modey.Blank:
					effect.VertexColorEnabled = false;
					effect.TextureEnabled = false;
					break;
				case RenderMaterial.Modey.Colored:
					effect.VertexColorEnabled = true;
					effect.TextureEnabled = false;
					break;
				case RenderMaterial.Modey.Textured:
					effect.VertexColorEnabled = false;
					effect.TextureEnabled = true;
					break;
			}
		}

		public static RenderMode3 ScreenSpaceMode
		{
			get
			{
				RenderMode3 ret = new RenderMode3();

				// The graphics device must already exist, since the effect is created against it.
				BasicEffect effect = new BasicEffect( TheGraphics.XnaDeviceManager.GraphicsDevice );
				ret.effect = effect;

				effect.AmbientLightColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
				effect.DiffuseColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
				effect.SpecularColor = TheMath.ColorToVector3( Color.Black ).ToXnaVector3();
				effect.SpecularPower = 0.0f;
				effect.Alpha = 1.0f;
				effect.VertexColorEnabled = true;
				effect.TextureEnabled = false;
				effect.LightingEnabled = false;

				// With all three matrices at identity, positions pass straight through to clip
				// space.
				effect.World = Microsoft.Xna.Framework.Matrix.Identity;
				effect.View = Microsoft.Xna.Framework.Matrix.Identity;
				effect.Projection = Microsoft.Xna.Framework.Matrix.Identity;

				// No culling, so triangles of either winding are drawn.
				ret.rasterizerState.CullMode = CullMode.None;
				ret.depthStencilState.DepthBufferEnable = true;
				ret.projectionMode = ProjectionMode.ScreenSpace;

				return ret;
			}
		}

		public static RenderMode3 CameraMode
		{
			get
			{
				RenderMode3 ret = new RenderMode3();

				BasicEffect effect = new BasicEffect( TheGraphics.XnaDeviceManager.GraphicsDevice );
				ret.effect = effect;

				effect.AmbientLightColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
				effect.DiffuseColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
				effect.SpecularColor = TheMath.ColorToVector3( Color.White ).ToXnaVector3();
				effect.SpecularPower = 0.1f;
				effect.Alpha = 1.0f;
				effect.VertexColorEnabled = true;
				effect.TextureEnabled = false;
				effect.LightingEnabled = false;

				effect.World = Microsoft.Xna.Framework.Matrix.Identity;
				effect.View = Microsoft.Xna.Framework.Matrix.Identity;
				effect.Projection = Microsoft.Xna.Framework.Matrix.Identity;

				// Counter-clockwise triangles are culled here, unlike in screen-space mode, so
				// front faces must wind clockwise.
				ret.rasterizerState.CullMode = CullMode.CullCounterClockwiseFace;
				ret.depthStencilState.DepthBufferEnable = true;
				ret.projectionMode = RenderMode3.ProjectionMode.Camera;

				return ret;
			}
		}
	}
}
