using System;
using System.Text;

namespace StringLeakTest
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// There are sixteen digit symbols, so base_val must be between 2 and 16.
        /// </summary>
        static readonly char[] ms_digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        
        /// <summary>
        /// Used by the float overloads that take no decimal_places.
        /// </summary>
        static readonly uint ms_default_decimal_places = 5u;
        static readonly char ms_default_pad_char = '0';

        /// <summary>
        /// Concatenates an unsigned integer string representation to this instance.
        /// </summary>
        /// <param name="uint_val">The unsigned integer value to concatenate to this instance.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char, uint base_val)
        {
            // Works in place: appends max(pad_amount, digit count) pad chars, then overwrites the
            // last digit_count of them from the right. For example, 255 in base 16 with pad 4
            // gives 0000, then 00FF.
            uint digit_count = 0;

            // Count the number of digits
            uint u = uint_val;
            // The do-while makes zero count as one digit, so it prints as 0.
            do
            {
                u /= base_val;
                // Count up the len
                digit_count++;
            }
            while (u > 0);

            // Pad the front as requested
            string_builder.Append(pad_char, (int)Math.Max(pad_amount, digit_count));

            // Append digit chars in reverse order fast
            int ix = string_builder.Length;
            while (digit_count > 0)
            {
                --ix;
                string_builder[ix] = ms_digits[uint_val % base_val];
                uint_val /= base_val;
                --digit_count;
            }
            return string_builder;
        }

        /// <returns>A reference to this instance after the append operation has completed.</returns>
        /// <param name="uint_val">The unsigned integer value to append.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val)
        {
            Concat(string_builder, uint_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <returns>A reference to this instance after the append operation has completed.</returns>
        /// <param name="uint_val">The unsigned integer value to append.</param>
        /// <param name="pad_amount">the minimum amount of characters to pad the string to</param>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount)
        {
            Concat(string_builder, uint_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        /// <returns>A reference to this instance after the append operation has completed.</returns>
        /// <param name="uint_val">The unsigned integer value to append.</param>
        /// <param name="pad_amount">the minimum amount of characters to pad the string to</param>
        /// <param name="pad_char">the charater to pad the string with</param>
        public static StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, uint_val, pad_amount, pad_char, 10);
            return string_builder;
        }

        /// <summary>
        /// The sign goes before the padding, and pad_amount counts digits only, so -42 with pad 5
        /// gives -00042.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char, uint base_val)
        {
            if (int_val < 0)
            {
                string_builder.Append('-');
                // Negate without overflow: for Int32.MinValue the unchecked result
                // wraps back to Int32.MinValue, whose uint cast is the correct magnitude.
                uint uint_val = (uint)(-1 - int_val + 1);
                Concat(string_builder, uint_val, pad_amount, pad_char, base_val);
            }
            else
            {
                Concat(string_builder, (uint)int_val, pad_amount, pad_char, base_val);
            }
            return string_builder;
        }

        public static StringBuilder Concat(this StringBuilder string_builder, int int_val)
        {
            Concat(string_builder, int_val, 0, ms_default_pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount)
        {
            Concat(string_builder, int_val, pad_amount, ms_default_pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, int_val, pad_amount, pad_char, 10);
            return string_builder;
        }

        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount, char pad_char)
        {
            if (decimal_places == 0)
            {
                int int_val;

                // With no decimal places the value rounds half away from zero: 2.5 gives 3 and
                // -2.5 gives -3.
                if (float_val >= 0.0f)
                {
                    int_val = (int)(float_val + 0.5f);
                }
                else
                {
                    int_val = (int)(float_val - 0.5f);
                }

                Concat(string_builder, int_val, pad_amount, pad_char);
            }
            else
            {
                // The cast truncates toward zero, so -0.25 gives 0 and the sign is added by hand,
                // giving -0.25 rather than 0.25.
                int int_val = (int)float_val;

                // The fraction is scaled by 10^decimal_places, rounded, then zero-padded to that
                // width to keep leading zeros. For example, 3.05 with 2 places gives 5, printed as
                // 05.
                float remainder = Math.Abs(float_val - int_val);
                uint fraction_digits = decimal_places;
                float scale = 1.0f;

                // Perform a manual power function
                do
                {
                    // Runs exactly decimal_places times, because the zero case took the other
                    // branch.
                    remainder *= 10;
                    scale *= 10;
                    decimal_places--;
                }
                while (decimal_places > 0);

                remainder += 0.5f;

                // A fraction that rounds up to a whole unit carries into the integer part.
                if (remainder >= scale)
                {
                    remainder -= scale;
                    int_val += (float_val < 0.0f) ? -1 : 1;
                }

                if (int_val == 0 && float_val < 0.0f)
                {
                    string_builder.Append('-');
                }
                // pad_amount pads the integer part only.
                Concat(string_builder, int_val, pad_amount, pad_char);
                string_builder.Append('.');

                Concat(string_builder, (uint)remainder, fraction_digits, '0');
            }
            return string_builder;
        }
        /// <returns>A reference to this instance after the append operation has completed.</returns>
        /// <param name="float_val">The floating point value to concatenate to this instance.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val)
        {
            Concat(string_builder, float_val, ms_default_decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        /// <returns>A reference to this instance after the append operation has completed.</returns>
        /// <param name="float_val">The floating point value to concatenate to this instance.</param>
        /// <param name="decimal_places">The number of decimal places to display for the fraction component.</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places)
        {
            Concat(string_builder, float_val, decimal_places, 0, ms_default_pad_char);
            return string_builder;
        }

        /// <returns>A reference to this instance after the append operation has completed.</returns>
        /// <param name="float_val">The floating point value to concatenate to this instance.</param>
        /// <param name="decimal_places">The number of decimal places to display for the fraction component.</param>
        /// <param name="pad_amount">the minimum amount of characters to pad the string to</param>
        public static StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount)
        {
            Concat(string_builder, float_val, decimal_places, pad_amount, ms_default_pad_char);
            return string_builder;
        }
    }
};
