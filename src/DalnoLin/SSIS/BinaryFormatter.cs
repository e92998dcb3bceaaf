/*
 * Renders integer values as space-separated groups of binary, octal or hexadecimal digits, one
 * group per byte. GetFormat returns this object when asked for an ICustomFormatter, so
 * string.Format routes each argument to Format. Format picks the base from the format letter and
 * otherwise defers to the value's own formatting.
 */
using System;
using System.Globalization;

namespace DalnoLin.SSIS
{
    public class BinaryFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }

            return null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            int numBase = 0;
            string real_format = string.Empty;
            if (!string.IsNullOrEmpty(format))
            {
                // Only the first character chooses the base, so "B4" acts like "B".
                real_format = format.Length > 1 ? format.Substring(0, 1) : format;
            }

            switch (real_format.ToUpper())
            {
                case "B":
                    numBase = 2;
                    break;
                case "O":
                    numBase = 8;
                    break;
                case "H":
                    numBase = 16;
                    break;
                default:
                    // Any other letter, including an empty format, passes the whole format string
                    // and provider to the value's own ToString; null becomes an empty string.
                    if (arg is IFormattable)
                    {
                        return ((IFormattable)arg).ToString(format, formatProvider);
                    }
                    else if (arg != null)
                    {
                        return arg.ToString();
                    }
                    else
                    {
                        return string.Empty;
                    }
            }

            byte[] byteArray;

            if (arg is SByte)
            {
                // Going through "X2" keeps the two's-complement bits: -1 gives "FF", which parses
                // to byte 255.
                byteArray = new byte[] { byte.Parse(((SByte)arg).ToString("X2"), NumberStyles.HexNumber) };
            }
            else if (arg is Byte)
            {
                byteArray = new byte[] { (Byte)arg };
            }
            else if (arg is Int16)
            {
                byteArray = BitConverter.GetBytes((Int16)arg);
            }
            else if (arg is Int32)
            {
                byteArray = BitConverter.GetBytes((Int32)arg);
            }
            else if (arg is Int64)
            {
                byteArray = BitConverter.GetBytes((Int64)arg);
            }
            else if (arg is UInt16)
            {
                byteArray = BitConverter.GetBytes((UInt16)arg);
            }
            else if (arg is UInt32)
            {
                byteArray = BitConverter.GetBytes((UInt32)arg);
            }
            else if (arg is UInt64)
            {
                byteArray = BitConverter.GetBytes((UInt64)arg);
            }
            else
            {
                throw (new ArgumentException(string.Format("BinaryFormatter does not support the {0} value {1}.", arg == null ? "null" : arg.GetType().Name, arg)));
            }

            string retVal = string.Empty;

            // BitConverter follows machine byte order, so reading from the last byte puts the high
            // byte first on little-endian systems: Int16 258 gives bytes {2, 1}, and "B" yields
            // "00000001 00000010".
            for (int i = byteArray.GetUpperBound(0); i >= byteArray.GetLowerBound(0); i--)
            {
                string set = Convert.ToString(byteArray[i], numBase);
                if (numBase == 2)
                {
                    set = (new string('0', 8 - set.Length) + set);
                }
                else if (numBase == 8)
                {
                    // Octal groups are padded to four digits, so 8 becomes "0010".
                    set = (new string('0', 4 - set.Length) + set);
                }
                else
                {
                    set = (new string('0', 2 - set.Length) + set);
                }
                retVal += (set + " ");
            }

            // Trim drops the space appended after the final group.
            return retVal.Trim();
        }
    }
}
