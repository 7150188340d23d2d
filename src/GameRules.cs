/*
 * Applies the movement and combat rules. CheckMove tests a proposed position against the map edge
 * and against every living unit of every army. Attack resolves several attackers against one
 * defender. CanAttack drops units that already acted or whose range roll falls short, and
 * SkillRoll rolls to hit. The damage of all hits is then summed and set against a single armour
 * roll, and each attacker's outcome and dice text go into its own AttackResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace BrikWars
{
    public static class GameRules
    {
        /// <summary>
        /// World distance per range unit, so a target 270 away is 3 units off.
        /// </summary>
        public const float Distance = 90f;

        /// <summary>
        /// The unit sits at pos only while collisions are tested and is then put back, so it keeps
        /// its place whatever the answer. Dead units and the unit itself are ignored.
        /// </summary>
        public static bool CheckMove(Battle battle, BrickGroup unit, Vector3 pos, Scenario scenario, GamePhase GamePhase)
        {
            if (!scenario.Terrain.HeightMap.OnMap(pos))
            {
                return false;
            }

            Vector3 orig = unit.Position;
            unit.Position = pos;
            bool hit = false;
            foreach (Army a in battle.armies)
            {
                foreach (BrickGroup u in a.Units)
                {
                    if (!unit.Equals(u) && u.HitPoints > 0 && unit.CheckCollision(u))
                    {
                        hit = true;
                    }
                }
            }

            unit.Position = orig;
            if (hit)
            {
                return false;
            }
            return true;
        }

        public enum AttackResult { ActionAlready, OutOfRange, OK, Missed, Armour, Hit }

        public class AttackResults
        {
            public BrickGroup Attacker;
            public BrickGroup Defender;
            public ModelMesh DefenderMesh;
            /// <summary>
            /// CanAttack sets OK or a failure, and SkillRoll then turns OK into Missed or Hit.
            /// </summary>
            public GameRules.AttackResult Result = GameRules.AttackResult.OutOfRange;
            public string Text = "";
            public int Damage;
        }

        /// <summary>
        /// Orders by the text of the result's hash code followed by the attacker's text, so results
        /// group by kind, with Missed before Hit, and any hit ends up last.
        /// </summary>
        class AttackResultsSorter : Comparer<AttackResults>
        {
            public override int Compare(AttackResults x, AttackResults y)
            {
                string xa, ya;
                xa = x.Result.GetHashCode().ToString() + x.Attacker;
                ya = y.Result.GetHashCode().ToString() + y.Attacker;
                return xa.CompareTo(ya);                
            }
        }

        /// <summary>
        /// An attacker that passes CanAttack spends its action and rolls to hit; the others keep
        /// OutOfRange or ActionAlready and spend nothing.
        /// </summary>
        public static List<AttackResults> Attack(Battle battle, List<BrickGroup> attackers, BrickGroup defender, ModelMesh targetMesh)
        {
            List<AttackResults> results = new List<AttackResults>();

            AttackResults thisAttack;
            foreach (BrickGroup attacker in attackers)
            {
                thisAttack = CanAttack(attacker, defender);
                thisAttack.DefenderMesh = targetMesh;

                if (thisAttack.Result != AttackResult.OutOfRange && thisAttack.Result != AttackResult.ActionAlready)
                {
                    attacker.UseAction();
                    SkillRoll(ref thisAttack, targetMesh);
                }
                
                results.Add(thisAttack);
            }

            //sort by result, so missed attacks come first
            results.Sort(new AttackResultsSorter());

            //damage roll-off
            int damageTotal = 0;
            foreach (AttackResults attack in results)
            {
                if (attack.Result == GameRules.AttackResult.Hit)
                {
                    // Damage is rolled only for hits, and the rolls are summed so the armour test
                    // below is made once for the whole group.
                    int rolled = Dice.Roll(attack.Attacker.WeaponDamage);
                    attack.Text += ", Dmg:";
                    if (attack.Attacker.WeaponDamage.Contains("d"))
                    {
                        attack.Text += attack.Attacker.WeaponDamage + "=";
                    }
                    attack.Text += rolled;
                    damageTotal += rolled;
                }
            }

            if (damageTotal > 0)
            {
                int rolledArmour;
                string armourDice;
                // A targeted mesh is tested against ComponentArmour, and a whole-unit attack
                // against Armour.
                if (targetMesh != null)
                {
                    armourDice = defender.ComponentArmour;
                }
                else
                {
                    armourDice = defender.Armour;
                }

                rolledArmour = Dice.Roll(armourDice);
                // The total and the armour roll are appended to the text of the last sorted
                // result; damageTotal > 0 guarantees at least one result exists.
                AttackResults lastAttack = results[results.Count - 1];
                lastAttack.Text += " Tot: " + damageTotal + " vs ";
                if (armourDice.Contains("d"))
                {
                    lastAttack.Text += armourDice + "=";
                }
                lastAttack.Text += rolledArmour;

                // Ties go to the armour: hits of 3 and 2 total 5, which beats an armour roll of 4
                // but not a roll of 5, and on failure every hit is relabelled Armour.
                if (damageTotal <= rolledArmour)
                {
                    foreach (AttackResults attack in results)
                    {
                        if (attack.Result == GameRules.AttackResult.Hit)
                        {
                            attack.Result = GameRules.AttackResult.Armour;
                        }
                    }
                }
                else
                {
                    lastAttack.Damage = 1; //could potentially apply more than 1
                }
            }

            return results;
        }

        /// <summary>
        /// The size bonus is Size / 2 for the whole unit, or the targeted mesh's bounding radius /
        /// 180, both rounded down; for example Size 5 gives 2, and a radius of 400 gives 2.
        /// </summary>
        static void SkillRoll(ref AttackResults thisAttack, ModelMesh thisMesh)
        {
            int targetSize;
            if (thisMesh == null)
            {
                targetSize = (int)Math.Floor(thisAttack.Defender.Size / 2f);
            }
            else
            {
                targetSize = (int)Math.Floor(thisMesh.BoundingSphere.Radius / 180);
            }

            // Adds one point if the attacker has not moved since its turn began.
            int moveMod = (thisAttack.Attacker.Position - thisAttack.Attacker.PosAtStartOfTurn).Length() == 0 ? 1 : 0;

            int attackerRoll = Dice.Roll(thisAttack.Attacker.Skill);
            // The number to beat is a roll of the attacker's own WeaponSkill dice.
            int defenderRoll = Dice.Roll(thisAttack.Attacker.WeaponSkill);
            thisAttack.Text = "Skill:";
            if (thisAttack.Attacker.Skill.Contains("d"))
            {
                thisAttack.Text += thisAttack.Attacker.Skill + "=";
            }
            thisAttack.Text += attackerRoll;

            // The bonus is shown only when it is non-zero; skill 1d6 rolling 4 with size 2 and no
            // move, against a plain weapon skill of 6, reads Skill:1d6=4+3 vs 6.
            if (targetSize != 0 || moveMod != 0) thisAttack.Text += "+" + (targetSize + moveMod);

            thisAttack.Text += " vs ";

            if (thisAttack.Attacker.WeaponSkill.Contains("d"))
            {
                thisAttack.Text += thisAttack.Attacker.WeaponSkill + "=";
            }
            thisAttack.Text += defenderRoll;

            // Equal totals hit: 4+2+1 = 7 hits against 7 and misses against 8.
            if (attackerRoll + targetSize + moveMod < defenderRoll)
            {
                thisAttack.Result = AttackResult.Missed;
            }
            else
            {
                thisAttack.Result = AttackResult.Hit;
            }
        }

        /// <summary>
        /// Range is re-rolled on each attempt, so at 2.5 units a roll of 3 is in range, while a
        /// roll of 2 is out of range and reported as 3 units away.
        /// </summary>
        private static AttackResults CanAttack(BrickGroup attacker, BrickGroup defender)
        {
            AttackResults results = new AttackResults();
            results.Attacker = attacker;
            results.Defender = defender;

            results.Result = AttackResult.OK;
            if (attacker.UsedActionThisTurn)
            {
                results.Result = AttackResult.ActionAlready;
                return results;
            }
            Vector3 dist = defender.Position - attacker.Position;
            float dist2 = dist.Length() / Distance;
            if (Dice.Roll(attacker.WeaponRange) < dist2)
            {
                results.Text = Math.Ceiling(dist2) + " units away";
                results.Result = AttackResult.OutOfRange;
                return results;
            }
            return results;
        }


        /// <summary>
        /// OK and any unlisted value give an empty string.
        /// </summary>
        public static string CombatResultString(AttackResult result)
        {
            switch (result)
            {
                case AttackResult.ActionAlready:
                    return "Already used action";
                case AttackResult.Armour:
                    return "Hit armour";
                case AttackResult.Hit:
                    return "Hit!";
                case AttackResult.Missed:
                    return "Missed";
                case AttackResult.OutOfRange:
                    return "Out of range";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only Missed, Armour and Hit make a sound. A miss plays the weapon's own sound, and a
        /// null weaponSound plays nothing. The effect is loaded from Audio/ through the given
        /// manager on each call.
        /// </summary>
        public static void AttackSounds(ContentManager content, AttackResult result, string weaponSound)
        {
            string soundName;
            switch (result)
            {
                case AttackResult.Missed:
                    soundName = weaponSound;
                    break;
                case AttackResult.Armour:
                    soundName = "thud";
                    break;
                case AttackResult.Hit:
                    soundName = "giggle";
                    break;
                default:
                    return;
            }

            if (soundName != null)
            {
                SoundEffect sound = content.Load<SoundEffect>("Audio/" + soundName);
                sound.Play();
            }
        }

    }
}
