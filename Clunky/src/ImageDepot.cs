/*
 * Defines the Content base, which holds a reference count, a location and a pending flag, and an
 * Image content that holds a texture. ImageDepot is the static depot that loads images as ".xnb"
 * textures through AssetStorage. Its static helpers go through theDepot, and GetTotalImageBytes
 * estimates memory use from the loaded textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public abstract class Content
{
	public string GetName() { return System.IO.Path.GetFileNameWithoutExtension(fileLocation); }

	public static string GetName(Content content)
	{
		// Lets callers show "None" for an empty slot.
		if (content == null)
			return "None";
		return content.GetName();
	}

	public int refCount;
	public string fileLocation = "";
	public bool isPendingLoad = false;
}
namespace Clunky
{
	public class Image : Content
	{
		public Texture2D texture;

		public bool TestAtPoint(IntVector2 position_textureSpace, float minAlpha = 0.25f)
		{
			if (texture == null)
				return false;

			// Takes the block from one pixel before to one pixel after the point and clips it to
			// the texture, so a point near an edge tests only pixels that exist.
			var pixelsRect = new IntRectangle(position_textureSpace - new IntVector2(1, 1), position_textureSpace + new IntVector2(1, 1));
			var imageRect = IntRectangle.FromFloatRectangle(texture.Bounds, FloatToIntConversion.Round);
			pixelsRect.ContractToFitInside(imageRect);

			int size = pixelsRect.Area;
			if (size > 0)
			{
				// minAlpha is clamped to 0–1 and scaled to a byte: the default 0.25 gives 255 ×
				// 0.25 = 63.75, which truncates to 63.
				var alphaLimit = (Byte) (255f * TheMath.Limit(minAlpha, 0f, 1f));
				// A zero limit matches any pixel, so the texture read is skipped.
				if (alphaLimit == 0)
					return true;

				Color[] pixels = new Color[size]; // one colour per pixel in the clipped block
				texture.XnaTexture2D.GetData<Color>(0, pixelsRect.ToXnaRectangle(), pixels, 0, size);

				for (var i = 0; i < size; ++i)
				{
					if (pixels[i].A >= alphaLimit)
						return true;
				}
			}

			return false;
		}
	}

	public class ImageDepot : ContentDepot
	{
		public static void Init()
		{
			theDepot.RefreshFileLocations();
		}

		public static Image AcquireImage(string fileLocation)
		{
			var content = theDepot.Acquire(fileLocation);
			return content as Image;
		}

		public static void ReleaseImage(ref Image textureContent)
		{
			Content content = textureContent;
			theDepot.Release(ref content);
			// The caller's reference becomes null whether or not the image was found in the cache.
			textureContent = null;
		}

		public static void SetImageRef(ref Image aRef, Image value)
		{
			theDepot.SetRef(ref aRef, value);
		}

		public static ImageDepot theDepot = new ImageDepot();

		public ImageDepot()
			: base("Image", ".xnb")
		{
		}

		protected override Content CreateEmpty(string fileLocation)
		{
			// Sets only the location; the texture stays null until Load runs.
			return new Image {fileLocation = fileLocation};
		}

		protected override bool Load(Content content)
		{
			Texture2D texture = null;
			try
			{
				texture = AssetStorage.LoadTexture2D(content.fileLocation);
			}
			catch (Exception e)
			{
			}


			// Any exception thrown while loading ends up here as a null texture, so Load returns
			// false.
			if (texture != null)
			{
				Image typedContent = (Image)content;
				typedContent.texture = texture;
				return true;
			}
			return false;
		}

		protected override void Unload(Content content)
		{
			var imageContent = content as Image;
			if (imageContent.texture != null)
			{
				AssetStorage.UnloadTexture2D(imageContent.texture);
				imageContent.texture = null;
			}
		}

		static bool foundUnexpectedFormat = false;
		public static int GetTotalImageBytes()
		{
			int total = 0;
			if (theDepot != null && theDepot.loaded != null)
			{
				int thisImageBytes;
				foreach (Image texInside in theDepot.loaded.Values)
				{
					if (texInside.texture != null)
					{
						thisImageBytes = 0;
						var format = texInside.texture.XnaTexture2D.Format;
						switch (format)
						{
							case SurfaceFormat.Color:
								// Only the Color format is sized, at 4 bytes per pixel, so a
								// 256×256 texture counts 262,144 bytes. Other formats add zero and
								// trigger a single popup.
								thisImageBytes = 4;
								break;
							default:
								if (!foundUnexpectedFormat)
								{
									foundUnexpectedFormat = true;
									Popup.OhShit("Found unexpected image format " + texInside.texture.XnaTexture2D.Format.ToString());
								}
								break;
						}
						total += texInside.texture.XnaTexture2D.Bounds.Width * texInside.texture.XnaTexture2D.Bounds.Height * thisImageBytes;
					}
				}
			}
			return total;
		}
	}
}
