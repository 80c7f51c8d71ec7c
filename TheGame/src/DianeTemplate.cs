/*
 * Sets up the spawn rule, stand animation and talk handler for the Diane character. She spawns
 * while the "cemetery" map is loading, or before Bravelix's story reaches JumbomartTalk. Her
 * one-entry stand set goes to the base constructor, and SetupForSpawn turns off directional
 * animation because that set has only a front-left frame. Talking to her picks one of three
 * Jumbomart scripts from the story progress.
 */
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
    public class DianeTemplate : NonPlayerDudeTemplate
    {
        public DianeTemplate()
            : base("Diane", null, standSet, null)
        {
        }

        public override bool ShouldSpawn 
        {
            get 
            {
                // The cemetery check lets her spawn on that map whatever the story progress.
                return SpawnTemplate.IsLoadingMap("cemetery") || Bravelix.progress < Bravelix.StoryProgress.JumbomartTalk;
            }
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            // Non-directional because the stand set holds only the FrontLeft mop animation.
            dude.isAnimDirectional = false;
            dude.myTalky = new Talk();

            dude.color = Color.Green;
        }

        #region Assets

        public static DirectionalAnim[] standSet = new DirectionalAnim[]
            {
                new DirectionalAnim(Path.Combine("diane","mopFLAnim"),AnimDirection.FrontLeft,false,false)
            };

        #endregion

        #region Talk

        public class Talk : Talky
        {
            public override void OnInteract(Player player)
            {
                // The interaction ends first in every branch. Once progress is at or past
                // JumbomartDianeLeave, no script starts and talking just ends the interaction.
                dude.EndInteract();
                
                // The equality test comes first, so GotDianeTask plays the trick scene even though
                // it may also lie before JumbomartSayGoodbye.
                if (Bravelix.progress == Bravelix.StoryProgress.GotDianeTask)
                {
                    Script.StartScript(TheJumbomart.TrickDianeScene());
                }
                else if(Bravelix.progress < Bravelix.StoryProgress.JumbomartSayGoodbye)
                {
                    Script.StartScript(TheJumbomart.DianeConvo1(player, dude));
                }
                else if (Bravelix.progress < Bravelix.StoryProgress.JumbomartDianeLeave)
                {
                    Script.StartScript(TheJumbomart.DianeConvo2(player, dude));
                }
            }
        }

        #endregion
    }
}
