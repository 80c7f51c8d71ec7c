/*
 * Reads and writes a Model's part settings and child placements as XML tags through an XmlFiley,
 * and Save writes only tags that Load's switch accepts. A baby with a file location is stored by
 * reference and fetched again through ModelDepot. A baby without one is nested inside a model tag
 * and handled by a recursive Load or Save on the same filey. Per-thread depth counters mark those
 * nested calls, so only the outermost call ends the load or save and only a top-level load records
 * a file location. Read problems go through the loader's Error and are shown in a popup after
 * reading, and the partly filled model is still returned.
 */
using System;
using System.IO;
using System.Linq;

namespace Clunky
{
	public static class ModelSaveLoad
	{
		/// <summary>
		/// These count nested inline calls on the current thread, and zero means the outermost
		/// call. Because they are ThreadStatic, a load running on another thread does not change
		/// this thread's count.
		/// </summary>
		[ThreadStatic] private static int loadDepth;
		[ThreadStatic] private static int saveDepth;

		/// <summary>
		/// The finally restores the depth even if Load throws. Without it, later top-level loads
		/// would count as nested, get a null fileLocation and never call EndLoad.
		/// </summary>
		private static Model LoadInline(XmlFiley filey)
		{
			loadDepth++;
			try { return Load(filey); }
			finally { loadDepth--; }
		}

		/// <summary>
		/// The depth is restored the same way here, so an inline save that throws does not stop
		/// later outer saves from calling EndSave.
		/// </summary>
		private static void SaveInline(XmlFiley filey, Model model)
		{
			saveDepth++;
			try { Save(filey, model); }
			finally { saveDepth--; }
		}

