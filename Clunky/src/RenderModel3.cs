/*
 * Holds a model as a list of mesh-and-material parts and draws each part at the model's location,
 * applying its material to one shared camera-mode render state before pushing that state.
 */
using System.Collections.Generic;

namespace Clunky
{
	public class RenderModel3 : Spatial3
	{
		public List<Part> partList = new List<Part>();

		public class Part
		{
			public RenderMesh3 mesh;
			public RenderMaterial material = new RenderMaterial();
		}

		RenderMode3 renderMode = RenderMode3.CameraMode;

		public void AddMesh( RenderMesh3 mesh, RenderMaterial material )
		{
			Part part = new Part();
			part.mesh = mesh;
			part.material = material;

			partList.Add( part );
		}

		public void Draw()
		{
			foreach( Part aPart in partList )
			{
				renderMode.ApplyMaterial( aPart.material );
				Render3D.PushMode( renderMode );

				Render3D.DrawMesh( aPart.mesh, location );

				Render3D.PopMode();
			}
		}
	}
}
