/*
 * Reads and writes an Animation as tagged XML through an XmlFiley. Load walks the top-level tags
 * in any order and fills the animation field by field, building each frame from its child tags. It
 * then ends the load, shows any recorded error in a popup, and only after that acquires the source
 * image. Save writes the same tags in a fixed order and closes with EndSave. The two must stay in
 * step: each value Save writes with ToString has to be accepted by the matching TryParse in Load.
 */
namespace Clunky
{
    public static class AnimSaveLoad
    {
        /// <summary>
        /// Problems are recorded on the loader rather than thrown, and the animation is returned
        /// even when errors were found, holding whatever fields did parse.
        /// </summary>
        public static Animation Load(XmlFiley filey)
        {
            Animation anim = new Animation();

            foreach (var tagBlock in filey.Loady)
            {
                switch (tagBlock.name)
                {
                    case "sourceTexture":
                    {
                        string sourceTextureFile = "";
                        filey.Loady.ReadTagContents(tagBlock, out sourceTextureFile);
                        // Only a null read counts as missing; surrounding whitespace is trimmed
                        // before the path is stored.
                        if (sourceTextureFile != null)
                        {
                            sourceTextureFile = StringUtil.RemoveLeadingAndTrailingWhitespace(sourceTextureFile);
                            anim.sourceTextureLocation = sourceTextureFile;
                        }
                        else
                        {
                            filey.Loady.Error("animation file sourceTexture is empty");
                        }
                        break;
                    }
                    case "framesPerSec":
                    {
                        string fpsStr = "";
                        filey.Loady.ReadTagContents(tagBlock, out fpsStr);
                        float fps;
                        // A value that fails to parse, or is zero, negative, NaN or infinite, is
                        // skipped silently and the animation keeps its existing rate; e.g. "0" or
                        // "-2" leave framesPerSec unchanged.
                        if (!FloatSaverLoader.TryParse(fpsStr, out fps))
                            break;
                        if (fps <= float.Epsilon || float.IsNaN(fps) || float.IsInfinity(fps))
                            break;
                        anim.framesPerSec = fps;
                        break;
                    }
                    case "frameys":
                        // Each child of frameys becomes one frame; only the child's contents are
                        // checked, not its own tag name.
                        foreach (var _ in filey.Loady)
                        {
                            Animation.Frame frame = new Animation.Frame();

                            // A frame is kept only if both area and offset parsed, so these flags
                            // record parse success, not just the presence of the tags.
                            bool hasCroppedSourceRect = false;
                            bool hasTopLeftToCroppedTopLeft = false;

                            foreach (var tagBlock2 in filey.Loady)
                            {
                                switch (tagBlock2.name)
                                {
                                    case "area":
                                    {
                                        string areaString = "";
                                        filey.Loady.ReadTagContents(tagBlock2, out areaString);
                                        hasCroppedSourceRect = IntRectangle.TryParse(areaString, out frame.croppedSourceArea);
                                        break;
                                    }
                                    case "offset":
                                    {
                                        string areaString = "";
                                        filey.Loady.ReadTagContents(tagBlock2, out areaString);
                                        hasTopLeftToCroppedTopLeft = IntVector2.TryParse(areaString, out frame.topLeftToCroppedTopLeft);
                                        break;
                                    }
                                    case "flipX":
                                    {
                                        string boolStr = "";
                                        filey.Loady.ReadTagContents(tagBlock2, out boolStr);
                                        bool value = false;
                                        // An unparsable flag leaves the frame's flag as it was;
                                        // bool.TryParse accepts true and false in any letter case.
                                        if (!System.Boolean.TryParse(boolStr, out value))
                                            break;
                                        frame.flipX = value;
                                        break;
                                    }
                                    case "flipY":
                                    {
                                        string boolStr = "";
                                        filey.Loady.ReadTagContents(tagBlock2, out boolStr);
                                        bool value = false;
                                        if (!System.Boolean.TryParse(boolStr, out value))
                                            break;
                                        frame.flipY = value;
                                        break;
                                    }
                                    default:
                                        filey.Loady.Error("unrecognized tag " + tagBlock2.name);
                                        break;
                                }
                            }
                            // e.g. a framey with an area but a malformed offset is reported and
                            // dropped, and every later frame moves down one index.
                            if (hasCroppedSourceRect && hasTopLeftToCroppedTopLeft)
                                anim.frameys.Add(frame);
                            else
                                filey.Loady.Error("framey missing child tags area or offset");
                        }
                        break;
                    case "topLeftToLocalOrigin":
                    {
                        string pointString = "";
                        filey.Loady.ReadTagContents(tagBlock, out pointString);
                        // The parse result is ignored, so a bad value goes unreported and the
                        // field takes whatever TryParse assigned to its out argument.
                        IntVector2.TryParse(pointString, out anim.topLeftToLocalOrigin);
                        break;
                    }
                    default:
                        filey.Loady.Error("unrecognized tag " + tagBlock.name);
                        break;
                }
            }

            // LastLoadError is read only after EndLoad, so the popup reflects the state once the
            // load is closed.
            filey.EndLoad();

            if (filey.LastLoadError != "")
                Popup.OhShit(filey.LastLoadError);

            // only acquire sourceTexture once loading process is complete, to minimize calls to image acquire/release
            if (!anim.sourceTextureLocation.Equals(""))
                anim.sourceTexture = ImageDepot.AcquireImage(anim.sourceTextureLocation);

            return anim;
        }