		/// <summary>
		/// Children are handled in any order, and each recognised tag sets one field. A tag that is
		/// missing leaves the default that the new Model and Part already hold.
		/// </summary>
		public static Model Load(XmlFiley filey)
		{
			var xml = filey.Loady;
			var model = new Model();

			// Extension is stripped so fileLocation matches the form used by ModelDepot lookups.
			model.fileLocation = loadDepth>0 ? null : Path.ChangeExtension(filey.GetOpenFileLocation(), null);
			model.myPiece = new Model.Part();

			foreach(var child in xml)
			{
				switch(child.name)
				{
				// A failed tag read is skipped silently, while text that does not parse is
				// reported and leaves the field unchanged.
				case "bounds": 		if(xml.ReadTagContents<string>(child, out string boundsText)!=XmlLoady.Result.ShitsOK)continue;		if(IntBox.TryParse(boundsText, out var bounds)) {model.myPiece.localTileBounds = bounds;}else{xml.Error("Failed to parse IntBox value for bounds: "+boundsText);}continue;
				// Unlike bounds, a failed read of viewScale is reported as an error.
				case "viewScale":	var scale = 0.5f;	if(xml.ReadTagContents<float>(child, out scale)!=XmlLoady.Result.ShitsOK)	{xml.Error("Failed to read value for viewScale");continue;}		model.myPiece.viewScale =					scale;continue;
				case "depthPlane": 	if(xml.ReadTagContents<string>(child, out var dpText)!=XmlLoady.Result.ShitsOK)continue;		if(Enum.TryParse<Model.DepthPlane>(dpText, out var depthPlane)) {model.myPiece.depthPlane = depthPlane;}else{xml.Error("Failed to parse DepthPlane value: "+dpText);}continue;
				case "viewNudge":	if(xml.ReadTagContents<string>(child, out var nudgeText)!=XmlLoady.Result.ShitsOK)continue;		if(IntVector2.TryParse(nudgeText, out var nudge)) {model.myPiece.viewNudge=nudge;}else{xml.Error("Failed to parse IntVector2 value for viewNudge: "+nudgeText);}continue;
				// A failed read of depthNudge is skipped without any error.
				case "depthNudge":	var depthNudge = 0; if(xml.ReadTagContents<int>(child, out depthNudge)!=XmlLoady.Result.ShitsOK)continue;				model.myPiece.depthNudge =					depthNudge;continue;
				// flipX, flipY and autoHide ignore the read result and silently keep their default
				// when the text does not parse.
				case "flipX":		var fxBoolText="";	filey.Loady.ReadTagContents<string>(child, out fxBoolText); var fxBool = false;	if(Boolean.TryParse(fxBoolText, out fxBool)) {model.myPiece.flipX = fxBool;}else{continue;}continue;
				case "flipY":		var fyBoolText="";	filey.Loady.ReadTagContents<string>(child, out fyBoolText); var fyBool=false;	if(Boolean.TryParse(fyBoolText, out fyBool)) {model.myPiece.flipY = fyBool;}else{continue;}continue;
				// The animation is resolved through AnimDepot while loading. A null result is
				// reported but still stored, and Save then writes no animation tag for it.
				case "animation": 	if(xml.ReadTagContents<string>(child, out var animText)!=XmlLoady.Result.ShitsOK)continue;		model.myPiece.defaultWiggle = AnimDepot.AcquireAnim(animText);													if(model.myPiece.defaultWiggle==null) {xml.Error("Failed to load animation file referenced by model file: "+animText);}continue;
				case "shadowAnim":	if(xml.ReadTagContents<string>(child, out var shadText)!=XmlLoady.Result.ShitsOK)continue;		model.myPiece.shadowAnim = AnimDepot.AcquireAnim(shadText);														if(model.myPiece.shadowAnim==null)   {xml.Error("Failed to load shadow animation file referenced by model file: "+shadText);}continue;
				case "shadowPos":	if(xml.ReadTagContents<string>(child, out var shadPos)!=XmlLoady.Result.ShitsOK)continue;		if(IntVector2.TryParse(shadPos, out var shadposi)) {model.myPiece.localShadowPosition = shadposi;}else{xml.Error("Failed to parse shadow position: "+shadPos);}continue;
				// The width is stored in shadowPrimDimension1. Save writes it only when it is
				// above zero, so a zero or negative width does not survive a save and reload.
				case "shadowWidth":	var shadWidth=0;	if(xml.ReadTagContents<int>(child, out shadWidth)!=XmlLoady.Result.ShitsOK)	{continue;}															model.myPiece.shadowPrimDimension1 =		shadWidth;continue;
				case "autoHide":	var ahBoolText="";	filey.Loady.ReadTagContents<string>(child, out ahBoolText); var ahBool=false;	if(Boolean.TryParse(ahBoolText, out ahBool)) {model.autoHideIfObscuringPlayer=ahBool;}else{continue;}continue;
				// An unknown customDraw name leaves customDraw null, and no error is raised.
				case "customDraw":	var searchName = "";	filey.Loady.ReadTagContents<string>(child, out searchName);												model.myPiece.customDraw = MapDraw.customDrawModes.FirstOrDefault(m => m.Name==searchName);						continue;
				case "babies":
					// Iterating xml inside a child walks that child's own children, and the same
					// holds for baby attributes below.
					foreach(var baby in xml)
					{
						// A wrong tag ends reading of the whole babies list, not just that entry.
						if(baby.name!="baby") {xml.Error("Found unexpected child of <babies>: "+baby.name);break;}

						// These are reset for each baby, so a model or location from the previous
						// entry cannot carry over.
						var  bm = null as Model;
						var  bl = IntVector3.Zero;
						foreach(var attr in xml)
							switch(attr.name)
							{
							// On a successful parse the loop moves to the next attribute, so the
							// error line below runs only when the text is not a valid IntVector3.
							case "location":	var locText = ""; 	if(xml.ReadTagContents<string>(attr, out locText)!=XmlLoady.Result.ShitsOK)continue;				if(IntVector3.TryParse(locText, out bl)) {continue;} xml.Error("Failed to parse location string "+locText);continue;
							// ModelDepot failures raise no error here, and a null bm drops the
							// baby without notice.
							case "modelFile":	var fileText = "";	if(xml.ReadTagContents<string>(attr, out fileText)!=XmlLoady.Result.ShitsOK)continue;				bm = ModelDepot.AcquireModel(fileText);																continue;
							// An inline model is read recursively from the same file position,
							// matching the nested Save for models without a file location.
							case "model":																																	bm = LoadInline(filey);																			continue;
							// An unknown attribute is reported, but the rest of that baby is still
							// read.
							default:			xml.Error("Found unexpected child of <baby>: "+attr.name);continue;
							}
						// A baby without a model is dropped; a missing location leaves it at zero.
						if(bm!=null)
							model.myBabies.Add(new Model.BabyPlacement(bm, bl, model));
					}
					// This continue moves on to the next top-level child once the babies list is
					// done.
					continue;
				// viewBounds is accepted but ignored; RecomputeBounds below rebuilds bounds.
				case "viewBounds": continue;
				default: xml.Error("Found unexpected child of model file: "+child.name);continue;
				}
			}
			// The outermost load ends the load before the error check so LastLoadError covers the whole read.
			if(loadDepth==0) filey.EndLoad();
			// Clearing xml keeps it from being used after EndLoad may have closed the read.
			xml = null;

			// A nested load checks LastLoadError as well, so an error in an inline model can raise
			// a popup before the outer load finishes.
			if (filey.LastLoadError != "")
				Popup.OhShit(filey.LastLoadError);

			// Bounds are recomputed only after every child, babies included, has been read.
			model.RecomputeBounds();
			return model;
		}

