using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using DecryptionExpertFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DecryptionExpertTests
{
    /// <summary>
    /// Runs DecryptNetmonCapture on a config file, as the window does.
    /// </summary>
    public class DecryptionTests
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private string errorText;

        internal static string TestData(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", name);
        }

        internal static List<byte[]> ReadFrames(string captureFile)
        {
            byte[] capture = File.ReadAllBytes(captureFile);
            int table = BitConverter.ToInt32(capture, 24);
            return Enumerable.Range(0, BitConverter.ToInt32(capture, 28) / 4)
                .Select(i => BitConverter.ToInt32(capture, table + 4 * i))
                .Select(offset => capture.Skip(offset + 16).Take(BitConverter.ToInt32(capture, offset + 12)).ToArray()).ToList();
        }

        internal static string Payload(byte[] frame)
        {
            int tcp = 14 + (frame[14] & 15) * 4;
            int start = tcp + (frame[tcp + 12] >> 4) * 4;
            Assert.Equal(frame.Length - 14, frame[16] << 8 | frame[17]);
            return Encoding.ASCII.GetString(frame, start, frame.Length - start);
        }

        private DecryptNetmonCapture Decrypt(string certificate, string password = "test", string filter = "", string ssl = "TRUE", string capture = "session.cap", DecryptNetmonCapture decryption = null)
        {
            string config = Path.Combine(folder, "config.xml");
            string properties = string.Concat(new Dictionary<string, string>
            {
                { "EncryptedCaptureFile", capture.Contains("/") ? capture : TestData(capture) },
                { "DecryptedCaptureFile", Path.Combine(folder, "out.cap") },
                { "CertificatePath", TestData(certificate) },
                { "CertificatePassword", password },
                { "LogFile", Path.Combine(folder, "log.txt") },
                { "ConversationFilter", filter }
            }.Select(p => "<Property name=\"" + p.Key + "\" value=\"" + SecurityElement.Escape(p.Value) + "\" />"));
            File.WriteAllText(config, "<config><Protocols><Protocol name=\"SSL\" selected=\"" + ssl + "\" /></Protocols><Properties>" + properties + "</Properties></config>");
            decryption = decryption ?? new DecryptNetmonCapture();
            decryption.DecryptCapture(config, out errorText);
            return decryption;
        }

        [Fact]
        public void DecryptsBothSessions()
        {
            Assert.True(Decrypt("server.pfx").DecryptionSuccessful, errorText);
            List<byte[]> input = ReadFrames(TestData("session.cap"));
            List<byte[]> output = ReadFrames(Path.Combine(folder, "out.cap"));
            Assert.Equal(25, output.Count);
            Assert.Equal(input[0], output[0]);
            Assert.Equal(input[5], output[5]);
            Assert.Equal("GET /first HTTP/1.1\r\nHost: server.example.test\r\n\r\n", Payload(output[8]));
            Assert.Equal(string.Empty, Payload(output[9]));
            string body = string.Concat(Enumerable.Range(0, 3000).Select(i => (char)('A' + i % 26)));
            Assert.Equal("HTTP/1.1 200 OK\r\nContent-Length: 3000\r\n\r\n" + body, Payload(output[12]));
            Assert.Equal("GET /second HTTP/1.1\r\nHost: server.example.test\r\n\r\n", Payload(output[21]));
            Assert.Equal("second request body", Payload(output[22]));
            Assert.Equal("HTTP/1.1 200 OK\r\nContent-Length: 6\r\n\r\nsecond", Payload(output[23]));
            Assert.Contains("Session [203.0.113.4,49727] <-> [203.0.113.8,443]: version 0x0301, cipher suite 0x0035, 8 records decrypted", File.ReadAllText(Path.Combine(folder, "log.txt")));
        }

        [Fact]
        public void WrongPasswordIsPasswordMismatch()
        {
            DecryptNetmonCapture decryption = Decrypt("server.pfx", "wrong");
            Assert.False(decryption.DecryptionSuccessful);
            Assert.True(decryption.PasswordMismatch);
            Assert.False(decryption.IncorrectCertificate);
        }

        [Fact]
        public void OtherCertificateIsIncorrectCertificate()
        {
            DecryptNetmonCapture decryption = Decrypt("other.pfx");
            Assert.False(decryption.DecryptionSuccessful);
            Assert.True(decryption.IncorrectCertificate);
            Assert.False(File.Exists(Path.Combine(folder, "out.cap")));
        }

        [Fact]
        public void FilterDecryptsOnlyTheConversationItNames()
        {
            Assert.True(Decrypt("server.pfx", filter: "Conversation == {\"https\":[203.0.113.4,49727], [203.0.113.8,443]}").DecryptionSuccessful, errorText);
            List<byte[]> output = ReadFrames(Path.Combine(folder, "out.cap"));
            Assert.Equal(ReadFrames(TestData("session.cap"))[8], output[8]);
            Assert.Equal("second request body", Payload(output[22]));
        }

        [Fact]
        public void FilterThatNamesNoConversationFails()
        {
            Assert.False(Decrypt("server.pfx", filter: "Conversation == {\"https\":[203.0.113.9,443]").DecryptionSuccessful);
            Assert.Equal("No SSL/TLS session in the capture could be decrypted.", errorText);
        }

        [Fact]
        public void AlteredRecordFailsItsMacCheck()
        {
            byte[] capture = File.ReadAllBytes(TestData("session.cap"));
            capture[2273 + 16 + 100] ^= 1;
            File.WriteAllBytes(Path.Combine(folder, "altered.cap"), capture);
            Assert.False(Decrypt("server.pfx", capture: Path.Combine(folder, "altered.cap")).DecryptionSuccessful);
            Assert.Equal("The MAC of a record in frame 9 does not match.", errorText);
        }

        [Fact]
        public void SslNotSelectedDoesNothingAfterEarlierRunsOnTheSameInstance()
        {
            DecryptNetmonCapture decryption = Decrypt("server.pfx", "wrong");
            Assert.True(Decrypt("server.pfx", decryption: decryption).DecryptionSuccessful, errorText);
            File.Delete(Path.Combine(folder, "out.cap"));
            Assert.False(Decrypt("server.pfx", ssl: "FALSE", decryption: decryption).DecryptionSuccessful);
            Assert.False(File.Exists(Path.Combine(folder, "out.cap")));
        }

        [Fact]
        public void UpdateConfigFilePointsAtTheTemporaryCopy()
        {
            Decrypt("server.pfx");
            string decrypted = Path.Combine(folder, "out.cap");
            DefUtils.UpdateConfigFile(Path.Combine(folder, "config.xml"), ref decrypted);
            string copy = DefUtils.GetConfigProperties(Path.Combine(folder, "config.xml"))["EncryptedCaptureFile"];
            Assert.Equal(Path.GetTempPath() + "Temp.cap", copy);
            Assert.Equal(File.ReadAllBytes(decrypted), File.ReadAllBytes(copy));
        }
    }
}
