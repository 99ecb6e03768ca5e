/*
 * Wraps BouncyCastle OpenPGP in both directions. EncryptFileAndSign writes a one-pass signed,
 * zip-compressed literal packet inside an AES-256 encrypted packet and returns the binary message
 * as Base64. Decrypt finds the first recipient whose key is in the secret key file and unwraps
 * compressed packets until it reaches the literal data. Key files are opened afresh on every call,
 * so nothing is cached and Dispose has no work.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace Integration
{
    /// <summary>
    /// OpenPGP signing, encryption and decryption with armored key files
    /// </summary>
    public class ABPGPEncryptDecrypt : IDisposable
    {
        /// <summary>
        /// Signs the text with the private key, encrypts it to the public key and returns the
        /// message as Base64
        /// </summary>
        public string EncryptFileAndSign(string input, string publicKeyFile, string privateKeyFile, string passPhrase)
        {
            PgpPublicKey encryptionKey = ReadEncryptionKey(publicKeyFile);
            PgpSecretKey signingKey = ReadSigningKey(privateKeyFile);
            // Both key files are read before the pass phrase is used, so a missing file or key
            // fails first; a null pass phrase throws here on ToCharArray.
            PgpPrivateKey privateKey = signingKey.ExtractPrivateKey(passPhrase.ToCharArray());
            byte[] data = Encoding.UTF8.GetBytes(input);

            using (MemoryStream output = new MemoryStream())
            {
                // The second argument asks for an integrity packet, so the encrypted data carries
                // a modification check.
                PgpEncryptedDataGenerator encryptor = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, true, new SecureRandom());
                encryptor.AddMethod(encryptionKey);
                // Given a buffer, the library writes partial-length packets, so the total length
                // need not be known up front; the buffer holds 64 KiB.
                using (Stream encrypted = encryptor.Open(output, new byte[1 << 16]))
                {
                    PgpCompressedDataGenerator compressor = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
                    using (Stream compressed = compressor.Open(encrypted))
                    {
                        PgpSignatureGenerator signer = new PgpSignatureGenerator(signingKey.PublicKey.Algorithm, HashAlgorithmTag.Sha256);
                        signer.InitSign(PgpSignature.BinaryDocument, privateKey);
                        // Only the first user id, if any, goes into the hashed subpackets because
                        // the loop breaks after one; a key with no user ids is signed without a
                        // signer user id.
                        foreach (string userId in signingKey.PublicKey.GetUserIds())
                        {
                            PgpSignatureSubpacketGenerator subpackets = new PgpSignatureSubpacketGenerator();
                            subpackets.SetSignerUserId(false, userId);
                            signer.SetHashedSubpackets(subpackets.Generate());
                            break;
                        }
                        // The one-pass header must come before the literal data and the signature
                        // after it, so a reader can hash the data while it streams; the signature
                        // covers exactly the UTF-8 bytes written below.
                        signer.GenerateOnePassVersion(false).Encode(compressed);

                        PgpLiteralDataGenerator literal = new PgpLiteralDataGenerator();
                        using (Stream literalOut = literal.Open(compressed, PgpLiteralData.Binary, "_CONSOLE", data.Length, DateTime.UtcNow))
                        {
                            literalOut.Write(data, 0, data.Length);
                            signer.Update(data);
                        }
                        signer.Generate().Encode(compressed);
                    }
                }
                // This runs only after the literal, compressed and encrypted streams have closed,
                // each flushing its trailing packets into output; reading the array earlier would
                // cut the message short.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Writes the literal data of a message encrypted to the private key
        /// </summary>
        public void Decrypt(Stream input, Stream output, string privateKeyFile, string passPhrase)
        {
            PgpSecretKeyRingBundle secretKeys;
            using (Stream keyIn = File.OpenRead(privateKeyFile))
            {
                secretKeys = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
            }

            PgpObjectFactory factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(input));
            PgpObject first = factory.NextPgpObject();
            // The first object can be something other than the encrypted data list, such as a
            // marker packet, so one more object is read; any other type there makes the cast
            // throw.
            PgpEncryptedDataList encryptedList = first as PgpEncryptedDataList ?? (PgpEncryptedDataList)factory.NextPgpObject();

            PgpPrivateKey privateKey = null;
            PgpPublicKeyEncryptedData encryptedData = null;
            // Recipients are tried in message order, and the first whose key id is in the secret
            // key file is used.
            foreach (PgpPublicKeyEncryptedData candidate in encryptedList.GetEncryptedDataObjects())
            {
                PgpSecretKey secretKey = secretKeys.GetSecretKey(candidate.KeyId);
                if (secretKey != null)
                {
                    privateKey = secretKey.ExtractPrivateKey(passPhrase.ToCharArray());
                    encryptedData = candidate;
                    break;
                }
            }
            if (privateKey == null)
                throw new PgpException("No private key in " + privateKeyFile + " for this message");

            PgpObjectFactory plainFactory = new PgpObjectFactory(encryptedData.GetDataStream(privateKey));
            for (PgpObject message = plainFactory.NextPgpObject(); message != null; message = plainFactory.NextPgpObject())
            {
                if (message is PgpCompressedData compressed)
                {
                    // Compressed data replaces the factory with one over the decompressed stream,
                    // so the loop carries on inside it.
                    plainFactory = new PgpObjectFactory(compressed.GetDataStream());
                }
                else if (message is PgpLiteralData literal)
                {
                    // Only the first literal packet is copied, and the method returns right after
                    // it.
                    literal.GetInputStream().CopyTo(output);
                    return;
                }
            }
            throw new PgpException("The message holds no literal data");
        }

        private static PgpPublicKey ReadEncryptionKey(string publicKeyFile)
        {
            using (Stream keyIn = File.OpenRead(publicKeyFile))
            {
                PgpPublicKeyRingBundle bundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
                foreach (PgpPublicKeyRing ring in bundle.GetKeyRings())
                {
                    foreach (PgpPublicKey key in ring.GetPublicKeys())
                    {
                        // Within each ring an encryption-capable subkey is preferred, and a master
                        // key is taken only if the ring has no such subkey. Rings are tried in
                        // file order, so the first ring with any encryption key decides.
                        if (key.IsEncryptionKey && !key.IsMasterKey)
                            return key;
                    }
                    foreach (PgpPublicKey key in ring.GetPublicKeys())
                    {
                        if (key.IsEncryptionKey)
                            return key;
                    }
                }
            }
            throw new ArgumentException("No encryption key in " + publicKeyFile);
        }

        private static PgpSecretKey ReadSigningKey(string privateKeyFile)
        {
            using (Stream keyIn = File.OpenRead(privateKeyFile))
            {
                PgpSecretKeyRingBundle bundle = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
                foreach (PgpSecretKeyRing ring in bundle.GetKeyRings())
                {
                    foreach (PgpSecretKey key in ring.GetSecretKeys())
                    {
                        // The first signing-capable key in file order is used, whether master key
                        // or subkey.
                        if (key.IsSigningKey)
                            return key;
                    }
                }
            }
            throw new ArgumentException("No signing key in " + privateKeyFile);
        }

        /// <summary>
        /// Nothing is held between calls
        /// </summary>
        public void Dispose()
        {
        }
    }
}
