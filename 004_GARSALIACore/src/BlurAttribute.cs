/*
 * Tags a type with an integer Id and a Schema number. The Id is either given directly or hashed
 * from a key, with each character weighted by a power of 63 set by its position.
 */
using System;

namespace GARSALIA.Core
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct |
                    AttributeTargets.Enum, Inherited = false)]
    public class BlurAttribute : Attribute
    {
        public int Schema { get; }
        public int Id { get; }

        public BlurAttribute(string key, int schema = 0)
        {
            Id = HashKey(key);
            Schema = schema;
        }

        public BlurAttribute(int id, int schema = 0)
        {
            Id = id;
            Schema = schema;
        }

        /// <summary>Hash a blur schema key.</summary>
        /// <returns>Hashed key</returns>
        public static int HashKey(string key)
        {
            // An empty key hashes to 0.
            var val = 0;
            var i = 0u;
            foreach (var che in key)
            {
                // This check comes first, so non-ASCII digits or letters above 'z' are rejected
                // before the char.Is checks could accept them.
                if (che > 'z')
                    throw new ArgumentOutOfRangeException("key",
                        "Each character in the Blur key must be 0-9, _, a-z, or A-Z.");

                int t;
                // Digits map to 1-10, A-Z to 11-36, '_' to 37 and a-z to 38-63; for example, "a1"
                // gives 38*1 + 2*63 = 164.
                if (char.IsDigit(che))
                    t = che - (int) '/';
                else if (char.IsUpper(che))
                    t = che - (int) '6';
                else if (char.IsLower(che))
                    t = che - (int) ';';
                else if (che == '_')
                    t = 37;
                else
                    throw new ArgumentOutOfRangeException("key",
                        "Each character in the Blur key must be 0-9, _, a-z, or A-Z.");

                // Exponents run 0-7 and then cycle through 2-7, so the ninth character is weighted
                // like the third.
                if (i == 8U)
                    i = 2U;
                val += t * IntPow(63, i);
                ++i;
            }

            return val;
        }

        /// <summary>
        /// Exponentiation by squaring: for pow 5 (binary 101), result takes x, then x^4, giving
        /// x^5.
        /// </summary>
        private static int IntPow(int x, uint pow)
        {
            var result = 1;
            while (pow != 0U)
            {
                if ((pow & 1U) == 1U)
                    result *= x;
                x *= x;
                pow >>= 1;
            }

            return result;
        }
    }
}
