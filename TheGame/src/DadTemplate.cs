/*
 * Defines a non-player character named "Dad" that spawns only while the "cemetery" map is loading
 * or while the Bravelix story is at BegunNap. It has a single front-facing stand animation, and on
 * spawn it sets the fade value to 0 and the colour to white.
 */
using System.IO;
using Clunky;
using static Clunky.Locomotion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Clunky.Color;

namespace TheGame
{
    public class DadTemplate : NonPlayerDudeTemplate
    {
        public override bool ShouldSpawn => SpawnTemplate.IsLoadingMap("cemetery") || Bravelix.progress == Bravelix.StoryProgress.BegunNap;

        public DadTemplate()
            : base("Dad", null, standSet, null)
        {
        }

        public static DirectionalAnim[] standSet = new DirectionalAnim[]
        {
            new DirectionalAnim(Path.Combine("ryan", "standBAnim"), AnimDirection.Front, false, false)
        };

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);
            // The stand set holds only one Front entry, so directional animation is switched off.
            dude.isAnimDirectional = false;
            dude.CutToFadeValue(0f);
            dude.color = Color.White;
        }

    }
}