        /// <summary>
        /// Load accepts the tags in any order, so the fixed order used here is not required by it;
        /// this method always returns true and closes the save itself with EndSave.
        /// </summary>
        static public bool Save(XmlFiley filey, Animation anim)
        {
            var sourceTextureTagBlock = filey.Savey.WriteBeginTag("sourceTexture");
            filey.Savey.WriteText(sourceTextureTagBlock, anim.sourceTextureLocation);
            filey.Savey.WriteEndTag(sourceTextureTagBlock);

            var topLeftToLocalOriginTagBlock = filey.Savey.WriteBeginTag("topLeftToLocalOrigin");
            filey.Savey.WriteText(topLeftToLocalOriginTagBlock, anim.topLeftToLocalOrigin.ToString());
            filey.Savey.WriteEndTag(topLeftToLocalOriginTagBlock);

            var framesPerSecBlock = filey.Savey.WriteBeginTag("framesPerSec");
            filey.Savey.WriteText(framesPerSecBlock, anim.framesPerSec.ToString());
            filey.Savey.WriteEndTag(framesPerSecBlock);

            var frameysTagBlock = filey.Savey.WriteBeginTag("frameys");

            foreach (var frame in anim.frameys)
            {
                var frameyBlock = filey.Savey.WriteBeginTag("framey");

                var areaBlock = filey.Savey.WriteBeginTag("area");
                filey.Savey.WriteText(areaBlock, frame.croppedSourceArea.ToString());
                filey.Savey.WriteEndTag(areaBlock);

                var offsetBlock = filey.Savey.WriteBeginTag("offset");
                filey.Savey.WriteText(offsetBlock, frame.topLeftToCroppedTopLeft.ToString());
                filey.Savey.WriteEndTag(offsetBlock);

                // flipX and flipY are written only when true; when their tags are absent, Load
                // leaves the frame's flags at their initial values.
                if (frame.flipX)
                {
                    var childTagBlock = filey.Savey.WriteBeginTag("flipX");
                    filey.Savey.WriteText(childTagBlock, frame.flipX.ToString());
                    filey.Savey.WriteEndTag(childTagBlock);
                }

                if (frame.flipY)
                {
                    var childTagBlock = filey.Savey.WriteBeginTag("flipY");
                    filey.Savey.WriteText(childTagBlock, frame.flipY.ToString());
                    filey.Savey.WriteEndTag(childTagBlock);
                }

                filey.Savey.WriteEndTag(frameyBlock);
            }

            filey.Savey.WriteEndTag(frameysTagBlock);

            filey.EndSave();

            return true;
        }
    }
}
