using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BrikWars;
using System.Linq;
using Lidgren.Network;

namespace BrikWars
{
	/// <summary>
	/// Runs one battle between the armies in the list. It applies local input and also applies
	/// state changes that arrive from the server or from clients.
	/// </summary>
	public class Battle : BWDrawableGameComponent, INetworkUpdate
	{

		Menu hudPhase;
		Menu hudUnit;
		Menu hudTarget;
        Menu hudCombatResults;

        // End game 
        SpriteFont endgameFont;

		// Debug Hud
		bool debugmode = false;
		Menu debugHud;
		SpriteFont debugHudFont;

		public Camera Camera;

		public Scenario scenario;
		string ScenarioName;

		public GamePhase GamePhase;

		//Army 1
		//Army 2
		public List<Army> armies = new List<Army>();
		/// <summary>
		/// Index of the local player's army in armies. -1 means unset, and MyArmy throws until this
		/// holds a valid index.
		/// </summary>
		public int Player = -1;

		Selector selector;

		List<BrickGroup> selectedUnits = new List<BrickGroup>();
		BrickGroup selectedEnemyFig = null;
		ModelMesh selectedTargetMesh = null;

		/// <summary>
		/// These remember the construct and mesh that were last highlighted, so that highlight can
		/// be removed when another mesh is picked or after an attack.
		/// </summary>
		BrickGroup selectedEnemyFigOld = null;
		ModelMesh selectedTargetMeshOld = null;

		public Battle(BrikWars game)
			: base(game)
		{
			// Drawn before components that keep the default order of 0.
			DrawOrder = -1;
			CursorTextureName = "cursor";
		}

		/// <summary>
		/// Must pass before the battle is enabled: a scenario is loaded, the local player is set,
		/// and at least two armies are present.
		/// </summary>
		public bool Validate()
		{
			if (scenario == null)
			{
				return false;
			}
			if (Player < 0)
			{
				return false;
			}
			if (armies == null || armies.Count < 2)
			{
				return false;
			}

			return true;
		}
		public void LoadScenario(string scenarioName)
		{
			ScenarioName = scenarioName;
			scenario = new Scenario(BWGame, Camera, scenarioName);
			BackgroundColor = scenario.BackgroundColor;
		}
		/// <summary>
		/// Unlike the name overload, this one leaves ScenarioName unchanged.
		/// </summary>
		public void LoadScenario(byte[] buffer)
		{
			scenario = new Scenario(BWGame, Camera, buffer);
			BackgroundColor = scenario.BackgroundColor;
		}

		// Create an army and generate AI copies of the units
		public void AddAIArmy(Army playerArmy)
		{
			Army army = new Army(BWGame);
			army.Name = "Computer";
			army.AI = new SimpleAI(army, this);

			BrickGroup aiUnit = null;
			foreach (BrickGroup unit in playerArmy.Units)
			{
				aiUnit = null;
				if (unit.UnitType == BrickGroup.UNIT_Minifig)
				{
					aiUnit = new Minifig((Minifig)unit);
				}
				else if (unit.UnitType == BrickGroup.UNIT_Construct)
				{
					aiUnit = new Construct((Construct)unit);
				}
				else
				{
					// This throws before armies.Add, so a failed copy never leaves a partial AI
					// army in the list.
					throw new Exception("Unknown unit type:" + unit.UnitType);
				}
				// Each copy belongs to the new army, so IsMyUnit and the tint logic treat it as an
				// enemy.
				aiUnit.ParentArmy = army;
				army.Units.Add(aiUnit);
			}
			armies.Add(army);
		}

		public void StartBattle()
		{
			GamePhase = new GamePhase();
			GamePhase.ArmyCount = armies.Count;
			// This is null rather than empty, and the code below checks for null before use.
			selectedUnits = null;
			selectedEnemyFig = null;
            hudCombatResults.Clear();

            // ColorArmies reads MyArmy, so Player must already be valid here.
            ColorArmies();
			SetArmyStartPoints();
		}

		private void SetArmyStartPoints()
		{	
			for (int i = 0; i < armies.Count; i++)
			{
				var army = armies[i];
				if (army.AI == null)
				{
					// startPoints is indexed by army position, so the scenario needs a start
					// rectangle for each human army. AI armies place themselves in Setup.
					var start = scenario.startPoints[i];
					var position = scenario.Terrain.HeightMap.Grid2World(start.X, start.Y);
					foreach (var unit in army.Units)
					{
						unit.Move(position);
					}
				}
				else
				{
					army.AI.Setup(scenario, i);
				}
			}
		}

		Army MyArmy
		{
			get
			{
				return armies[Player];
			}
		}

		void ColorArmies()
		{
			foreach (var a in armies)
			{
				if (a == MyArmy)
				{
					a.ColorTint = GraphicsOptions.MyArmyColor;
				}
				else
				{
					a.ColorTint = GraphicsOptions.EnemyArmyColor;
				}
				foreach (var b in a.Units)
				{
					// These are the full tints. Draw darkens unselected units each frame, starting
					// again from ParentArmy.ColorTint.
					b.ColorTint = a.ColorTint;
				}
			}

		}

