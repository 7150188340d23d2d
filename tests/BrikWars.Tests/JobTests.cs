using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrikWars.Tests
{
    /// <summary>
    /// Each job of the game, from the main menu, as a player does it
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Screen point of main menu line `index`, large menu font, menu top at y 80. Lines used
        /// here: 0 new battle, 1 army editor, 2 scenario editor, 3 graphics options, 4 help and
        /// credits.
        /// </summary>
        static Point MainMenuItem(TestGame game, int index)
        {
            return game.Item("menu_large", 0, 80, index, false);
        }

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, so the
        /// test fails with a NullReferenceException rather than an assert.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the real game loop, with no test helpers, to see the menu and then leave it with
        /// Escape.
        /// </summary>
        class QuitGame : global::BrikWars.BrikWars
        {
            public int Frame;
            public bool SawMainMenu;

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                Frame++;
                if (Frame == 5)
                {
                    SawMainMenu = Components.OfType<MainMenu>().First().Visible;
                    Keyboard.Press(Keys.Escape, new Keys[0]);
                }
                // This ends the run if Escape does nothing. The test then fails on the frame
                // count.
                if (Frame == 300)
                {
                    Exit();
                }
            }
        }

        [Fact]
        public void StartShowsTheMainMenuInAWindowAndEscapeEndsTheRun()
        {
            using (QuitGame game = new QuitGame())
            {
                game.Run();
                // Keyboard state is static, so the key is released before the next test starts.
                Keyboard.Release(Keys.Escape);
                Assert.True(game.SawMainMenu);
                // At least 6, because Escape goes down at frame 5 and needs one more update. Below
                // 300, because the Exit at frame 300 must not be what ended the run.
                Assert.InRange(game.Frame, 6, 299);
            }
        }

        [Fact]
        public void HelpCreditsOpensFromTheMainMenuAndEscapeReturns()
        {
            using (TestGame game = new TestGame())
            {
                game.Click(MainMenuItem(game, 4));
                Assert.True(game.Screen<HelpCredits>().Visible);
                Assert.False(game.Screen<MainMenu>().Enabled);

                game.Key(Keys.Escape);
                Assert.True(game.Screen<MainMenu>().Enabled);
                Assert.False(game.Screen<HelpCredits>().Visible);
            }
        }

        [Fact]
        public void GraphicsOptionsCycleAndAreReadBackAtTheNextStart()
        {
            // Start from default options. The finally block deletes the file again and resets the
            // static GraphicsOptions, which later tests share.
            File.Delete("options.xml");
            try
            {
                using (TestGame game = new TestGame())
                {
                    game.Click(MainMenuItem(game, 3));
                    // The first options line steps the resolution, here to 1024x768.
                    game.Click(game.Item("menu_large", 0, 80, 0, false));
                    Assert.Equal(1024, game.GraphicsDevice.Viewport.Width);
                    Assert.Equal(768, game.GraphicsDevice.Viewport.Height);

                    // the menu moved with the screen: its third line is now lower down
                    int top = (768 - (600 - 160)) / 2;
                    // The menu is 440 high and centred: top = (768 - 440) / 2 = 164, against (600
                    // - 440) / 2 = 80 before.
                    game.Click(game.Item("menu_large", 0, top, 2, false));
                    Assert.Equal(ShaderMode.High, GraphicsOptions.ShaderSetting);
                    game.Click(game.Item("menu_large", 0, top, 4, false));
                    Assert.False(GraphicsOptions.Reflections);

                    game.Key(Keys.Escape);
                    Assert.True(game.Screen<MainMenu>().Enabled);
                }
                // The static is set back to Basic, so the High seen after the next start can only
                // come from options.xml being read.
                GraphicsOptions.ShaderSetting = ShaderMode.Basic;
                using (TestGame game = new TestGame())
                {
                    Assert.Equal(1024, game.GraphicsDevice.Viewport.Width);
                    Assert.Equal(ShaderMode.High, GraphicsOptions.ShaderSetting);
                    Assert.False(GraphicsOptions.Reflections);
                }
            }
            finally
            {
                File.Delete("options.xml");
                GraphicsOptions.ShaderSetting = ShaderMode.Basic;
                GraphicsOptions.Reflections = true;
            }
        }

        /// <summary>
        /// Army editor actions, as these tests use them: 0 new minifig, 1 new construct, 2 edit, 3
        /// delete, 4 load, 5 save, 6 empty the unit list.
        /// </summary>
        static Point ArmyAction(TestGame game, int index)
        {
            return game.Item("menu_large", 0, 80, index, false);
        }

        /// <summary>
        /// Unit list: Arial10 lines starting at (440, 140).
        /// </summary>
        static Point ArmyUnit(TestGame game, int index)
        {
            return game.Item("Arial10", 440, 140, index, true);
        }

        [Fact]
        public void ArmyEditorMakesSavesLoadsEditsAndDeletesUnits()
        {
            using (TestGame game = new TestGame())
            {
                game.Click(MainMenuItem(game, 1));
                ArmyEditor editor = game.Screen<ArmyEditor>();
                Assert.True(editor.Enabled);
                // A fixed point in the army name field. The typed name becomes the file name
                // testarmy.bwa.
                game.Click(new Point(450, 107));
                game.Type("testarmy");

                game.Click(ArmyAction(game, 0));
                Assert.True(game.Screen<MinifigEditor>().Enabled);
                // The minifig editor's first line is the name.
                game.Click(game.Item("Arial10", 0, 0, 0, true));
                game.Type("Ann");
                game.Key(Keys.Escape);
                Assert.True(editor.Enabled);
                Assert.Equal("Ann", editor.currentArmy.Units.Single().Name);

                try
                {
                    // Saves into the working directory. The finally block removes the file even
                    // when an assert fails.
                    game.Click(ArmyAction(game, 5));
                    Assert.True(File.Exists("testarmy.bwa"));
                    game.Click(ArmyAction(game, 6));
                    Assert.Empty(editor.currentArmy.Units);
                    game.Click(ArmyAction(game, 4));
                    Minifig loaded = (Minifig)editor.currentArmy.Units.Single();
                    Assert.Equal("Ann", loaded.Name);
                    // A loaded minifig keeps the default type "Unit".
                    Assert.Equal("Unit", loaded.Type.UnitType);

                    // A unit has to be picked in the list before Edit (2) or Delete (3) act on it.
                    game.Click(ArmyUnit(game, 0));
                    game.Click(ArmyAction(game, 2));
                    Assert.True(game.Screen<MinifigEditor>().Enabled);
                    game.Key(Keys.Escape);
                    // Leaving an edit keeps one unit; editing does not add a copy.
                    Assert.Single(editor.currentArmy.Units);

                    game.Click(ArmyUnit(game, 0));
                    game.Click(ArmyAction(game, 3));
                    Assert.Empty(editor.currentArmy.Units);
                }
                finally
                {
                    File.Delete("testarmy.bwa");
                }
            }
        }

        /// <summary>
        /// Minifig editor lines: 0 name, 1 type, 2 head, 3 colour, 7 weapon. Each click steps a
        /// line to its next option, and two steps give the values asserted below.
        /// </summary>
        static Point MinifigLine(TestGame game, int index)
        {
            return game.Item("Arial10", 0, 0, index, true);
        }

        [Fact]
        public void MinifigEditorChangesTypePartsWeaponAndColour()
        {
            using (TestGame game = new TestGame())
            {
                game.Click(MainMenuItem(game, 1));
                ArmyEditor army = game.Screen<ArmyEditor>();
                game.Click(ArmyAction(game, 0));
                // Leaving a new minifig at once adds no unit.
                game.Key(Keys.Escape);
                Assert.Empty(army.currentArmy.Units);

                game.Click(ArmyAction(game, 0));
                game.Click(MinifigLine(game, 0));
                game.Type("Bob");
                game.Click(MinifigLine(game, 1));
                game.Click(MinifigLine(game, 1));
                game.Click(MinifigLine(game, 2));
                game.Click(MinifigLine(game, 2));
                game.Click(MinifigLine(game, 7));
                game.Click(MinifigLine(game, 7));
                game.Click(MinifigLine(game, 3));
                // A pick in the colour list at (680, 180). The Red asserted on the torso comes
                // from this pick.
                game.Click(game.Item("Arial10", 680, 180, 4, true));
                game.Key(Keys.Escape);

                Minifig bob = (Minifig)army.currentArmy.Units.Single();
                Assert.Equal("Bob", bob.Name);
                Assert.Equal("Hero", bob.Type.UnitType);
                Assert.Equal("head_helmet", bob.Bricks["Head"].ModelName);
                Assert.Equal("rifle", bob.Bricks["Weapon"].ModelName);
                Assert.Equal("Rifle", bob.WeaponType);
                Assert.Equal(Color.Red, bob.Bricks["Torso"].ColorTint);
                Assert.Equal(Color.White, bob.Bricks["Head"].ColorTint);
            }
        }

        static Point ConstructLine(TestGame game, int index)
        {
            return game.Item("Arial10", 0, 0, index, true);
        }

        static Point OnModel(TestGame game, Camera camera, Vector3 modelCenter)
        {
            // the model is turned upside down (LDraw's Y points down) and stands at the origin
            return game.OnScreen(camera, new Vector3(modelCenter.X, -modelCenter.Y, -modelCenter.Z));
        }

        [Fact]
        public void ConstructEditorAssignsBricksRotatesExplodesAndAddsTheConstruct()
        {
            using (TestGame game = new TestGame())
            {
                game.Click(MainMenuItem(game, 1));
                ArmyEditor army = game.Screen<ArmyEditor>();
                game.Click(ArmyAction(game, 1));
                ConstructEditor editor = game.Screen<ConstructEditor>();
                Assert.True(editor.Enabled);

                game.Click(ConstructLine(game, 0));
                game.Type("Buggy");
                // The construct list is found from the same Directory.GetFiles listing, not from a
                // fixed index. If buggy.xnb is absent, FindIndex gives -1.
                string[] files = Directory.GetFiles("Content/Models/Constructs/");
                int buggy = Array.FindIndex(files, f => f.EndsWith("buggy.xnb"));
                game.Click(game.Item("Arial10", 660, 0, buggy, true));

                // Each click on the model picks a brick, and the next line click gives it a role.
                // The roles are checked only through the counts asserted below.
                game.Click(OnModel(game, editor.camera, new Vector3(0, -8, 0)));
                game.Click(ConstructLine(game, 1));
                game.Click(OnModel(game, editor.camera, new Vector3(-66, -12, -70)));
                game.Click(ConstructLine(game, 2));
                game.Click(ConstructLine(game, 3));
                game.Click(OnModel(game, editor.camera, new Vector3(0, -50, 70)));
                game.Click(ConstructLine(game, 4));
                game.Click(OnModel(game, editor.camera, new Vector3(66, -12, 70)));
                game.Click(ConstructLine(game, 2));
                game.Click(ConstructLine(game, 6));

                // Ctrl-drag turns the model (non-zero YRotation). Space explodes it, and the 30
                // frames let the bones move before Escape.
                game.Drag(new Point(400, 560), new Point(500, 560), Keys.LeftControl);
                game.Key(Keys.Space);
                game.Frames(30);
                game.Key(Keys.Escape);

                Construct construct = (Construct)army.currentArmy.Units.Single();
                Assert.Equal("Buggy", construct.Name);
                Assert.Equal(1, construct.StructureLevel);
                Assert.Equal(1, construct.ComponentCount(Construct.ComponentType.Propulsion));
                Assert.Equal(1, construct.ComponentCount(Construct.ComponentType.Weapon));
                Assert.Equal("Gun", construct.WeaponType);
                Assert.Equal("1d10", construct.Armour);
                Assert.NotEqual(0f, construct.ConstructModel.YRotation);
                Assert.NotEqual(Matrix.Identity, construct.ConstructModel.Model.Bones[0].Transform);
            }
        }

        [Fact]
        public void ScenarioEditorBuildsSavesAndLoadsAScenario()
        {
            using (TestGame game = new TestGame())
            {
                game.Click(MainMenuItem(game, 2));
                ScenarioEditor editor = game.Screen<ScenarioEditor>();
                Assert.True(editor.Enabled);
                // The camera field is private, so it is read by reflection.
                Camera camera = (Camera)typeof(ScenarioEditor).GetField("camera", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
                // Loading a map can add another Terrain component, so the newest one is taken as
                // current.
                Func<Terrain> terrain = () => game.Components.OfType<Terrain>().Last();
                // File menu in the small menu font at the top left. Terrain actions in Arial10
                // from y 400.
                Func<int, Point> file = i => game.Item("menu_small", 0, 0, i, false);
                Func<int, Point> action = i => game.Item("Arial10", 0, 400, i, true);

                game.Click(file(1));
                Assert.Equal(48, terrain().HeightMap.GridSize);

                game.Click(game.OnScreen(camera, terrain().HeightMap.Grid2World(20, 20)));
                game.Click(action(3));
                // Two raises give a height of 25. F, with the mouse off the menu, then leaves
                // 12.5.
                game.Click(action(3));
                Assert.Equal(25f, terrain().HeightMap.Grid2World(20, 20).Y);
                game.MoveMouse(new Point(400, 300));
                game.Key(Keys.F);
                Assert.Equal(12.5f, terrain().HeightMap.Grid2World(20, 20).Y);

                game.Click(action(0));
                string[] props = Directory.GetFiles("Content/Models/Props/");
                game.Click(game.Item("Arial10", 680, 0, Array.FindIndex(props, f => f.EndsWith("tree.xnb")), true));
                game.Click(action(1));
                Assert.Equal("tree", terrain().props.Single().ModelName);
                // a click on bare ground selects no prop, so Delete Prop keeps the tree
                game.Click(game.OnScreen(camera, terrain().HeightMap.Grid2World(20, 20)));
                game.Click(action(2));
                Assert.Single(terrain().props);

                game.Click(action(0));
                game.Click(game.Item("Arial10", 680, 0, TerrainDB.TerrainTypes.Keys.ToList().IndexOf("grass"), true));
                // Grid 10.5 is the middle of a cell, so the click paints that one cell.
                game.Click(game.OnScreen(camera, terrain().HeightMap.Grid2World(10.5f, 10.5f)));
                Assert.Contains(";grass;", terrain().Pack());

                game.Click(action(0));
                // The drag marks the start area. Grid x 12.5 is saved as x="12".
                game.Drag(game.OnScreen(camera, terrain().HeightMap.Grid2World(12.5f, 20.5f)),
                    game.OnScreen(camera, terrain().HeightMap.Grid2World(16.5f, 24.5f)));

                game.Click(file(0));
                game.Type("testscenario");
                try
                {
                    game.Click(file(3));
                    string saved = File.ReadAllText("Config/testscenario.xml");
                    Assert.Contains("<start player=\"0\" x=\"12\"", saved);

                    game.Click(file(4));
                    Assert.Equal(0f, terrain().HeightMap.Grid2World(20, 20).Y);
                    game.Click(file(2));
                    Assert.Equal(12.5f, terrain().HeightMap.Grid2World(20, 20).Y);
                    Assert.Contains(";grass;", terrain().Pack());
                    Assert.Single(terrain().props);
                }
                finally
                {
                    File.Delete("Config/testscenario.xml");
                }
            }
        }

        /// <summary>
        /// New Battle, New Single-player Game with the default army and scenario
        /// </summary>
        static Battle StartSinglePlayer(TestGame game)
        {
            game.Click(MainMenuItem(game, 0));
            Assert.True(game.Screen<StartGame>().Enabled);
            game.Click(game.Item("menu_small", 0, 80, 4, false));
            Battle battle = game.battle;
            Assert.True(battle.Enabled);
            return battle;
        }

        static Point Torso(TestGame game, Battle battle, BrickGroup unit)
        {
            // 64 above a unit's position, the point clicked and dragged to grab a minifig.
            return game.OnScreen(battle.Camera, unit.Position + new Vector3(0, 64, 0));
        }

        [Fact]
        public void SinglePlayerBattleIsSetUpPlayedAndLeft()
        {
            using (TestGame game = new TestGame())
            {
                Battle battle = StartSinglePlayer(game);
                Assert.Equal(2, battle.armies.Count);
                Army mine = battle.armies[0], computer = battle.armies[1];
                Assert.Equal(mine.Units.Count, computer.Units.Count);
                Rectangle start = battle.scenario.startPoints[0];

                // setup: drag the minifig on top of the pile to the middle of the start area
                Vector3 target = battle.scenario.Terrain.HeightMap.Grid2World(start.X + start.Width / 2, start.Y + start.Height / 2);
                game.Drag(Torso(game, battle, mine.Units[0]), game.OnScreen(battle.Camera, target));
                // The drag does not say which unit was on top of the pile, so Ann is found by
                // landing within 20 of the target.
                Minifig ann = mine.Units.OfType<Minifig>().Single(u => (u.Position - target).Length() < 20);

                // Ctrl+N ends the current phase.
                game.Key(Keys.N, Keys.LeftControl);
                Assert.False(battle.GamePhase.SetupPhase);
                Assert.Equal(GamePhase.Phase.Move, battle.GamePhase.CurrentPhase);
                game.Key(Keys.N, Keys.LeftControl);
                Assert.Equal(GamePhase.Phase.Action, battle.GamePhase.CurrentPhase);

                // action: ctrl-click an enemy next to Ann and attack it
                Minifig enemy = computer.Units.OfType<Minifig>().First();
                // Placed by code, so the attack does not rest on a move made in the move phase.
                enemy.Move(ann.Position + new Vector3(-60, 0, 0));
                game.Click(Torso(game, battle, ann));
                game.Click(Torso(game, battle, enemy), Keys.LeftControl);
                game.Key(Keys.X);
                Assert.True(ann.UsedActionThisTurn);

                // the computer moves towards the player and it is the player's move again
                Vector3[] before = computer.Units.Select(u => u.Position).ToArray();
                game.Key(Keys.N, Keys.LeftControl);
                Assert.Equal(0, battle.GamePhase.CurrentPlayer);
                Assert.Equal(GamePhase.Phase.Move, battle.GamePhase.CurrentPhase);
                // The computer's turn ran in between, so at least one computer unit has moved.
                Assert.NotEqual(before, computer.Units.Select(u => u.Position).ToArray());

                game.Key(Keys.Escape);
                Assert.True(game.Screen<StartGame>().Enabled);
                // Leaving the battle empties its army list.
                Assert.Empty(battle.armies);
            }
        }

        [Fact]
        public void BattleCameraMovesZoomsAndTurns()
        {
            using (TestGame game = new TestGame())
            {
                Battle battle = StartSinglePlayer(game);
                Vector3 position = battle.Camera.Position;
                game.Key(Keys.W);
                // W moves the camera towards -Z. Up shortens the distance to the target. Left
                // turns the camera around a fixed target.
                Assert.True(battle.Camera.Position.Z < position.Z);

                float distance = (battle.Camera.Target - battle.Camera.Position).Length();
                game.Key(Keys.Up);
                Assert.True((battle.Camera.Target - battle.Camera.Position).Length() < distance);

                Vector3 target = battle.Camera.Target;
                game.Key(Keys.Left);
                Assert.Equal(target, battle.Camera.Target);
                Assert.NotEqual(position.X, battle.Camera.Position.X);

                // ~ toggles the private debug mode each press.
                game.Key(Keys.OemTilde);
                Assert.True(Field<bool>(battle, "debugmode"));
                game.Key(Keys.OemTilde);
                Assert.False(Field<bool>(battle, "debugmode"));
            }
        }
    }
}
