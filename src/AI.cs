/*
 * Base for computer players: it holds the controlled army and the battle, and subclasses must
 * implement setup, movement and action.
 */
using System;


namespace BrikWars
{
    public abstract class AI
    {
        protected Army Army;
        protected Battle Battle;

        public abstract void Move();
        public abstract void Action();
        public abstract void Setup(Scenario scenario, int playerNumber);

        public AI(Army army, Battle battle)
        {
            this.Army = army;
            this.Battle = battle;
        }
    }
}
