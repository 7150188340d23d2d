/*
 * Runs the scenario editing screen, where a terrain's heights, props, per-quad textures and
 * per-player start areas are edited with the mouse and keyboard through on-screen menus. Each
 * Update handles Escape, the camera and the file menu. It then dispatches clicks on the action
 * menu and, when the cursor is off the main menus, passes mouse and key input to the handler for
 * the current edit mode. Draw shades the selection onto the terrain, renders the scene, then
 * rebuilds and draws the menus. Because the action menu is rebuilt from the current mode on every
 * Draw, the row indices the click handlers switch on depend on that mode. Enabling the screen
 * starts a fresh scenario; disabling it removes the terrain from the game's components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
 
namespace BrikWars
{
    public class ScenarioEditor : BWDrawableGameComponent
    {
        /// <summary>
        /// Option values stored in the MenuSelectItems below. Values such as "T" and "S" repeat
        /// across groups, which is harmless because each is only compared against its own select
        /// item.
        /// </summary>
        private const string MODE_HEIGHT = "H";
        private const string MODE_PROP = "P";
        private const string MODE_TERRAIN = "T";
        private const string MODE_START = "S";
        private const string MODE_OPTIONS = "O";

        private const string DRAW_TEXTURED = "T";
        private const string DRAW_SOLID = "S";
        private const string DRAW_WIREFRAME = "W";

        private const string TOOL_SMALL = "S";
        private const string TOOL_LARGE = "L";

        /// <summary>
        /// Number of discrete height levels. MovePoints snaps every edited point to a whole level
        /// between 0 and HeightSteps, and new height maps are created with HeightSteps * 5 as their
        /// third argument.
        /// </summary>
        private const int HeightSteps = 8;

        private Camera camera;

        private Menu fileMenu;
        private Menu actionMenu;

        private Menu propFileMenu;
        private Menu propertiesMenu;

        private Menu textureMenu;

        private MenuSelectItem editMode;
        private MenuSelectItem drawMode;
        private MenuSelectItem modelColor;

        private MenuSelectItem sizeSelect;
 
        private MenuSelectItem selectTool;
        
        private MenuSelectItem startPoint;

        private SpriteFont smallFont;
        private SpriteFont menuFont;

        /// <summary>
        /// Name typed into the file menu's first row. The same name is used for both load and save,
        /// and both are ignored while it is empty.
        /// </summary>
        private string FileName = "";

        private Scenario scenario;

        private Selector selector;

        /// <summary>
        /// Height-map grid points selected in height mode. AddPoint keeps the list free of
        /// duplicates and off-map points; Draw shades these points red and MovePoints raises or
        /// lowers them.
        /// </summary>
        private List<Point> selectedPoints;

        /// <summary>
        /// Prop picked by the last left click in prop mode, or null. The properties menu, Delete
        /// Prop and the color cycle all act on it.
        /// </summary>
        private ModelComponent selectedModel;

        public ScenarioEditor(BrikWars game) : base(game)
        {
            BackgroundColor = Color.Black;
            CursorTextureName = "cursor";

            selectedPoints = new List<Point>();
        }

        private bool IsMode(string mode)
        {
            return editMode.CurrentOptionValue().Equals(mode);
        }

        protected override void LoadContent()
        {
            smallFont = BWGame.Content.Load<SpriteFont>("Fonts/Arial10");
            menuFont = BWGame.Content.Load<SpriteFont>("Fonts/menu_small");

            camera = new Camera(GraphicsDevice);
            camera.Position = new Vector3(60, 150, 200);
            camera.Target = new Vector3(-20, 50, 0);

            fileMenu = CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Top, 200, 200);
            fileMenu.BackgroundColor = Color.LightGray;
            fileMenu.DrawBackground = true;
            fileMenu.Add("< Name >");
            fileMenu.Add("< Size >");
            fileMenu.Add("Load Scenario");
            fileMenu.Add("Save Scenario");
            fileMenu.Add("Clear Scenario");

            // Offered map sizes. The chosen text is parsed to an int and passed as the first
            // argument of SetHeightMap whenever a height map is built.
            sizeSelect = new MenuSelectItem();
            sizeSelect.Add("32");
            sizeSelect.Add("48");
            sizeSelect.Add("64");
 
            actionMenu = CreateMenu(smallFont, MenuLocationX.Left, MenuLocationY.Bottom, 200, 200);
            actionMenu.BackgroundColor = Color.LightGray;
            actionMenu.DrawBackground = true;
            actionMenu.Title = "Action Menu";

            editMode = new MenuSelectItem();
            editMode.Add(MODE_HEIGHT, "Height Editor");
            editMode.Add(MODE_PROP, "Prop Editor");
            editMode.Add(MODE_TERRAIN, "Terrain Editor");
            editMode.Add(MODE_START, "Start Editor");
            editMode.Add(MODE_OPTIONS, "Option Editor");

            drawMode = new MenuSelectItem();
            drawMode.Add(DRAW_TEXTURED, "Textured");
            drawMode.Add(DRAW_SOLID, "Solid");
            drawMode.Add(DRAW_WIREFRAME, "Wireframe");

            selectTool = new MenuSelectItem();
            selectTool.Add(TOOL_SMALL, "Small");
            selectTool.Add(TOOL_LARGE, "Large");

            propFileMenu = CreateMenu(smallFont, MenuLocationX.Right, MenuLocationY.Top, 120, 400);
            propFileMenu.BackgroundColor = Color.LightGray;
            propFileMenu.DrawBackground = true;
            propFileMenu.Title = "Model Files";

            // Fills the prop list from the model files found on disk, relative to the working
            // directory. The folder prefix and the .xnb extension are stripped, so
            // Content/Models/Props/tree.xnb is listed as tree, and that bare name is what AddProp
            // later receives.
            string[] files = Directory.GetFiles("Content/Models/Props/");
            foreach (string f in files)
            {
                string file = f.Replace("Content/Models/Props/", "");
                file = file.Replace(".xnb", "");
                propFileMenu.Add(file);
            }


            propertiesMenu = CreateMenu(smallFont, MenuLocationX.Right, MenuLocationY.Bottom, 120, 100);
            propertiesMenu.BackgroundColor = Color.LightGray;
            propertiesMenu.DrawBackground = true;
            propertiesMenu.Title = "Properties";
            // Rows 0 to 2 are overwritten in UpdateAndDrawMenus with the picked prop's name,
            // position and color. Row 2 is the one ClickPropMenu treats as the color button.
            propertiesMenu.Add("{None}");
            propertiesMenu.Add("Pos:");
            propertiesMenu.Add("< Color >");

            modelColor = new MenuSelectItem();
            // Each color's option value is its packed uint written as a string, so ClickPropMenu
            // can parse it straight back into a tint.
            modelColor.Add(Color.Black.PackedValue.ToString(), "Black");
            modelColor.Add(Color.White.PackedValue.ToString(), "White");
            modelColor.Add(Color.Gray.PackedValue.ToString(), "Gray");
            modelColor.Add(Color.Red.PackedValue.ToString(), "Red");
            modelColor.Add(Color.Green.PackedValue.ToString(), "Green");
            modelColor.Add(Color.Blue.PackedValue.ToString(), "Blue");
            modelColor.Add(Color.Yellow.PackedValue.ToString(), "Yellow");
            modelColor.Add(Color.Orange.PackedValue.ToString(), "Orange");
            modelColor.Add(Color.Purple.PackedValue.ToString(), "Purple");

            textureMenu = CreateMenu(smallFont, MenuLocationX.Right, MenuLocationY.Top, 120, GraphicsDevice.Viewport.Height - 40);
            textureMenu.Title = "Textures";
            textureMenu.BackgroundColor = Color.LightGray;
            textureMenu.DrawBackground = true;

            // One texture entry per known terrain type; the entry's text is later used as the key
            // into TerrainDB.TerrainTypes.
            foreach (TerrainInfo i in TerrainDB.TerrainTypes.Values)
            {
                textureMenu.Add(i.Filename);
            }


            // Option values are player indices used as keys of scenario.startPoints; Draw gives
            // indices 0 to 3 distinct colors.
            startPoint = new MenuSelectItem();
            startPoint.Add("0", "Player 1");
            startPoint.Add("1", "Player 2");
            startPoint.Add("2", "Player 3");
            startPoint.Add("3", "Player 4");


            selector = new Selector(GraphicsDevice, camera);
            base.LoadContent();
        }

        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            // Entering the screen always starts a fresh scenario, replacing whatever was left from
            // a previous visit.
            if (Enabled)
            {
                NewScenario();
            }
            else
            {
                // Taking the terrain out of the game's components stops it from updating and
                // drawing while other screens are active. The null checks cover a disable that
                // arrives before any scenario has been created.
                if (scenario != null && scenario.Terrain != null)
                BWGame.Components.Remove(scenario.Terrain);
            }
            base.OnEnabledChanged(sender, args);
        }

        private void NewScenario()
        {
            if (scenario != null && scenario.Terrain != null)
            {
                // Props are copied to a separate list first, so RemoveProp never alters the
                // collection being enumerated.
                List<ModelComponent> killMe = new List<ModelComponent>();

                foreach (ModelComponent c in scenario.Terrain.props)
                {
                    killMe.Add(c);
                }

                foreach (ModelComponent c in killMe)
                {
                    scenario.Terrain.RemoveProp(c);
                }

                BWGame.Components.Remove(scenario.Terrain);
            }
            // Builds the replacement terrain at the currently selected size. Its Enabled mirrors
            // this screen, and it is registered with the game's components, from which
            // OnEnabledChanged and the next NewScenario remove it.
            scenario = new Scenario(BWGame, camera);
            scenario.Terrain = new Terrain(BWGame, camera);
            scenario.Terrain.DefaultTextureFile = "cracked_mud";
            scenario.Terrain.SetHeightMap(int.Parse(sizeSelect.CurrentOptionValue()), 100, HeightSteps* 5);
            scenario.Terrain.Enabled = Enabled;
            BWGame.Components.Add(scenario.Terrain);
            scenario.Terrain.SetStartingCamera();
        }

        public override void Update(GameTime gameTime)
        {
            // Escape goes back to the main menu, which disables this screen and so removes its
            // terrain through OnEnabledChanged. The rest of this frame's update still runs.
            if (GetDeltaKBState().IsKeyDown(Keys.Escape))
            {
                BWGame.MainMenu();
            }
            camera.UpdateCamera(GetDeltaMouseState());

            UpdateFileMenu();

            // Menu clicks come from GetDeltaMouseState. KeyMouseTerrain, KeyMouseProp and
            // KeyMouseHeight instead read the live Mouse.GetState, so they act on every frame the
            // button is held.
            if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
            {
                ClickActionMenu();
            }

            // Editing input is skipped while the cursor is over the file or action menu, so a menu
            // click does not also edit the terrain beneath it.
            if (!fileMenu.IsMouseOver() && !actionMenu.IsMouseOver())
            {
                KeyMouseActionMenu();
            }

            base.Update(gameTime);
        }

        private void UpdateFileMenu()
        {
            // Row 0 is the name field. While it is the selected row, keys from the delta keyboard
            // state are fed to Edit and the result replaces FileName.
            if (fileMenu.SelectedItem == 0)
            {
                FileName = fileMenu.Edit(FileName, GetDeltaKBState().GetPressedKeys());
            }

            MouseState mouse = GetDeltaMouseState();
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                int select = fileMenu.MouseSelect();
                // Cases follow the file menu rows: 1 is size, 2 is load, 3 is save and 4 is clear.
                // Row 0 is handled by the name editing above.
                switch (select)
                {
                    case 1:
                        if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
                        {
                            // Picking a new size rebuilds the current terrain's height map at that
                            // size right away, instead of waiting for Clear Scenario.
                            sizeSelect.ClickNext();
                            scenario.Terrain.SetHeightMap(int.Parse(sizeSelect.CurrentOptionValue()), 100, HeightSteps * 5);
                        }
                        break;
                    case 2:
                        if (FileName != null && FileName.Length > 0)
                        {
                        // Load and save both point the scenario at FileName first, so the file
                        // used is always the one currently shown in the name row.
                        scenario.ScenarioFile = FileName;
                        scenario.LoadFromXML();
                        }
                        break;
                    case 3:
                        if (FileName != null && FileName.Length > 0)
                        {
                        scenario.ScenarioFile = FileName;
                        scenario.SaveToXML();
                        }
                        break;
                    case 4:
                        NewScenario();
                        break;
                }
            }
        }

        private void ClickActionMenu()
        {
            // The index refers to the action menu as last rebuilt in UpdateAndDrawMenus, that is,
            // for the mode shown on screen.
            int select = actionMenu.MouseSelect();

            // Row 0 cycles the edit mode before dispatch. The handler below then runs for the new
            // mode, but with index 0, which none of them switch on.
            if (select == 0)
            {
                editMode.ClickNext();
            }

            // The current mode's side list is hit-tested as well. Its return value is ignored
            // here; the handlers read SelectedItem later.
            if (IsMode(MODE_PROP))
            {
                propFileMenu.MouseSelect();
            }
            else if (IsMode(MODE_TERRAIN))
            {
                textureMenu.MouseSelect();
            }
            

            // Row indices are passed on to the mode's handler, whose cases match the rows
            // UpdateAndDrawMenus adds for that mode.
            if (IsMode(MODE_HEIGHT))
            {
                ClickHeightMenu(select);
            }
            else if (IsMode(MODE_PROP))
            {
                ClickPropMenu(select);
            }
            else if (IsMode(MODE_TERRAIN))
            {
                ClickTerrainMenu(select);
            } else if (IsMode(MODE_START))
            {
                ClickStartPointMenu(select);
            } else if (IsMode(MODE_OPTIONS))
            {
                ClickOptionMenu(select);
            }
        }

        private void ClickOptionMenu(int select)
        {
        }

        private void ClickStartPointMenu(int select)
        {
            // Row 1 cycles which player's start area the next terrain clicks will set.
            switch (select)
            {
                case 1:
                    startPoint.ClickNext();
                    break;
            }
        }

        private void ClickTerrainMenu(int select)
        {
            switch (select)
            {
                // Row 2 is Reset Terrain, with row 1 as a blank spacer. It makes the texture
                // picked in the side list the terrain's default, and does nothing when no texture
                // is picked.
                case 2:
                    if (textureMenu.SelectedItem >= 0)
                    {
                        scenario.Terrain.ResetDefaultTexture(textureMenu.SelectedValue());
                    }
                   break;
            }
        }

        private void ClickPropMenu(int select)
        {
            switch (select)
            {
                // Prop rows: 1 (Add Prop) places the chosen model at position (0, 0), and 2
                // (Delete Prop) removes the picked prop and clears the selection.
                case 1:
                    if (propFileMenu.SelectedItem >= 0)
                    {
                        string file = propFileMenu.SelectedValue();
                        scenario.Terrain.AddProp(file, 0, 0);
                    }
                    break;
                case 2:
                    if (selectedModel != null)
                    {
                        scenario.Terrain.RemoveProp(selectedModel);
                        selectedModel = null;
                    }
                    break;

            }
            // The properties menu is checked on every action click in prop mode. Its row 2 cycles
            // the picked prop's color and writes the parsed packed value into the prop's tint.
            int p = propertiesMenu.MouseSelect();
            if (p == 2)
            {
                if (selectedModel != null)
                {
                    modelColor.ClickNext();
                    selectedModel.ColorTint.PackedValue = uint.Parse(modelColor.CurrentOptionValue());
                }
            }
        }


        private void ClickHeightMenu(int select)
        {
            // Rows match the height-mode menu: 1 draw mode, 2 selection tool, 3 up, 4 down, 5
            // clear selection, 6 spacer, 7 Reset Heights. Reset Heights rebuilds the height map at
            // the current size.
            switch (select)
            {
                case 1:
                    drawMode.ClickNext();
                    break;
                case 2:
                    selectTool.ClickNext();
                    break;
                case 3:
                    MovePoints(true);
                    break;
                case 4:
                    MovePoints(false);
                    break;
                case 5:
                    selectedPoints.Clear();
                    break;
                case 7:
                    scenario.Terrain.SetHeightMap(int.Parse(sizeSelect.CurrentOptionValue()), 100, HeightSteps * 5);
                    break;
            }
        }

        private void KeyMouseActionMenu()
        {
            // Prop and terrain modes also ignore input while the cursor is over their side lists;
            // option mode has no mouse editing.
            if (IsMode(MODE_HEIGHT))
            {
                KeyMouseHeight();
            }
            else if (IsMode(MODE_PROP))
            {
                if (!propFileMenu.IsMouseOver() && !propertiesMenu.IsMouseOver())
                {
                KeyMouseProp();
                }
            }
            else if (IsMode(MODE_TERRAIN))
            {
                if (!textureMenu.IsMouseOver())
                {
                KeyMouseTerrain();
                }
            } else if (IsMode(MODE_START))
            {
                KeyMouseStart();
            }
        }

        private void KeyMouseStart()
        {
            // Start areas are dragged out. The delta-state branch anchors a 1x1 rectangle at the
            // clicked quad. Frames where the delta state shows no press but the live state shows
            // the button held then stretch the rectangle to the quad under the cursor.
            if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
            {
                Point? point = selector.DoesCursorSelectQuadOnTerrain(scenario.Terrain);
                if (point != null)
                {
                    int player = int.Parse(startPoint.CurrentOptionValue());
                    Rectangle rect = new Rectangle();
                    rect.X = point.Value.X;
                    rect.Y = point.Value.Y;
                    rect.Width = 1;
                    rect.Height = 1;
                    scenario.startPoints[player] = rect;
                }
            }
            else if (Mouse.GetState().LeftButton == ButtonState.Pressed)
            {
                Point? point = selector.DoesCursorSelectQuadOnTerrain(scenario.Terrain);
                if (point != null)
                {
                    int player = int.Parse(startPoint.CurrentOptionValue());

                    Rectangle rect;

                    if (scenario.startPoints.ContainsKey(player))
                    {
                        rect = scenario.startPoints[player];
                    }
                    else
                    {
                        rect = new Rectangle();
                    }

                    // Width and height are the offset from the anchor. For example, an anchor at
                    // (10, 12) with the cursor on quad (14, 15) gives a 4 by 3 rectangle. With no
                    // stored anchor the rectangle starts at (0, 0).
                    rect.Width = point.Value.X - rect.X;
                    rect.Height = point.Value.Y - rect.Y;

                    scenario.startPoints[player] = rect;
                }
            }
        }
        private void KeyMouseTerrain()
        {
           
            // Painting uses the live button state, so dragging with the button held textures every
            // quad the cursor passes over.
            if (Mouse.GetState().LeftButton == ButtonState.Pressed)
            {
                Point? point = selector.DoesCursorSelectQuadOnTerrain(scenario.Terrain);
                if (point != null)
                {
                    if (textureMenu.SelectedItem >= 0)
                    {
                        string file = textureMenu.SelectedValue();
                        TerrainInfo info = TerrainDB.TerrainTypes[file];
                        scenario.Terrain.SetQuadTexture(point.Value, info);
                    }
                }
            }
        }



        private void KeyMouseProp()
        {
            KeyboardState keyboard = GetDeltaKBState();

            if (keyboard.IsKeyDown(Keys.I))
            {
                if (propFileMenu.SelectedItem >= 0)
                {
                    string file = propFileMenu.SelectedValue();
                    Vector2? pos = selector.DoesCursorSelectPlane();
                    if (pos != null)
                    {
                        // World coordinates are divided by the height map's XScale and truncated
                        // to grid cells. For example, with an XScale of 10 the point (123, 47)
                        // becomes cell (12, 4). XScale is used for both axes.
                        int posX = (int)(pos.Value.X / scenario.Terrain.HeightMap.XScale);
                        int posY = (int)(pos.Value.Y / scenario.Terrain.HeightMap.XScale);
                        scenario.Terrain.AddProp(file, posX, posY);
                    }
                }
            }

            MouseState mouse = Mouse.GetState();
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                // Each frame the button is held, the prop with the smallest hit distance is picked
                // again, and a click that hits nothing clears the selection. When distances are
                // equal the earlier prop in the list is kept, since only a strictly smaller
                // distance replaces it.
                float? distance = null;
                selectedModel = null;
                foreach (ModelComponent m in scenario.Terrain.props)
                {
                    float? test = selector.DoesCursorSelect(m);
                    if (test == null)
                    {
                        continue;
                    }
                    if (distance != null)
                    {
                        if (!(test < distance))
                        {
                            continue;
                        }
                    }
                    distance = test;
                    selectedModel = m;
                }

                if (distance != null && selectedModel != null)
                {
                    // With Shift held, the picked prop turns about its second axis by the delta
                    // mouse Y divided by 100, so a delta of 50 gives 0.5. Without Shift, the plane
                    // point is used directly as world X and Z, with Y taken from GetHeight at that
                    // point.
                    if (Keyboard.GetState().IsKeyDown(Keys.RightShift) || Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                    {
                        int m = GetDeltaMouseState().Y;
                        if (m != 0)
                        {
                            selectedModel.Turn(0, m / 100.0f, 0);
                        }
                    }
                    else
                    {
                        Vector2? pos = selector.DoesCursorSelectPlane();
                        if (pos != null)
                        {
                            Vector3 newPos = new Vector3(pos.Value.X, scenario.Terrain.HeightMap.GetHeight(pos.Value.X, pos.Value.Y), pos.Value.Y);
                            selectedModel.MoveTo(newPos);
                        }
                    }
                }
            }
        }


        private void KeyMouseHeight()
        {
            Point? point;
            MouseState mouse = Mouse.GetState();
            // Holding the left button adds the grid point under the cursor, or with the large tool
            // the 3x3 block around it. The block is only added when its center is not already
            // selected, and AddPoint drops duplicates and off-map points.
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                point = selector.DoesCursorSelectPointOnTerrain(scenario.Terrain);
                if (point != null)
                {
                    if (!selectedPoints.Contains(point.Value))
                    {
                        if (selectTool.CurrentOptionValue().Equals(TOOL_SMALL))
                        {
                            AddPoint(point.Value);
                        }
                        else
                        {
                            Point p = point.Value;
                            AddPoint(new Point(p.X - 1, p.Y - 1));
                            AddPoint(new Point(p.X - 1, p.Y));
                            AddPoint(new Point(p.X - 1, p.Y + 1));
                            AddPoint(new Point(p.X, p.Y - 1));
                            AddPoint(new Point(p.X, p.Y));
                            AddPoint(new Point(p.X, p.Y + 1));
                            AddPoint(new Point(p.X + 1, p.Y - 1));
                            AddPoint(new Point(p.X + 1, p.Y));
                            AddPoint(new Point(p.X + 1, p.Y + 1));
                        }
                    }
                }
            }
            else if (Mouse.GetState().RightButton == ButtonState.Pressed)
            {
                selectedPoints.Clear();
            }

            // R raises and F lowers the selection by one level; with both keys pressed the
            // selection is raised.
            if (GetDeltaKBState().IsKeyDown(Keys.R) || GetDeltaKBState().IsKeyDown(Keys.F))
            {
                MovePoints(GetDeltaKBState().IsKeyDown(Keys.R));
            }
        }

        private void AddPoint(Point point)
        {
            if (!selectedPoints.Contains(point) && scenario.Terrain.HeightMap.OnMap(point.X, point.Y))
            {
                selectedPoints.Add(point);
            }
        }

        private void MovePoints(bool isUp)
        {
            foreach (Point point in selectedPoints)
            {
                float oldHeight = scenario.Terrain.HeightMap.Grid2World(point.X, point.Y).Y;
                // Height is converted to a level by dividing by ZScale / HeightSteps, rounded,
                // stepped by one and clamped to 0..HeightSteps. For example, with a ZScale of 40,
                // a height of 12 is level 2.4, rounds to 2, and moving up stores 3 * 5 = 15.
                // Math.Round rounds halves to even, so level 2.5 becomes 2.
                float oldSetting = oldHeight / (scenario.Terrain.HeightMap.ZScale / HeightSteps);
                float newSetting;
                if (isUp)
                {
                    newSetting = (float)Math.Min(Math.Round(oldSetting) + 1, HeightSteps);
                }
                else
                {
                    newSetting = (float)Math.Max(Math.Round(oldSetting) - 1, 0);
                }

                float newHeight = newSetting * (scenario.Terrain.HeightMap.ZScale / HeightSteps);
                scenario.Terrain.HeightMap.SetHeight(point.X, point.Y, newHeight);
                // The vertex buffer is refreshed after every point rather than once per call.
                scenario.Terrain.UpdateVertexBuffer();
            }
        }


        public override void Draw(GameTime gameTime)
        {
            BeginDraw(gameTime);

            // Shading is reapplied every frame after ResetBuffer, so only the current selection or
            // start areas are marked.
            scenario.Terrain.ResetBuffer();

            if (IsMode(MODE_HEIGHT))
            {
                foreach (Point p in selectedPoints)
                {
                    scenario.Terrain.ShadeVertex(p, Color.Red);
                }
            }
            else if (IsMode(MODE_START))
            {
                foreach (KeyValuePair<int, Rectangle> p in scenario.startPoints)
                {
                    Color color = Color.Black;
                    // Players 0 to 3 get red, blue, green and yellow; any other key stays black.
                    switch (p.Key)
                    {
                        case 0:
                            color = Color.Red;
                            break;
                        case 1:
                            color = Color.Blue;
                            break;
                        case 2:
                            color = Color.Green;
                            break;
                        case 3:
                            color = Color.Yellow;
                            break;
                    }
                    scenario.Terrain.ShadeQuads(p.Value, color);
                }
            }

            string mode = drawMode.CurrentOptionValue();
            // Solid and Textured both fill triangles, and DrawScene's flag then decides whether
            // textures are applied; Wireframe is the only other option.
            if (mode.Equals(DRAW_SOLID) || mode.Equals(DRAW_TEXTURED))
            {
                GraphicsDevice.RenderState.FillMode = FillMode.Solid;
            }
            else
            {
                GraphicsDevice.RenderState.FillMode = FillMode.WireFrame;
            }

            scenario.DrawScene(gameTime, mode.Equals(DRAW_TEXTURED), 1);
            

            // Fill mode is set back to solid, so later drawing, including the menus, is not left
            // in wireframe.
            GraphicsDevice.RenderState.FillMode = FillMode.Solid;

            UpdateAndDrawMenus();

            EndDraw(gameTime);
        }

        private void UpdateAndDrawMenus()
        {
            // Menu labels are refreshed from the current state every frame.
            fileMenu.Set("< Name > " + FileName, 0);
            fileMenu.Set("< Size > " + sizeSelect.CurrentOptionText(), 1);

            // The action menu is emptied and rebuilt each frame for the current mode. The blank
            // rows keep Reset Heights at index 7 and Reset Terrain at index 2, where the click
            // handlers expect them.
            actionMenu.Clear();
            actionMenu.Add("< Mode > " + editMode.CurrentOptionText());
            if (IsMode(MODE_HEIGHT))
            {
                actionMenu.Add("< Draw > " + drawMode.CurrentOptionText());
                actionMenu.Add("< Select > " + selectTool.CurrentOptionText());
                actionMenu.Add("Move Up");
                actionMenu.Add("Move Down");
                actionMenu.Add("Clear Selection");
                actionMenu.Add("");
                actionMenu.Add("Reset Heights");

            }
            else if (IsMode(MODE_PROP))
            {
                actionMenu.Add("Add Prop");
                actionMenu.Add("Delete Prop");
                // Properties rows are only rewritten while a prop is picked, so after deselection
                // they keep showing the last values.
                if (selectedModel != null)
                {
                    propertiesMenu.Set(selectedModel.ModelName, 0);
                    propertiesMenu.Set("Pos:" + (int)selectedModel.X + "," + (int)selectedModel.Y + "," + (int)selectedModel.Z, 1);
                    propertiesMenu.Set("< Color > " + modelColor.CurrentOptionText(), 2);
                }

                // Side lists are drawn only in their own mode, matching the mode-dependent
                // hit-testing in ClickActionMenu.
                propFileMenu.Draw();
                propertiesMenu.Draw();
            }
            else if (IsMode(MODE_TERRAIN))
            {
                actionMenu.Add("");
                actionMenu.Add("Reset Terrain");
                textureMenu.Draw();
            } else if (IsMode(MODE_START))
            {
                actionMenu.Add("< Start Point > " + startPoint.CurrentOptionText());
            }
            
            fileMenu.Draw();
            actionMenu.Draw();
        }
    }
}
