using System;
using System.Text;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Struct for storing multi-part hashkeys, such as surrogate and natural keys, which
    /// simplifies cache storage and represents an equatable struct for lookups or sorting.
    /// </summary>
    public struct KeyStruct : IComparable
    {
        /// <summary>
        /// Built from a null key, so its hash code is 0; default(KeyStruct) has the same fields and
        /// therefore equals it.
        /// </summary>
        private static KeyStruct _nullKeyStruct = new KeyStruct(null);
        /// <summary>
        /// Property returns a NullKeyStruct, which can be useful for comparison.
        /// </summary>
        public static KeyStruct NullKeyStruct { get { return _nullKeyStruct;} }

        private int _hashCode;
        private byte[] _key;

        /// <summary>
        /// Constructor accepts a byte array key component of variable length.
        /// </summary>
        /// <param name="key"></param>
        public KeyStruct(byte[] key)
        {
            // The array is kept by reference and hashed once here, so changing its bytes
            // afterwards leaves the stored hash code out of step with the contents.
            _key = key;
            if (_key != null)
            {
                _hashCode = (int)SSISUtility.Hashing.Hash(_key);
            }
            else
            {
                _hashCode = 0;
            }
        }

        /// <summary>
        /// Returns a hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return _hashCode;
        }

        /// <summary>
        /// Debug routine prints the key to a human readable string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (_key == null)
            {
                return "NullKeyStruct";
            }

            StringBuilder result = new StringBuilder();

            for (int i = 0; i < _key.Length; i++)
            {
                result.Append(string.Format(new BinaryFormatter(), "{0:H}", _key[i]));
            }

            return result.ToString();
        }

        /// <summary>
        /// Used for ordering.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            int result = 0;
            // Unboxing throws InvalidCastException for any other type and NullReferenceException
            // for null.
            KeyStruct right = (KeyStruct)obj;

            // Null compare
            if (_key == null && right._key == null)
            {
                result = 0;
            }
            else if (_key == null || right._key == null)
            {
                // A null key sorts before every non-null key, including an empty array.
                result = _key == null ? -1 : 1;
            }
            else
            {
                // Length compare
                result = _key.Length - right._key.Length;

                // Byte-by-byte comparison
                if (result == 0)
                {
                    // Reached only for equal lengths, so both arrays are indexed in range. Because
                    // length is compared first, {0xFF} sorts before {0x00, 0x00}.
                    for (int i = 0; i < _key.Length; i++)
                    {
                        result = _key[i].CompareTo(right._key[i]);
                        if (result != 0)
                        {
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Basis of many operations.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            // Optimization, compare only hash codes
            if (obj is KeyStruct && _hashCode != ((KeyStruct)obj)._hashCode) { return false; }

            // Objects that are not KeyStruct skip the hash check and reach CompareTo, whose cast
            // throws instead of returning false.
            return (this.CompareTo(obj) == 0);
        }

        /// <summary>
        /// Optimized equals operator.
        /// </summary>
        /// <param name="LHS"></param>
        /// <param name="RHS"></param>
        /// <returns></returns>
        public static bool operator ==(KeyStruct LHS, KeyStruct RHS)
        {
            // Optimization, compare only hash codes
            if (LHS._hashCode != RHS._hashCode) { return false; }

            // Equal hash codes do not prove equality, so a match still needs the full comparison.
            // The shortcut relies on equal bytes always giving equal hashes.
            return (LHS.CompareTo(RHS) == 0);
        }

        /// <summary>
        /// Optimized not-equals operator.
        /// </summary>
        /// <param name="LHS"></param>
        /// <param name="RHS"></param>
        /// <returns></returns>
        public static bool operator !=(KeyStruct LHS, KeyStruct RHS)
        {
            // Optimization, compare only hash codes
            if (LHS._hashCode != RHS._hashCode) { return true; }

            return !(LHS.CompareTo(RHS) == 0);
        }
    }
}
