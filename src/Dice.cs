using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography;

namespace BrikWars
{
    public static class Dice
    {       
        static RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider();
        static byte[] randomNumber = new byte[2];

        /// <summary>
        /// Take a string formated as XdY + A and roll it for the apropriate result
        /// </summary>
        /// <param name="dice"></param>
        /// <returns></returns>
        public static int Roll(string dice)
        {
            int count = 0, type = 0, adjustment = 0;
            bool ok = Parse(dice, ref count, ref type, ref adjustment);
            // -1 signals a string Parse could not read.
            if (!ok)
                return -1;

            return Roll(count, type, adjustment);
        }

        public static float RollAvg(string dice)
        {
            int count = 0, type = 0, adjustment = 0;
            bool ok = Parse(dice, ref count, ref type, ref adjustment);
            if (!ok)
                return -1.0f;

            return RollAvg(count, type, adjustment);
        }

        public static float RollMin(string dice)
        {
            int count = 0, type = 0, adjustment = 0;
            bool ok = Parse(dice, ref count, ref type, ref adjustment);
            if (!ok)
                return -1.0f;

            return RollMin(count, type, adjustment);
        }

        public static float RollMax(string dice)
        {
            int count = 0, type = 0, adjustment = 0;
            bool ok = Parse(dice, ref count, ref type, ref adjustment);
            if (!ok)
                return -1.0f;

            return RollMax(count, type, adjustment);
        }

        public static string Scale(string dice, int multiplier)
        {
            string result = "";

            int count = 0, type = 0, adjustment=0;
            Parse(dice, ref count, ref type, ref adjustment);

            // Count and adjustment are scaled and the die type is kept. For example, "2d6+1" times
            // 3 gives "6d6+3", and a flat "4" times 2 gives "8".
            int newcount = multiplier * count;
            int newtype = type;
            int adjust = multiplier * adjustment;

            if (newcount != 0 && newtype != 0)
                result += newcount + "d" + newtype;
            if (adjustment != 0)
            {
                // A "+" is only written after a dice part. Negative values carry their own sign.
                if( newcount != 0 && newtype != 0 && adjust >= 0)
                    result += "+";
                result += adjust;
            }
            return result;
        }

        /// <summary>
        /// For a roll over "count" die of the type "type", sum the result of each roller.
        /// Each time a die rolls the maximum roll, add that result and re-roll

        /// </summary>
        /// <param name="count">Number of dice to roll</param>
        /// <param name="type">Must be 2,4,6,8,10,12,20,100; Number of sides on die</param>
        /// <param name="adjustment">Amount to add after rolling, multiple by the number of units</param>
        /// <returns></returns>
        public static int Roll(int count, int type)
        {
            return Roll(count, type, 0);
        }

        public static int Roll(int count, int type, int adjustment)
        {
            // The adjustment is added once, not once per die.
            int result = adjustment;

            for (int x = 0; x < count; x++)
            {
                int r = Random(type);
                // Exploding die: each maximum roll is added and the die is rolled again, so one
                // die has no upper bound. For example, a d6 rolling 6, 6, 2 gives 14. The type
                // must be at least 2, since Random(1) always returns 1 and this loop would never
                // end.
                while (r == type)
                {
                    result += r;
                    r = Random(type);
                }
                result += r;
            }

            return result;
        }

        public static float RollMin(int count, int type, int adjustment)
        {
            // The minimum is every die showing 1.
            return count + adjustment;
        }

        public static float RollAvg(int count, int type, int adjustment)
        {
            // average roll for a die is (max/2)
            return ((float)count * type/2f) + adjustment;
        }

        public static float RollMax(int count, int type, int adjustment)
        {
            // cause since we're doing crit rolls remove the +1
            return ((float)count * type) + adjustment;
        }

        /// <summary>
        /// Turn a string formatted: X1DY1+A1 into
        /// count: X1
        /// type: Y1
        /// adjust: A1
        /// 
        /// Dice without "d" will be returned as adjust
        /// 
        /// Returns true for strings fotmatted: {[#]DP[{+|-}#]} (no spaces)
        /// Where P is the die type, # = number, {} optional grouping, [] optional item, | or operator
        /// </summary>
        /// <param name="dice"></param>
        /// <param name="count"></param>
        /// <param name="type"></param>
        /// <param name="adjust"></param>
        /// <returns></returns>
        public static bool Parse(string dice, ref int count, ref int type, ref int adjust)
        {
            bool result = true;

            try
            {
                // The die separator is matched in either case.
                int d = dice.IndexOfAny(new char[] { 'D', 'd' });
                if (d == -1)
                {
                    // Without a 'd' the string is a flat number. If TryParse fails it leaves
                    // adjust at 0, and Parse still returns true.
                    int.TryParse(dice, out adjust);
                    count = 0;
                    type = 0;                    
                }
                else
                {
                    int a = dice.IndexOfAny(new char[] { '+', '-' });

                    string dicecount = dice.Substring(0, d);
                    // A leading 'd' means one die, so "d6" gives count 1.
                    count = d == 0 ? 1 : int.Parse(dicecount);

                    if (a == -1)
                    {
                        string dicetype = dice.Substring(d + 1);
                        type = int.Parse(dicetype);
                        adjust = 0;
                    }
                    else
                    {
                        string dicetype = dice.Substring(d + 1, a - d - 1);
                        type = int.Parse(dicetype);
                        // The substring keeps its sign, so "2d6-1" gives count 2, type 6 and
                        // adjust -1.
                        string adjustment = dice.Substring(a);
                        adjust = int.Parse(adjustment);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLog.Write(e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Generate a random number from 1 to a number from 1 to value
        /// </summary>
        /// <param name="value">Largest number that can be returned</param>
        /// <returns></returns>
        public static int Random(int value)
        {
            rnd.GetBytes(randomNumber);
            // The two random bytes form a value from 0 to 65535. For example, bytes [4, 1] give
            // 260. With value 6 that is 260 % 6 + 1 = 3. The value must be positive, since % by
            // zero throws.
            int result = 256 * randomNumber[1] + randomNumber[0];
            return (result % value) + 1;
        }
    }
}
