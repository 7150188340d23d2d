/*
 * Builds every screen of the game and wires the editors and battle to each other and to the
 * network component. It registers all of them as game components and switches between screens, so
 * that after each switch one of the nine screens is enabled. Public methods such as MainMenu or
 * MinifigEditor are the navigation entry points, and each one ends in OpenMenu. The constructor
 * finishes by opening the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BrikWars
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class BrikWars : Microsoft.Xna.Framework.Game
    {
        private MainMenu mainMenu;

        public Battle battle;

        private ArmyEditor armyEditor;

        private MinifigEditor minifigEditor;

        private HelpCredits helpCredits;

        private StartGame startGame;

        private GraphicsOptions graphicsOptions;

        private ScenarioEditor scenarioEditor;

        private ConstructEditor constructEditor;

        public Network network;

        public GraphicsDeviceManager GDM;

        public BrikWars()
        {
            GDM = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            
            network = new Network(this);

            mainMenu = new MainMenu(this);
            helpCredits = new HelpCredits(this);
            graphicsOptions = new GraphicsOptions(this);
            battle = new Battle(this);
            // Registers the battle screen as a listener of the network component, so the network
            // has to be created before this line.
            network.AddListener(battle);
            startGame = new StartGame(this, battle);
            armyEditor = new ArmyEditor(this);
            // MinifigEditor and ConstructEditor take the army editor in their constructors. The
            // army editor's references back to them can therefore only be set afterwards, through
            // its fields.
            minifigEditor = new MinifigEditor(this,armyEditor);
            armyEditor.minifigEditor = minifigEditor;
            scenarioEditor = new ScenarioEditor(this);
            constructEditor = new ConstructEditor(this, armyEditor);
            armyEditor.constructEditor = constructEditor;

            Components.Add(mainMenu);
            Components.Add(helpCredits);
            Components.Add(graphicsOptions);
            Components.Add(battle);
            Components.Add(startGame);
            Components.Add(armyEditor);
            Components.Add(minifigEditor);
            Components.Add(scenarioEditor);
            Components.Add(constructEditor);

            // The network component is added like the screens but is left out of OpenMenu, so
            // switching screens never disables it.
            Components.Add(network);

            // This has to come after every screen exists, because OpenMenu touches each of them;
            // it leaves only the main menu enabled.
            MainMenu();
        }

        protected override void Dispose(bool disposing)
        {
            // Shuts the network down before the game exits and the base class disposes.
            network.Shutdown();
            this.Exit();
            base.Dispose(disposing);
        }

        public void HelpCredits()
        {
            OpenMenu(helpCredits);
        }

        public void Battle()
        {
            OpenMenu(battle);
        }

        public void MainMenu()
        {
            OpenMenu(mainMenu);
        }

        public void StartGame()
        {
            OpenMenu(startGame);
        }

        public void GraphicsOptions()
        {
            OpenMenu(graphicsOptions);
        }

        public void ArmyEditor()
        {
            OpenMenu(armyEditor);
        }

        public void ScenarioEditor()
        {
            OpenMenu(scenarioEditor);
        }

        public void ConstructEditor(Construct construct)
        {
            // A null construct opens the editor on a new unit; otherwise the given construct is
            // loaded for editing. MinifigEditor follows the same pattern.
            if (construct == null)
            {
                constructEditor.NewUnit();
            }
            else
            {
                constructEditor.SetUnit(construct);
            }
            OpenMenu(constructEditor);
        }

        public void MinifigEditor(Minifig figure)
        {
            if (figure == null)
            {
                minifigEditor.NewUnit();
            }
            else
            {
                minifigEditor.SetUnit(figure);
            }
            OpenMenu(minifigEditor);
        }
        
        private void OpenMenu(BWDrawableGameComponent menu)
        {
            // All nine screens are disabled before the requested one is enabled. The order matters
            // because menu is itself one of these screens, so enabling it first would be undone.
            minifigEditor.Enabled = false;
            helpCredits.Enabled = false;
            armyEditor.Enabled = false;
            mainMenu.Enabled = false;
            battle.Enabled = false;
            startGame.Enabled = false;
            graphicsOptions.Enabled = false;
            scenarioEditor.Enabled = false;
            constructEditor.Enabled = false;

            menu.Enabled = true;
        }
    }
}
