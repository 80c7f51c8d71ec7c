using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// Sweeps a moving point against obstacle polygons and returns the nearest edge it hits.
	/// </summary>
	public class ObstagonDetector : ABounceDetector
	{
		public float collisionTolerance = 0.0001f;

		/// <summary>
		/// Returns value between 0 and stepDisplacement.Length, or -1 if no collision.
		/// </summary>
		public override float DetectCollision(ABouncy bouncy, Vector2 stepDisplacement, ABouncening outputDetails, List<APassingThrough> passThroughList)
		{
			// Start point of the object's displacement segment.
			Vector2 segPoint = bouncy.position;
			
			// Create a bounding rectangle from the step displacement to do broad phase.
			FloatRectangle displacementRect = new FloatRectangle(segPoint, segPoint + stepDisplacement);
			LineSegment displacementLineSeg = new LineSegment(segPoint, segPoint + stepDisplacement);

			// Find polygons that overlap this rect.
			List<Polygon> polygonsOverlappingSegment = CollectObstacles(bouncy.obstagons, displacementRect);

			LineSegment testLinePiece = LineSegment.Zero;
			// For a zero displacement, no edge can pass the facing test with a zero direction, so
			// the method returns -1.
			Vector2 stepDisplacementNormalized = Vector2.GetNormalized(stepDisplacement);
			float displacementLength = stepDisplacement.Length();

			Vector2 collisionPt = Vector2.Zero;
			Vector2 impactorNormal = Vector2.UnitX;
			// Find smallest collision distance.
			float hitRatio = displacementLength;
			bool hitSomething = false;
			foreach (Polygon poly in polygonsOverlappingSegment)
			{
				// Adjust for winding order.
				float windingAdj = poly.ComputeWindingOrder() >= 0 ? 1 : -1;
				
				// For each edge in the polygon
				for (int vertex = 0; vertex < poly.vertices.Count; ++vertex)
				{
					testLinePiece.point0 = poly.vertices[vertex];
					testLinePiece.point1 = poly.vertices[(vertex+1)%poly.vertices.Count];
					
					// Extend the edge slightly at both ends so neighbouring edges overlap.
					Vector2 dir = Vector2.GetNormalized(testLinePiece.point1 - testLinePiece.point0) * collisionTolerance;

					// Extending each edge by collisionTolerance closes seam gaps at shared
					// vertices, so a move through a corner cannot slip between two edges.
					testLinePiece.point0 = testLinePiece.point0 - dir;
					testLinePiece.point1 = testLinePiece.point1 + dir;
					
					Vector2 normal2 = TheMath.Vector2Rotate90(testLinePiece.point1 - testLinePiece.point0);

					normal2 = normal2 * windingAdj;

					// Only edges facing against the movement can be hit.
					if (Vector2.Dot(normal2, stepDisplacementNormalized) < 0 && Intersect.LineSegmentLineSegment(displacementLineSeg, testLinePiece, ref collisionPt))
					{
						// Consider as a detected collision if the hit point is closer than
						// the closest detected collision so far.
						float collHitRatio = Vector2.Dot(stepDisplacementNormalized, collisionPt - segPoint);
						if (collHitRatio < hitRatio)
						{
							hitSomething = true;
							hitRatio = collHitRatio;
							impactorNormal = normal2;
						}
					}
				}
			}
			
			if (hitSomething)
			{
				Vector2 posAtHitRatio = displacementLineSeg.point0 + hitRatio * stepDisplacementNormalized;

				if (outputDetails != null)
				{
					outputDetails.position = posAtHitRatio;
					outputDetails.normal = Vector2.GetNormalized(impactorNormal);
					outputDetails.impactVelocity = bouncy.velocity;
				}
				
				// Kill all hits that come after hitRatio :D
				if (passThroughList != null)
				{
					// Dividing gives the 0..1 move fraction that moveRatio uses. For a 4-unit move
					// hitting at 1, the fraction is 0.25.
					float hitRatioFixed = hitRatio / displacementLength;
					hitRatioFixed = TheMath.Limit(hitRatioFixed, 0, 1);

					// Removing the tail assumes the pass-through list is sorted by moveRatio.
					int firstRemoveIndex = passThroughList.FindIndex(a => a.moveRatio > hitRatioFixed);
					if (firstRemoveIndex != -1)
					{
						passThroughList.RemoveRange(firstRemoveIndex, passThroughList.Count - firstRemoveIndex);
					}
				}
				
				return System.Math.Max(0, Vector2.Dot(posAtHitRatio - segPoint, stepDisplacementNormalized));
			}
			
			return -1;
		}

		/// <summary>
		/// Returns the obstagons whose bounds overlap the given rectangle.
		/// </summary>
		public List<Polygon> CollectObstacles(List<Polygon> obstagons, FloatRectangle rect)
		{
			if (obstagons == null)
			{
				return new List<Polygon>();
			}
			
			FloatRectangle expandedRect = rect;
			// The rectangle grows by twice the edge extension, so extended edges near the
			// rectangle's border are still picked up.
			expandedRect.ExpandBy(2*collisionTolerance, true);
			
			List<Polygon> result = new List<Polygon>();
			foreach (Polygon gon in obstagons)
			{
				FloatRectangle gonBounds = gon.ComputeBoundingRectangle();
				if (Intersect.RectangleRectangle(gonBounds, expandedRect))
					result.Add(gon);
			}
			
			return result;
		}
	}
}