		/// <summary>
		/// Clearing Player and armies makes Validate fail until a new battle is set up.
		/// </summary>
		public void EndBattle()
		{
			if (scenario != null)
			{
				scenario.EndScenario();
				scenario = null;
			}

			ScenarioName = "";

			Player = -1;
			armies.Clear();
		}

		/// <summary>
		/// StartBattle runs before units are enabled, and EndBattle runs last because it clears
		/// both armies and scenario.
		/// </summary>
		protected override void OnEnabledChanged(object sender, EventArgs args)
		{
			if (Enabled)
			{
				StartBattle();
			}
			foreach (var army in armies)
			{
				foreach (var unit in army.Units)
				{
					unit.Enable(Enabled);
				}
			}
			if (scenario != null)
			{
				scenario.OnEnabled(Enabled);
			}
			if (!Enabled)
			{
				EndBattle();
			}
			base.OnEnabledChanged(sender, args);
		}

		protected override void LoadContent()
		{

			Camera = new Camera(GraphicsDevice);

			// Load Debug text
			debugHudFont = BWGame.Content.Load<SpriteFont>("Fonts/Arial10");

			debugHud = CreateMenu(debugHudFont, MenuLocationX.Left, MenuLocationY.Top, -1, -1);
			debugHud.BackgroundColor = Color.LightSalmon;
			debugHud.DrawBackground = true;

			hudPhase = CreateMenu(debugHudFont, MenuLocationX.Left, MenuLocationY.Top, -1, 20);
			hudPhase.BackgroundColor = Color.LightSteelBlue;
			hudPhase.DrawBackground = true;

			hudUnit = CreateMenu(debugHudFont, MenuLocationX.Left, MenuLocationY.Middle, 180, 160);
			hudUnit.BackgroundColor = Color.LightGray;
			hudUnit.DisabledColor = Color.Black;
			hudUnit.DrawBackground = true;
            hudUnit.Title = "Selected Unit";

			hudTarget = CreateMenu(debugHudFont, MenuLocationX.Right, MenuLocationY.Middle, 180, 160);
			hudTarget.BackgroundColor = Color.LightGray;
			hudTarget.DisabledColor = Color.Black;
			hudTarget.DrawBackground = true;
            hudTarget.Title = "Selected Target";

            hudCombatResults = CreateMenu(debugHudFont, MenuLocationX.Left, MenuLocationY.Bottom, -1, 100);
            hudCombatResults.BackgroundColor = Color.LightGray;
            hudCombatResults.DisabledColor = Color.DarkGreen;
            hudCombatResults.EnabledColor = Color.Black;
            hudCombatResults.DrawBackground = true;
            hudCombatResults.Title = "Combat Results";
	
    		// end game 
			endgameFont = BWGame.Content.Load<SpriteFont>("Fonts/menu_large");

			selector = new Selector(GraphicsDevice, Camera);
			base.LoadContent();
		}

		public override void Update(GameTime gameTime)
		{
			UpdateKeys(gameTime);

			//Update all animations
			foreach (var army in armies)
			{
				foreach (var unit in army.Units)
				{
					unit.UpdateAnimations(gameTime);
				}
			}

			base.Update(gameTime);
		}

