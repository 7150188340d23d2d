/*
 * Computer player for one army, working through three hooks. Setup places each unit at a random
 * valid point in the army's start rectangle and hands free minifigs to constructs as drivers. Move
 * walks each able unit toward the enemy minifig it rates best, in fixed steps over the terrain.
 * Action logs nearby empty vehicles and makes each unit fire at enemy minifigs in range. Positions
 * are checked with GameRules.CheckMove, and targets and ranges are judged with Dice estimates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BrikWars;

namespace BrikWars
{
    public class SimpleAI : AI
    {
        public SimpleAI(Army army, Battle battle) : base(army, battle) { }

        public override void Setup(Scenario scenario, int playerNumber)
        {
            Random rnd = new Random();
            // Start points are indexed by player number and given in height-map grid cells.
            Rectangle play = scenario.startPoints[playerNumber];

            foreach (BrickGroup bg in Army.Units)
            {
                bool found = false;
                int i = 0;
                
                //Pos
                Vector3 p = scenario.Terrain.HeightMap.Grid2World(play.X, play.Y);
                bg.Move(p);
                bg.PosAtStartOfTurn = p;

                while (!found && i < 100)
                {
                    // The upper bound of Random.Next is exclusive. For X=10 and Width=5, x falls
                    // in 10 to 14.
                    int x = rnd.Next(play.X, play.X + play.Width);
                    int y = rnd.Next(play.Y, play.Y + play.Height);

                    Vector3 v = scenario.Terrain.HeightMap.Grid2World(x, y);
                    bool moveOk = GameRules.CheckMove(Battle, bg, v, scenario, Battle.GamePhase);
                    if (moveOk)
                    {
                        bg.Move(v);
                        bg.PosAtStartOfTurn = v;
                        found = true;
                    }
                    i++;
                }
            }

            foreach (BrickGroup bg in Army.Units)
            {
                if (bg.UnitType == BrickGroup.UNIT_Construct)
                {
                    // The inner loop keeps overwriting driver, so the last minifig in unit order
                    // with no Construct is chosen. A construct gets no driver when no such minifig
                    // exists.
                    Minifig driver = null;
                    foreach (BrickGroup bg2 in Army.Units)
                    {
                        if (bg2.UnitType == BrickGroup.UNIT_Minifig)
                        {
                            Minifig mf = (Minifig)bg2;
                            if (mf.Construct==null)
                                driver = mf;
                        }
                    }
                    if (driver != null)
                    {
                        Construct c = (Construct)bg;
                        c.SetDriver(driver);
                    }
                }
            }
        }

        public override void Move()
        {
            foreach (BrickGroup bg in Army.Units)
            {
                if (bg.HitPoints > 0)
                {
                    // Only living units that can move themselves qualify: minifigs on foot, or
                    // constructs that have a driver.
                    if ((bg.UnitType == BrickGroup.UNIT_Minifig && ((Minifig)bg).Construct == null) || (bg.UnitType == BrickGroup.UNIT_Construct && ((Construct)bg).Driver != null))
                    {
                        //Pick a target
                        Minifig target = null;
                        float r = -1f;
                        foreach (Army a in Battle.armies)
                        {
                            if (a != Army)
                            {
                                foreach (BrickGroup bg2 in a.Units)
                                {
                                    if (bg2.UnitType == BrickGroup.UNIT_Minifig)
                                    {
                                        Minifig mf = (Minifig)bg2;
                                        if (mf.HitPoints > 0)
                                        {
                                            // A target is only considered if the attacker's best
                                            // damage roll beats its worst armour roll. Candidates
                                            // are ranked by average damage over average armour.
                                            // Example: average damage 7 against average armour 3.5
                                            // scores 2.0. Starting r at -1 lets the first
                                            // candidate win.
                                            float defence = Dice.RollMin(mf.Type.Armour);
                                            float expectedAttack = Dice.RollMax(bg.WeaponDamage);
                                            if (defence < expectedAttack)
                                            {
                                                float r2 = Dice.RollAvg(bg.WeaponDamage) / Dice.RollAvg(mf.Type.Armour);
                                                if (r2 > r)
                                                {
                                                    r = r2;
                                                    target = mf;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (target != null)
                        {
                            DebugLog.Write("AI: " + bg.ToString() + " target: " + target.ToString());
                            Vector3 dir = target.Position - bg.Position;
                            float distance = dir.Length();
                            dir.Normalize();

                            // The rolled move is scaled by GameRules.Distance and capped at the
                            // straight-line distance to the target.
                            float moveamount = Math.Min(distance, Dice.Roll(bg.MovePerTurn) * GameRules.Distance);

                            Vector3 p = bg.Position;
                            DebugLog.Write("AI: "+bg.ToString() + " moving " + moveamount + " units (" + distance + ") " + bg.Position + " -> " + target.Position);
                            float moved = 0;
                            // The path is sampled every 22.5 units from the starting point, at 0,
                            // 22.5, 45 and so on while below moveamount. Each point takes its
                            // height from the terrain and is checked on its own. A failed point
                            // does not stop the walk, and the unit ends at the last point that
                            // passed. Example: moveamount 50 checks 0, 22.5 and 45.
                            float block = 22.5f;
                            while (moved < moveamount)
                            {
                                // Only X and Z of the direction are used; Y always comes from the
                                // height map.
                                float x = p.X + (moved * dir.X);
                                float z = p.Z + (moved * dir.Z);
                                float y = Battle.scenario.Terrain.HeightMap.GetHeight(x, z);
                                Vector3 p2 = new Vector3(x, y, z);

                                bool moveOk = GameRules.CheckMove(Battle, bg, p2, Battle.scenario, Battle.GamePhase);
                                if (moveOk)
                                {
                                    bg.Move(p2);
                                }
                                moved += block;
                            }
                        }
                    }
                }
            }
        }

        public override void Action()
        {
            foreach (BrickGroup bg in Army.Units)
            {
                // For a minifig on foot, a friendly construct with no driver whose bounding sphere
                // is within GameRules.Distance of its own is only logged here; no boarding
                // happens.
                if (bg.UnitType == BrickGroup.UNIT_Minifig && ((Minifig)bg).Construct == null)
                {
                    ///////////////
                    //Could be do enter vehicles?
                    foreach (BrickGroup bg2 in Army.Units)
                    {
                        if (bg2.UnitType == BrickGroup.UNIT_Construct)
                        {
                            Construct target = (Construct)bg2;
                            float distance = (bg2.Position - bg.Position).Length();
                            float distGap = distance - bg.BoundingSphere.Radius - bg2.BoundingSphere.Radius;
                            if (target.Driver == null && distGap < GameRules.Distance)
                            {
                                DebugLog.Write("Could enter vehicle: " + bg.UnitDescription + "->" + target.UnitDescription);
                            }
                        }
                    }
                }

                //Could see enemies?
                foreach (Army a in Battle.armies)
                {
                    if (Army != a)
                    {
                        foreach (BrickGroup bg2 in a.Units)
                        {
                            if (bg2.UnitType == BrickGroup.UNIT_Minifig)
                            {
                                Minifig target = (Minifig)bg2;
                                Vector3 dir = target.Position - bg.Position;
                                // Dividing by GameRules.Distance puts the distance in the same
                                // units as the weapon range it is compared with.
                                float distance = dir.Length() / GameRules.Distance;
                                //Check in range and have made no action
                                if (distance < Dice.RollMax(bg.WeaponRange) && !bg.UsedActionThisTurn)
                                {
                                    if (bg.HitPoints > 0 && target.HitPoints > 0)
                                    {
                                        List<BrickGroup> shooters = new List<BrickGroup>();
                                        shooters.Add(bg);
                                        // The attack is resolved for this single shooter, so its
                                        // result is element 0.
                                        List<GameRules.AttackResults> myshots = GameRules.Attack(Battle, shooters, target, null);

                                        GameRules.AttackResults aresult = myshots[0];
                                        GameRules.AttackSounds(Army.Game.Content, aresult.Result, bg.WeaponSound);

                                        if (aresult.Result == GameRules.AttackResult.Hit)
                                        {
                                            // The hit is applied here, then the result is shown on
                                            // the HUD for every shot, hit or miss.
                                            target.Hit(null, 1f);
                                        }

                                        Battle.ShowHudActionResult(aresult);
                                    }
                                }//Can shoot                                
                            }
                        }
                    }
                }
            }
        }
    }
}
