/*
 * Defines a non-player character template named "Yagoon Warrior" with one front-facing ready
 * animation. On spawn, it starts the dude at fade value 0, offsets its wiggly origin by (-0.8,
 * -0.8, 0), marks its animation as directional and tints it red.
 */
using Clunky;
using System.IO;

namespace TheGame
{
    public class YagoonTemplate : NonPlayerDudeTemplate
    {
        public static Locomotion.DirectionalAnim[] standSet = new Locomotion.DirectionalAnim[]
        {
            new Locomotion.DirectionalAnim(Path.Combine("Wiggloni", "Image", "characters", "yagoon", "ready"),
                Locomotion.AnimDirection.Front, false, false),
        };

        public YagoonTemplate(string id)
            : base("Yagoon Warrior", null, standSet, null)
        {
            templateID = id;
        }

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);
            dude.CutToFadeValue(0);
            dude.toWigglyOrigin = new Vector3(-0.8f, -0.8f, 0);
            dude.isAnimDirectional = true;
            dude.color = Color.Red;
        }
    }
}