		// Based on the keyboard input toggle Debug menu, Camera sliders etc 
		void UpdateKeys(GameTime gameTime)
		{
            //
            // Return to menu immediately ignore connection teardown
            //
            KeyboardState state = Keyboard.GetState();
            // Escape reads the live keyboard state rather than the delta state. The battle is torn
            // down before returning to the game menu.
            if (state.IsKeyDown(Keys.Escape))
            {
                // cleanup any active network connection
                EndBattle();
                BWGame.StartGame();
            } else {
                KeyboardState deltaState = GetDeltaKBState();

				//If tilde toggle debug mode
				if (deltaState.IsKeyDown(Keys.OemTilde))
				{
					debugmode = !debugmode;
				}
				Camera.UpdateCamera(GetDeltaMouseState());

				// If end game detected, stop all updates
				// No more ray tracing to select/ move etc
				if (IsEndGame())
				{
					// Once at most one army is alive, the camera still moves but selection,
					// movement and phase changes stop.
					return;
				}

				//Mouse is down so look for selections to set the current Selected* variables
				MouseState mouseDelta = GetDeltaMouseState();
				if (mouseDelta.LeftButton == ButtonState.Pressed)
				{
					//Clear this up before a new selection
					if (selectedEnemyFig != null && selectedEnemyFig.UnitType == BrickGroup.UNIT_Construct)
					{
						var selFigConst = (Construct)selectedEnemyFig;
						selFigConst.ConstructModel.HighLightClear();
					}

					//If ctrl key is NOT down then CLEAR all selected items and find closest myfig
					if (!CtrlKeyPressed && !AltKeyPressed)
					{
						UpdateSelectedUnit(ref selectedUnits);

						//Clear enemy selections
						selectedEnemyFig = null;
						selectedTargetMesh = null;
					}
					else if (CtrlKeyPressed || AltKeyPressed)
					{
						// if some already selected then save state and look for other units
						List<BrickGroup> newSelect = new List<BrickGroup>();
						// With Ctrl or Alt held, the current selection is kept and the click only
						// picks a target.
						UpdateSelectedUnit(ref newSelect);

						//nothing selected - clear enemy selections
						if (newSelect.Count <= 0)
						{
							selectedEnemyFig = null;
							selectedTargetMesh = null;
						}
						else
						{
							//Set the enemy fig so we can see the fig stats
							BrickGroup endSel = newSelect[0];
							// Own constructs count as targets too, so a selected minifig can board
							// them with E.
							if (!IsMyUnit(endSel) || endSel.UnitType == BrickGroup.UNIT_Construct)
							{
								selectedEnemyFig = endSel;
							}
							else
							{
								selectedEnemyFig = null;
							}
							// Alt on an enemy construct picks the mesh under the cursor for an
							// aimed attack.
							if (AltKeyPressed &&
								(endSel.UnitType == BrickGroup.UNIT_Construct) &&
								(!IsMyUnit(endSel)))
							{
								selectedTargetMesh = selector.GetMeshSelect(endSel);

								if (selectedTargetMesh != null)
								{

									// selectedEnemyFig is endSel here, which the condition above
									// requires to be a construct.
									var selFigConst = (Construct)selectedEnemyFig;
									//clean up part selected previously (if any)
									if (selectedEnemyFigOld != null && selectedTargetMeshOld != null)
									{
										var selFigConstOld = (Construct)selectedEnemyFigOld;
										selFigConstOld.ConstructModel.HighLightRemove(selectedTargetMeshOld);
									}

									//Highlight the selected mesh
									selFigConst.ConstructModel.HighLightMesh(selectedTargetMesh, Color.White);
									selectedEnemyFigOld = selectedEnemyFig;
									selectedTargetMeshOld = selectedTargetMesh;
								}
							}
							else
							{
								selectedTargetMesh = null;
							}

						}
					}
				}

				// Orders are accepted only when every selected unit is ours and it is our turn.
				if (selectedUnits != null && AllMyUnits(selectedUnits) && GamePhase.CurrentPlayer == Player)
				{
					//Check to see if mouse is held
					MouseState mouseState = Mouse.GetState();
					if (mouseState.LeftButton == ButtonState.Pressed)
					{
						MouseState mouseDeltaPos = GetDeltaMouseState();
						//mouse moved in some form and we have a fig selected 
						if (Math.Max(Math.Abs(mouseDeltaPos.X), Math.Abs(GetDeltaMouseState().Y)) > 2 && selectedUnits.Count == 1 && GamePhase.CurrentPhase == GamePhase.Phase.Move)
						{
							UpdatePlayerMoveOwnUnit(selectedUnits[0]);
						}
					}
					if (selectedUnits != null && selectedUnits.Count > 0)
					{
						//Check for action/ attack
						if (GamePhase.SetupPhase || GamePhase.CurrentPhase == GamePhase.Phase.Action)
						{
							UpdatePlayerAction();
						}
					}
				}

				//Check for End of Phase
				if (deltaState.IsKeyDown(Keys.N))
				{
					// The phase is sent as it stood before NextGamePhase advances it locally.
					if (Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightControl))
					{
						if (BWGame.network.NetworkEnabled(Player))
						{
							BWGame.network.SendGamePhase(GamePhase, Player);
						}
						NextGamePhase(Player);
					}
				}
			}
		}


		private void UpdatePlayerAction()
		{
			KeyboardState deltaState = GetDeltaKBState();
			if (deltaState.IsKeyDown(Keys.E))
			{
				// E is checked before X, so at most one action is taken per frame.
				EnterExitVehicle(selectedUnits[0], selectedEnemyFig);
				return;
			}

			if (deltaState.IsKeyDown(Keys.X) && GamePhase.CurrentPhase == GamePhase.Phase.Action)
			{
				//attack
				PlayerAttack(selectedUnits, selectedEnemyFig, selectedTargetMesh);
				return;
			}
		}

