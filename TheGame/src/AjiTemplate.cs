/*
 * Sets up the red Aji Mage non-player dude, which spawns only within a range of Winkali story
 * progress and uses directional animation.
 */
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
    public class AjiTemplate : NonPlayerDudeTemplate
    {
        /// <summary>
        /// Unlike the templates without a parameter, this one stores the caller's id in templateID
        /// after base construction.
        /// </summary>
        public AjiTemplate(string id)
            : base("Aji Mage", null, standAnims, null)
        {
            templateID = id;
        }

        public override bool ShouldSpawn
        {
            get 
            {
                // Spawns only from BowJooinReveal up to but not including AdamDog, and unlike the
                // others has no cemetery exception.
                return Winkali.progress >= Winkali.StoryProgress.BowJooinReveal && Winkali.progress < Winkali.StoryProgress.AdamDog;
            }
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            dude.isAnimDirectional = true;

            dude.toWigglyOrigin = new Vector3(-0.75f, -1.0f, 0.0f);

            dude.color = Color.Red;
        }

        #region Assets

        /// <summary>
        /// Holds one front-facing stand animation, which is handed to the base constructor.
        /// </summary>
        public static DirectionalAnim[] standAnims = new DirectionalAnim[]
            {
                new DirectionalAnim(Path.Combine(new string[]{"Wiggloni","Image","characters","aji","ready"}),AnimDirection.Front,false,false)
            };

        #endregion
    }
}
