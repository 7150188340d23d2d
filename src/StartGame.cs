/*
 * Runs the battle setup screen for single-player, hosting and joining. The menu rows sit at fixed
 * indices that Update relies on: each frame it rewrites rows 1, 2, 7 and 10 from their backing
 * fields, routes typed keys into the selected editable row, and maps clicks to actions. A
 * single-player game loads the scenario and player army, adds an AI army and switches screens once
 * Battle.Validate passes. A host registers as a network listener, gives each connecting client a
 * player id and a copy of the host's army, and sends the game once enough clients have joined. A
 * joining client instead waits for the server's id and game messages. waitingStart swaps the drawn
 * menu for the status list and blocks clicks until Escape or a disconnect cancels.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Lidgren.Network;

using MessageBox = System.Windows.Forms.MessageBox;

namespace BrikWars {
	public class StartGame : BWDrawableGameComponent, INetworkUpdate {
		private string armyFile = "default";
		private string scenarioFile = "bigscenario";
		/// <summary>
		/// Server name edited in row 10 and passed to JoinMP.
		/// </summary>
		private string mpHost = "192.168.147.2";
		private Menu menu;
		private Menu gameStartStatus;
		private MenuSelectItem numPlayers;
		private SpriteFont menuFont;
		private SpriteFont titleFont;

		/// <summary>
		/// Set when hosting or joining begins and cleared by CancelGame; while set, menu clicks are
		/// ignored and Draw shows gameStartStatus.
		/// </summary>
		private bool waitingStart = false;
		/// <summary>
		/// Clients connected so far; the host is player 0, so clients get ids 1, 2, and so on.
		/// </summary>
		private int playerCount = 0;

		Battle Battle;

		public StartGame(BrikWars game, Battle battle) : base(game) {

			this.BackgroundTexture = "title_background";
			this.CursorTextureName = "cursor";
			
			Battle = battle;
		}

		protected override void OnEnabledChanged(object sender, EventArgs args) {
			if (menu != null) {
				menu.ClearSelection();
			}
			if (gameStartStatus != null) {
				gameStartStatus.ClearSelection();
			}
			base.OnEnabledChanged(sender, args);
		}

		protected override void LoadContent() {
			titleFont = BWGame.Content.Load<SpriteFont>("Fonts/menu_large");
			numPlayers = new MenuSelectItem();
			numPlayers.Add("2");
			numPlayers.Add("3");
			numPlayers.Add("4");


			menuFont = BWGame.Content.Load<SpriteFont>("Fonts/menu_small");

			menu = this.CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Middle,
						GraphicsDevice.Viewport.Width - 40, GraphicsDevice.Viewport.Height - 160);

			// The order of these Add calls fixes the indices used by Set, SelectedItem and the
			// click switch: 1 army, 2 scenario, 4 single-player, 6 host, 7 player count, 9 join,
			// 10 server. Empty rows act as spacers.
			menu.Add("Select army & scenario below", false);
			menu.Add("< Army > " + armyFile);
			menu.Add("< Scenario > " + scenarioFile);
			menu.Add("");
			menu.Add("New Single-player Game");
			menu.Add("");
			menu.Add("Start Multi-player Game");
			menu.Add("< # Players > " + numPlayers.CurrentOptionValue());
			menu.Add("");
			menu.Add("Join Multi-player Game");
			menu.Add("< Server > " + mpHost);


			// Holds the progress lines shown while waiting for a network game.
			gameStartStatus = this.CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Top,
									GraphicsDevice.Viewport.Width - 40, GraphicsDevice.Viewport.Height - 160);

			base.LoadContent();
		}

		public override void Update(GameTime gameTime) {
			// Labels are rebuilt every frame so that typed edits and ClickNext show immediately.
			menu.Set("< Army > " + armyFile, 1);
			menu.Set("< Scenario > " + scenarioFile, 2);
			menu.Set("< # Players > " + numPlayers.CurrentOptionValue(), 7);
			menu.Set("< Server > " + mpHost, 10);

			KeyboardState kbState = GetDeltaKBState();

			if (kbState.IsKeyDown(Keys.Escape)) {
				if (waitingStart == true) {
					CancelGame();
				} else {
					BWGame.MainMenu();
				}
			}

			// Only the selected editable row receives keystrokes; Edit returns the updated text.
			if (menu.SelectedItem == 1) {
				KeyboardState state = GetDeltaKBState();
				Keys[] pressed = state.GetPressedKeys();
				armyFile = menu.Edit(armyFile, pressed);
			} else if (menu.SelectedItem == 2) {
				KeyboardState state = GetDeltaKBState();
				Keys[] pressed = state.GetPressedKeys();
				scenarioFile = menu.Edit(scenarioFile, pressed);
			} else if (menu.SelectedItem == 10) {
				KeyboardState state = GetDeltaKBState();
				Keys[] pressed = state.GetPressedKeys();
				mpHost = menu.Edit(mpHost, pressed);
			}



			// Blocking clicks while waiting keeps a second host or join from starting on top of
			// the first.
			if (!waitingStart && GetDeltaMouseState().LeftButton == ButtonState.Pressed) {
				int selected = menu.MouseSelect();

				switch (selected) {
					case 4:
						NewSPBattle();
						break;
					case 6:
						NewMPServer();
						break;
					case 7:
						numPlayers.ClickNext();
						break;
					case 9:
						NewMPClient();
						break;
				}
			}

			base.Update(gameTime);
		}

		/// <summary>
		/// Returns to the normal menu view by emptying the status list and shutting the network
		/// down.
		/// </summary>
		private void CancelGame() {
			gameStartStatus.Clear();
			BWGame.network.Shutdown();
			waitingStart = false;
		}

		private void NewSPBattle() {

			Army playerArmy = SetupBattle();
			this.Battle.AddAIArmy(playerArmy);

			// If validation fails the screen stays where it is.
			if (this.Battle.Validate()) {
				BWGame.Battle();
			}

		}

		private void NewMPServer() {
			 SetupBattle();
			 // Resetting the count makes ids start at 1 again on each new hosting attempt.
			 playerCount = 0;
			 BWGame.network.AddListener(this);
			 BWGame.network.StartMP();
			 waitingStart = true;
			 gameStartStatus.Add("Waiting for clients to connect... Press ESC to cancel");
		}

		private Army SetupBattle() {
			Battle.Player = 0;

			Battle.LoadScenario(scenarioFile);

			// Clearing after loading keeps repeated attempts from stacking armies; the player army
			// always ends up at index 0, which Connect copies for each client.
			Battle.armies.Clear();

			Army playerArmy = new Army(BWGame);
			playerArmy.LoadFile(armyFile, Battle.scenario.Terrain, Battle.Camera, Battle.Camera);
			playerArmy.Name = "Player 1";
			Battle.armies.Add(playerArmy);
			return playerArmy;
		}

		/// <summary>
		/// A joining client skips SetupBattle; its whole battle arrives in StartGameMsg.
		/// </summary>
		private void NewMPClient() {
			BWGame.network.AddListener(this);
			BWGame.network.JoinMP(mpHost, 1001);
			gameStartStatus.Add("Waiting to connect to server " + mpHost + " ... Press ESC to cancel");
			waitingStart = true;
		}

		private void Connect(NetConnection connection) {
			if (BWGame.network.Mode == NetworkMode.Server) {


				gameStartStatus.Add("   Found incoming client connection..");

				// With 3 players chosen, the first client gets id 1 and army "Player 2"; the
				// second brings playerCount to 2 = 3 - 1 and the game starts.
				playerCount++;
				BWGame.network.Players.Add(connection, playerCount);

				Army playerArmy = new Army(BWGame);
				playerArmy.Name = "Player " + (playerCount + 1);
				// Each unit is copied through its type's copy constructor and reparented to the
				// new army; any other unit type throws.
				foreach (BrickGroup bg in Battle.armies[0].Units) {
					BrickGroup newBG;
					if (bg.UnitType == BrickGroup.UNIT_Minifig) {
						newBG = new Minifig((Minifig)bg);
					} else if (bg.UnitType == BrickGroup.UNIT_Construct) {
						newBG = new Construct((Construct)bg);
					} else
						throw new Exception("Unknown unit type " + bg.GetType());

					newBG.ParentArmy = playerArmy;
					playerArmy.Units.Add(newBG);

				}
				Battle.armies.Add(playerArmy);

				BWGame.network.SendPID(connection, playerCount);

				if (playerCount == (int.Parse(numPlayers.CurrentOptionValue()) - 1)) {
					StartMPGame();
				}
			}
		}

		private void StartMPGame() {

			// The full battle, including every client army, is sent before the host switches
			// screens.
			BWGame.network.SendNewGame(Battle);

			BWGame.Battle();
		}

		public override void Draw(GameTime gameTime) {

			this.BeginDraw(gameTime);

			Batch.Begin();

			// Draw title
			string title = "START BATTLE";
			Vector2 size = titleFont.MeasureString(title);
			Vector2 pos = new Vector2((GraphicsDevice.Viewport.Width - size.X) / 2, 20);

			Batch.DrawString(titleFont, title, pos - new Vector2(2, 2), Color.White);
			Batch.DrawString(titleFont, title, pos + new Vector2(2, 2), Color.Gray);
			Batch.DrawString(titleFont, title, pos, Color.Black);

			Batch.End();

			if (waitingStart == true) {
				gameStartStatus.Draw();
			} else {
				menu.Draw();
			}

			this.EndDraw(gameTime);
		}

		#region INetworkUpdate Members

		public void OnMsgFromServer(NetBuffer msg) {
			// Layout: an int type, then the payload. PlayerID carries an int id; StartGameMsg
			// carries a scenario length and bytes, an army count, and a length and bytes for each
			// army.
			int type = msg.ReadInt32();
			switch (type) {
				case BWNetMessage.PlayerID:
					int pid = msg.ReadInt32();
					this.Battle.Player = pid;
					break;
				case BWNetMessage.StartGameMsg:
					gameStartStatus.Add("   Downloading game info from " + mpHost);
					int packLen = msg.ReadInt32();
					// A declared length that is negative or larger than the bytes left is rejected
					// before any read.
					if (!IsValidLength(msg, packLen)) {
						MessageBox.Show("ERROR: Invalid game");
						break;
					}
					byte[] pack = msg.ReadBytes(packLen);
					this.Battle.LoadScenario(pack);
					this.Battle.armies.Clear();
					int numArmies = msg.ReadInt32();
					// The army count is only bounded by the bytes remaining, and a bad count skips
					// the loop.
					bool validPack = IsValidLength(msg, numArmies);
					for (int n = 0; validPack && n < numArmies; n++) {
						packLen = msg.ReadInt32();
						if (!IsValidLength(msg, packLen)) {
							validPack = false;
							break;
						}
						Army newA = new Army(BWGame);
						newA.Unpack(msg.ReadBytes(packLen), Battle.scenario.Terrain, Battle.Camera, Battle.Camera);
						this.Battle.armies.Add(newA);
					}
					// On failure the screen stays in the waiting state.
					if (!validPack || !Battle.Validate()) {
						MessageBox.Show("ERROR: Invalid game");
					} else {
						BWGame.Battle();
					}
					break;
			}

		}

		public void OnMsgFromClient(NetBuffer msg, NetConnection client) {
		}

		private static bool IsValidLength(NetBuffer msg, int length) {
			// Position and LengthBits are in bits: with 800 bits and position 160, 80 bytes
			// remain, so 80 passes and 81 fails.
			return length >= 0 && length <= (msg.LengthBits - msg.Position) / 8;
		}

		public void ServerStatusChanged(NetConnectionStatus status) {
			switch (status) {
				case NetConnectionStatus.Connected:
					gameStartStatus.Add("   Connected to server " + mpHost);
					break;
				case NetConnectionStatus.Disconnected:
					// A lost server connection ends the wait and brings the menu back.
					CancelGame();
					break;
			}
		}

		public void ClientStatusChanged(NetConnection sender) {
			switch (sender.Status) {
				case NetConnectionStatus.Connected:
					// Only the host counts clients; a dropped client just produces a message box.
					if (BWGame.network.Mode == NetworkMode.Server)
						Connect(sender);
					break;
				case NetConnectionStatus.Disconnected:
					MessageBox.Show("Lost network connection");
					break;
			}
		}

		#endregion


	}
}