		/// <summary>
		/// Handle entering and exiting vehicles
		/// </summary>
		/// <param name="selectedUnit"></param>
		/// <param name="selectedConstruct"></param>
		private void EnterExitVehicle(BrickGroup selectedUnit, BrickGroup selectedConstruct)
		{
			if (selectedUnit.UnitType == BrickGroup.UNIT_Minifig &&
				selectedConstruct != null &&
				selectedConstruct.UnitType == BrickGroup.UNIT_Construct &&
				IsMyUnit(selectedUnit))
			{
				var targetVeh = (Construct)selectedConstruct;
				// During setup, a minifig can board its own vehicle at any distance.
				if (GamePhase.SetupPhase && IsMyUnit(selectedConstruct))
				{
					targetVeh.SetDriver((Minifig)selectedUnit);

				}
				else if (GamePhase.CurrentPhase == GamePhase.Phase.Action)
				{
					float dist = (selectedUnit.Position - selectedConstruct.Position).Length();
					// This is the gap between the two bounding spheres in range units. For
					// example, a distance of 30 with radii 5 and 3 and Distance 10 gives (30-8)/10
					// = 2.2, which is out of range and reported as "2 units away".
					float diff = (dist - selectedConstruct.BoundingSphere.Radius - selectedUnit.BoundingSphere.Radius) / GameRules.Distance;  //on a 1 to 10 scale to match weapon range
					if (diff > 1)
					{
						GameRules.AttackResults result = new GameRules.AttackResults();
						result.Attacker = selectedUnit;
						result.Defender = selectedConstruct;
						result.Damage = 0;
						result.Result = GameRules.AttackResult.OutOfRange;
						result.Text = Math.Round(diff) + " units away";
						ShowHudActionResult(result);
						return;
					}

					targetVeh.SetDriver((Minifig)selectedUnit);

				}
			}
			else if (selectedUnit.UnitType == BrickGroup.UNIT_Construct && IsMyUnit(selectedUnit))
			{
				// With a construct selected, E removes its driver.
				if (GamePhase.SetupPhase || GamePhase.CurrentPhase == GamePhase.Phase.Action)
				{
					var target = (Construct)selectedUnit;
					target.RemoveDriver();

				}
			}

		}


		// bool AllMyUnits Checks selected list to see if all units are mine or not
		// if they are then it enables or disables player input for orders
		private bool AllMyUnits(List<BrickGroup> brickList)
		{
			if (brickList == null)
			{
				return false;
			}

			// All returns true for an empty list.
			return brickList.All(unit => IsMyUnit(unit));
		}

		private bool IsMyUnit(BrickGroup unit)
		{
			return MyArmy.Units.Contains(unit);
		}

		private void PlayerAttack(List<BrickGroup> selectedPlayerUnits, BrickGroup selectedEnemyUnit, ModelMesh selectedEnemyMesh)
		{
			if (selectedEnemyUnit == null || IsMyUnit(selectedEnemyUnit))
			{
				return;
			}

            //
            // Drivers cannot fight
            //
            foreach (var unit in selectedPlayerUnits.ToList())
            {
                if (unit.UnitType == BrickGroup.UNIT_Construct)
                {
                    var veh = (Construct)unit;
                    if (veh.Driver == null)
                    {
                        selectedPlayerUnits.Remove(unit);
                    }
                }
            }

            var results = GameRules.Attack(this, selectedPlayerUnits, selectedEnemyUnit, selectedTargetMesh);
            foreach (var r  in results)
            {
                // graphics determines sounds
                GameRules.AttackSounds(BWGame.Content, r.Result, r.Attacker.WeaponSound);

                if (r.Result == GameRules.AttackResult.Hit)
                {
                    selectedEnemyUnit.Hit(selectedTargetMesh, r.Damage);
                }

                //Send Results to enemy client
                BWGame.network.SendAttackResult(r);
            }
            
			ShowHudActionResult(results);

			//Clean up after attack
			selectedEnemyFig = null;
			if (selectedEnemyFigOld != null && selectedTargetMeshOld != null)
			{
				var selFigConstOld = (Construct)selectedEnemyFigOld;
				selFigConstOld.ConstructModel.HighLightRemove(selectedTargetMeshOld);
			}
			selectedEnemyFigOld = null;
			selectedTargetMeshOld = null;

		}
		


		/// <summary>
		/// Write out the results to the HUD
		/// </summary>
		/// <param name="results"></param>
		public void ShowHudActionResult(List<GameRules.AttackResults> results)
		{
			foreach(var r in results)
			{
				ShowHudActionResult(r);
			}
		}

        public void ShowHudActionResult(GameRules.AttackResults result)
        {
            // An empty Text adds no parentheses. For example, "A -> B > Hit" versus "A -> B (3
            // units away) > OutOfRange".
            var txt = result.Text.Length > 0 ? "(" + result.Text + ") " : "";
            var str = result.Attacker + " -> " + result.Defender + " " + txt + "> " + GameRules.CombatResultString(result.Result);
            hudCombatResults.Add(str,IsMyUnit(result.Attacker));
        }

