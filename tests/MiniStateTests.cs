using System;
using System.Linq;
using Clunky;
using TheGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Dialogue choices, the pocket bar and the mini-states, each started as the program starts it
    /// and driven through the handler the player's input reaches.
    /// </summary>
    public class MiniStateTests : IDisposable
    {
        GameHost g = GameHost.Get();

        /// <summary>Scenes autosave; the next test finds the folder without a save, as it began.</summary>
        public void Dispose()
        {
            g.Do(() => TheSave.DeleteSave());
        }

        /// <summary>
        /// Play as the title's "New Game" starts it, at the story step that story sets. With no map
        /// files the house fails to load and play goes on without a map; a map built here (as
        /// SetEmptyMap builds one) stands in for the map file: the player's spawn, then for each
        /// name a spawn point (a template's name), a clickable's region, a blank model ("...Model")
        /// or a reference point.
        /// </summary>
        void StartPlay(Action story, string map, string startEvent, params string[] points)
        {
            EngineTests.CaptureErrors(() =>
            {
                g.Play();
                g.Frames(5);
                g.Until(() => g.Top is PlayGameState);
            });
            g.Do(() =>
            {
                story();
                MapContent content = new MapContent();
                content.fileLocation = map;
                MapLayer layer = new MapLayer();
                layer.name = layerName;
                layer.tableWorldAreaXy = new IntRectangle(new IntVector2(0, 0), new IntVector2(31, 31));
                foreach (Vector2 v in new[] { new Vector2(0, 0), new Vector2(32, 0), new Vector2(32, 32), new Vector2(0, 32) })
                    layer.pathBounds.vertices.Add(v);
                layer.pathMesh.MapIt(layer.obstagons, layer.pathBounds);
                layer.parentMap = content;
                layer.spawnPoints.Add(new SpawnPoint(Bravelix.IsMapRealLife(map) ? "Bravelix" : "Winkali", layer, new Vector2(16, 16)));
                int i = 0;
                foreach (string p in points)
                {
                    Vector2 at = new Vector2(8 + 2 * (i % 8), 10 + 2 * (i++ / 8));
                    if (Map.spawnFactory.GetTemplate(p) != null)
                        layer.spawnPoints.Add(new SpawnPoint(p, layer, at));
                    else if (ClickableThingDefinition.factory.ContainsKey(p))
                    {
                        TriggerRegion r = new TriggerRegion { gon = new Polygon(), triggerEvent = Map.eventDictionary.GetEvent(p) };
                        r.gon.vertices.AddRange(new[] { at, at + new Vector2(2, 0), at + new Vector2(2, 2), at + new Vector2(0, 2) });
                        layer.triggers.Add(r);
                    }
                    else if (p.EndsWith("Model"))
                        layer.freePlacements.Add(new Model.Placement(new Model { fileLocation = p }, new IntVector3((int)at.X, (int)at.Y, 0)));
                    else
                        layer.refPoints.Add(new RefPoint(p, layer, at));
                }
                content.layers.Add(layer);
                content.onStartEvent = startEvent == null ? null : Map.eventDictionary.GetEvent(startEvent);
                Map.SetMap(content);
                GameHost.RestartMap();
            });
            g.Frames(2);
        }

        string layerName = "Floor1";

        static GUIButton Button(string label, GUIElement e = null)
        {
            e = e ?? GUI.root;
            GUIButton b = e as GUIButton;
            if (b != null && b.IsShown && b.Label == label)
                return b;
            return e.Babies.ToArray().Select(baby => Button(label, baby)).FirstOrDefault(found => found != null);
        }

        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_SetWindowInputFocus(IntPtr window);
        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_PumpEvents();
        [System.Runtime.InteropServices.DllImport("libSDL2-2.0.so.0")]
        static extern void SDL_ShowWindow(IntPtr window);

        /// <summary>
        /// A left click as the window's mouse-down event hands it to the engine, then a frame with
        /// the button up. The window is given the input focus first, as a player's window has it
        /// (the test display has no window manager to give it). hover stands in for what the
        /// pointer is over, where the art to find it under the pointer is missing.
        /// </summary>
        void Click(Action hover = null)
        {
            if (!g.Get(() => Game.HasFocus))
            {
                g.Do(() => { SDL_ShowWindow(Game.gameInstance.XnaGame.Window.Handle); SDL_SetWindowInputFocus(Game.gameInstance.XnaGame.Window.Handle); });
                g.Until(() => { SDL_PumpEvents(); return Game.HasFocus; });
                g.Frames(1);
            }
            g.Do(() => { if (hover != null) hover(); Mouse.OnLeftMouseDownEvent(); });
            g.Frames(2);
        }

        void Continue(string words = null)
        {
            g.Until(() => (words == null || g.Shows(words)) && Dialog.IsWaitingForContinue && !Dialog.IsAnimatingBubbles);
            Click();
        }

        static void SetField(object o, string name, object value)
        {
            o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, value);
        }

        /// <summary>Moves the pointer (the OS pointer, as a player's hand moves it).</summary>
        void Point(int x, int y)
        {
            g.Do(() => Microsoft.Xna.Framework.Input.Mouse.SetPosition(x, y));
            g.Frames(1);
        }

        void Choose(string label)
        {
            g.Until(() => g.HasButton(label));
            g.Press(label);
        }

        [Fact]
        public void TextedChoiceOnThePhoneWaitsForAPickAndGatesOneOnMotivation()
        {
            StartPlay(() => { Bravelix.progress = Bravelix.StoryProgress.FinishedGardening1; Bravelix.motivation = 3; }, "house", null);
            g.Do(() => Script.StartScript(TheHouseLevel.HouseStartScript()));
            Continue("Isaac went home.");
            Continue("(Phone buzzing)");
            g.Until(() => GarysPhoneState.inst.IsOnStack && g.HasButton("Of course :)"));
            // The scene waits for a pick.
            g.Frames(10);
            Assert.True(g.Get(() => Script.activeRoutineIter != null));

            g.Press("Sorry, I've got plans tomorrow :(");
            g.Until(() => g.HasButton("Nevermind. Plans cancelled.") && !Dialog.IsAnimatingBubbles);
            Assert.False(g.Get(() => Button("Actually, I do want to play\nthis new game all day tomorrow.").IsEnabled));
            Assert.True(g.Get(() => Button("Nevermind. Plans cancelled.").IsEnabled));
            g.Press("Nevermind. Plans cancelled.");
            Continue();
            g.Until(() => !GarysPhoneState.inst.IsOnStack);
            Assert.Equal(Bravelix.StoryProgress.FinishedDateText, g.Get(() => Bravelix.progress));
        }

        [Fact]
        public void PocketBarShowsTheHintAndTheKingToy()
        {
            StartPlay(() => { Bravelix.progress = Bravelix.StoryProgress.FoundKingToy; Winkali.progress = Winkali.StoryProgress.Introduced; }, "house", null);
            Assert.True(g.Get(() => GarysPockets.kingToyIcon.image.Mama == GarysPockets.guiList && GarysPockets.songKeyIcon.image.Mama == null));
            string hint = g.Get(() => BravelixTemplate.GetHint());
            Assert.NotNull(hint);
            g.Do(() => GarysPockets.portraitIcon.button.butt.Trigger());
            Continue("What was I doing again? Oh yeah...\n" + hint);
            g.Until(() => Script.activeRoutineIter == null);

            Image toy = g.Get(() => GarysPockets.kingToyIcon.image.image);
            g.Do(() => GarysPockets.kingToyIcon.button.butt.Trigger());
            g.Until(() => ShowPocketItemState.IsShowing(toy));
            g.Frames(20);
            Click();
            Assert.NotSame(toy, g.Get(() => ShowPocketItemState.inst.itemImage.image));
            Click();
            g.Until(() => !ShowPocketItemState.inst.IsOnStack);
        }

        [Fact]
        public void TelescopeFindsMomOrLeavesByDone()
        {
            layerName = "Floor2";
            StartPlay(() => Bravelix.progress = Bravelix.StoryProgress.SecondDayStarted, "house", null, "Telescope", "TelescopeSitPoint", "TelescopeIPoint");
            Thing telescope = g.Get(() => Player.interacties.First(t => t.name == "Look"));
            g.Do(() => telescope.TryInteract(Player.ThePlayer));
            g.Until(() => g.Top is TelescopeGameState && g.HasButton("Done"));
            g.Press("Done");
            g.Until(() => !TelescopeGameState.inst.IsOnStack && Script.activeRoutineIter == null);

            // From Mom's disappearance on, she is in view once the player pans to the far left.
            g.Do(() => Bravelix.progress = Bravelix.StoryProgress.MomWentMissing);
            g.Do(() => telescope.TryInteract(Player.ThePlayer));
            g.Until(() => g.Top is TelescopeGameState && g.HasButton("Done"));
            Click();
            Point(100, 600);
            g.Until(() => { g.Do(() => Mouse.OnLeftMouseDownEvent()); return TheTelescope.FoundPointOfInterest; });
            Assert.False(g.HasButton("Done"));
            EngineTests.CaptureErrors(() =>
            {
                Continue("I think I see her!");
                g.Until(() => !TelescopeGameState.inst.IsOnStack);
            });
            Assert.Equal(Bravelix.StoryProgress.SeenMomInTelescope, g.Get(() => Bravelix.progress));
        }

        [Fact]
        public void MiddleFingerNeedsFiveMotivation()
        {
            // The hand's finger animation is missing art, so the finger under the pointer (found
            // while the hand is drawn) is set here before the click.
            StartPlay(() => { }, "daveCar", null);
            g.Do(() => { Bravelix.motivation = 4; Game.StartState(FingerGameState.inst); });
            g.Frames(2);
            g.Do(() => FingerGameState.inst.RaiseHand());
            Click();
            Click(() => SetField(FingerGameState.inst, "mouseOverFingerIndex", 2));
            Assert.False(g.Get(() => FingerGameState.HeGotAnyFinger));
            g.Do(() => Bravelix.motivation = 5);
            Click(() => SetField(FingerGameState.inst, "mouseOverFingerIndex", 2));
            Assert.True(g.Get(() => FingerGameState.HeGotTheFinger));
            g.Do(() => Game.StopState(FingerGameState.inst));
        }

        [Fact]
        public void GardenPlantsWatersGrowsAndDigsUp()
        {
            StartPlay(() => { }, "yard", null);
            GardenFlower lily = g.Get(() => { TheGarden.RemoveAll(); TheGarden.GiveFlower(GardenFlower.Species.Lily, GardenFlower.Status.Seed); return TheGarden.GetFlower(GardenFlower.Species.Lily); });
            g.Do(() => GardenGameState.Start());
            g.Until(() => g.Top is GardenGameState && g.HasButton("Done"));
            g.Do(() => lily.inventoryButton.butt.Trigger());
            Click();
            Assert.True(g.Get(() => lily.IsPlanted));

            // Watering: the can, then a click on the flower (the flower under the pointer is set,
            // as the seed's blank art is a single pixel).
            for (int day = 0; day < 2; day++)
            {
                g.Do(() => GardenUI.waterCanButt.butt.Trigger());
                Click(() => TheGarden.mouseOverFlower = lily);
                Assert.Equal(lily.MaxWater, g.Get(() => lily.water));
                g.Do(() => GardenUI.cancelWaterButt.butt.Trigger());
                g.Do(() => TheGarden.TickDayComplete());
            }
            Assert.Equal(GardenFlower.Status.Bloom, g.Get(() => lily.status));
            Fighter agridge = new Fighter { name = "Agridge", team = 0 };
            g.Do(() => Fighty.RefreshFlowerUnlocks(agridge));
            Assert.Contains(agridge.specials, m => m.Name == "Nurture");

            Click(() => TheGarden.mouseOverFlower = lily);
            g.Press("Dig Up");
            g.Press("Yes");
            Assert.False(g.Get(() => lily.IsPlanted));
            g.Do(() => Fighty.RefreshFlowerUnlocks(agridge));
            Assert.Empty(agridge.specials);

            g.Press("Done");
            Assert.True(g.Shows("Leave Garden?"));
            g.Press("Yes");
            g.Until(() => !GardenGameState.Instance.IsOnStack);
        }

        [Fact]
        public void SeedsAndSproutsAreGivenOnceWithTheirCard()
        {
            StartPlay(() => { }, "jumbomart", null);
            g.Do(() => { TheGarden.RemoveAll(); ShowFlowerState.GiveSeed(GardenFlower.Species.Pansy); });
            g.Until(() => ShowFlowerState.inst.IsOnStack && g.Shows("You got the Pansy seed."));
            Assert.Equal(GardenFlower.Status.Seed, g.Get(() => TheGarden.GetFlower(GardenFlower.Species.Pansy).status));
            // The card is put away by the handler a click beside it reaches (its Update leaves a
            // click over any GUI to the GUI, and an earlier test's GUI may lie under the pointer).
            g.Do(() => ShowFlowerState.inst.Hide());
            g.Until(() => !ShowFlowerState.inst.IsOnStack);

            g.Do(() => ShowFlowerState.MagicSprout(GardenFlower.Species.Rose));
            g.Until(() => ShowFlowerState.inst.IsOnStack && g.Shows("A thirsty Rose emerges in the Sacred Garden."));
            Assert.True(g.Get(() => TheGarden.GetFlower(GardenFlower.Species.Rose).IsPlanted));
            g.Do(() => ShowFlowerState.inst.Hide());
            g.Until(() => !ShowFlowerState.inst.IsOnStack);
            // A flower already growing is left as it is, with no card.
            g.Do(() => { ShowFlowerState.MagicSprout(GardenFlower.Species.Rose, true); ShowFlowerState.GiveSeed(GardenFlower.Species.Rose); });
            g.Frames(2);
            Assert.False(g.Get(() => ShowFlowerState.inst.IsOnStack));
            Assert.Equal(GardenFlower.Status.Sprout, g.Get(() => TheGarden.GetFlower(GardenFlower.Species.Rose).status));
        }

        [Fact]
        public void AugurEggAnswersARightNameOnly()
        {
            StartPlay(() => Winkali.progress = Winkali.StoryProgress.GotAugerEgg, "market2", null);
            Assert.True(g.Get(() => GarysPockets.augurEggIcon.image.Mama == GarysPockets.guiList));
            g.Do(() => GarysPockets.portraitIcon.button.butt.Trigger());
            Continue("What am I supposed to be doing in this game?");
            g.Until(() => Script.activeRoutineIter == null);

            g.Do(() => GarysPockets.augurEggIcon.button.butt.Trigger());
            g.Until(() => EggGameState.inst.IsOnStack && AugurEgg.glyphDisplay.All(w => w.IsAtRest));
            // The wheels as a drag leaves them, then the check their release makes.
            Func<string, bool> spell = name => g.Get(() =>
            {
                string six = name.PadRight(6);
                for (int w = 0; w < 6; w++) AugurEgg.glyphDisplay[w].index = AugurEgg.allGlyphs.IndexOf(six[w]);
                return AugurEgg.CheckForSolution();
            });
            Assert.True(spell("DEVA"));
            Assert.False(g.Get(() => AugurEgg.HasSolution));
            Assert.True(spell("DAVE"));
            g.Until(() => g.Shows("Sintravos retraces the steps of his sunken kingdom"));
            Assert.False(g.Get(() => EggGameState.inst.CanHide()));
            g.Until(() => EggGameState.inst.CanHide());
            g.Press("Back");
            g.Until(() => !EggGameState.inst.IsOnStack);
        }

        [Fact]
        public void LyreOpensTheWayOnlyForItsSong()
        {
            // The lyre's model is missing art, so it stands in the world without one (and so
            // without a hover test); clicking it reaches TryInteract.
            StartPlay(() => Winkali.progress = Winkali.StoryProgress.Introduced, "telescope", null);
            AurochLyre lyre = g.Get(() => { AurochLyre l = new AurochLyre(new AurochLyreTemplate()); World.EveryInanimateThing.Add(l); return l; });
            foreach (string[] song in new[] { new[] { "C#", "A", "B", "F#" }, new[] { "C#", "A", "F#", "B" } })
            {
                g.Do(() => lyre.TryInteract(Player.ThePlayer));
                g.Until(() => g.HasButton("F#") && g.HasButton("Back"));
                foreach (string note in song) g.Press(note);
                bool played = g.Get(() => LyreGameState.Inst.playedASequence);
                Assert.Equal(song[2] == "F#", played);
                // The song closes the lyre; stray notes leave it open, and closing it then starts
                // the failed-song scene.
                if (!played) g.Press("Back");
                g.Until(() => !LyreGameState.Inst.IsOnStack);
                if (!played)
                {
                    Continue();
                    Continue("Next time, learn a song if you want to strum the Auroch.");
                }
                g.Until(() => Script.activeRoutineIter == null);
            }
            g.Do(() => World.EveryInanimateThing.Remove(lyre));
        }

        [Fact]
        public void DangerCartRunsWhileTheGasIsHeld()
        {
            StartPlay(() => Bravelix.progress = Bravelix.StoryProgress.BegunDangerCart, "daveCar", "CarStart",
                "Dave", "Neil", "Jude", "DangerCartPoint", "BackSeatRPoint");
            Continue("Hit it, Bravelix!");
            // Holding the button down: the window's mouse-down event every frame.
            g.Until(() => { g.Do(() => Mouse.OnLeftMouseDownEvent()); return g.Shows("AAAAH! OKAY! ENOUGH! ENOUGH!!!"); }, 30);
            Continue("FUUUUUCK!");
            EngineTests.CaptureErrors(() => g.Until(() => Bravelix.progress == Bravelix.StoryProgress.CompletedDangerCart));
        }

        [Fact]
        public void SeesawTiltsTheRidersThroughDavesTalk()
        {
            StartPlay(() => Bravelix.progress = Bravelix.StoryProgress.CompletedDangerCart, "playground", "PlaygroundStart",
                "Dave", "Neil", "Jude", "seesawModel");
            g.Until(() => AI.Get("Neil").toWigglyOrigin != Vector3.Zero);
            Continue("You know what I'm thankful for? Penises.");
            Continue("Yeah. Penises are rad.");
            Continue("Not testicles, though.");
            Continue("Eugh. I puked two forties.");
            Choose("I like it here.");
            Continue("I don't think I do.");
            Choose("I would stay here.");
            Choose("Not much, I guess.");
            Continue("Yeah... I mean we have everything we need, but...");
            Continue("I'm here because I don't know where else to be.");
            Choose("Fun.");
            Continue("I always say, there's only one reason to do anything... for fun.");
            Choose("That's life.");
            Continue("...I guess so.");
            EngineTests.CaptureErrors(() => g.Until(() => Bravelix.progress == Bravelix.StoryProgress.EighthNightOver));
            Assert.Equal(2, g.Get(() => Bravelix.daveAnswer1));
        }
    }
}
