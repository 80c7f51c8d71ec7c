/*
 * Defines a blue, non-directional sitting character whose name comes from the caller, and gives
 * each spawned instance a Talk handler that starts a conversation script picked from the current
 * map's file location and the Winkali story progress.
 */
using System;
using System.IO;
using Clunky;
using static Clunky.Locomotion;

using Color = Clunky.Color;
using SpriteBatch = Clunky.SpriteBatch;

namespace TheGame
{
    public class HermitisTemplate : NonPlayerDudeTemplate
    {
        public HermitisTemplate(string name) : base(name, sitAnimSet, null, null)
        {
        }

        /// <summary>
        /// Both entries load the same hermitis sitRAnim asset and differ only in direction and the
        /// third flag.
        /// </summary>
        public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[]
        {
            new DirectionalAnim (Path.Combine("hermitis", "sitRAnim"), AnimDirection.Left, true, false),
            new DirectionalAnim (Path.Combine("hermitis", "sitRAnim"), AnimDirection.Right, false, false)
        };

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);
            dude.isAnimDirectional = false;
            dude.myTalky = new Talk();
            dude.color = Color.Blue;
        }

        public class Talk : Talky
        {
            public override void OnInteract(Player player)
            {
                // Interaction ends before any script starts; with no map, or a map other than
                // banquet or netherwater, nothing else happens.
                dude.EndInteract();

                var map = Map.theMap;
                if (map != null)
                {
                    switch (map.fileLocation)
                    {
                        case "banquet":
                            // Banquet talk depends on the dude's name: only Hermitis or Athimos
                            // start a script, and only before wheresBeat.
                            if (Winkali.progress < Winkali.StoryProgress.wheresBeat && dude.name == "Hermitis")
                            {
                                Script.StartScript(ThePalaceLevel.HermitisBanquetConvo1(player, dude));
                            }
                            else if (Winkali.progress < Winkali.StoryProgress.wheresBeat && dude.name == "Athimos")
                            {
                                Script.StartScript(ThePalaceLevel.HermitisBanquetConvo2(player, dude));
                            }
                            break;
                        case "netherwater":
                            // Thresholds are tested in order and the first one progress is still
                            // below picks the conversation; for example, progress at or past
                            // wizCities but below armoyaFermas starts convo 2, and progress at or
                            // past recoverTreasure falls to convo 4.
                            if (Winkali.progress < Winkali.StoryProgress.wizCities)
                            {
                                Script.StartScript(TheNetherwater.HermitisNetherConvo1(player, dude));
                            }
                            else if (Winkali.progress < Winkali.StoryProgress.armoyaFermas)
                            {
                                Script.StartScript(TheNetherwater.HermitisNetherConvo2(player, dude));
                            }
                            else if (Winkali.progress < Winkali.StoryProgress.recoverTreasure)
                            {
                                Script.StartScript(TheNetherwater.HermitisNetherConvo3(player, dude));
                            }
                            else
                            {
                                Script.StartScript(TheNetherwater.HermitisNetherConvo4(player, dude));
                            }
                            break;
                    }

                }
            }
        }
    }
}
