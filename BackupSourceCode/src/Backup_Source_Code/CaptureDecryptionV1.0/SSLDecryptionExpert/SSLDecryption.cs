using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SSLDecryptionExpert
{
    /// <summary>
    /// Decrypts the SSL/TLS sessions of a Network Monitor capture with the server's certificate.
    /// </summary>
    public class SSLDecryption
    {
        /// <summary>
        /// Key and MAC lengths of the supported RSA cipher suites.
        /// </summary>
        private static readonly Dictionary<int, int[]> CipherSuites = new Dictionary<int, int[]>
        {
            { 0x000A, new int[] { 24, 20 } },
            { 0x002F, new int[] { 16, 20 } },
            { 0x0035, new int[] { 32, 20 } },
            { 0x003C, new int[] { 16, 32 } },
            { 0x003D, new int[] { 32, 32 } }
        };

        private string statusMessage = string.Empty;
        private StreamWriter logWriter;
        private byte[] certificateData;
        private RSA privateKey;
        private string conversationFilter;
        private Dictionary<string, Session> sessions;
        private Dictionary<int, MemoryStream> plaintexts;
        private int[] payloadOffsets;

        public event LogEventHandler Log;
        public delegate void LogEventHandler(string statusMessage);

        /// <summary>
        /// Raises Log with the current status message.
        /// </summary>
        public void UpdateStatusInfo()
        {
            if (Log != null)
                Log(statusMessage);
        }

        /// <summary>
        /// Decrypts the capture that the config properties name. Never throws.
        /// </summary>
        /// <param name="configProperties">The config properties.</param>
        /// <param name="errorText">Set to the reason when the decryption fails.</param>
        /// <returns>True when at least one session was decrypted and the output written.</returns>
        public bool SslDecryptCapture(Dictionary<string, string> configProperties, ref string errorText)
        {
            Variables.passwordMismatch = false;
            Variables.incorrectCertificate = false;
            string error;
            try
            {
                string logFile = configProperties["LogFile"];
                logWriter = logFile.Length > 0 ? new StreamWriter(logFile) : null;
                try
                {
                    error = DecryptCapture(configProperties);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                Report(error ?? "Decryption completed.");
                if (logWriter != null)
                    logWriter.Close();
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (error != null)
                errorText = error;
            return error == null;
        }

        /// <summary>
        /// Decrypts the capture; returns null on success, else the reason.
        /// </summary>
        private string DecryptCapture(Dictionary<string, string> configProperties)
        {
            X509Certificate2 certificate;
            try
            {
                certificate = new X509Certificate2(File.ReadAllBytes(configProperties["CertificatePath"]), configProperties["CertificatePassword"]);
            }
            catch (CryptographicException)
            {
                Variables.passwordMismatch = true;
                return "The certificate password is incorrect.";
            }
            certificateData = certificate.RawData;
            privateKey = certificate.GetRSAPrivateKey();
            conversationFilter = configProperties["ConversationFilter"];
            sessions = new Dictionary<string, Session>();
            plaintexts = new Dictionary<int, MemoryStream>();

            byte[] capture = File.ReadAllBytes(configProperties["EncryptedCaptureFile"]);
            if (capture.Length < 128 || Encoding.ASCII.GetString(capture, 0, 4) != "GMBU")
                return "The capture is not a Network Monitor 2.x capture.";
            int mediaType = BitConverter.ToUInt16(capture, 6);
            int tableOffset = BitConverter.ToInt32(capture, 24);
            payloadOffsets = new int[BitConverter.ToInt32(capture, 28) / 4];
            for (int frame = 0; frame < payloadOffsets.Length; frame++)
            {
                Report("Processing frame " + (frame + 1) + " of " + payloadOffsets.Length);
                int offset = BitConverter.ToInt32(capture, tableOffset + 4 * frame);
                if (mediaType == 1)
                    ProcessFrame(frame, Part(capture, offset + 16, BitConverter.ToInt32(capture, offset + 12)));
            }

            int decrypted = 0;
            bool wrongCertificate = false;
            foreach (Session session in sessions.Values.Where(s => s.ClientRandom != null))
            {
                Report("Session " + session.Name + ": version 0x" + session.Version.ToString("X4") + ", cipher suite 0x" + session.CipherSuite.ToString("X4") +
                    ", " + session.Records + " records decrypted" + (session.Problem != null ? ", not decrypted: " + session.Problem : string.Empty));
                decrypted += session.KeyBlock != null ? 1 : 0;
                wrongCertificate |= session.WrongCertificate;
            }
            if (decrypted == 0)
            {
                Variables.incorrectCertificate = wrongCertificate;
                return wrongCertificate ? "The certificate was not used by any SSL/TLS session in the capture." : "No SSL/TLS session in the capture could be decrypted.";
            }
            WriteCapture(capture, tableOffset, configProperties["DecryptedCaptureFile"]);
            return null;
        }

        /// <summary>
        /// Follows an Ethernet II / IPv4 / TCP frame; other frames are left alone.
        /// </summary>
        private void ProcessFrame(int frame, byte[] data)
        {
            if (data.Length < 54 || BigEndian(data, 12, 2) != 0x0800 || data[23] != 6)
                return;
            int tcp = 14 + (data[14] & 15) * 4;
            int end = Math.Min(14 + BigEndian(data, 16, 2), data.Length);
            payloadOffsets[frame] = tcp + (data[tcp + 12] >> 4) * 4;
            string source = string.Format("[{0}.{1}.{2}.{3},{4}]", data[26], data[27], data[28], data[29], BigEndian(data, tcp, 2));
            string destination = string.Format("[{0}.{1}.{2}.{3},{4}]", data[30], data[31], data[32], data[33], BigEndian(data, tcp + 2, 2));
            if (conversationFilter.Length > 0 && (!conversationFilter.Contains(source) || !conversationFilter.Contains(destination)))
                return;

            string name = string.CompareOrdinal(source, destination) < 0 ? source + " <-> " + destination : destination + " <-> " + source;
            Session session;
            if (!sessions.TryGetValue(name, out session))
                sessions[name] = session = new Session { Name = name };
            Direction direction;
            if (!session.Directions.TryGetValue(source, out direction))
                session.Directions[source] = direction = new Direction();
            if (direction.NotTls)
                return;

            uint sequence = (uint)BigEndian(data, tcp + 4, 4);
            if ((data[tcp + 13] & 2) != 0 || !direction.Started)
                direction.Next = (data[tcp + 13] & 2) != 0 ? sequence + 1 : sequence;
            direction.Started = true;
            if (end > payloadOffsets[frame])
                direction.Pending[sequence] = Tuple.Create(frame, Part(data, payloadOffsets[frame], end - payloadOffsets[frame]));
            Tuple<int, byte[]> segment;
            while (direction.Pending.TryGetValue(direction.Next, out segment))
            {
                direction.Pending.Remove(direction.Next);
                direction.Next += (uint)segment.Item2.Length;
                direction.Stream.AddRange(segment.Item2);
                ProcessRecords(session, direction, segment.Item1);
            }
        }

        /// <summary>
        /// Reads the TLS records that are complete in a direction's stream; they end in the given frame.
        /// </summary>
        private void ProcessRecords(Session session, Direction direction, int frame)
        {
            MemoryStream plaintext = new MemoryStream();
            while (direction.Stream.Count >= 5)
            {
                if (direction.Stream[0] < 20 || direction.Stream[0] > 23 || direction.Stream[1] != 3)
                {
                    direction.Stream.Clear();
                    direction.NotTls = true;
                    return;
                }
                int length = 5 + (direction.Stream[3] << 8 | direction.Stream[4]);
                if (direction.Stream.Count < length)
                    break;
                byte[] record = direction.Stream.GetRange(0, length).ToArray();
                direction.Stream.RemoveRange(0, length);
                if (direction.Algorithm != null)
                {
                    byte[] decrypted = DecryptRecord(session, direction, record, frame);
                    plaintext.Write(decrypted, 0, decrypted.Length);
                }
                else if (record[0] == 20 && !direction.Encrypted)
                    ChangeCipherSpec(session, direction);
                else if (record[0] == 22 && !direction.Encrypted)
                    ProcessHandshake(session, direction, record);
            }
            if (direction.Algorithm != null)
                plaintexts[frame] = plaintext;
        }

        /// <summary>
        /// Reads the handshake messages that a record completes.
        /// </summary>
        private void ProcessHandshake(Session session, Direction direction, byte[] record)
        {
            direction.Handshake.AddRange(record.Skip(5));
            while (direction.Handshake.Count >= 4)
            {
                int length = direction.Handshake[1] << 16 | direction.Handshake[2] << 8 | direction.Handshake[3];
                if (direction.Handshake.Count < 4 + length)
                    break;
                int type = direction.Handshake[0];
                byte[] message = direction.Handshake.GetRange(4, length).ToArray();
                direction.Handshake.RemoveRange(0, 4 + length);
                if (type == 1)
                {
                    direction.IsClient = true;
                    session.ClientRandom = Part(message, 2, 32);
                }
                else if (type == 2)
                {
                    session.Version = BigEndian(message, 0, 2);
                    session.ServerRandom = Part(message, 2, 32);
                    session.CipherSuite = BigEndian(message, 35 + message[34], 2);
                    if (session.Version < 0x0301 || session.Version > 0x0303 || !CipherSuites.ContainsKey(session.CipherSuite))
                        session.Problem = "version or cipher suite not supported";
                }
                else if (type == 11 && !Part(message, 6, BigEndian(message, 3, 3)).SequenceEqual(certificateData))
                {
                    session.WrongCertificate = true;
                    session.Problem = session.Problem ?? "the server certificate is not the loaded one";
                }
                else if (type == 16 && session.Problem == null)
                {
                    ExchangeKeys(session, Part(message, 2, BigEndian(message, 0, 2)));
                }
            }
        }

        /// <summary>
        /// Decrypts the pre-master secret and derives the master secret and the key block.
        /// </summary>
        private void ExchangeKeys(Session session, byte[] encryptedPreMasterSecret)
        {
            byte[] preMasterSecret;
            try
            {
                preMasterSecret = privateKey.Decrypt(encryptedPreMasterSecret, RSAEncryptionPadding.Pkcs1);
            }
            catch (CryptographicException)
            {
                session.WrongCertificate = true;
                session.Problem = "the pre-master secret cannot be decrypted with the certificate's key";
                return;
            }
            Report("Decrypting session " + session.Name);
            int[] lengths = CipherSuites[session.CipherSuite];
            byte[] masterSecret = Prf(session.Version, preMasterSecret, "master secret", session.ClientRandom.Concat(session.ServerRandom).ToArray(), 48);
            session.KeyBlock = Prf(session.Version, masterSecret, "key expansion", session.ServerRandom.Concat(session.ClientRandom).ToArray(), 2 * (lengths[0] + lengths[1] + 16));
        }

        /// <summary>
        /// The direction's later records are encrypted: sets up its cipher from the key block.
        /// </summary>
        private void ChangeCipherSpec(Session session, Direction direction)
        {
            direction.Encrypted = true;
            if (session.KeyBlock == null)
            {
                session.Problem = session.Problem ?? "no key exchange (resumed session)";
                return;
            }
            int keyLength = CipherSuites[session.CipherSuite][0];
            int macLength = CipherSuites[session.CipherSuite][1];
            int side = direction.IsClient ? 0 : 1;
            direction.Algorithm = session.CipherSuite == 0x000A ? (SymmetricAlgorithm)TripleDES.Create() : Aes.Create();
            direction.Algorithm.Mode = CipherMode.CBC;
            direction.Algorithm.Padding = PaddingMode.None;
            int blockLength = direction.Algorithm.BlockSize / 8;
            direction.MacKey = Part(session.KeyBlock, side * macLength, macLength);
            direction.Algorithm.Key = Part(session.KeyBlock, 2 * macLength + side * keyLength, keyLength);
            direction.Iv = Part(session.KeyBlock, 2 * (macLength + keyLength) + side * blockLength, blockLength);
        }

        /// <summary>
        /// Decrypts a record and checks its padding and MAC; returns its plaintext.
        /// </summary>
        private byte[] DecryptRecord(Session session, Direction direction, byte[] record, int frame)
        {
            int blockLength = direction.Algorithm.BlockSize / 8;
            int start = 5;
            if (session.Version > 0x0301)
            {
                direction.Iv = Part(record, 5, blockLength);
                start += blockLength;
            }
            byte[] plaintext;
            using (ICryptoTransform decryptor = direction.Algorithm.CreateDecryptor(direction.Algorithm.Key, direction.Iv))
            {
                plaintext = decryptor.TransformFinalBlock(record, start, record.Length - start);
            }
            direction.Iv = Part(record, record.Length - blockLength, blockLength);

            int macLength = direction.MacKey.Length;
            int length = plaintext.Length - plaintext[plaintext.Length - 1] - 1 - macLength;
            byte[] header = BitConverter.GetBytes(direction.Sequence++).Reverse().Concat(new byte[] { record[0], record[1], record[2], (byte)(length >> 8), (byte)length }).ToArray();
            HMAC hmac = macLength == 20 ? (HMAC)new HMACSHA1(direction.MacKey) : new HMACSHA256(direction.MacKey);
            if (length < 0 || !hmac.ComputeHash(header.Concat(plaintext.Take(length)).ToArray()).SequenceEqual(Part(plaintext, length, macLength)))
                throw new CryptographicException("The MAC of a record in frame " + (frame + 1) + " does not match.");
            session.Records++;
            return Part(plaintext, 0, length);
        }

        /// <summary>
        /// Writes the capture with the plaintexts as the TCP payloads of the frames they end in.
        /// </summary>
        private void WriteCapture(byte[] capture, int tableOffset, string fileName)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                byte[] header = new byte[128];
                Array.Copy(capture, 0, header, 0, 24);
                header[4] = 0;
                header[5] = 2;
                writer.Write(header);
                List<int> frameTable = new List<int>();
                for (int frame = 0; frame < payloadOffsets.Length; frame++)
                {
                    frameTable.Add((int)writer.BaseStream.Position);
                    int offset = BitConverter.ToInt32(capture, tableOffset + 4 * frame);
                    MemoryStream plaintext;
                    if (!plaintexts.TryGetValue(frame, out plaintext))
                    {
                        writer.Write(capture, offset, 16 + BitConverter.ToInt32(capture, offset + 12));
                        continue;
                    }
                    byte[] data = Part(capture, offset + 16, payloadOffsets[frame]).Concat(plaintext.ToArray()).ToArray();
                    data[16] = (byte)((data.Length - 14) >> 8);
                    data[17] = (byte)(data.Length - 14);
                    writer.Write(capture, offset, 8);
                    writer.Write(data.Length);
                    writer.Write(data.Length);
                    writer.Write(data);
                }
                int frameTableOffset = (int)writer.BaseStream.Position;
                frameTable.ForEach(writer.Write);
                writer.Seek(24, SeekOrigin.Begin);
                writer.Write(frameTableOffset);
                writer.Write(frameTable.Count * 4);
            }
        }

        /// <summary>
        /// Sets the status message and writes it to the log file.
        /// </summary>
        private void Report(string message)
        {
            statusMessage = message;
            if (logWriter != null)
                logWriter.WriteLine(message);
        }

        /// <summary>
        /// The TLS pseudo-random function: SHA-256 for TLS 1.2, MD5 and SHA-1 halves before.
        /// </summary>
        private static byte[] Prf(int version, byte[] secret, string label, byte[] seed, int length)
        {
            byte[] labelAndSeed = Encoding.ASCII.GetBytes(label).Concat(seed).ToArray();
            if (version == 0x0303)
                return PHash(new HMACSHA256(secret), labelAndSeed, length);
            int half = (secret.Length + 1) / 2;
            byte[] output = PHash(new HMACMD5(Part(secret, 0, half)), labelAndSeed, length);
            byte[] sha1 = PHash(new HMACSHA1(Part(secret, secret.Length - half, half)), labelAndSeed, length);
            for (int i = 0; i < length; i++)
                output[i] ^= sha1[i];
            return output;
        }

        private static byte[] PHash(HMAC hmac, byte[] seed, int length)
        {
            List<byte> output = new List<byte>();
            byte[] a = seed;
            while (output.Count < length)
            {
                a = hmac.ComputeHash(a);
                output.AddRange(hmac.ComputeHash(a.Concat(seed).ToArray()));
            }
            return output.Take(length).ToArray();
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = value << 8 | data[offset + i];
            return value;
        }

        private static byte[] Part(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }

        /// <summary>
        /// A TCP conversation and the TLS session in it.
        /// </summary>
        private class Session
        {
            public string Name;
            public Dictionary<string, Direction> Directions = new Dictionary<string, Direction>();
            public byte[] ClientRandom;
            public byte[] ServerRandom;
            public int Version;
            public int CipherSuite;
            public byte[] KeyBlock;
            public bool WrongCertificate;
            public string Problem;
            public int Records;
        }

        /// <summary>
        /// One direction of a conversation: its TCP stream, handshake and record state.
        /// </summary>
        private class Direction
        {
            public bool Started;
            public uint Next;
            public Dictionary<uint, Tuple<int, byte[]>> Pending = new Dictionary<uint, Tuple<int, byte[]>>();
            public List<byte> Stream = new List<byte>();
            public List<byte> Handshake = new List<byte>();
            public bool NotTls;
            public bool IsClient;
            public bool Encrypted;
            public SymmetricAlgorithm Algorithm;
            public byte[] MacKey;
            public byte[] Iv;
            public ulong Sequence;
        }
    }
}
