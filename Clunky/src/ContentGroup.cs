/*
 * Loads images through a ContentManager of its own, rooted at "Content", and releases them
 * together. LoadImage tracks each image that loads without error. Unload hands the tracked images
 * to ImageDepot, then unloads and disposes the manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace Clunky
{
	public class ContentGroup
	{
		private ContentManager contentMgr;
		private List<Image> images;

		public ContentGroup()
		{
			contentMgr = new ContentManager(Game.gameInstance.XnaGame.Services);
			contentMgr.RootDirectory = "Content";
			this.images = new List<Image>();
		}

		public void LoadImage(Image image)
		{
			try
			{
				image.texture = Texture2D.FromXnaTexture2D(contentMgr.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(image.fileLocation));
				image.refCount = 1;
				images.Add(image);
			}
			catch (Exception)
			{
			}
		}

		public void Unload()
		{
			foreach (var image in images)
			{
				// A copy is needed because a foreach variable cannot be passed by ref.
				Image tempImage = image;
				if (ImageDepot.theDepot.IsLoaded(image.fileLocation))
					ImageDepot.ReleaseImage(ref tempImage);
			}
			images.Clear();

			contentMgr.Unload();
			contentMgr.Dispose();
			contentMgr = null;
		}
	}
}
