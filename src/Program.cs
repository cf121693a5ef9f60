/*
 * Encrypts a UTF-8 message with ChaCha20-Poly1305 under a freshly generated random key, then
 * decrypts the result with the same parameters and prints the inputs, key, ciphertext and
 * recovered text. Up to four optional command-line arguments replace the message, additional
 * authenticated data, hex nonce and key size, in that order.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Text;

namespace ChaCha20
{
    /// <summary>
    /// Demonstration of the ChaCha20-Poly1305 algorithm.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            string plain = "Hello"; // The message to be encrypted.
            string data = "";       // The data to be authenticated.
            string iv = "000102030405060708090A0B"; // The 96-bits initialization vector.
            // CipherKeyGenerator turns this bit count into a byte length, so 256 gives a 32-byte
            // key.
            int keySize = 256;      // The key length in bits.

            // Initialize the ChaCha20 parameters from args.
            if (args.Length > 0)
            {
                plain = args[0];
            }

            if (args.Length > 1)
            {
                data = args[1];
            }

            if (args.Length > 2)
            {
                iv = args[2];
            }

            if (args.Length > 3)
            {
                keySize = Convert.ToInt32(args[3]);
            }

            try
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(plain);

                ChaCha20Poly1305 cipher = new();
                // Tag length in bits, so each ciphertext grows by 16 bytes.
                int macSize = 128;
                byte[] nonce = new byte[12];
                // Only the first 12 decoded bytes are used: a longer hex string is cut off, while
                // a shorter one makes Array.Copy throw into the catch below.
                Array.Copy(Convert.FromHexString(iv), nonce, 12);
                byte[] aadData = Encoding.UTF8.GetBytes(data);
                CipherKeyGenerator keyGenerator = new();
                keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), keySize));
                KeyParameter keyParameter = keyGenerator.GenerateKeyParameter();
                AeadParameters parameters = new(keyParameter, macSize, nonce, aadData);

                // Encryption
                cipher.Init(true, parameters);
                // For encryption the size is the input plus the tag, so "Hello" (5 bytes) gives
                // 21.
                int outSize = cipher.GetOutputSize(inputBytes.Length);
                byte[] cipherBytes = new byte[outSize];
                int outLen = cipher.ProcessBytes(inputBytes, 0, inputBytes.Length, cipherBytes, 0);
                // DoFinal writes the Poly1305 tag after the encrypted bytes.
                cipher.DoFinal(cipherBytes, outLen);

                // Decryption
                cipher.Init(false, parameters);
                // For decryption the tag is subtracted, so 21 becomes 5 and the buffer holds
                // exactly the plaintext.
                outSize = cipher.GetOutputSize(cipherBytes.Length);
                inputBytes = new byte[outSize];
                outLen = cipher.ProcessBytes(cipherBytes, 0, cipherBytes.Length, inputBytes, 0);
                // DoFinal checks the tag against the ciphertext and additional data and throws if
                // they do not match.
                cipher.DoFinal(inputBytes, outLen);
                byte[] plainBytes = inputBytes;

                // Show the results

                Console.WriteLine("=== ChaCha20 Cipher ==");
                Console.WriteLine("Message:\t\t{0}", plain);
                Console.WriteLine("IV:\t\t\t{0}", iv);
                Console.WriteLine("Key:\t\t\t{0} [{1}]", Convert.ToHexString(keyParameter.GetKey()), Convert.ToBase64String(keyParameter.GetKey()));
                Console.WriteLine("Additional data:\t{0}", data);

                // The printed bytes end with the 16-byte tag.
                Console.WriteLine("\nCipher (hex):\t\t{0}", Convert.ToHexString(cipherBytes));
                Console.WriteLine("Cipher (Base64):\t{0}", Convert.ToBase64String(cipherBytes));

                Console.WriteLine("\nPlain:\t\t\t{0}", Encoding.UTF8.GetString(plainBytes));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: {0}", e.Message);
            }
        }
    }
}
