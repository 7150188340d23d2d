using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace BrikWars.Tests
{
    /// <summary>
    /// Multi-player: a host and a client game in one process, on this machine
    /// </summary>
    public class NetworkTests
    {
        static Point NewBattleItem(TestGame game, int index)
        {
            return game.Item("menu_small", 0, 80, index, false);
        }

        /// <summary>
        /// At most 400 rounds of one frame each for host and client, with 5 ms between rounds for
        /// the traffic. It never fails by itself, so the asserts after each call check the result.
        /// </summary>
        static void Pump(TestGame host, TestGame client, Func<bool> done)
        {
            for (int i = 0; i < 400 && !done(); i++)
            {
                host.Frames(1);
                client.Frames(1);
                Thread.Sleep(5);
            }
        }

        static TestGame JoinLocalHost()
        {
            TestGame client = new TestGame();
            client.Click(client.Item("menu_large", 0, 80, 0, false));
            client.Click(NewBattleItem(client, 10));
            client.Key(Keys.Delete);
            client.Type("127.0.0.1");
            // never the default server address: only this machine
            Assert.Equal("127.0.0.1", Private<string>(client.Screen<StartGame>(), "mpHost"));
            client.Click(NewBattleItem(client, 9));
            Assert.Equal(NetworkMode.Client, client.network.Mode);
            return client;
        }

        [Fact]
        public void ClientJoinsTheHostAndBothPlayTheSameBattle()
        {
            using (TestGame host = new TestGame())
            {
                host.Click(host.Item("menu_large", 0, 80, 0, false));
                // a wait for three players, cancelled after one joined, counts nobody in the next wait
                host.Click(NewBattleItem(host, 7));
                host.Click(NewBattleItem(host, 6));
                using (TestGame early = JoinLocalHost())
                {
                    Pump(host, early, () => host.network.Players.Count == 1);
                    // Escape cancels the wait.
                    host.Key(Keys.Escape);
                    Assert.False(Waiting(host));
                }
                host.Click(NewBattleItem(host, 7));
                host.Click(NewBattleItem(host, 7));
                host.Click(NewBattleItem(host, 6));
                Assert.Equal(NetworkMode.Server, host.network.Mode);
                // The host's battle stays off until a client joins.
                Assert.False(host.battle.Enabled);

                using (TestGame client = JoinLocalHost())
                {
                    Pump(host, client, () => client.battle.Enabled);
                    Assert.True(host.battle.Enabled);
                    Assert.True(client.battle.Enabled);
                    Assert.Equal(0, host.battle.Player);
                    Assert.Equal(1, client.battle.Player);
                    Assert.Equal(host.battle.scenario.Terrain.Pack(), client.battle.scenario.Terrain.Pack());
                    Assert.Equal(host.battle.scenario.startPoints, client.battle.scenario.startPoints);
                    Assert.Equal(new[] { "Player 1", "Player 2" }, client.battle.armies.Select(a => a.Name));
                    Assert.Equal(host.battle.armies[1].Units.Select(u => u.UnitDescription),
                        client.battle.armies[1].Units.Select(u => u.UnitDescription));

                    // a move and the end of the placing phase on the host show on the client
                    BrickGroup unit = host.battle.armies[0].Units[0];
                    Vector3 to = unit.Position + new Vector3(20, 0, 10);
                    // Set directly on the host unit. Only the network carries the move and the end
                    // of phase to the client.
                    unit.Move(to);
                    host.Key(Keys.N, Keys.LeftControl);
                    Assert.Equal(1, host.battle.GamePhase.CurrentPlayer);
                    Pump(host, client, () => client.battle.GamePhase.CurrentPlayer == 1);
                    Assert.Equal(to, client.battle.armies[0].Units[0].Position);
                    Assert.Equal(1, client.battle.GamePhase.CurrentPlayer);

                    // and the client's end of phase shows on the host
                    client.Key(Keys.N, Keys.LeftControl);
                    Pump(host, client, () => !host.battle.GamePhase.SetupPhase);
                    Assert.False(host.battle.GamePhase.SetupPhase);
                }
            }
        }

        [Fact]
        public void JoinWithNoHostGoesBackToTheMenu()
        {
            using (TestGame client = JoinLocalHost())
            {
                // Ends when the client leaves Client mode or stops waiting, or after 400 frames.
                for (int i = 0; i < 400 && client.network.Mode == NetworkMode.Client && Waiting(client); i++)
                {
                    client.Frames(1);
                    Thread.Sleep(5);
                }
                Assert.False(Waiting(client));
                Assert.True(client.Screen<StartGame>().Enabled);
            }
        }

        static bool Waiting(TestGame game)
        {
            return Private<bool>(game.Screen<StartGame>(), "waitingStart");
        }

        static T Private<T>(object owner, string name)
        {
            // Same as JobTests.Field: a wrong name gives a NullReferenceException.
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }
    }
}