		// State changes applied from a network msg
		private void HandleAttackResult(NetBuffer msg)
		{
			// Fields must be read in the order the sender wrote them: attacker army and unit,
			// defender army and unit, mesh index (-1 for none), result name, text, damage.
			int attackArmyNum = msg.ReadInt32();
			int attackUnitNum = msg.ReadInt32();
			int defArmyNum = msg.ReadInt32();
			int defUnitNum = msg.ReadInt32();
			int defMesh = msg.ReadInt32();
			// The result arrives as an enum name. Enum.Parse throws on a name it does not know.
			GameRules.AttackResult attResult = (GameRules.AttackResult)Enum.Parse(typeof(GameRules.AttackResult), msg.ReadString());
			string attText = msg.ReadString();
			int attDamage = msg.ReadInt32();

			var attacker = armies[attackArmyNum].Units[attackUnitNum];
			var defender = armies[defArmyNum].Units[defUnitNum];
			ModelMesh mesh = null;
			// A mesh index of 0 or more is only valid when the defender is a construct, and the
			// cast below throws otherwise.
			if (defMesh >= 0)
			{
				var eFig = (Construct)defender;
				mesh = eFig.ConstructModel.Model.Meshes[defMesh];
			}

			GameRules.AttackResults result = new GameRules.AttackResults();

			result.Attacker = attacker;
			result.Defender = defender;
			result.Result = attResult;
			result.Text = attText;
			result.Damage = attDamage;

			// audio effects
			GameRules.AttackSounds(BWGame.Content, result.Result, attacker.WeaponSound);
			if (attResult == GameRules.AttackResult.Hit)
			{
				defender.Hit(mesh, attDamage);
			}

			ShowHudActionResult(result);
		}

		private string CurrentPlayerName()
		{
			return armies[GamePhase.CurrentPlayer].Name;
		}

		/// <summary>
		/// Write out the results of selection
		/// </summary>
		/// <param name="gameTime"></param>
		private void SetHudText(GameTime gameTime)
		{
			hudPhase.Clear();
			if (GamePhase.CurrentPlayer == Player)
			{
				hudPhase.BackgroundColor = Color.PeachPuff;
			}
			else
			{
				hudPhase.BackgroundColor = Color.LightBlue;
			}
			string phase;
			if (GamePhase.SetupPhase)
			{
				phase = "Place units";
			}
			else
			{
				phase = GamePhase.CurrentPhase.ToString();
			}
			hudPhase.Add("You are Player: " + (Player + 1) + " Current Player/Turn: " + CurrentPlayerName() + " " + phase + " [Ctrl-N when finished]");

			hudUnit.Clear();
			if (selectedUnits != null && selectedUnits.Count > 0)
			{
				if (selectedUnits.Count == 1)
				{
					UpdateUnitHud(hudUnit, selectedUnits[0]);
				}
				else
				{
					hudUnit.Add(selectedUnits.Count + " units selected");
					foreach (var unit in selectedUnits)
					{
						hudUnit.Add(unit.UnitDescription);
					}
				}
			}

			hudTarget.Clear();
			if (selectedEnemyFig != null)
			{
				UpdateUnitHud(hudTarget, selectedEnemyFig);
			}
			if (selectedTargetMesh != null && selectedEnemyFig != null)
			{
				Construct eConst = (Construct)selectedEnemyFig;
				if (eConst.Components.ContainsKey(selectedTargetMesh))
				{
					hudTarget.Add("Component:" + eConst.Components[selectedTargetMesh].ToString());
				}
			}

            // One oldest line is dropped per draw while there are more than five, so a burst of
            // results shrinks back over the following frames.
            if(this.hudCombatResults.Count() > 5)
            {
                this.hudCombatResults.Remove(0);
            }
		}

		private void UpdateUnitHud(Menu hudUnit, BrickGroup selectedUnit)
		{
			hudUnit.Add(selectedUnit.UnitDescription, false);

			hudUnit.Add("Stats",false);
			hudUnit.Add("M=" + selectedUnit.MovePerTurn + ", S=" + selectedUnit.Skill + ", A=" + selectedUnit.Armour, false);
			hudUnit.Add("HP=" + selectedUnit.HitPoints, false);
	
			hudUnit.Add("", false);
			hudUnit.Add("Weapon", false);
			hudUnit.Add("R=" + selectedUnit.WeaponRange + ", S=" + selectedUnit.WeaponSkill + ", D=" + selectedUnit.WeaponDamage, false);

			if (IsMyUnit(selectedUnit))
			{
				hudUnit.BackgroundColor = Color.PeachPuff;
			}
			else
			{
				hudUnit.BackgroundColor = Color.LightBlue;
			}


		}

		//Write out debug hud
		private void SetDebugHudText(GameTime gameTime)
		{

			debugHud.Clear();

			debugHud.Add("Cam: " + Camera.Position + " -> " + Camera.Target);

			int num = 0;
			int triCount = 0;
			foreach (var army in armies)
			{
				foreach (var unit in army.Units)
				{
					num++;
					foreach (var brick in unit.Bricks.Values)
					{
						foreach (var m in brick.Model.Meshes)
						{
							foreach (var mp in m.MeshParts)
							{
								triCount += mp.PrimitiveCount;
							}
						}
					}
				}
			}
			debugHud.Add("Units: " + num + " models [ " + triCount + " tris ] Terrain: " + scenario.Terrain.props.Count + " models [" + scenario.Terrain.ModelTriangleCount + "+" + scenario.Terrain.TriangleCount + " tris  ] " + (triCount + scenario.Terrain.ModelTriangleCount + scenario.Terrain.TriangleCount) + " tot FPS: " + fpsCalc.FPS);
		}

