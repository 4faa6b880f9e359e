// Stand-in replacement for Safester.CryptoLibrary.Api, written from the add-in's calls;
// does OpenPGP through BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Safester.CryptoLibrary.Api
{
    /// <summary>
    /// Key pairs come out as ASCII-armored rings holding an RSA secret key protected with AES-256.
    /// Encryption wraps one binary literal packet, without compression, in AES-256 data for every
    /// listed key. Decryption opens the first encrypted packet whose key id is in the secret ring,
    /// unlocking that key with the passphrase.
    /// </summary>
    public enum PublicKeyAlgorithm { RSA }
    public enum PublicKeyLength { Length2048 = 2048 }

    public class PgpKeyPairHolder
    {
        public string PrivateKeyRing { get; internal set; }
        public string PublicKeyRing { get; internal set; }
    }

    public class PgpKeyPairGenerator
    {
        readonly string id; readonly char[] pw; readonly int bits;

        public PgpKeyPairGenerator(string identity, char[] passphrase, PublicKeyAlgorithm algorithm, PublicKeyLength length)
        {
            id = identity; pw = passphrase; bits = (int)length;
        }

        public PgpKeyPairHolder Generate()
        {
            var rnd = new SecureRandom();
            var g = GeneratorUtilities.GetKeyPairGenerator("RSA");
            g.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), rnd, bits, 100));
            var kp = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, g.GenerateKeyPair(), DateTime.UtcNow);
            var sk = new PgpSecretKey(PgpSignature.PositiveCertification, kp, id, SymmetricKeyAlgorithmTag.Aes256,
                HashAlgorithmTag.Sha256, pw, true, null, null, rnd);
            return new PgpKeyPairHolder { PrivateKeyRing = Armor(sk.Encode), PublicKeyRing = Armor(sk.PublicKey.Encode) };
        }

        static string Armor(Action<Stream> encode)
        {
            var ms = new MemoryStream();
            using (var a = new ArmoredOutputStream(ms)) encode(a);
            return Encoding.ASCII.GetString(ms.ToArray());
        }
    }

    public static class PgpPublicKeyGetter
    {
        // Last encryption-capable key of the ring, so an encryption subkey wins over the master key.
        public static PgpPublicKey ReadPublicKey(string publicKeyRing)
        {
            PgpPublicKey key = null;
            var b = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.ASCII.GetBytes(publicKeyRing))));
            foreach (PgpPublicKeyRing r in b.GetKeyRings())
                foreach (PgpPublicKey k in r.GetPublicKeys())
                    if (k.IsEncryptionKey) key = k;
            return key ?? throw new ArgumentException("No encryption key in key ring.");
        }
    }

    public class Encryptor
    {
        readonly bool armor, check;

        public Encryptor(bool armor, bool withIntegrityCheck) { this.armor = armor; check = withIntegrityCheck; }

        public void Encrypt(List<PgpPublicKey> keys, Stream input, Stream output) => Encrypt(keys, input, output, armor);

        public string Encrypt(List<PgpPublicKey> keys, string text)
        {
            var ms = new MemoryStream();
            // The string overload always armors, whatever armor flag the constructor got.
            Encrypt(keys, new MemoryStream(Encoding.UTF8.GetBytes(text)), ms, true);
            return Encoding.ASCII.GetString(ms.ToArray());
        }

        void Encrypt(List<PgpPublicKey> keys, Stream input, Stream output, bool arm)
        {
            var a = arm ? new ArmoredOutputStream(output) : output;
            var g = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, check, new SecureRandom());
            foreach (var k in keys) g.AddMethod(k);
            using (var e = g.Open(a, new byte[1 << 16]))
            using (var l = new PgpLiteralDataGenerator().Open(e, PgpLiteralData.Binary, "", DateTime.UtcNow, new byte[1 << 16]))
                input.CopyTo(l);
            if (arm) a.Dispose();
        }
    }

    public class Decryptor
    {
        readonly PgpSecretKeyRingBundle ring; readonly char[] pw;

        public Decryptor(string privateKeyRing, char[] passphrase)
        {
            ring = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.ASCII.GetBytes(privateKeyRing))));
            pw = passphrase;
        }

        public void Decrypt(Stream input, Stream output)
        {
            var f = new PgpObjectFactory(PgpUtilities.GetDecoderStream(input));
            var o = f.NextPgpObject();
            var list = o as PgpEncryptedDataList ?? (PgpEncryptedDataList)f.NextPgpObject(); // skip a marker packet
            foreach (var ed in list.GetEncryptedDataObjects())
            {
                if (!(ed is PgpPublicKeyEncryptedData d) || !(ring.GetSecretKey(d.KeyId) is PgpSecretKey sk)) continue;
                f = new PgpObjectFactory(d.GetDataStream(sk.ExtractPrivateKey(pw)));
                while (!((o = f.NextPgpObject()) is PgpLiteralData))
                    if (o is PgpCompressedData c) f = new PgpObjectFactory(c.GetDataStream());
                    else if (o == null) throw new PgpException("No literal data in message.");
                ((PgpLiteralData)o).GetInputStream().CopyTo(output);
                if (d.IsIntegrityProtected() && !d.Verify()) throw new PgpException("Integrity check failed.");
                return;
            }
            throw new PgpException("No matching secret key for this message.");
        }

        public string Decrypt(string text)
        {
            var ms = new MemoryStream();
            Decrypt(new MemoryStream(Encoding.UTF8.GetBytes(text)), ms);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
