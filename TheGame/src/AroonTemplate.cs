using System;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

namespace TheGame
{
    /// <summary>
    /// A non-player warrior that only appears while story progress is from MET_MAC up to, but not
    /// including, GOT_TOOLS.
    /// </summary>
    public class AroonTemplate : NonPlayerDudeTemplate
    {
        public static DirectionalAnim[] standAnims = new DirectionalAnim[]
        {
            new DirectionalAnim(Path.Combine("Wiggloni", "Image", "characters", "aroon", "ready"), AnimDirection.FrontLeft),
        };

        public AroonTemplate() :
            base("Aroon", null, standAnims)
        {
            name = "Aroon Warrior";
        }

        public override bool ShouldSpawn
        {
            // Casting to int compares the enum stages by their numeric order. This works only if
            // the StoryProgress values rise in story order.
            get { return (int)Winkali.StoryProgress.MET_MAC <= (int)Winkali.progress && (int)Winkali.progress < (int)Winkali.StoryProgress.GOT_TOOLS; }
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);

            dude.isAnimDirectional = true;
            // Moves the sprite's drawing origin relative to where the dude stands on the board.
            dude.toWigglyOrigin = new Vector3(-0.75f, -1, 0f);
            dude.color = Color.Red;
        }      
    }
}
