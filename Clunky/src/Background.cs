/*
 * Draws the map layer named "Background" as a repeating, scrolling backdrop. Draw copies the
 * layer's free placements and sorts them by Y. DrawInternal then tiles that whole pattern
 * vertically and horizontally to cover the viewport. Rows that fall at negative Y are shrunk,
 * tinted and packed closer together to suggest distance, and the pattern drifts in X with game
 * time. Only Draw does any work, and it reads the global Map and Camera.
 */
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
	public static class Background
	{
		/// <summary>
		/// One scale per sorted placement, each in [0.8, 1.0). The array is kept across frames so
		/// sizes stay stable, and it is rebuilt only when the placement count changes.
		/// </summary>
		private static float[] randomScales;

		public static void Init()
		{

		}

		public static void Update()
		{

		}

		public static void Draw()
		{
			if (Map.theMap == null)
				return;

			//Get the background layer.
			MapLayer bgLayer = Map.theMap.layers.FirstOrDefault((MapLayer l) => { return l.name == "Background"; });
			// DrawInternal reads the first placement without checking, so an empty layer has to
			// stop here.
			if (bgLayer == null || bgLayer.freePlacements.Count == 0)
				return;

			List<Model.BabyPlacement> sortedPlacements = new List<Model.BabyPlacement>(bgLayer.freePlacements.Select((Model.Placement place) => { return new Model.BabyPlacement(place.mySelf, place.location); }));
			sortedPlacements.Sort((Model.BabyPlacement a, Model.BabyPlacement b) =>
			{
				return a.info.location.Y - b.info.location.Y;
			});

			DrawInternal(bgLayer, sortedPlacements);
		}

		private static void DrawInternal(MapLayer bgLayer, List<Model.BabyPlacement> sortedPlacements)
		{
			float zoomOutAmount = 70;
			// Union of all placements' tile bounds in XY. Its Height is the vertical repeat period
			// and its Width the horizontal one.
			IntRectangle placementBounds = sortedPlacements.First().info.TileBounds.ToXY();
			foreach (var placement in sortedPlacements)
			{
				placementBounds.ExpandToContain(placement.info.TileBounds.ToXY());
			}
			IntBox pieceLocalTileBounds = sortedPlacements.First().info.mySelf.localTileBounds;
			// Both X edges are pulled in by a third of the first piece's tile width so that
			// neighbouring horizontal copies overlap. The same amount widens the viewport range
			// further down.
			int widthOffset = pieceLocalTileBounds.SpanX / 3;
			placementBounds.corner0.X += widthOffset;
			placementBounds.corner1.X -= widthOffset;

			Vector3 layerWorldOriginScreen = Camera.PixelToWorld(Vector2.Zero, bgLayer.z);
			Vector3 layerWorldViewportBR = Camera.PixelToWorld(TheGraphics.ViewportBounds.corner1.ToVector2(), bgLayer.z);
			FloatRectangle pieceLocalViewBounds = sortedPlacements.First().info.mySelf.localViewBounds;
			int yTopI = TheMath.FloatToInt(Camera.ViewOffsetNoZoomToWorldXyOffset(pieceLocalViewBounds.corner0).Y, FloatToIntConversion.Floor) - pieceLocalTileBounds.MinY;
			int yBottomI = TheMath.FloatToInt(Camera.ViewOffsetNoZoomToWorldXyOffset(pieceLocalViewBounds.corner1).Y, FloatToIntConversion.Floor) - pieceLocalTileBounds.MaxY;
			// Index of the first and last vertical repeat that can reach the screen, assuming even
			// spacing. For example, a top edge at world Y 250 with corner0.Y 10, Height 100 and
			// yBottomI 0 gives floor(240/100) = 2.
			int beginY = TheMath.FloatToInt(((float)layerWorldOriginScreen.Y - yBottomI - placementBounds.corner0.Y) / (float)placementBounds.Height, FloatToIntConversion.Floor);
			int endY = TheMath.FloatToInt(((float)layerWorldViewportBR.Y - yTopI - placementBounds.corner0.Y) / (float)placementBounds.Height, FloatToIntConversion.Floor);
			// Negative Y is compressed, so even spacing is wrong there. Rows are walked back from
			// zero, with step n (counting from 0) covering 70/(70+n) units (1, 0.986, 0.972, ...),
			// until the screen edge is passed; the index is then recomputed from that row count.
			if (placementBounds.corner0.Y + beginY * placementBounds.Height < 0)
			{
				float tempZ = 0;
				int zoomedOutRows = 0;
				while (tempZ > layerWorldOriginScreen.Y)
				{
					tempZ -= zoomOutAmount / (zoomOutAmount - zoomedOutRows);
					zoomedOutRows--;
				}
				beginY = TheMath.FloatToInt(((float)zoomedOutRows - (float)yBottomI - placementBounds.corner0.Y) / (float)placementBounds.Height, FloatToIntConversion.Floor);
			}
			if (placementBounds.corner0.Y + endY * placementBounds.Height < 0)
			{
				float tempZ = 0;
				int zoomedOutRows = 0;
				while (tempZ > layerWorldViewportBR.Y)
				{
					tempZ -= zoomOutAmount / (zoomOutAmount - zoomedOutRows);
					zoomedOutRows--;
				}
				endY = TheMath.FloatToInt((zoomedOutRows + 1 - yTopI - placementBounds.corner0.Y) / (float)placementBounds.Height, FloatToIntConversion.Floor);
			}
			float viewportLeft = layerWorldOriginScreen.X - widthOffset;
			float viewportRight = layerWorldViewportBR.X + widthOffset;

			if (randomScales == null || randomScales.Length != sortedPlacements.Count)
			{
				randomScales = new float[sortedPlacements.Count];
				for (int i = 0; i < randomScales.Length; i++)
				{
					randomScales[i] = (Particles.RandomFloat0To1() * 0.2f) + 0.8f;
				}
			}

			// The pattern slides one world unit in X per unit of game time.
			float beginX = (float)Game.CurrentTime;
			for (int y = beginY; y <= endY; y++)
			{
				int rowBegin = -1;
				int rowYoffset = 0;
				int placeI = 0;
				// Placements sharing a Y value form a row, which is drawn when the Y changes. At
				// the last placement, placeI is bumped early so the pending range [rowBegin,
				// placeI) includes it.
				foreach (var placement in sortedPlacements)
				{
					bool lastRow = (placeI == sortedPlacements.Count - 1);
					if (lastRow)
					{
						if (rowBegin < 0)
							rowBegin = 0;
						placeI++;
					}
					if (rowBegin < 0 || placement.info.location.Y != rowYoffset || lastRow)
					{
						if (rowBegin >= 0)
						{
							int modYoffset = rowYoffset + y * placementBounds.Height;
							float worldScale = 1;
							float zDisplace = modYoffset;
							// Rows below zero are scaled by 70/(70 - modYoffset) and moved to the
							// summed compressed position. For example, modYoffset -2 gives scale
							// 70/72 ≈ 0.97 and zDisplace -(1 + 70/71) ≈ -1.99.
							if (modYoffset < 0)
							{
								worldScale = zoomOutAmount / (zoomOutAmount - modYoffset);
								zDisplace = 0;
								for (int i = 0; i > modYoffset; i--)
								{
									zDisplace -= zoomOutAmount / (zoomOutAmount - i);
								}
							}
							float worldOffsetX = placementBounds.corner0.X + beginX;
							// Parallax: the row origin's distance from the camera's X is scaled,
							// so shrunken rows move less when the camera pans.
							float cameraOffsetX = (worldOffsetX - Camera.WorldPosition.X) * worldScale + Camera.WorldPosition.X;
							float rowStart = viewportLeft - cameraOffsetX;
							float rowEnd = viewportRight - cameraOffsetX;
							float pieceWidth = (float)placementBounds.Width;
							int beginX2 = TheMath.FloatToInt(rowStart / (pieceWidth * worldScale), FloatToIntConversion.Floor);
							int endX2 = TheMath.FloatToInt(rowEnd / (pieceWidth * worldScale), FloatToIntConversion.Floor);
							// The tint is white at scale 1 and shades toward light blue as rows
							// shrink; scale 0.5 gives a lerp factor of 0.25.
							Color bgColor = TheMath.ColorLerp(new Color(0.5f, 0.5f, 1.0f), Color.White, worldScale * worldScale);
							for (int i = rowBegin; i < placeI; i++)
							{
								var place = sortedPlacements[i];
								var tex = place.info.mySelf.myPiece.defaultWiggle.sourceTexture.texture;
								float specialScale = randomScales[i];
								float worldScaleSpecial = Camera.Zoom * worldScale * specialScale;
								FloatRectangle localBounds = place.info.mySelf.localViewBounds;
								localBounds.corner0 = localBounds.corner0 * worldScaleSpecial;
								localBounds.corner1 = localBounds.corner1 * worldScaleSpecial;
								Vector3 worldPos = place.info.location.ToVector3();
								worldPos.Y = zDisplace;
								// Mirrors placements according to the parity of the cached scale's
								// hundredths, so each placement's choice stays fixed from frame to
								// frame.
								if (((int)(specialScale * 100)) % 2 == 0)
								{
									float temp = localBounds.corner0.X;
									localBounds.corner0.X = localBounds.corner1.X;
									localBounds.corner1.X = temp;
								}
								for (int x = beginX2; x <= endX2; x++)
								{
									Vector3 offsetPos = worldPos;
									offsetPos.X += x * pieceWidth;
									offsetPos.X = (offsetPos.X - placementBounds.corner0.X) * worldScale + worldOffsetX;
									FloatRectangle finalLocalBounds = localBounds;
									finalLocalBounds.Offset(Camera.WorldToPixel(offsetPos));
									float drawZ = 0;
									Vector3 finalLayer;
									if (place.info.mySelf.myPiece.depthPlane == Model.DepthPlane.Front)
									{
										finalLayer = Vector3.UnitY;
										drawZ = modYoffset;
										// Adds 0.9 at the pattern's left edge, falling toward 0 at
										// its right edge, which orders front pieces within one row
										// by X.
										float rowSlantOffset = (1.0f-((worldPos.X - placementBounds.corner0.X) / pieceWidth)) * 0.9f;
										drawZ += rowSlantOffset;
									}
									else
									{
										finalLayer = Vector3.UnitZ;
										drawZ = bgLayer.z;
									}
									IsoRender.DrawSprite(tex, finalLocalBounds, tex.Bounds, bgColor, finalLayer, drawZ, IsoRender.ShadowMode.FullyLit);
								}
							}
						}
						rowBegin = placeI;
						rowYoffset = placement.info.location.Y;
					}
					placeI++;
				}
			}
		}
	}
}
