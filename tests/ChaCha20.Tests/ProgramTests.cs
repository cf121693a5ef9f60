/*
 * Runs the ChaCha20 console program in-process and parses its "label: value" output to check its
 * results. One test decrypts the printed ciphertext with .NET's ChaCha20Poly1305 using the printed
 * key, one checks the defaults, and one checks error output for bad arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace ChaCha20.Tests
{
    public class ProgramTests
    {
        // Runs the program's own entry point and returns its printed lines as label -> value.
        private static ILookup<string, string> Run(params string[] args)
        {
            StringWriter output = new();
            TextWriter original = Console.Out;
            Console.SetOut(output);
            try
            {
                // The string array is wrapped in an object array so that it binds to the entry
                // point's single args parameter.
                Assembly.Load("ChaCha20").EntryPoint!.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(original);
            }

            // Splitting at the first colon only keeps colons inside values. A missing label yields
            // an empty sequence, which the error test relies on.
            return output.ToString().Split('\n').Select(line => line.Split(':', 2)).Where(parts => parts.Length == 2)
                .ToLookup(parts => parts[0].Trim(), parts => parts[1].Trim());
        }

        [Fact]
        public void CipherDecryptsToMessageUnderPrintedKey()
        {
            var printed = Run("Attack at dawn", "header", "0F0E0D0C0B0A090807060504");
            // Only the first space-separated token of the Key line is hex.
            byte[] key = Convert.FromHexString(printed["Key"].Single().Split(' ')[0]);
            byte[] cipher = Convert.FromHexString(printed["Cipher (hex)"].Single());
            byte[] plain = new byte[cipher.Length - 16];

            using System.Security.Cryptography.ChaCha20Poly1305 reference = new(key);
            // The last 16 bytes are the Poly1305 tag, so the 14-byte message gives a 30-byte
            // cipher. Decrypt throws if the tag or the header does not match.
            reference.Decrypt(Convert.FromHexString("0F0E0D0C0B0A090807060504"), cipher[..^16], cipher[^16..], plain,
                Encoding.UTF8.GetBytes("header"));

            Assert.Equal("Attack at dawn", Encoding.UTF8.GetString(plain));
            Assert.Equal(cipher, Convert.FromBase64String(printed["Cipher (Base64)"].Single()));
            Assert.Equal("Attack at dawn", printed["Plain"].Single());
        }

        [Fact]
        public void NoArgumentsUsesDefaults()
        {
            var printed = Run();

            Assert.Equal("Hello", printed["Message"].Single());
            Assert.Equal("000102030405060708090A0B", printed["IV"].Single());
            Assert.Matches("^[0-9A-F]{64} ", printed["Key"].Single());
            Assert.Equal("Hello", printed["Plain"].Single());
        }

        /// <summary>
        /// With an empty expected message, StartsWith accepts any Error text.
        /// </summary>
        [Theory]
        [InlineData("000102030405060708090A0B", "128", "Key must be 256 bits")]
        [InlineData("0001", "256", "")]
        public void BadInputPrintsError(string iv, string keySize, string message)
        {
            var printed = Run("Hello", "", iv, keySize);

            Assert.StartsWith(message, printed["Error"].Single());
            Assert.Empty(printed["Plain"]);
        }
    }
}
