// Stand-in for Microsoft SQL Server: the server half of integrated (NTLM) login, accepting anyone.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers the client's NTLM NEGOTIATE (raw, or wrapped in SPNEGO) with a CHALLENGE that
    /// carries target info. The AUTHENTICATE that follows is not checked.
    /// </summary>
    internal static class Ntlm
    {
        /// <summary>
        /// The domain and computer names in the challenge are fixed here, where a real server
        /// reports its own NetBIOS and DNS names.
        /// </summary>
        private const string Domain = "STANDIN";

        private static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");

        // OID 1.3.6.1.4.1.311.2.2.10 (NTLMSSP)
        private static readonly byte[] NtlmOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };

        public static byte[] Challenge(byte[] clientToken)
        {
            int start = IndexOf(clientToken, Signature);
            uint clientFlags = start >= 0 && start + 16 <= clientToken.Length ? BitConverter.ToUInt32(clientToken, start + 12) : 0;
            byte[] challenge = ChallengeMessage(clientFlags);
            if (start == 0)
                return challenge;

            // NegTokenResp { negState accept-incomplete, supportedMech NTLMSSP, responseToken }
            byte[] body = Concat(
                new byte[] { 0xA0, 0x03, 0x0A, 0x01, 0x01 },
                Der(0xA1, NtlmOid),
                Der(0xA2, Der(0x04, challenge)));
            return Der(0xA1, Der(0x30, body));
        }

        private static byte[] ChallengeMessage(uint clientFlags)
        {
            // Echo what the client may use (unicode, sign, seal, always sign, extended session
            // security, version, 128, key exchange, 56); add NTLM, request target, domain target, target info.
            uint flags = (clientFlags & 0xE2088031u) | 0x00810205u;

            byte[] targetName = Encoding.Unicode.GetBytes(Domain);
            // A new random challenge is drawn for each login, as a real server does, but nothing
            // keeps it because the reply is never verified.
            byte[] serverChallenge = new byte[8];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(serverChallenge);
            }

            MemoryStream info = new MemoryStream();
            AvPair(info, 2, Encoding.Unicode.GetBytes(Domain));                 // NetBIOS domain
            AvPair(info, 1, Encoding.Unicode.GetBytes(Domain));                 // NetBIOS computer
            AvPair(info, 4, Encoding.Unicode.GetBytes("standin.local"));        // DNS domain
            AvPair(info, 3, Encoding.Unicode.GetBytes("localhost"));            // DNS computer
            AvPair(info, 7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc())); // timestamp
            AvPair(info, 0, new byte[0]);
            byte[] targetInfo = info.ToArray();

            const int headerLength = 56;
            MemoryStream message = new MemoryStream();
            Write(message, Signature);
            Write(message, BitConverter.GetBytes(2));
            Field(message, targetName.Length, headerLength);
            Write(message, BitConverter.GetBytes(flags));
            Write(message, serverChallenge);
            Write(message, new byte[8]);
            Field(message, targetInfo.Length, headerLength + targetName.Length);
            Write(message, new byte[] { 10, 0, 0x61, 0x4A, 0, 0, 0, 15 });     // version 10.0.19041, NTLM revision 15
            Write(message, targetName);
            Write(message, targetInfo);
            return message.ToArray();
        }

        private static void AvPair(MemoryStream stream, int id, byte[] value)
        {
            Write(stream, BitConverter.GetBytes((ushort)id));
            Write(stream, BitConverter.GetBytes((ushort)value.Length));
            Write(stream, value);
        }

        private static void Field(MemoryStream stream, int length, int offset)
        {
            Write(stream, BitConverter.GetBytes((ushort)length));
            Write(stream, BitConverter.GetBytes((ushort)length));
            Write(stream, BitConverter.GetBytes(offset));
        }

        private static void Write(MemoryStream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// DER tag, definite length, content.
        /// </summary>
        private static byte[] Der(byte tag, byte[] content)
        {
            byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return Concat(new[] { tag }, length, content);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            MemoryStream stream = new MemoryStream();
            foreach (byte[] part in parts)
                Write(stream, part);
            return stream.ToArray();
        }

        private static int IndexOf(byte[] data, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
