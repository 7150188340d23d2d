/*
 * Tracks whose turn it is. During setup each army gets one step in turn, and after the last one
 * Start begins play. In play, Next alternates Move and Action, and after Action it passes to the
 * next player, wrapping to 0. With ArmyCount 2 the order is setup 0, setup 1, then Move 0, Action
 * 0, Move 1, Action 1, Move 0.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrikWars
{
    public class GamePhase
    {
        public bool SetupPhase;
        public enum Phase { Move, Action };
        public Phase CurrentPhase;
        public int CurrentPlayer;
        /// <summary>
        /// Must be set before Next is called, since it is where CurrentPlayer wraps.
        /// </summary>
        public int ArmyCount;

        public GamePhase()
        {
            SetupPhase = true;
            CurrentPhase = GamePhase.Phase.Move;
            CurrentPlayer = 0;
        }

        public void Start()
        {
            this.SetupPhase = false;
            this.CurrentPhase = GamePhase.Phase.Move;
            this.CurrentPlayer = 0;
        }

        public void Next()
        {
            if (SetupPhase)
            {
                CurrentPlayer++;
                if (CurrentPlayer >= ArmyCount)
                {
                    Start();
                }
            }
            else
            {
                if (CurrentPhase == GamePhase.Phase.Move)
                {
                    CurrentPhase = GamePhase.Phase.Action;
                }
                else
                {
                    CurrentPhase = GamePhase.Phase.Move;
                    CurrentPlayer++;
                    if (CurrentPlayer >= ArmyCount)
                    {
                        CurrentPlayer = 0;

                    }
                }
            }
        }
    }
}
