/*
 * Restores the house's scene state from story progress and picks which scene script to launch.
 * HouseStartScript applies the night tint, pulse effects and character fades, and may run
 * DayStartScript inline. It then switches on Bravelix.progress, sometimes also gated by
 * Winkali.progress or Bravelix.ShouldDoBedtimeScript, and passes at most one scene to
 * Script.StartScript. DayStartEvents shows Dave's car when IsDaveOutFront says so and rebuilds the
 * first layer's path mesh around it. It also toggles the FrontSteps event and starts one of three
 * scenes. Both iterators read and write shared static story state.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Clunky;
using System.Reflection;
using Microsoft.Xna.Framework.Input;

namespace TheGame
{
    public static partial class TheHouseLevel
    {

        public static IEnumerable<int> HouseStartScript()
        {
            // The night color scale is applied only when TheGaryverse.IsNightInRealLife returns
            // true.
            if (TheGaryverse.IsNightInRealLife())
                IsoRender.globalColorScale = TheGaryverse.nightColorScale;

            Map.SetPlacementVisible("Floor1", "cerealModel", false);
            Map.SetPlacementAlpha("BasementHall", "downstairsV2Model", 0.1f);

            // HeardGong starts only the pulse, while MomWentMissing also sets shatterEverything;
            // any other progress value leaves both untouched here.
            if (Bravelix.progress == Bravelix.StoryProgress.HeardGong)
            {
                FullScreenEffects.StartPulse();
            }
            else if (Bravelix.progress == Bravelix.StoryProgress.MomWentMissing)
            {
                FullScreenEffects.StartPulse();
                IsoRender.shatterEverything = true;
            }

            MomTemplate.TeleportToDefault();
            Dude neil = AI.Get("Neil");
            Dude jude = AI.Get("Jude");
            // Neil and Jude are faded to 0 only when both are found; if either lookup returns
            // null, neither is changed.
            if (neil != null && jude != null)
            {
                neil.CutToFadeValue(0);
                jude.CutToFadeValue(0);
            }

            var player = Player.ThePlayer;

            // The day-start check is skipped for EighthNightOver and EleventhNightOver, so those
            // values reach the switch without DayStartScript running.
            if (Bravelix.progress != Bravelix.StoryProgress.EighthNightOver && Bravelix.progress != Bravelix.StoryProgress.EleventhNightOver)
            {
                BravelixDay day = Bravelix.GetCurrentDay();
                // StoryProgress values compare by their underlying numbers, so DayStartScript runs
                // only while progress is below the current day's dayStarted value; a null day
                // skips it.
                if (day != null && Bravelix.progress < day.dayStarted)
                {
                    // Yields are passed through, so the switch below reads Bravelix.progress only
                    // after the day-start script has finished and picks the scene from any
                    // progress it set.
                    foreach (int yield in DayStartScript())
                        yield return yield;
                }
            }

            // Each case hands its scene to Script.StartScript instead of yielding through it, so
            // this iterator finishes right after the switch; progress values with no case start
            // nothing.
            switch (Bravelix.progress)
            {
                case Bravelix.StoryProgress.None:
                    Script.StartScript(BravelixIntro()); break;
                case Bravelix.StoryProgress.Introduced:
                    // Cases that check ShouldDoBedtimeScript start their scene only when it
                    // returns true; otherwise nothing starts for that progress value.
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(BedtimeScene1());
                    break;
                case Bravelix.StoryProgress.FinishedGardening1:
                    Script.StartScript(DateScript()); break;
                case Bravelix.StoryProgress.FinishedDateText:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(BedtimeScene2());
                    break;
                case Bravelix.StoryProgress.MeganVisited1:
                case Bravelix.StoryProgress.FreakedAboutSong:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(BedtimeScene3());
                    break;
                case Bravelix.StoryProgress.FourthDayStarted:
                    Script.StartScript(CallDave()); break;
                case Bravelix.StoryProgress.GotJobBack:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(BedtimeScene4());
                    break;
                case Bravelix.StoryProgress.FifthDayStarted:
                    Script.StartScript(Day5StartScene()); break;
                case Bravelix.StoryProgress.FinishedWayneTask:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(ReturnToHouseEvening());
                    break;
                case Bravelix.StoryProgress.SixthDayStarted:
                    Script.StartScript(Day6StartScene()); break;
                case Bravelix.StoryProgress.FinishedDianeTask:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(ReturnToHouseMorning());
                    break;
                case Bravelix.StoryProgress.SeventhDayStarted:
                    Script.StartScript(Day7StartScene()); break;
                case Bravelix.StoryProgress.FinishedUnionTask:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(GoToBedLater());
                    break;
                case Bravelix.StoryProgress.EighthDayStarted:
                    Script.StartScript(Day8StartScene()); break;
                // Both gardening values share one scene, gated on Winkali.progress having reached
                // NeedsGardeningScene.
                case Bravelix.StoryProgress.GotGardeningTask2:
                case Bravelix.StoryProgress.FinishedGardening2:
                    if (Winkali.progress >= Winkali.StoryProgress.NeedsGardeningScene)
                        Script.StartScript(MegansVisitScene());
                    break;
                case Bravelix.StoryProgress.EighthNightOver:
                    if (Winkali.progress < Winkali.StoryProgress.GotDumpedText2)
                        Script.StartScript(HangoverMorningScene());     // if it's not over
                    break;
                case Bravelix.StoryProgress.NinethDayStarted:
                    if (Winkali.progress >= Winkali.StoryProgress.GotDumpedText2)
                        Script.StartScript(NeedsNapScene());
                    break;
                case Bravelix.StoryProgress.DreamedOfDad:
                    Script.StartScript(WakeFromNapScene()); break;
                case Bravelix.StoryProgress.FoundKingToy:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(EnterBedroom());
                    break;
                case Bravelix.StoryProgress.TenthDayStarted:
                    Script.StartScript(Day10StartScene()); break;
                case Bravelix.StoryProgress.DidFinalDaveDrive:
                    if (Bravelix.ShouldDoBedtimeScript())
                        Script.StartScript(EnterBathroom());
                    break;
                case Bravelix.StoryProgress.EleventhDayStarted:
                    Script.StartScript(Story_GarysPhone()); break;
                case Bravelix.StoryProgress.CalledByJumbomart:
                    if (Winkali.progress >= Winkali.StoryProgress.BravelixCallingToFindOut)
                    {
                        // When daveAnswer1 is 1, progress moves to DidFinalDaveScene before
                        // SupportMeganScript starts, so a later pass through this switch takes the
                        // DidFinalDaveScene case and starts the same script; any other answer
                        // starts Story_DaveBleeding and leaves progress at CalledByJumbomart.
                        if (Bravelix.daveAnswer1 != 1)
                        {
                            Script.StartScript(Story_DaveBleeding());
                        }
                        else
                        {
                            Bravelix.AdvanceStory(Bravelix.StoryProgress.DidFinalDaveScene);
                            Script.StartScript(SupportMeganScript());
                        }
                    }
                    break;
                case Bravelix.StoryProgress.DidFinalDaveScene:
                    Script.StartScript(SupportMeganScript()); break;
                case Bravelix.StoryProgress.DidFinalMeganScene:
                    if (Winkali.progress >= Winkali.StoryProgress.MetWithDonnie)
                        Script.StartScript(GongSoundScene());
                    break;
                case Bravelix.StoryProgress.AviVisited:
                    if (Winkali.progress >= Winkali.StoryProgress.WakingFromHosiptalNap)
                        Script.StartScript(Script_MomWentMissing());
                    break;
            }

            yield break;
        }

        static IEnumerable<int> DayStartEvents()
        {
            if (TheGaryverse.IsNightInRealLife())
                IsoRender.globalColorScale = TheGaryverse.nightColorScale;

            // One IsDaveOutFront result drives both car placements and the path change below, so
            // the visible car and the walkable area stay in step.
            var isDaveOutFront = IsDaveOutFront();
            Map.SetPlacementVisible(null, "daveCarExteriorModel", isDaveOutFront);
            Map.SetPlacementVisible(null, "daveCarInteriorModel", isDaveOutFront);

            if (isDaveOutFront)
            {
                var dave = AI.Get("Dave");
                if (dave != null)
                    dave.CutToFadeValue(isDaveOutFront ? 1f : 0f);

                // Only the first map layer gets the car obstacle; with no layers, the path mesh is
                // left as it is.
                var mapLayer = Map.theMap.layers.FirstOrDefault();
                if (mapLayer != null)
                {
                    var davePlacementObject = Map.GetModelPlacement(null, "daveCarExteriorModel");

                    // The car polygon is built only when the exterior placement's mySelf is
                    // non-null.
                    if (davePlacementObject.mySelf != null)
                    {
                        var davePolygon = new Polygon();

                        // The tile bounds are trimmed before expanding: corner0.Y moves by +2 and
                        // corner1.X by -1, so bounds from (10,5) to (14,8) become (10,7) to (13,8)
                        // before ExpandBy(0.4f, true).
                        var davePlacementFrect = davePlacementObject.TileBounds.ToXY().ToFloatRectangle();
                        davePlacementFrect.corner0.Y += 2;
                        davePlacementFrect.corner1.X -= 1;
                        davePlacementFrect.ExpandBy(0.4f, true);

                        davePolygon.vertices.Add(davePlacementFrect.TopLeft);
                        davePolygon.vertices.Add(davePlacementFrect.TopRight);
                        davePolygon.vertices.Add(davePlacementFrect.BottomRight);
                        davePolygon.vertices.Add(davePlacementFrect.BottomLeft);

                        // A new list is built from the layer's obstagons plus the car polygon, so
                        // the layer's own obstagons list is not changed and repeated calls do not
                        // stack car polygons in it; the path mesh is then remapped within
                        // pathBounds from that list.
                        var polygons = new List<Polygon>();
                        polygons.AddRange(mapLayer.obstagons);
                        polygons.Add(davePolygon);
                        mapLayer.pathMesh.MapIt(polygons, mapLayer.pathBounds);
                    }
                }
            }

            var frontSteps = Map.eventDictionary.GetEvent("FrontSteps");
            // FrontSteps is enabled only at WokeFromNap and disabled for every other progress
            // value, so its state is set again on each run.
            if (frontSteps != null)
                frontSteps.isEnabled = Bravelix.progress == Bravelix.StoryProgress.WokeFromNap;

            // Unlike HouseStartScript, only MomWentMissing triggers the pulse and shatter here;
            // HeardGong does not.
            if (Bravelix.progress == Bravelix.StoryProgress.MomWentMissing)
            {
                FullScreenEffects.StartPulse();
                IsoRender.shatterEverything = true;
            }

            // Only MetIsaac, BegunNap and WokeFromNap start a scene here; WokeFromNap is also the
            // one value that enables FrontSteps above.
            switch (Bravelix.progress)
            {
                case Bravelix.StoryProgress.MetIsaac:
                    Script.StartScript(GardenScript()); break;
                case Bravelix.StoryProgress.BegunNap:
                    Script.StartScript(DreamDialog()); break;
                case Bravelix.StoryProgress.WokeFromNap:
                    Script.StartScript(FindKingToyScene1()); break;
            }

            yield break;
        }
    }
}
