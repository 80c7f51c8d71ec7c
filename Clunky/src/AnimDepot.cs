using System.Linq;

namespace Clunky {
    /// <summary>
    /// Storage for Animations. Can be dynamically reloaded at runtime.
    /// </summary>
    public class AnimDepot : ContentDepot {
        public static AnimDepot theDepot = new AnimDepot();

        public static void Init() {
            theDepot.RefreshFileLocations();
        }

        /// <summary>
        /// Returns a new or existing reference to an Animation.
        /// Call ReleaseAnim when this reference is not needed.
        /// </summary>
        public static Animation AcquireAnim(string fileLocation) {
            return theDepot.Acquire(fileLocation, false) as Animation;
        }

        /// <summary>
        /// Releases a reference to an Animation.
        /// </summary>
        public static void ReleaseAnim(ref Animation anim) {
            // The ref is set to null so the caller can't use an animation it has released.
            Content c = anim;
            theDepot.Release(ref c);
            anim = null;
        }

        public static void SetAnimRef(ref Animation aRef, Animation value) {
            theDepot.SetRef(ref aRef, value);
        }

        public AnimDepot() : base("Animation", "wgl") { }

        /// <summary>
        /// The empty object is handed out first, and Load fills it later, which lets a reload keep
        /// the same reference.
        /// </summary>
        protected override Content CreateEmpty(string fileLocation) {
            return new Animation() {
                fileLocation = fileLocation,
            };
        }

        protected override bool Load(Content content) {
            XmlFiley file = BeginLoadXml(content.fileLocation);

            if (file != null) {
                Animation loaded = AnimSaveLoad.Load(file);

                if (loaded != null) {
                    // Fields are copied into the shared instance rather than replacing it, because
                    // callers already hold it.
                    Animation anim = (Animation)content;

                    // Copy properties from loaded animation
                    anim.framesPerSec = loaded.framesPerSec;
                    anim.frameys = loaded.frameys;
                    anim.sourceTexture = loaded.sourceTexture;
                    anim.sourceTextureLocation = loaded.sourceTextureLocation;
                    anim.topLeftToLocalOrigin = loaded.topLeftToLocalOrigin;
                    // On any load failure the content is left unchanged and false is returned.
                    return true;
                }
            }

            return false;
        }

        protected override void Unload(Content content) {
            Animation anim = content as Animation;

            // Release source texture
            if (anim.sourceTexture != null) {
                Clunky.ImageDepot.ReleaseImage(ref anim.sourceTexture);
            }
        }
    }
}
