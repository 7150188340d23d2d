/*
 * Checks the game's rules and records by calling them directly on fresh objects and comparing the
 * results with worked values. The constructor builds a game, a camera and a flat terrain for each
 * test. Units are built through the two helpers and placed on that terrain, and the game is
 * disposed once the test ends. Two tests need the game's component list or content, so they run a
 * separate TestGame inside a using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrikWars.Tests
{
    /// <summary>
    /// The rules and records the jobs rest on
    /// </summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test, so each test owns its game,
        /// and Dispose releases it afterwards.
        /// </summary>
        readonly global::BrikWars.BrikWars game = new global::BrikWars.BrikWars();
        readonly Camera camera;
        readonly Terrain flat;

        public RuleTests()
        {
            camera = new Camera(game.GraphicsDevice);
            flat = new Terrain(game, camera);
            flat.DefaultTextureFile = "grass";
            flat.SetHeightMap(10, 0, 90);
        }

        public void Dispose()
        {
            game.Dispose();
        }

        /// <summary>
        /// Builds a basic unit for the given army and arms it with the named weapon from the model
        /// database. The army is null in tests that need none.
        /// </summary>
        Minifig NewMinifig(Army army, string weapon)
        {
            Minifig fig = new Minifig(army, ItemStatsDB.UnitTypes["Unit"], "fig", game, flat, camera);
            fig.SetWeapon(ModelDBXml.WeaponByName(weapon));
            return fig;
        }

        Construct NewBuggy(Army army)
        {
            // The buggy model is loaded here, and tests add its meshes as components themselves to
            // give it stats.
            Construct buggy = new Construct(army, game, flat, camera, "buggy");
            buggy.SetModel("buggy");
            return buggy;
        }

        [Fact]
        public void PhasesPassThroughPlacingThenMoveAndActionOfEachPlayer()
        {
            // With two armies, the first Next already lands in setup for player 1, and the second
            // leaves setup for player 0's Move. After that each Next goes Move, then Action, then
            // the next player, so four more steps bring player 0 back to Move.
            GamePhase phase = new GamePhase();
            phase.ArmyCount = 2;
            phase.Next();
            Assert.True(phase.SetupPhase);
            Assert.Equal(1, phase.CurrentPlayer);
            phase.Next();
            Assert.False(phase.SetupPhase);
            Assert.Equal(0, phase.CurrentPlayer);
            Assert.Equal(GamePhase.Phase.Move, phase.CurrentPhase);
            phase.Next();
            Assert.Equal(GamePhase.Phase.Action, phase.CurrentPhase);
            phase.Next();
            Assert.Equal(1, phase.CurrentPlayer);
            phase.Next();
            phase.Next();
            Assert.Equal(0, phase.CurrentPlayer);
            Assert.Equal(GamePhase.Phase.Move, phase.CurrentPhase);
        }

        [Fact]
        public void DiceReadScaleAndRollTheirNotation()
        {
            // A bare number rolls as itself. 2d6+3 spans 2+3 = 5 to 12+3 = 15, which is what
            // RollMin and RollMax must give.
            Assert.Equal(5, Dice.Roll("5"));
            Assert.InRange(Dice.Roll("2d6+3"), 5, 1000);
            Assert.Equal(15f, Dice.RollMax("2d6+3"));
            Assert.Equal(5f, Dice.RollMin("2d6+3"));
            Assert.Equal(4f, Dice.RollAvg("1d6+1"));
            // Scale multiplies both the dice count and the modifier, so 1d6+2 doubled is 2d6+4.
            Assert.Equal("2d6+4", Dice.Scale("1d6+2", 2));
            Assert.Equal("3d10", Dice.Scale("1d10", 3));
            Assert.Equal("4", Dice.Scale(Weapon.CC.ToString(), 2));
            // Notation that does not parse rolls as -1 rather than throwing.
            Assert.Equal(-1, Dice.Roll("xd6"));
        }

        [Fact]
        public void AnArmyPacksAndUnpacksWithItsPartsColoursAndConstructBricks()
        {
            Army army = new Army(game);
            army.Name = "Reds";
            Minifig fig = NewMinifig(army, "Sword");
            fig.Name = "Ann";
            fig.Bricks["Head"].ColorTint = Color.Pink;
            army.Units.Add(fig);
            Construct buggy = NewBuggy(army);
            // The chassis is added as structure and one wheel as propulsion, so the copy can be
            // checked for its structure level and for the kind of that wheel.
            buggy.AddMesh(buggy.ConstructModel.Model.Meshes["chassis"], Construct.ComponentType.Structure);
            buggy.AddMesh(buggy.ConstructModel.Model.Meshes["wheel_fl"], Construct.ComponentType.Propulsion);
            buggy.SetWeapon("Melee");
            army.Units.Add(buggy);

            Army copy = new Army(game);
            // Unpack fills an empty army from the bytes Pack produced and attaches the units to
            // the given terrain and cameras. Unit order is kept, so index 0 is the minifig and
            // index 1 the buggy.
            copy.Unpack(army.Pack(), flat, camera, camera);

            Assert.Equal("Reds", copy.Name);
            Minifig ann = (Minifig)copy.Units[0];
            Assert.Equal("Ann", ann.Name);
            Assert.Equal("Sword", ann.WeaponType);
            Assert.Equal(Color.Pink, ann.Bricks["Head"].ColorTint);
            Construct buggy2 = (Construct)copy.Units[1];
            Assert.Equal(1, buggy2.StructureLevel);
            Assert.Equal(Construct.ComponentType.Propulsion, buggy2.Components[buggy2.ConstructModel.Model.Meshes["wheel_fl"]]);
            Assert.Equal("Melee", buggy2.WeaponType);
        }

        /// <summary>
        /// A serializable type that is not part of an army, used to build a stream that Unpack must
        /// refuse.
        /// </summary>
        [Serializable]
        class Intruder
        {
            public string Payload = "not an army";
        }

        [Fact]
        public void AnArmyFileWithOtherTypesIsRefused()
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new Intruder());
            Army army = new Army(game);
            // Unpack is expected to throw SerializationException rather than build an object of a
            // type outside the army records.
            Assert.Throws<SerializationException>(() => army.Unpack(stream.ToArray(), flat, camera, camera));
        }

        [Fact]
        public void MovesStayOnTheMapAndOffOtherLivingUnits()
        {
            Battle battle = game.battle;
            Scenario scenario = new Scenario(game, camera);
            scenario.Terrain = flat;
            Army army = new Army(game);
            Minifig mover = NewMinifig(army, "Pistol");
            Minifig other = NewMinifig(army, "Pistol");
            army.Units.Add(mover);
            army.Units.Add(other);
            battle.armies.Add(army);
            // battle.armies belongs to the game's battle, so the army is removed in finally even
            // when an assertion fails.
            try
            {
                other.Position = new Vector3(300, 0, 300);
                // The mover starts at the origin. A free spot on the map passes, a negative x is
                // off the map, and a spot 10 units from the other living unit is blocked.
                Assert.True(GameRules.CheckMove(battle, mover, new Vector3(100, 0, 100), scenario, null));
                Assert.False(GameRules.CheckMove(battle, mover, new Vector3(-10, 0, 100), scenario, null));
                Assert.False(GameRules.CheckMove(battle, mover, new Vector3(310, 0, 300), scenario, null));
                // A unit with no hit points no longer blocks that same spot.
                other.HitPoints = 0;
                Assert.True(GameRules.CheckMove(battle, mover, new Vector3(310, 0, 300), scenario, null));
                // CheckMove only judges the move, so the mover is still at the origin.
                Assert.Equal(Vector3.Zero, mover.Position);
            }
            finally
            {
                battle.armies.Clear();
            }
        }

        [Fact]
        public void AttacksNeedRangeAndAnUnusedActionAndArmourStopsWeakHits()
        {
            Army mine = new Army(game), theirs = new Army(game);
            Minifig attacker = NewMinifig(mine, "Sword");
            Minifig defender = NewMinifig(theirs, "Pistol");
            defender.Position = new Vector3(900, 0, 0);

            // At 900 world units the sword is out of range. The result text reports the distance,
            // and no action is spent.
            GameRules.AttackResults far = GameRules.Attack(null, new List<BrickGroup> { attacker }, defender, null).Single();
            Assert.Equal(GameRules.AttackResult.OutOfRange, far.Result);
            Assert.Equal("10 units away", far.Text);
            Assert.False(attacker.UsedActionThisTurn);

            defender.Position = new Vector3(60, 0, 0);
            // At 60 units the attack is rolled. It may hit, miss or be stopped by armour, and each
            // of these spends the action; only a hit deals its 1 damage.
            GameRules.AttackResults near = GameRules.Attack(null, new List<BrickGroup> { attacker }, defender, null).Single();
            Assert.Contains(near.Result, new[] { GameRules.AttackResult.Hit, GameRules.AttackResult.Missed, GameRules.AttackResult.Armour });
            Assert.True(attacker.UsedActionThisTurn);
            Assert.Equal(near.Result == GameRules.AttackResult.Hit ? 1 : 0, near.Damage);

            // The action is already used, so a second attack in the same turn is refused.
            GameRules.AttackResults again = GameRules.Attack(null, new List<BrickGroup> { attacker }, defender, null).Single();
            Assert.Equal(GameRules.AttackResult.ActionAlready, again.Result);
        }

        [Fact]
        public void ConstructStatsFollowItsBricksAndDamage()
        {
            // With no components the buggy has size 2 and armour 1d6. Three structure meshes must
            // raise its armour to 3d10, its component armour to 1d10 and its cost to 6.
            Construct buggy = NewBuggy(null);
            Assert.Equal(2, buggy.Size);
            Assert.Equal("1d6", buggy.Armour);
            ModelMeshCollection meshes = buggy.ConstructModel.Model.Meshes;
            foreach (string name in new[] { "chassis", "4079", "gun" })
            {
                buggy.AddMesh(meshes[name], Construct.ComponentType.Structure);
            }
            Assert.Equal("3d10", buggy.Armour);
            Assert.Equal("1d10", buggy.ComponentArmour);
            Assert.Equal(6, buggy.Cost);
            // Clearing the 4079 mesh takes 2 off the cost, from 6 down to 4.
            buggy.ClearMesh(meshes["4079"]);
            Assert.Equal(4, buggy.Cost);
            buggy.AddMesh(meshes["4079"], Construct.ComponentType.Structure);
            // Two weapon meshes give weapon level 2 and range 2d6+8.
            buggy.AddMesh(meshes["gun"], Construct.ComponentType.Weapon);
            buggy.AddMesh(meshes["wheel_fl"], Construct.ComponentType.Weapon);
            buggy.SetWeapon("Gun");
            Assert.Equal(2, buggy.WeaponLevel);
            Assert.Equal("2d6+8", buggy.WeaponRange);

            // A hit of 1 on the gun removes that component and leaves 1.5 hit points. A further
            // 1.4 with no mesh must bring the weapon level to 0.
            buggy.Hit(meshes["gun"], 1f);
            Assert.False(buggy.Components.ContainsKey(meshes["gun"]));
            Assert.Equal(1.5f, buggy.HitPoints);
            buggy.Hit(null, 1.4f);
            Assert.Equal(0, buggy.WeaponLevel);
        }

        [Fact]
        public void ATurnedBrickIsPickedOverItsWholeTurnedShape()
        {
            Construct buggy = NewBuggy(null);
            // Turned 45 degrees, the wheel's real outline reaches past the box spanned by two of
            // its turned corners. The camera looks down at a point there, and the mouse at the
            // viewport centre casts the pick ray through that point.
            buggy.Rotate(MathHelper.ToRadians(45));
            // on top of the front left wheel, outside the box of the wheel's two turned corners
            Vector3 onWheel = new Vector3(16.97f, 24, 104.65f);
            camera.Position = onWheel + new Vector3(0, 400, 40);
            camera.Target = onWheel;
            Mouse.X = game.GraphicsDevice.Viewport.Width / 2;
            Mouse.Y = game.GraphicsDevice.Viewport.Height / 2;
            Mouse.NextFrame();
            Assert.Equal("wheel_fl", new Selector(game.GraphicsDevice, camera).GetMeshSelect(buggy).Name);
        }

        [Fact]
        public void AComponentIsScaledAlongItsOwnTurnedAxes()
        {
            TransformableComponent component = new TransformableComponent(game);
            // The component is turned 90 degrees about y and then doubled along x. Scaling along
            // world axes after the turn would send local x to world -z at length 1; scaling along
            // the component's own axes gives length 2.
            component.Turn(0, MathHelper.ToRadians(90), 0);
            component.Resize(2, 1, 1);
            Assert.Equal(2f, Vector3.Transform(new Vector3(1, 0, 0), component.World).Length(), 3);
        }

        [Fact]
        public void ExplodedBricksEndOnTheTerrainAroundTheUnitNotBelowIt()
        {
            // Builds a 10 by 10 plateau at height 40 with a single pit at grid point (5,5). The
            // unit stands in the pit, so bricks thrown outward land on higher ground.
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    flat.HeightMap.SetHeight(i, j, i == 5 && j == 5 ? 0 : 40);
                }
            }
            Minifig fig = NewMinifig(null, "Pistol");
            fig.Position = flat.HeightMap.Grid2World(5, 5);
            fig.Explode();
            // 100 frames of 0.02 seconds each run two seconds of the explosion.
            for (int frame = 0; frame < 100; frame++)
            {
                fig.UpdateAnimations(new GameTime(TimeSpan.FromSeconds(frame / 50.0), TimeSpan.FromSeconds(0.02)));
            }
            foreach (ModelComponent brick in fig.Bricks.Values)
            {
                // Each brick's place is its first bone times its world matrix. The terrain is
                // sampled under the brick's origin, and its mesh centre may sit at most 0.5 below
                // that height.
                Matrix bone = brick.Model.Bones[0].Transform * brick.World;
                Vector3 origin = Vector3.Transform(Vector3.Zero, bone);
                float center = Vector3.Transform(brick.Model.Meshes[0].BoundingSphere.Center, bone).Y;
                Assert.True(center >= flat.HeightMap.GetHeight(origin.X, origin.Z) - 0.5f, brick.ModelName + " below the terrain");
            }
        }

        [Fact]
        public void ATerrainUnpacksItsFractionalScalesInPlaceOfItsOldProps()
        {
            // A full TestGame is used so the terrain's props join the game's component list.
            using (TestGame scenery = new TestGame())
            {
                Terrain terrain = new Terrain(scenery, new Camera(scenery.GraphicsDevice));
                terrain.DefaultTextureFile = "grass";
                scenery.Components.Add(terrain);
                terrain.SetHeightMap(4, 10, 12.5f);
                terrain.AddProp("tree", 1, 1);
                // Unpacking onto the same terrain must replace its tree rather than add a second
                // one. It must also keep the fractional x scale 12.5, so a second Pack gives the
                // same text.
                string packed = terrain.Pack();
                terrain.Unpack(packed);
                Assert.Equal(12.5f, terrain.HeightMap.XScale);
                Assert.Equal(packed, terrain.Pack());
                Assert.Single(scenery.Components.OfType<ModelComponent>(), prop => prop.ModelName == "tree");
            }
        }

        [Fact]
        public void HeightsAreInterpolatedInsideTheMapAndZeroOutside()
        {
            // Setting grid point (1,1) to 40 reads back 40 at world (10,10), so points are 10
            // units apart. Positions between points read blended heights, and positions off the
            // grid read 0.
            HeightMap map = new HeightMap(100, 1, 4, 10);
            map.SetHeight(1, 1, 40);
            Assert.Equal(40f, map.GetHeight(10, 10));
            Assert.Equal(20f, map.GetHeight(15, 15), 3);
            Assert.Equal(20f, map.GetHeight(12.5f, 7.5f), 3);
            Assert.Equal(0f, map.GetHeight(-5, 10));
            // With 4 points 10 apart the grid spans 0 to 30, so x = 31 is expected to be off the
            // map.
            Assert.False(map.OnMap(new Vector3(31, 0, 5)));
        }

        [Fact]
        public void SeededHeightMapsRepeatAndVary()
        {
            // Equal seeds must give equal heights. Row 7 of 16 points must show more than 8
            // different values, all within -100 to 100.
            HeightMap one = new HeightMap(100, 8, 16, 10, 42);
            HeightMap two = new HeightMap(100, 8, 16, 10, 42);
            float[] heights = Enumerable.Range(0, 16).Select(i => one.Height.Get(i, 7)).ToArray();
            Assert.Equal(heights, Enumerable.Range(0, 16).Select(i => two.Height.Get(i, 7)));
            Assert.True(heights.Distinct().Count() > 8);
            Assert.All(heights, h => Assert.InRange(h, -100f, 100f));
        }

        [Fact]
        public void AnEmptyBoundingSphereAddsNothingToAMerge()
        {
            BoundingSphere brick = new BoundingSphere(new Vector3(500, 0, 0), 10);
            // A default sphere has its centre at the origin and radius 0. Merging it must return
            // the brick's sphere unchanged rather than stretch it towards the origin.
            Assert.Equal(brick, BoundingSphereHelper.CreateMerged(new BoundingSphere(), brick));
            // Spheres at x 500 and 540 with radius 10 span 490 to 550, so the merge has centre 520
            // and radius 30.
            BoundingSphere both = BoundingSphereHelper.CreateMerged(brick, new BoundingSphere(new Vector3(540, 0, 0), 10));
            Assert.Equal(30f, both.Radius, 3);
            Assert.Equal(520f, both.Center.X, 3);
        }

        [Fact]
        public void MenuFieldsTakeLettersDigitsAndEditKeys()
        {
            using (TestGame typing = new TestGame())
            {
                Menu menu = new Menu(typing, typing.Content.Load<SpriteFont>("Fonts/Arial10"), MenuLocationX.Left, MenuLocationY.Top, 100, 100, 0);
                // Edit appends a typed letter or digit, and period and minus give '.' and '-'.
                // Back drops the last character, Delete empties the field, and two keys in one
                // call leave the text unchanged.
                Assert.Equal("ab", menu.Edit("a", new[] { Keys.B }));
                Assert.Equal("a7", menu.Edit("a", new[] { Keys.D7 }));
                Assert.Equal("a.-", menu.Edit(menu.Edit("a", new[] { Keys.OemPeriod }), new[] { Keys.OemMinus }));
                Assert.Equal("a", menu.Edit("ab", new[] { Keys.Back }));
                Assert.Equal("", menu.Edit("ab", new[] { Keys.Delete }));
                Assert.Equal("ab", menu.Edit("ab", new[] { Keys.C, Keys.D }));
            }
        }

        [Fact]
        public void SelectItemsCycleAndSelectByValue()
        {
            MenuSelectItem item = new MenuSelectItem();
            item.Add("1", "XNA");
            item.Add("2", "BrikWars");
            // The first option added starts selected, so ClickNext goes to 2 and then wraps back
            // to 1.
            Assert.Equal("2", item.ClickNext());
            Assert.Equal("1", item.ClickNext());
            item.SelectByValue("2");
            Assert.Equal("BrikWars", item.CurrentOptionText());
            // An unknown value keeps the current selection.
            item.SelectByValue("9");
            Assert.Equal("BrikWars", item.CurrentOptionText());
            // After Clear, ClickNext on the empty list must not fail, and the next option added
            // becomes current. The same holds after clearing a list whose selection had moved past
            // its first option.
            item.Clear();
            item.ClickNext();
            item.Add("3", "Only");
            Assert.Equal("3", item.CurrentOptionValue());
            item.Add("4", "More");
            item.ClickNext();
            item.Clear();
            item.Add("5", "Refilled");
            Assert.Equal("Refilled", item.CurrentOptionText());
        }

        [Fact]
        public void AUnitDrawnWithBrikWarsShadersDrawsWithXnaShadersAgain()
        {
            Minifig fig = NewMinifig(null, "Pistol");
            camera.Position = new Vector3(0, 100, 300);
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.Zero);
            // Drawing in High mode and then in Basic mode must leave BasicEffect on every effect
            // of the torso mesh.
            fig.Draw(time, 1f, 0.5f, ShaderMode.High);
            fig.Draw(time, 1f, 0.5f, ShaderMode.Basic);
            Assert.All(fig.Bricks["Torso"].Model.Meshes[0].Effects, effect => Assert.IsType<BasicEffect>(effect));
        }

        [Fact]
        public void SittingBendsTheLegsAndStandingStraightensThem()
        {
            Minifig fig = NewMinifig(null, "Pistol");
            // Sit turns the leg bones, and Stand must bring them back to identity.
            fig.Sit();
            Assert.NotEqual(Matrix.Identity, fig.Bricks["legL"].Model.Bones[0].Transform);
            fig.Stand();
            Assert.Equal(Matrix.Identity, fig.Bricks["legR"].Model.Bones[0].Transform);
        }
    }
}
