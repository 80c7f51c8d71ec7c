/*
 * Defines the Megan character, spawned on the cemetery map or while Bravelix progress is before
 * defeatedKing. AcquireAssets loads only the animations the current map or story range needs,
 * ReleaseAssets releases all three, and SetupForSpawn uses standF as the stand animation only when
 * it was loaded, then tints her yellow.
 */
using System;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

using Color = Clunky.Color;
using SpriteBatch = Clunky.SpriteBatch;

namespace TheGame
{
    public class MeganTemplate : NonPlayerDudeTemplate
    {
        public MeganTemplate() : base("Megan", null, null, null)
        {
        }

        public override bool ShouldSpawn { get => SpawnTemplate.IsLoadingMap("cemetery") || Bravelix.progress < Bravelix.StoryProgress.defeatedKing; }

        public static DirectionalAnim standF = new DirectionalAnim(Path.Combine("megan", "standFAnim"), AnimDirection.Front, false, false);
        public static DirectionalAnim sitF = new DirectionalAnim(Path.Combine("megan", "sitFAnim"), AnimDirection.Front, false, false);
        public static DirectionalAnim sitR = new DirectionalAnim(Path.Combine("megan", "sitRAnim"), AnimDirection.Right, false, false);
        public override void AcquireAssets()
        {
            base.AcquireAssets();

            // Branches are checked in order and at most one runs; the cemetery map takes priority
            // over story progress, each range includes its lower bound and excludes its upper, and
            // progress outside every range loads none of the three.
            if (SpawnTemplate.IsLoadingMap("cemetery"))
            {
                Acquire(ref standF);
            }
            else if (Bravelix.progress >= Bravelix.StoryProgress.hugMegan && Bravelix.progress < Bravelix.StoryProgress.morningWithMegan)
            {
                Acquire(ref sitR);
            }
            else if (Bravelix.progress >= Bravelix.StoryProgress.callCaptain && Bravelix.progress < Bravelix.StoryProgress.deMeganConvo)
            {
                Acquire(ref standF);
            }
            else if (Bravelix.progress >= Bravelix.StoryProgress.deMeganConvo && Bravelix.progress < Bravelix.StoryProgress.leaveDeMegan)
            {
                Acquire(ref standF);
                Acquire(ref sitF);
            }
            else if (Bravelix.progress >= Bravelix.StoryProgress.deHermitisFriendship && Bravelix.progress < Bravelix.StoryProgress.leaveHermitis)
            {
                Acquire(ref sitF);
            }
            else if (Bravelix.progress >= Bravelix.StoryProgress.defeatedRex && Bravelix.progress < Bravelix.StoryProgress.defeatedKing)
            {
                Acquire(ref standF);
                Acquire(ref sitF);
            }
        }

        public override void ReleaseAssets()
        {
            // All three are released regardless of which AcquireAssets branch ran.
            Release(ref sitF);
            Release(ref standF);
            Release(ref sitR);
            base.ReleaseAssets();
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);
            // A null anim here means standF was not acquired for this map or progress, for example
            // in the hugMegan range only sitR is loaded, so standAnims is left as the base setup
            // made it.
            if (standF.anim != null)
            {
                dude.myWalky.standAnims = new DirectionalAnim[] { standF };
            }
            dude.isAnimDirectional = false;
            dude.CutToFadeValue(0);
            dude.color = Color.Yellow;
        }
    }
}
