/*
 * Classifies an integer as positive, negative or zero.
 */
using System.Data.SqlTypes;

namespace DalnoLin.SSIS
{
    public class PositiveOrNegative
    {

        public enum Sign { Positive, Negative, None };

        /// <summary>
        /// Zero is neither positive nor negative, so both tests return false for it.
        /// </summary>
        public static bool IsPositive(int number)
        {
            return number > 0;
        }

        public static bool IsNegative(int number)
        {
            return number < 0;
        }

        /// <summary>
        /// For example, -5 gives Negative, 7 gives Positive and 0 gives None.
        /// </summary>
        public static PositiveOrNegative.Sign GetSign(int number)
        {
            if (number < 0)
            {
                return Sign.Negative;
            }
            else if (number > 0)
            {
                return Sign.Positive;
            }
            else
            {
                // number = 0
                return Sign.None;
            }
        }
    }
}