		private bool IsEndGame()
		{
			int count = 0;
			foreach (var army in armies)
			{
				bool alive = army.IsAlive();
				if (alive)
				{
					count++;
				}
			}
			// This is also true when no army is alive.
			return (count <= 1);
		}

		private void NextGamePhase(int player)
		{
			if (GamePhase.CurrentPlayer == player)
			{
				GamePhase.Next();
				selectedUnits = null;

				// Units are reset for the turn only when a new Move phase begins.
				if (GamePhase.CurrentPhase == GamePhase.Phase.Move)
				{
					//zero move used
					foreach (var army in armies)
					{
						foreach (var unit in army.Units)
						{
							unit.EndOfTurn();
						}
					}
				}

				// AI armies play until a human army is current. During setup they only advance the
				// phase. At least one army must have no AI or this loop never exits.
				while (armies[GamePhase.CurrentPlayer].AI != null)
				{
					var a = armies[GamePhase.CurrentPlayer].AI;
					if (GamePhase.SetupPhase)
					{
						GamePhase.Next();
					}
					else
					{
						a.Move();
						GamePhase.Next();
						a.Action();
						GamePhase.Next();
					}
				}
			}
		}

		/// <summary>
		/// Move a unit from one place to another if it is my army and we are in the correct phase
		/// </summary>
		/// <param name="selectedUnit"></param>
		private void UpdatePlayerMoveOwnUnit(BrickGroup selectedUnit)
		{
			// A minifig that is driving cannot be moved on its own.
			if (selectedUnit.UnitType == BrickGroup.UNIT_Minifig && ((Minifig)selectedUnit).IsDriving)
			{
				return;
			}
			//shift down so - rotate unit
			KeyboardState state = Keyboard.GetState();
			if (state.IsKeyDown(Keys.RightShift) || Keyboard.GetState().IsKeyDown(Keys.LeftShift))
			{
				int mouseY = GetDeltaMouseState().Y;
				// For example, a mouse delta of 50 pixels gives a rotation of 0.5.
				selectedUnit.Rotate(mouseY / 100f);
				return;
			}

			Vector2? pick = selector.DoesCursorSelectPlane();
			if (pick != null)
			{
				Vector3 position = new Vector3(pick.Value.X, scenario.Terrain.HeightMap.GetHeight(pick.Value.X, pick.Value.Y), pick.Value.Y);

				bool allowed = GameRules.CheckMove(this, selectedUnit, position, scenario, GamePhase);
				if (allowed && GamePhase.SetupPhase)
				{
					float gridX = position.X / scenario.Terrain.HeightMap.XScale;
					float gridY = position.Z / scenario.Terrain.HeightMap.XScale;
					var point = this.scenario.startPoints[Player];
					// During setup the target must fall strictly inside this player's start
					// rectangle.
					if (gridX <= point.Left || gridX >= point.Right || gridY <= point.Top || gridY >= point.Bottom)
					{
						allowed = false;
					}
				}

				if (allowed && !GamePhase.SetupPhase)
				{
					// Only horizontal distance from the start-of-turn position counts. For
					// example, a roll of 3 with Distance 10 allows 30 world units.
					Vector3 dist = position - selectedUnit.PosAtStartOfTurn;
					dist.Y = 0;
					float random = selectedUnit.MoveRolledThisTurn;
					if (dist.Length() > (random * GameRules.Distance))
					{
						allowed = false;
					}
				}

				if (allowed)
				{
					selectedUnit.Move(position);
				}
			}
		}

		/// <summary>
		/// Look for selected units under the pointer, sort them by distance from camera, choose top most
		/// and any associated weapon as the selected 
		/// </summary>
		/// <param name="currentlySelected"></param>
		private void UpdateSelectedUnit(ref List<BrickGroup> currentlySelected)
		{
			BrickGroup newselectedUnit = null;
			SortedList<float, BrickGroup> hits = new SortedList<float, BrickGroup>();
			foreach (var army in armies)
			{
				foreach (var unit in army.Units)
				{
					if (unit.HitPoints > 0)
					{
						float? range = selector.DoesCursorSelect(unit);
						if (range != null)
						{
							//Slight adjustment so that we can have preferred selection for equal 
							//distance hits.
							float tweak = (-(float)range);
							while (hits.ContainsKey(tweak))
							{
								tweak += 0.1f;
							}
							hits.Add(tweak, unit);
						}
					}
				}
			}
			if (hits.Count == 0)
			{
				currentlySelected = new List<BrickGroup>();
				return;
			}
			newselectedUnit = hits.Values[0];
			if (hits.Count > 1)
			{
				//Look for preferred unit type (ie one that has a driver if its a construct)
				foreach (var hitunit in hits.Values)
				{
					if (hitunit.UnitType != BrickGroup.UNIT_Construct || ((Construct)hitunit).Driver != null)
					{
						newselectedUnit = hitunit;
					}
				}
				//if highest hit is already selected and we are in action phase then pick next hit as the function 
				//is to cycle through stacked units
				if (currentlySelected != null && currentlySelected.Contains(newselectedUnit) && GamePhase.CurrentPhase == GamePhase.Phase.Action)
				{
					if (newselectedUnit.UnitType == BrickGroup.UNIT_Construct)
					{
						var veh = (Construct)newselectedUnit;
						if (veh.Driver != null)
						{
							newselectedUnit = veh.Driver;
						}
					}
					else
					{
						var fig = (Minifig)newselectedUnit;
						if (fig.IsDriving)
						{
							newselectedUnit = fig.Construct;
						}
					}
				}
			}

			//If shift is down and they are all my units then add the hit unit if it is a mine unit 
			bool allMine = AllMyUnits(currentlySelected);
			// Shift adds a unit only in the Action phase and only to an all-own selection.
			// AllMyUnits returns false for null.
			if (ShiftKeyPressed && IsMyUnit(newselectedUnit) && allMine == true && GamePhase.CurrentPhase == GamePhase.Phase.Action)
			{
				if (!(currentlySelected.Contains(newselectedUnit)))
				{
					currentlySelected.Add(newselectedUnit);
				}
				return;
			}
			currentlySelected = new List<BrickGroup> { newselectedUnit };
		}

