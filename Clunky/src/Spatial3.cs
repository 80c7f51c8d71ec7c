/*
 * Gives spatial objects a location and adds camera field-of-view and clip-distance settings.
 */
namespace Clunky
{
	#region Core stuff
	public abstract class Spatial3
	{
		public Location3 location = Location3.Origin;
	}
	#endregion

	#region Cameras
	public class Camera3 : Spatial3
	{
		public float fovDegrees = 45f;
		public float nearClipDist = 0.1f;
		public float farClipDist = 20000f;
	}
	#endregion

}
