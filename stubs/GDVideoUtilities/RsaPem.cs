// Stand-in for the video utilities library, which no package registry here serves: RSA keys as PEM
// files and RSA decryption with the three paddings the decrypt form offers. .NET Framework reads and
// writes no PEM and has no OAEP-SHA256, so the DER coding and that padding are done here on
// System.Security.Cryptography and System.Numerics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace GDVideoUtilities
{
    internal static class RsaPem
    {
        // AlgorithmIdentifier of rsaEncryption (1.2.840.113549.1.1.1) with NULL parameters.
        static readonly byte[] RsaAlgorithmId =
        {
            0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00
        };

        /// <summary>PKCS#1 "RSA PRIVATE KEY".</summary>
        public static string PrivateKeyToPem(RSAParameters p)
        {
            byte[] der = Sequence(Integer(new byte[] { 0 }), Integer(p.Modulus), Integer(p.Exponent), Integer(p.D),
                Integer(p.P), Integer(p.Q), Integer(p.DP), Integer(p.DQ), Integer(p.InverseQ));
            return ToPem("RSA PRIVATE KEY", der);
        }

        /// <summary>X.509 SubjectPublicKeyInfo "PUBLIC KEY".</summary>
        public static string PublicKeyToPem(RSAParameters p)
        {
            byte[] rsaKey = Sequence(Integer(p.Modulus), Integer(p.Exponent));
            byte[] bitString = Tlv(0x03, new byte[] { 0 }.Concat(rsaKey).ToArray());
            return ToPem("PUBLIC KEY", Sequence(RsaAlgorithmId, bitString));
        }

        /// <summary>Reads a PKCS#1 "RSA PRIVATE KEY" or a PKCS#8 "PRIVATE KEY" PEM file.</summary>
        public static RSAParameters ReadPrivateKey(string pemPath)
        {
            string pem = File.ReadAllText(pemPath);
            string label = pem.Contains("-----BEGIN RSA PRIVATE KEY-----") ? "RSA PRIVATE KEY"
                : pem.Contains("-----BEGIN PRIVATE KEY-----") ? "PRIVATE KEY"
                : throw new CryptographicException("No unencrypted RSA private key in " + pemPath);
            byte[] der = FromPem(pem, label);

            var outer = new DerReader(der).ReadSequence();
            if (label == "PRIVATE KEY")
            {
                outer.ReadInteger();                       // version
                outer.ReadTlv(0x30);                       // algorithm identifier
                byte[] inner = outer.ReadTlv(0x04);        // RSAPrivateKey in an OCTET STRING
                outer = new DerReader(inner).ReadSequence();
            }
            outer.ReadInteger();                           // version
            byte[] n = outer.ReadInteger();
            int k = n.Length;
            int half = (k + 1) / 2;
            return new RSAParameters
            {
                Modulus = n,
                Exponent = outer.ReadInteger(),
                D = Pad(outer.ReadInteger(), k),
                P = Pad(outer.ReadInteger(), half),
                Q = Pad(outer.ReadInteger(), half),
                DP = Pad(outer.ReadInteger(), half),
                DQ = Pad(outer.ReadInteger(), half),
                InverseQ = Pad(outer.ReadInteger(), half)
            };
        }

        public static byte[] Decrypt(RSAParameters key, byte[] data, RsaPaddingMode padding)
        {
            if (padding == RsaPaddingMode.OaepSha256)
                return DecryptOaepSha256(key, data);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.ImportParameters(key);
                return rsa.Decrypt(data, padding == RsaPaddingMode.OaepSha1);
            }
        }

        // RSAES-OAEP decoding with SHA-256 for the hash and MGF1, and an empty label.
        static byte[] DecryptOaepSha256(RSAParameters key, byte[] data)
        {
            int k = key.Modulus.Length;
            BigInteger n = ToBig(key.Modulus);
            BigInteger c = ToBig(data);
            if (data.Length > k || c >= n)
                throw new CryptographicException("The data is longer than the key.");
            byte[] em = FromBig(BigInteger.ModPow(c, ToBig(key.D), n), k);

            using (var sha = SHA256.Create())
            {
                int hLen = 32;
                byte[] lHash = sha.ComputeHash(new byte[0]);
                byte[] maskedSeed = em.Skip(1).Take(hLen).ToArray();
                byte[] maskedDb = em.Skip(1 + hLen).ToArray();
                byte[] seed = Xor(maskedSeed, Mgf1(sha, maskedDb, hLen));
                byte[] db = Xor(maskedDb, Mgf1(sha, seed, maskedDb.Length));

                int i = hLen;
                while (i < db.Length && db[i] == 0)
                    i++;
                if (em[0] != 0 || !db.Take(hLen).SequenceEqual(lHash) || i == db.Length || db[i] != 1)
                    throw new CryptographicException("OAEP-SHA256 decoding failed: wrong key or padding.");
                return db.Skip(i + 1).ToArray();
            }
        }

        static byte[] Mgf1(HashAlgorithm hash, byte[] seed, int length)
        {
            var mask = new List<byte>(length + 32);
            for (uint counter = 0; mask.Count < length; counter++)
            {
                byte[] c = { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
                mask.AddRange(hash.ComputeHash(seed.Concat(c).ToArray()));
            }
            return mask.Take(length).ToArray();
        }

        static byte[] Xor(byte[] a, byte[] b)
        {
            var r = new byte[a.Length];
            for (int i = 0; i < a.Length; i++)
                r[i] = (byte)(a[i] ^ b[i]);
            return r;
        }

        static BigInteger ToBig(byte[] bigEndian)
        {
            // BigInteger takes little-endian bytes; the extra zero keeps the value positive.
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        static byte[] FromBig(BigInteger value, int length)
        {
            byte[] little = value.ToByteArray();
            var r = new byte[length];
            for (int i = 0; i < length && i < little.Length; i++)
                r[length - 1 - i] = little[i];
            return r;
        }

        // DER integers drop leading zero bytes; CSP import wants the fixed sizes back.
        static byte[] Pad(byte[] value, int length)
        {
            if (value.Length >= length)
                return value.Skip(value.Length - length).ToArray();
            return new byte[length - value.Length].Concat(value).ToArray();
        }

        static string ToPem(string label, byte[] der)
        {
            var sb = new StringBuilder();
            sb.Append("-----BEGIN ").Append(label).Append("-----\n");
            string b64 = Convert.ToBase64String(der);
            for (int i = 0; i < b64.Length; i += 64)
                sb.Append(b64, i, Math.Min(64, b64.Length - i)).Append('\n');
            sb.Append("-----END ").Append(label).Append("-----\n");
            return sb.ToString();
        }

        static byte[] FromPem(string pem, string label)
        {
            string begin = "-----BEGIN " + label + "-----";
            string end = "-----END " + label + "-----";
            int start = pem.IndexOf(begin) + begin.Length;
            int stop = pem.IndexOf(end, start);
            return Convert.FromBase64String(pem.Substring(start, stop - start).Trim());
        }

        static byte[] Sequence(params byte[][] items)
        {
            return Tlv(0x30, items.SelectMany(x => x).ToArray());
        }

        static byte[] Integer(byte[] unsignedBigEndian)
        {
            var v = unsignedBigEndian.SkipWhile(b => b == 0).ToArray();
            if (v.Length == 0 || v[0] >= 0x80)
                v = new byte[] { 0 }.Concat(v).ToArray();
            return Tlv(0x02, v);
        }

        static byte[] Tlv(byte tag, byte[] value)
        {
            var r = new List<byte> { tag };
            if (value.Length < 0x80)
                r.Add((byte)value.Length);
            else
            {
                var len = new List<byte>();
                for (int l = value.Length; l > 0; l >>= 8)
                    len.Insert(0, (byte)l);
                r.Add((byte)(0x80 | len.Count));
                r.AddRange(len);
            }
            r.AddRange(value);
            return r.ToArray();
        }

        class DerReader
        {
            readonly byte[] _data;
            int _pos;
            readonly int _end;

            public DerReader(byte[] data) : this(data, 0, data.Length)
            {
            }

            DerReader(byte[] data, int pos, int end)
            {
                _data = data;
                _pos = pos;
                _end = end;
            }

            public DerReader ReadSequence()
            {
                int len = ReadHeader(0x30);
                var inner = new DerReader(_data, _pos, _pos + len);
                _pos += len;
                return inner;
            }

            public byte[] ReadTlv(byte tag)
            {
                int len = ReadHeader(tag);
                byte[] v = new byte[len];
                Array.Copy(_data, _pos, v, 0, len);
                _pos += len;
                return v;
            }

            public byte[] ReadInteger()
            {
                return ReadTlv(0x02).SkipWhile(b => b == 0).DefaultIfEmpty((byte)0).ToArray();
            }

            int ReadHeader(byte tag)
            {
                if (_pos >= _end || _data[_pos] != tag)
                    throw new CryptographicException("Malformed key file: expected DER tag 0x" + tag.ToString("X2") + ".");
                _pos++;
                int len = _data[_pos++];
                if (len >= 0x80)
                {
                    int count = len & 0x7F;
                    len = 0;
                    for (int i = 0; i < count; i++)
                        len = (len << 8) | _data[_pos++];
                }
                return len;
            }
        }
    }
}