		/// <summary>
		/// Tags are written in a fixed order, and Load reads them in any order.
		/// </summary>
		public static void Save(XmlFiley filey, Model model)
		{
			var xml = filey.Savey;
			#region modelPiece
			if (model.myPiece != null)
			{
				// bounds, viewScale and depthPlane are always written. depthPlane is written as
				// the enum name, which Enum.TryParse in Load reads back.
				var i = xml.WriteBeginTag("bounds");		xml.WriteText(i, model.myPiece.localTileBounds.ToString());				xml.WriteEndTag(i);
				var vs= xml.WriteBeginTag("viewScale");		xml.WriteText(vs, model.myPiece.viewScale.ToString());					xml.WriteEndTag(vs);
				var fb= xml.WriteBeginTag("depthPlane");	xml.WriteText(fb, model.myPiece.depthPlane.ToString());					xml.WriteEndTag(fb);
				// Default-valued fields are skipped on save; Load then keeps its own defaults for
				// them.
				if(model.myPiece.viewNudge!=IntVector2.Zero) {
				var vn= xml.WriteBeginTag("viewNudge");		xml.WriteText(vn, model.myPiece.viewNudge.ToString());					xml.WriteEndTag(vn);}
				if(model.myPiece.depthNudge!=0)				{
				var dn= xml.WriteBeginTag("depthNudge");	xml.WriteText(dn, model.myPiece.depthNudge.ToString());					xml.WriteEndTag(dn);}
				if(model.myPiece.flipX)						{
				// bool.ToString writes "True", which Boolean.TryParse in Load accepts.
				var fx= xml.WriteBeginTag("flipX");			xml.WriteText(fx, model.myPiece.flipX.ToString());						xml.WriteEndTag(fx);}
				if(model.myPiece.flipY)						{
				var fy= xml.WriteBeginTag("flipY");			xml.WriteText(fy, model.myPiece.flipY.ToString());						xml.WriteEndTag(fy);}

				if(model.myPiece.defaultWiggle!=null) {
				// Animations are saved as their file location and acquired again through AnimDepot
				// on load.
				var a = xml.WriteBeginTag("animation");		xml.WriteText(a, model.myPiece.defaultWiggle.fileLocation);				xml.WriteEndTag(a);}
				if(model.myPiece.shadowAnim!=null) {
				var sa= xml.WriteBeginTag("shadowAnim");	xml.WriteText(sa, model.myPiece.shadowAnim.fileLocation);				xml.WriteEndTag(sa);}
				if(model.myPiece.localShadowPosition!=IntVector2.Zero) {
				var sa= xml.WriteBeginTag("shadowPos");		xml.WriteText(sa, model.myPiece.localShadowPosition.ToString());		xml.WriteEndTag(sa);}
				if(model.myPiece.shadowPrimDimension1>0) {
				var sa= xml.WriteBeginTag("shadowWidth");	xml.WriteText(sa, model.myPiece.shadowPrimDimension1.ToString());		xml.WriteEndTag(sa);}
				if(model.autoHideIfObscuringPlayer)			{
				var ah= xml.WriteBeginTag("autoHide");		xml.WriteText(ah, model.autoHideIfObscuringPlayer.ToString());			xml.WriteEndTag(ah);}
				if(model.myPiece.customDraw!=null)			{
				// Only the mode's Name is saved, and Load matches it back against
				// MapDraw.customDrawModes.
				var sa= xml.WriteBeginTag("customDraw");	xml.WriteText(sa, model.myPiece.customDraw.Name);						xml.WriteEndTag(sa);}

			}
			#endregion
			#region babyModels
			// A null or empty baby list writes no babies tag, and Load then adds no babies.
			if (model.myBabies != null && model.myBabies.Count>0)
			{
				var babies = xml.WriteBeginTag("babies");
				foreach (var placement in model.myBabies)
				{
					var baby = xml.WriteBeginTag("baby");
						// Each baby always gets a location tag before its model reference.
						var loc = xml.WriteBeginTag("location");						xml.WriteText(loc, placement.info.location.ToString());						xml.WriteEndTag(loc);

						// Babies with a file are saved by reference; others are written inline
						// inside a model tag.
						if(placement.info.mySelf.fileLocation != null){
						var fil = xml.WriteBeginTag("modelFile");						xml.WriteText(fil, placement.info.mySelf.fileLocation);						xml.WriteEndTag(fil);} else {
						// SaveInline raises saveDepth, so the nested Save does not call EndSave
						// while the outer document is still open. Its tags land inside this model
						// tag, where Load reads them through LoadInline.
						var mod = xml.WriteBeginTag("model");			SaveInline(filey,    placement.info.mySelf);										xml.WriteEndTag(mod);  }

					xml.WriteEndTag(baby);
				}
				xml.WriteEndTag(babies);
			}
			#endregion

			// Only the outermost Save ends the save, after all nested babies have been written.
			if(saveDepth==0) filey.EndSave();
		}
	}
}
