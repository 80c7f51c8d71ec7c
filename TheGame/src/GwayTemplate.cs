/*
 * Defines green, seated non-player characters that exist only until the Winkali story reaches
 * DefeatedBowJooin. On spawn, each one gets its own Talk handler. When the player interacts, the
 * handler picks a conversation script by the current map file and the Gway's map layer name. On
 * some maps it also checks story progress and where this Gway sits among the Gways on its layer.
 * Any combination not listed starts no script.
 */
using System;
using System.IO;
using System.Linq;
using Clunky;
using static Clunky.Locomotion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Clunky.Color;

namespace TheGame
{
    public class GwayTemplate : NonPlayerDudeTemplate
    {
        /// <summary>
        /// Gway characters exist only before DefeatedBowJooin, so after that point none
        /// spawn on any map.
        /// </summary>
        public override bool ShouldSpawn => (int)Winkali.progress < (int)Winkali.StoryProgress.DefeatedBowJooin;

        public GwayTemplate(string name)
            : base(name, sitAnimSet, null, null)
        {
        }

        /// <summary>
        /// Both directions use the same "sitRAnim" asset and differ only in the boolean flags.
        /// </summary>
        public static DirectionalAnim[] sitAnimSet = new DirectionalAnim[]
        {
            new DirectionalAnim(Path.Combine("gway", "sitRAnim"), AnimDirection.Right, true, false),
            new DirectionalAnim(Path.Combine("gway", "sitRAnim"), AnimDirection.Left, false, false),
        };

        public override void SetupForSpawn(Dude dude)
        {
            base.SetupForSpawn(dude);
            dude.isAnimDirectional = false;
            // Each Gway gets a new Talk instance, so OnInteract works with that Gway as dude.
            dude.myTalky = new Talk();
            dude.color = Color.Green;
        }

        public class Talk : Talky
        {
            public override void OnInteract(Player player)
            {
                // This runs before any checks, so the interaction ends even when no conversation
                // matches.
                dude.EndInteract();
                Dude[] allGways;
                // ToArray never returns null, so in practice only Map.theMap is tested. The array
                // keeps the order of AI.nonPlayerDudes, and a null layer matches other Gways with
                // a null layer.
                if (Map.theMap != null && (allGways = AI.nonPlayerDudes.Where((Dude d) => d.MapLayer == dude.MapLayer && d.spawnTemplate is GwayTemplate).ToArray()) != null)
                {
                    // This position chooses between the per-character scripts. For example, the
                    // second matching Gway in AI.nonPlayerDudes gets index 1. A dude missing from
                    // the array would get -1, which matches no case.
                    int myIndex = Array.IndexOf(allGways, dude);
                    // Map file names other than "banquet" and "market2" fall through with no
                    // conversation.
                    switch (Map.theMap.fileLocation)
                    {
                        case "banquet":
                            // Banquet talk exists only before FellOutOfPalace; afterwards talking to a
                            // Gway there does nothing.
                            if ((int)Winkali.progress < (int)Winkali.StoryProgress.FellOutOfPalace)
                            {
                                // Only the first two Gways on the layer have banquet lines; any
                                // Gway at index 2 or higher stays silent.
                                switch (myIndex)
                                {
                                    case 0:
                                        Script.StartScript(ThePalaceLevel.GwayBanquetConvo1(player, dude));
                                        break;
                                    case 1:
                                        Script.StartScript(ThePalaceLevel.GwayBanquetConvo2(player, dude));
                                        break;
                                }
                            }
                            break;
                        case "market2":
                            // This guard is needed because the layer's name is read below; a Gway
                            // with no layer on this map gets no conversation.
                            if (dude.MapLayer != null)
                            {
                                switch (dude.MapLayer.name)
                                {
                                    case "Stern":
                                        // Elders move through three stages: before DefeatedJangLa all
                                        // share one conversation, from it until DefeatedTraitors each
                                        // has its own second one, and after that its own third one.
                                        if ((int)Winkali.progress < (int)Winkali.StoryProgress.DefeatedJangLa)
                                        {
                                            // Before DefeatedJangLa, every elder on the "Stern"
                                            // layer starts the same script, whatever its index.
                                            Script.StartScript(TheMarketLevel.GwayElderConvo1(player, dude));
                                        }
                                        else if ((int)Winkali.progress < (int)Winkali.StoryProgress.DefeatedTraitors)
                                        {
                                            // From DefeatedJangLa until DefeatedTraitors, elders
                                            // at indexes 0 to 2 each get their own second
                                            // conversation, and a fourth elder would get nothing.
                                            switch (myIndex)
                                            {
                                                case 0:
                                                    Script.StartScript(TheMarketLevel.GwayElder1Convo2(player, dude));
                                                    break;
                                                case 1:
                                                    Script.StartScript(TheMarketLevel.GwayElder2Convo2(player, dude));
                                                    break;
                                                case 2:
                                                    Script.StartScript(TheMarketLevel.GwayElder3Convo2(player, dude));
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // Once progress reaches DefeatedTraitors, the same
                                            // three indexes switch to their third conversations.
                                            switch (myIndex)
                                            {
                                                case 0:
                                                    Script.StartScript(TheMarketLevel.GwayElder1Convo3(player, dude));
                                                    break;
                                                case 1:
                                                    Script.StartScript(TheMarketLevel.GwayElder2Convo3(player, dude));
                                                    break;
                                                case 2:
                                                    Script.StartScript(TheMarketLevel.GwayElder3Convo3(player, dude));
                                                    break;
                                            }
                                        }
                                        break;
                                    case "Bow":
                                        // Merchant conversations on the "Bow" layer do not depend
                                        // on story progress; only indexes 0 and 1 have a script.
                                        switch (myIndex)
                                        {
                                            case 0:
                                                Script.StartScript(TheMarketLevel.GwayMerchant1Convo1(player, dude));
                                                break;
                                            case 1:
                                                Script.StartScript(TheMarketLevel.GwayMerchant2Convo1(player, dude));
                                                break;
                                        }
                                        break;
                                }

                            }
                            break;
                    } 
                }
            }
        }
    }
}
