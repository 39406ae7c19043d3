/*
 * Provides a Crypt extension that replaces each printable ASCII character (32 to 126) with another
 * printable character. The replacement is chosen by a running integer state fed by each earlier
 * replaced character, that character's input and a count of replacements. All other characters
 * keep their place and value. The result is trimmed, so it can be shorter than the input.
 */
using System;

namespace Ixdalin.Ace.ManagedDialogs.Extensions
{
    /// <summary>Extension Methods helper class for System.String type.</summary>
    public static class StringExtensions
    {
        
        private const char _spaceChar = ' ';
        public static string Crypt(this string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            char[] array = input.ToCharArray();
            int num = 0;
            int num2 = 0;
            int length = input.Length;
            for (int i = 0; i < length; i++)
            {
                char c = input[i];
                if (c < 128 && IsPrint(c))
                {
                    num2++;
                    num = (num & int.MaxValue) | ((num << 29) & 3);
                    // The difference is reduced into the range 0 to 94 and then shifted up by 32.
                    // With num 0 and input 'A' (65): 0 - 33 = -33, which MathMOD turns into 62,
                    // giving 94 ('^').
                    c = (char)MathMOD(num % 95 - (c - 32), 95);
                    c = (char)(c + 32);
                    num += num;
                    // The state doubles and then absorbs the output character ORed with the input
                    // character, so each output depends on everything replaced before it.
                    num += (c | input[i]);
                    num += num2;
                    array[i] = (char)(c & 0xFF);
                }
            }
            return new string(array).Trim();
        }

        private static bool IsPrint(int c)
        {
            if (c >= 32 && c <= 126)
            {
                return true;
            }
            return false;
        }
        private static int MathMOD(int value, int mod)
        {
            if (value >= 0)
            {
                return value % mod;
            }
            // The % operator keeps the sign of the dividend, so negative values are shifted up:
            // -33 % 95 is -33, and adding 95 gives 62.
            return (value % mod + mod) % mod;
        }
    }
}