		public override void Draw(GameTime gameTime)
		{
			BeginDraw(gameTime);

			scenario.StartDraw();

			if (GamePhase.SetupPhase)
			{
				scenario.Terrain.ShadeQuads(scenario.startPoints[Player], Color.Blue);
			}
			else if (selectedUnits != null && selectedUnits.Count > 0)
			{
				Vector3 startPosition;
				//Shade any selected units move zones
				float maxRandom = 0f;
				if (GamePhase.CurrentPhase == GamePhase.Phase.Move)
				{
					foreach (var selectedUnit in selectedUnits)
					{
						startPosition = selectedUnit.PosAtStartOfTurn;
						// Zones are shaded at the largest possible roll, not the roll actually
						// made.
						maxRandom = Dice.RollMax(selectedUnit.MovePerTurn);
						scenario.Terrain.ShadeQuads(startPosition, maxRandom * GameRules.Distance, Color.Blue);
					}
				}
				//Shade any selected units weapon zones
				foreach (var selectedUnit in selectedUnits)
				{
					startPosition = selectedUnit.Position;
					maxRandom = Dice.RollMax(selectedUnit.WeaponRange);
					scenario.Terrain.ShadeQuads(startPosition, maxRandom * GameRules.Distance, Color.Red);
				}

			}

			if (GraphicsOptions.Reflections)
			{
				foreach (var army in armies)
				{
					foreach (var unit in army.Units)
					{
						unit.DrawReflected(gameTime, 1f, 1.0f, GraphicsOptions.ShaderSetting);
					}
				}
			}

			scenario.DrawScene(gameTime, true, 1f);
			
			// Set color tint for all units based on if
			// selected - normal
			// not selected - darker
			foreach (var army in armies)
			{
				foreach (var unit in army.Units)
				{
					if (selectedUnits != null && selectedUnits.Contains(unit))
					{
						unit.ColorTint = unit.ParentArmy.ColorTint;
					}
					else
					{
						// Unselected units are drawn at half brightness. The tint is rebuilt every
						// frame from the army tint.
						unit.ColorTint = new Color(unit.ParentArmy.ColorTint.ToVector3() * 0.5f);
					}
					unit.Draw(gameTime, 1f, 0.5f, GraphicsOptions.ShaderSetting);
				}
			}

			// Write out HUD and Menu messages
			SetHudText(gameTime);
			hudPhase.Draw();
			if (selectedUnits != null && selectedUnits.Count > 0)
			{
				hudUnit.Draw();
			}
			if (selectedEnemyFig != null)
			{
				hudTarget.Draw();
			}
            hudCombatResults.Draw();

            // check for end game

            if (IsEndGame())
			{
				String endText;

				// The text depends only on whether our own army is alive.
				if (MyArmy.IsAlive())
				{
					endText = "YOU WON!";
				}
				else
				{
					endText = "YOU LOST :(";
				}

				Vector2 textSize = endgameFont.MeasureString(endText);
				Batch.Begin();
				var viewport = GraphicsDevice.Viewport;
				var position = new Vector2((viewport.Width - textSize.X) / 2, (GraphicsDevice.Viewport.Height - textSize.Y) / 2);
				Batch.DrawString(endgameFont, endText, (position - new Vector2(2, 2)), Color.White);
				Batch.DrawString(endgameFont, endText, (position + new Vector2(2, 2)), Color.Gray);
				Batch.DrawString(endgameFont, endText, position, Color.Black);
				Batch.End();
			}

			// Write out the debug HUD if selected on or off
			if (debugmode)
			{
				SetDebugHudText(gameTime);
				debugHud.Draw();
			}

			EndDraw(gameTime);
		}


