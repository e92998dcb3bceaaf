/*
 * Classifies an int by its sign. Zero counts as neither, so IsPositive and IsNegative both return
 * false for it and GetSign returns None.
 */
namespace DalnoLin.SSIS
{
    public class PositiveOrNegative
    {
        public enum Sign { Positive, Negative, None };

        public static bool IsPositive(int number)
        {
            return number > 0;
        }

        public static bool IsNegative(int number)
        {
            return number < 0;
        }

        public static Sign GetSign(int number)
        {
            if (number < 0) return Sign.Negative;
            if (number > 0) return Sign.Positive;
            return Sign.None;          
        }
    }
}
