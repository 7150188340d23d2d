/*
 * Runs the title screen: LoadContent loads two fonts and builds a five-entry menu, Update turns
 * Escape and left clicks into game-level calls, and Draw paints the title, the assembly version
 * and then the menu. The menu only exists after LoadContent, so Update and Draw depend on it
 * having run first. OnEnabledChanged resets the highlight whenever the screen is switched on or
 * off.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;



namespace BrikWars {
	public class MainMenu : BWDrawableGameComponent {
		SpriteFont menuFont;
		SpriteFont smallFont;
		Menu mainMenu;

		public MainMenu(BrikWars game)
			: base(game) {
			this.BackgroundTexture = "title_background";
			this.CursorTextureName = "cursor";
		}

		protected override void LoadContent() {
			menuFont = BWGame.Content.Load<SpriteFont>("Fonts/menu_large");
            smallFont = BWGame.Content.Load<SpriteFont>("Fonts/Arial10");
			
			// The menu spans the left half of the viewport less 20 pixels, and its height leaves
			// 160 pixels free for the title.
			mainMenu = this.CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Middle,
						GraphicsDevice.Viewport.Width / 2 - 20, GraphicsDevice.Viewport.Height - 160);

			mainMenu.Add("New Battle");
			mainMenu.Add("Army Editor");
			mainMenu.Add("Scenario Editor");
            mainMenu.Add("Graphics Options");
			mainMenu.Add("Help/Credits");
			

			base.LoadContent();
		}

		protected override void OnEnabledChanged(object sender, EventArgs args) {
			// mainMenu stays null until LoadContent, and the enabled state can change before
			// content is loaded.
			if (mainMenu != null) {
				mainMenu.ClearSelection();
			}
			base.OnEnabledChanged(sender, args);
		}

		public override void Update(GameTime gameTime) {
			KeyboardState kbState = GetDeltaKBState();

			if (kbState.IsKeyDown(Keys.Escape)) {
				BWGame.Exit();
			}

			if (GetDeltaMouseState().LeftButton == ButtonState.Pressed) {
				// The index follows the order of the Add calls above, so any reordering there must
				// be mirrored in this switch; indices outside 0 to 4 fall through and do nothing.
				int selected = mainMenu.MouseSelect();

				switch (selected) {
					case 0:
						BWGame.StartGame();
						break;
					case 1:
						BWGame.ArmyEditor();
						break;
					case 2:
						BWGame.ScenarioEditor();
						break;
                    case 3:
                        BWGame.GraphicsOptions();
                        break;
					case 4:
						BWGame.HelpCredits();
						break;
				}
			} else {
				// Without a press the highlight is dropped every frame.
				mainMenu.ClearSelection();
			}

			base.Update(gameTime);
		}

		
		public override void Draw(GameTime gameTime) {
			
			this.BeginDraw(gameTime);

			Batch.Begin();

			// Draw title
			string title = "BRIKWARS";
			Vector2 size = menuFont.MeasureString(title);
			// Centers horizontally: with an 800 pixel viewport and a 300 pixel title, x is (800 -
			// 300) / 2 = 250.
			Vector2 pos = new Vector2((GraphicsDevice.Viewport.Width - size.X) / 2, 20);

			// White offset up-left, gray down-right, then black on top gives an embossed look; the
			// draw order matters.
			Batch.DrawString(menuFont, title, pos - new Vector2(2, 2), Color.White);
			Batch.DrawString(menuFont, title, pos + new Vector2(2, 2), Color.Gray);
			Batch.DrawString(menuFont, title, pos, Color.Black);

			Assembly assy = Assembly.GetExecutingAssembly();
			string versionNum = assy.GetName().Version.ToString();
			size = smallFont.MeasureString(versionNum);
			// Anchors the version text to the bottom-right corner with a 20 pixel margin.
			pos = new Vector2(GraphicsDevice.Viewport.Width - size.X - 20, GraphicsDevice.Viewport.Height - size.Y - 20);
			Batch.DrawString(smallFont, versionNum, pos + new Vector2(1, 1), Color.Black);
			Batch.DrawString(smallFont, versionNum, pos, Color.Black);

			Batch.End();

			// Draw Menu
			mainMenu.Draw();


			this.EndDraw(gameTime);
		}

	}
}