        //
        // handle updates from the server
        // Majority of these just change the state of the client to reflect
        // the server game state
        //
		public void OnMsgFromServer(NetBuffer msg )
		{
            // retrieve the message type, and branch appropriately
            //
            int msgType = msg.ReadInt32();

            switch (msgType)
			{
                //
                // update the global move state
                //
			case BWNetMessage.GamePhase:
				var playerNum = msg.ReadInt32();
				var phase = (GamePhase.Phase)Enum.Parse(typeof(GamePhase.Phase), msg.ReadString());
				// NextGamePhase does nothing unless playerNum is the current player, so a stale or
				// repeated message changes nothing.
				NextGamePhase(playerNum);
				break;

			case BWNetMessage.UnitMove:
				HandleUnitMove(msg);
                break;

            case BWNetMessage.Rotation:
                HandleRotate(msg);
                break;

            case BWNetMessage.EnterExit:
                HandleEnterExit(msg);
                break;

            case BWNetMessage.AttackResult:
                HandleAttackResult(msg);
                break;

            }
		}
	
	    //
        // driver role added or removed from vehicle
        // Server has set state, verify it and the then update the client
        //
        void HandleEnterExit(NetBuffer msg)
        {
            int driverArmyNumber = msg.ReadInt32();
            int driverUnitNumber = msg.ReadInt32();
            // The casts throw if the indexes do not point at a minifig and a construct
            // respectively.
            var driver = (Minifig)this.armies[driverArmyNumber].Units[driverUnitNumber];
            int vehArmyNumber = msg.ReadInt32();
            int vehUnitNumber = msg.ReadInt32();
            var veh = (Construct)this.armies[vehArmyNumber].Units[vehUnitNumber];
            bool enter = msg.ReadBoolean();
            if (enter)
            {
                veh.SetDriver(driver);
                
            }
            else
            {
                // An exit must name the vehicle's current driver, otherwise it throws.
                if(veh.Driver != driver)
                {
                    throw new Exception("Mismatched fig in vehicle");
                }
                veh.RemoveDriver();
            }        
        }

        //
        // Rotate a unit to a particular game state
        //
        void HandleRotate(NetBuffer msg)
        {
            int armyNumber = msg.ReadInt32();
            int unitNumber = msg.ReadInt32();
            BrickGroup unit = this.armies[armyNumber].Units[unitNumber];
            float rot = msg.ReadSingle();
            bool abs = msg.ReadBoolean();

            DebugLog.Write("   Unpack rot " + armyNumber + ":" + unitNumber + "->" + rot + " " + abs);

            //Absolute rotation for init so start of turn position is calced with respect to absolute rotation
            if(abs)
            {
                unit.SetRotation(rot);
            }
            else
            {
                unit.Rotate(rot);
            }
            
        }

        //
        // move a particular unit to new game state
        //
        void HandleUnitMove(NetBuffer msg)
        {
            // retrieve game state parameters
            //
            int armyNumber = msg.ReadInt32();
            // Fields are read in the sender's order: army, unit, then x, y and z.
            int unitNumber = msg.ReadInt32();
            BrickGroup unit = this.armies[armyNumber].Units[unitNumber];
            float x = msg.ReadSingle();
            float y = msg.ReadSingle();
            float z = msg.ReadSingle();
            Vector3 v = new Vector3(x, y, z);
            
            DebugLog.Write("   Unpack move " + armyNumber + ":" + unitNumber + "->" + v);

            //
            // move the unit to new position
            //
            unit.Move(v);
        }


        //
        // apply a message from a client to the local game state
        //
		public void OnMsgFromClient(NetBuffer msg, NetConnection originator)
		{
            // retrieve game state parameters
            //
            int msgType = msg.ReadInt32();
            switch (msgType)
            {

            // move unit command
            //
			case BWNetMessage.UnitMove:
				HandleUnitMove(msg);
				break;

            case BWNetMessage.Rotation:
                HandleRotate(msg);
                break;

            case BWNetMessage.EnterExit:
                HandleEnterExit(msg);
                break;
            //
            // Player ending one of their phases
            //
            case BWNetMessage.GamePhase:
                    
                //Update local game state
                    NextGamePhase(BWGame.network.Players[originator]);
				break;

            //
            // Player attacking with one of a multi-selection of their units at an enemy
            //
            case BWNetMessage.AttackResult:
				HandleAttackResult(msg);
				break;
					
			}
		}

        //
        // return to the menu when the connection to the server drops
        //
		public void ServerStatusChanged(NetConnectionStatus status)
		{

			// Only a disconnect ends the battle. Other status changes are ignored.
			if (status == NetConnectionStatus.Disconnected)
			{
				// cleanup any active network connection
				EndBattle();
                BWGame.StartGame();
			}

		}

        //
        // return to the menu when a client disconnects
        //
		public void ClientStatusChanged(NetConnection client)
		{

			if (client.Status == NetConnectionStatus.Disconnected)
			{
				// cleanup active network component
				EndBattle();
                BWGame.StartGame();
			}
		}
	}
}
