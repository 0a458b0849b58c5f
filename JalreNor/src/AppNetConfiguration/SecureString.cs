using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace AppNetConfiguration
{
    /// <summary>
    /// Holds a string value and converts it to and from an obscured hexadecimal form,
    /// using an XOR chain that starts from a seed and an optional encoding.
    /// </summary>
    public class SecureString
    {
        /// <summary>
        /// The stored string value.
        /// </summary>
        private string obscuredValue;

        /// <summary>
        /// The encoding used for the XOR operation on the string.
        /// </summary>
        private Encoding localEncoding;

        /// <summary>
        /// The seed value that starts the XOR chain on <see cref="localEncoding"/>.
        /// </summary>
        private byte localSeed;

        /// <summary>
        /// Gets the obscured hexadecimal form of the value, or sets the value from such a form.
        /// </summary>
        public string SecureValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (string.IsNullOrEmpty(obscuredValue))
                    return string.Empty;

                return ToInsecureString(obscuredValue, localSeed, localEncoding);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                obscuredValue = TryParse(value, localEncoding, localSeed, out SecureString secureString) ? secureString.obscuredValue : string.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureString"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureString()
        {
            obscuredValue = string.Empty;
            localEncoding = Encoding.UTF8;
            localSeed = 6;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureString"/> class with the specified value.
        /// </summary>
        /// <param name="value">The string to be stored.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureString(string value)
        {
            obscuredValue = value;
            localEncoding = Encoding.UTF8;
            localSeed = 6;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureString"/> class with the specified value and encoding.
        /// </summary>
        /// <param name="value">The string to be stored.</param>
        /// <param name="encoding">The encoding to be used.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureString(string value, Encoding encoding)
        {
            obscuredValue = value;
            localEncoding = encoding;
            localSeed = 6;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureString"/> class with the specified value and seed.
        /// </summary>
        /// <param name="value">The string to be stored.</param>
        /// <param name="seed">The seed value used for obscuring the string.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureString(string value, byte seed)
        {
            obscuredValue = value;
            localEncoding = Encoding.UTF8;
            localSeed = seed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureString"/> class with the specified value, encoding, and seed.
        /// </summary>
        /// <param name="value">The string to be stored.</param>
        /// <param name="encoding">The encoding to be used.</param>
        /// <param name="seed">The seed value used for obscuring the string.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecureString(string value, Encoding encoding, byte seed)
        {
            obscuredValue = value;
            localEncoding = encoding;
            localSeed = seed;
        }

        /// <summary>
        /// Obscures a string by chaining an XOR operation over its encoded bytes, starting from the seed,
        /// and returns the result as a hexadecimal string.
        /// </summary>
        /// <param name="value">The string to be obscured.</param>
        /// <param name="seed">The seed that starts the XOR chain.</param>
        /// <param name="encoding">The encoding to be used in the transformation process.</param>
        /// <returns>The hexadecimal obscured value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToInsecureString(string value, byte seed, Encoding encoding)
        {
            byte[] bytes = encoding.GetBytes(value);
            byte key = seed;
            List<byte> result = new List<byte>();

            for (int i = 0; i < bytes.Count(); i++)
            {
                key = (byte)(bytes[i] ^ key);
                result.Add(key);
            }
            return BitConverter.ToString(result.ToArray()).Replace("-", "");
        }

        /// <summary>
        /// Converts a hexadecimal obscured value back to its original string by reversing the XOR chain,
        /// using the specified seed and encoding.
        /// </summary>
        /// <param name="value">The hexadecimal obscured value.</param>
        /// <param name="seed">The seed that started the XOR chain.</param>
        /// <param name="encoding">The encoding to be used in the transformation process.</param>
        /// <returns>The original string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ToSecureString(string value, byte seed, Encoding encoding)
        {
            byte[] bytes = Enumerable.Range(0, value.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(value.Substring(x, 2), 16))
                .ToArray();
            List<byte> result = new List<byte>();

            for (int i = bytes.Count() - 1; i >= 0; i--)
            {
                byte key;
                if (i > 0)
                    key = bytes[i - 1];
                else
                    key = seed;

                result.Insert(0, (byte)(bytes[i] ^ key));
            }
            return encoding.GetString(result.ToArray());
        }

        /// <summary>
        /// Converts the specified hexadecimal obscured value to its <see cref="SecureString"/> equivalent.
        /// </summary>
        /// <param name="value">The hexadecimal obscured value to convert.</param>
        /// <returns>The <see cref="SecureString"/> holding the original value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SecureString Parse(string value)
        {
            return Parse(value, Encoding.UTF8, 6);
        }

        /// <summary>
        /// Converts the specified hexadecimal obscured value to its <see cref="SecureString"/> equivalent.
        /// </summary>
        /// <param name="value">The hexadecimal obscured value to convert.</param>
        /// <param name="encoding">The encoding to be used in the transformation process.</param>
        /// <returns>The <see cref="SecureString"/> holding the original value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SecureString Parse(string value, Encoding encoding)
        {
            return Parse(value, encoding, 6);
        }

        /// <summary>
        /// Converts the specified hexadecimal obscured value to its <see cref="SecureString"/> equivalent.
        /// </summary>
        /// <param name="value">The hexadecimal obscured value to convert.</param>
        /// <param name="seed">The seed value used for obscuring the string.</param>
        /// <returns>The <see cref="SecureString"/> holding the original value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SecureString Parse(string value, byte seed)
        {
            return Parse(value, Encoding.UTF8, seed);
        }

        /// <summary>
        /// Converts the specified hexadecimal obscured value to its <see cref="SecureString"/> equivalent.
        /// </summary>
        /// <param name="value">The hexadecimal obscured value to convert.</param>
        /// <param name="encoding">The encoding to be used in the transformation process.</param>
        /// <param name="seed">The seed value used for obscuring the string.</param>
        /// <returns>The <see cref="SecureString"/> holding the original value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SecureString Parse(string value, Encoding encoding, byte seed) => new SecureString(ToSecureString(value, seed, encoding), encoding, seed);

        /// <summary>
        /// Attempts to convert the specified string representation of a SecureString equivalent to its <see cref="SecureString"/> equivalent
        /// and returns a value that indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="value">A string containing a SecureString value to convert.</param>
        /// <param name="output">SecureString contains the value that was parsed, if the parse operation succeeded.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse(string value, out SecureString output)
        {
            try
            {
                output = string.IsNullOrEmpty(value) ? new SecureString() : Parse(value);
                return !string.IsNullOrEmpty(value);
            }
            catch
            {
                output = new SecureString();
                return false;
            }
        }

        /// <summary>
        /// Attempts to convert the specified string representation of a SecureString equivalent to its <see cref="SecureString"/> equivalent
        /// and returns a value that indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="value">A string containing a SecureString value to convert.</param>
        /// <param name="encoding">The encoding to be used in the transformation process.</param>
        /// <param name="output">SecureString contains the value that was parsed, if the parse operation succeeded.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse(string value, Encoding encoding, out SecureString output)
        {
            try
            {
                output = string.IsNullOrEmpty(value) ? new SecureString() : Parse(value, encoding);
                return !string.IsNullOrEmpty(value);
            }
            catch
            {
                output = new SecureString();
                return false;
            }
        }

        /// <summary>
        /// Attempts to convert the specified string representation of a SecureString equivalent to its <see cref="SecureString"/> equivalent
        /// and returns a value that indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="value">A string containing a SecureString value to convert.</param>
        /// <param name="seed">The seed value used for obscuring the string.</param>
        /// <param name="output">SecureString contains the value that was parsed, if the parse operation succeeded.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse(string value, byte seed, out SecureString output)
        {
            try
            {
                output = string.IsNullOrEmpty(value) ? new SecureString() : Parse(value, seed);
                return !string.IsNullOrEmpty(value);
            }
            catch
            {
                output = new SecureString();
                return false;
            }
        }

        /// <summary>
        /// Attempts to convert the specified string representation of a SecureString equivalent to its <see cref="SecureString"/> equivalent
        /// and returns a value that indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="value">A string containing a SecureString value to convert.</param>
        /// <param name="encoding">The encoding to be used in the transformation process.</param>
        /// <param name="seed">The seed value used for obscuring the string.</param>
        /// <param name="output">SecureString contains the value that was parsed, if the parse operation succeeded.</param>
        /// <returns>true if value was converted successfully; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse(string value, Encoding encoding, byte seed, out SecureString output)
        {
            try
            {
                output = string.IsNullOrEmpty(value) ? new SecureString() : Parse(value, encoding, seed);
                return !string.IsNullOrEmpty(value);
            }
            catch
            {
                output = new SecureString();
                return false;
            }
        }

        /// <summary>
        /// Returns the stored string value of the SecureString instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => obscuredValue;

        /// <summary>
        /// Implicitly converts a string to a <see cref="SecureString"/>.
        /// </summary>
        /// <param name="param">The string to convert.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator SecureString(string param) => new SecureString(param);

        /// <summary>
        /// Implicitly converts a <see cref="SecureString"/> to a string.
        /// </summary>
        /// <param name="param">The <see cref="SecureString"/> to convert.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator string(SecureString param) => param.obscuredValue;
    }
}
