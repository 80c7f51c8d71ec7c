/*
 * Sets up the spawn rules, assets and talk handler for the Bow-Jooin character, built on
 * NonPlayerDudeTemplate. The character spawns while the "cemetery" map is loading, or before
 * Winkali's story reaches BowJooinCaught. Its standing animation is only acquired once the story
 * reaches BowJooinReveal. SetupForSpawn passes the animation to the dude only if it has loaded.
 * Talking to the character starts the market-level interact script.
 */
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
    public class BowJooinTemplate : NonPlayerDudeTemplate
    {
        public BowJooinTemplate()
            : base("Bow-Jooin", null, null, null)
        {
        }

        public override bool ShouldSpawn 
        {
            get 
            {
                // Either condition is enough, so the cemetery map gets the character at any story
                // stage.
                return SpawnTemplate.IsLoadingMap("cemetery") || Winkali.progress < Winkali.StoryProgress.BowJooinCaught;
            }
        }

        public override void AcquireAssets()
        {
            base.AcquireAssets();

            // Before BowJooinReveal the stand set is not acquired, so SetupForSpawn below sees no
            // loaded anim and leaves the walker's stand animations as the base set them.
            if (Winkali.progress >= Winkali.StoryProgress.BowJooinReveal)
            {
                AcquireDirectionalAnimSet(standAnims);
            }
        }

        public override void ReleaseAssets()
        {
            ReleaseDirectionalAnimSet(standAnims);

            base.ReleaseAssets();
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            dude.isAnimDirectional = true;

            dude.toWigglyOrigin = new Vector3(-0.75f, -0.75f, 0.0f);

            dude.myTalky = new Talk();

            dude.CutToFadeValue(0.0f);

            dude.color = Color.Green;

            // This checks the first entry's anim, not the story progress, so it follows whatever
            // AcquireAssets actually loaded.
            if (standAnims[0].anim != null)
            {
                dude.myWalky.standAnims = standAnims;
            }
        }

        #region Assets

        /// <summary>
        /// Has one front-facing entry, and the base constructor gets null for its stand set. The
        /// set only reaches the dude through SetupForSpawn.
        /// </summary>
        public static DirectionalAnim[] standAnims = new DirectionalAnim[]
            {
                new DirectionalAnim(Path.Combine(new string[]{"Wiggloni","Image","characters","bowjooin","ready"}),AnimDirection.Front,false,false)
            };

        #endregion

        #region Talk

        public class Talk : Talky
        {
            public override void OnInteract(Player player)
            {
                // The dude's interaction is ended before the script starts, so the script runs
                // without an open interaction on this dude.
                dude.EndInteract();
                Script.StartScript(TheMarketLevel.BowJooinInteractScript());
            }
        }

        #endregion
    }
}
