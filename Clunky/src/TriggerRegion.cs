using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// A polygonal region that fires a trigger event.
	/// </summary>
	public class TriggerRegion
	{
		/// <summary>
		/// Marks the cached bounds as dirty after the polygon changed.
		/// </summary>
		public void OnModified()
		{
			isCachedBoundsDirty = true;
		}
		
		/// <summary>
		/// This works out the value of the cachedBounds member.
		/// </summary>
		public void RecomputeBounds()
		{
			cachedBounds = gon.ComputeBoundingRectangle();
			isCachedBoundsDirty = false;
		}
		/// <summary>
		/// Returns true if the position lies inside the region. Recomputes the bounds first if they are dirty.
		/// </summary>
		public bool IsTouching(Vector2 position)
		{
			if (isCachedBoundsDirty) RecomputeBounds();
			// The rectangle test is a cheap reject before the exact polygon test.
			if (Intersect.PointRectangle(position, cachedBounds) && Intersect.PointPolygon(position, gon)) return true;
			return false;
		}
		
		public Polygon gon;
		public TriggerEvent triggerEvent;
		public bool activateOnPlayerTouch = true;
		/// <summary>
		/// When set, the region's event is enabled again as the player steps out of the region, so
		/// it fires anew on the next entry.
		/// </summary>
		public bool redoOnExit = false;
		public bool wasTouching = false;

		/// <summary>
		/// The region whose event fired most recently, by touch or by click.
		/// </summary>
		public static TriggerRegion TheLastTriggered = null;
		
		private bool isCachedBoundsDirty = true;
		private FloatRectangle cachedBounds;
	}
}
