/*
 * Shares loaded sound effects through one static depot built on ContentDepot, with AcquireSound
 * and ReleaseSound as the entry points. Files are looked up under the SFX folder with the .xnb
 * extension. The overrides of CreateEmpty, Load and Unload build, fill and free SoundEffectContent
 * entries. A failed load leaves the entry with no sound, and its Duration then reads 0.
 */
using System;
using System.IO;
using System.Drawing.Imaging;

namespace Clunky
{
    public class SoundEffectContent : Content
    {
        public SoundEffect soundEffect;

        public float Duration
        {
            get
            {
                if (soundEffect == null)
                {
                    return 0.0f;
                }
                return soundEffect.Duration;
            }
        }
    }
    public class SoundEffectDepot : ContentDepot
    {
        public static SoundEffectDepot theDepot = new SoundEffectDepot();

        public static void Init()
        {
            theDepot.RefreshFileLocations();
        }

        public static SoundEffectContent AcquireSound(string fileLocation)
        {
            // The as cast yields null if the depot returns nothing or a different content type.
            SoundEffectContent toReturn = theDepot.Acquire(fileLocation, false) as SoundEffectContent;
            return toReturn;
        }

        public static void ReleaseSound(ref SoundEffectContent sfx)
        {
            // Copied into a Content local because the generic ref call needs that exact type; the
            // caller's own reference is cleared afterwards.
            Content asContent = sfx;
            theDepot.Release<Content>(ref asContent);
            sfx = null;
        }

        

        public static void SetSoundRef(ref SoundEffectContent aRef, SoundEffectContent value)
        {
            theDepot.SetRef<SoundEffectContent>(ref aRef, value);
        }

        public SoundEffectDepot() : base("SFX", ".xnb")
        {
            // constructor intentionally left blank, see base init
        }

        protected override Content CreateEmpty(string fileLocation)
        {
            SoundEffectContent content = new SoundEffectContent();
            content.fileLocation = fileLocation;
            return content;
        }

        protected override bool Load(Content content)
        {
            SoundEffect newEffect = null;

            // The path is the depot folder name joined with the content's relative location.
            string loadLocation = Path.Combine(contentName, content.fileLocation);
            try
            {
                // Load exceptions are swallowed; failure shows only as the false return.
                newEffect = AssetStorage.LoadSoundEffect(loadLocation);
            }
            catch (System.Exception)
            {
            }

            if (newEffect != null)
            {
                SoundEffectContent sfxContent = (SoundEffectContent)content;
                sfxContent.soundEffect = newEffect;
                return true;
            }

            return false;
        }

        protected override void Unload(Content content)
        {
            SoundEffectContent sfxContent = content as SoundEffectContent;
            if (sfxContent.soundEffect != null)
            {
                AssetStorage.UnloadSoundEffect(sfxContent.soundEffect);
                // Cleared so Duration falls back to 0 once the sound is unloaded.
                sfxContent.soundEffect = null;
            }
        }

        
    }
}
