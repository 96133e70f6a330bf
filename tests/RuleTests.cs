/*
 * Checks, without any host or windows, the rules the mail jobs depend on. These are: encryption
 * and decryption of strings under a secret, the key format of attachments and its tie to the
 * current connection's space, and JSON loading of an attachment list. They also cover the masking
 * of passwords in logged data, the part-by-part comparison of server versions, and byte counts
 * shown in units. The key tests set the shared connection record through Env, so their results
 * depend on the space id that record carries.
 */
using System;
using Xunit;

namespace PriroVel.Tests
{
    /// <summary>The rules the jobs rest on: encryption of connection files, attachment keys, log
    /// scrubbing and size units.</summary>
    public class RuleTests
    {
        [Fact]
        public void EncryptionRoundTripsAndRefusesAWrongSecret()
        {
            string sealedText = TDEncrypt.encryptString("alice@example.com", "secret");
            // Two encryptions of the same text differ, so each call adds something random, yet
            // both decrypt.
            Assert.NotEqual(sealedText, TDEncrypt.encryptString("alice@example.com", "secret"));
            Assert.Equal("alice@example.com", TDEncrypt.decryptString(sealedText, "secret"));
            // A wrong secret yields anything but the original text, while input that is not Base64
            // yields null.
            Assert.NotEqual("alice@example.com", TDEncrypt.decryptString(sealedText, "other"));
            Assert.Null(TDEncrypt.decryptString("not base64!", "secret"));
        }

        [Fact]
        public void AttachmentKeysBelongToTheCurrentSpace()
        {
            TDConnectionInfo.AgentInfo info = Env.Agent();
            info.spaceId = 12;
            Env.UseConnection(info);
            // A key is space:file:version. It is valid only with three numeric parts whose space
            // matches the connection's id, here 12.
            Assert.True(TDAttachments.isValidKey("12:7:9"));
            Assert.False(TDAttachments.isValidKey("13:7:9"));
            Assert.False(TDAttachments.isValidKey("12:7"));
            Assert.False(TDAttachments.isValidKey("x:7:9"));
            Assert.False(TDAttachments.isValidKey(null));
            Attachment att = new Attachment(false, "/tmp/a", null, 3600, "", "a");
            att.fileId = 7;
            att.versionId = 9;
            // getKey takes the space from the connection and the file and version ids from the
            // attachment: 12, 7, 9.
            Assert.Equal("12:7:9", att.getKey());
            Assert.Equal("", att.originalPath);
        }

        [Fact]
        public void AttachmentListSurvivesItsJsonAndKeepsPasswordsOut()
        {
            Env.UseConnection(Env.Agent());
            TDAttachments list = new TDAttachments("{\"Attachments\":[{\"path\":\"/tmp/a\",\"fileId\":3,\"versionId\":4,\"canDelete\":true,\"passwd\":\"pw\"}]}");
            // Env.Agent sets no spaceId, so the space part is 0 and the key reads "0:3:4".
            Assert.Equal("0:3:4", list.getKeyAtIndex(0));
            // An index past the end gives null rather than throwing, and so does a list read from
            // "{}".
            Assert.Null(list.getKeyAtIndex(1));
            // The password read from the JSON is left out when the list is written back.
            Assert.DoesNotContain("pw", list.getAttachmentList());
            Assert.Null(new TDAttachments("{}").getAttachmentAtIndex(0));
        }

        [Fact]
        public void ScrubDataMasksPasswords()
        {
            // Masking works in query form and JSON form, for either case of "Password" and at the
            // end of the string. Text without a password comes back unchanged.
            Assert.Equal("user=a&password=****&x=1", TDUtils.scrubData("user=a&password=abc&x=1"));
            Assert.Equal("{\"Password\": \"****\", \"u\": 1}", TDUtils.scrubData("{\"Password\": \"abc\", \"u\": 1}"));
            Assert.Equal("password=****", TDUtils.scrubData("password=abc"));
            Assert.Equal("no secrets", TDUtils.scrubData("no secrets"));
        }

        [Fact]
        public void ServerVersionComparesItsPartsInOrder()
        {
            System.Reflection.MethodInfo check = typeof(TDClient).GetMethod("checkVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // Returns true when the first version is at least the second, compared part by part. A
            // higher major wins, equal leading parts pass, and 4.5 falls below 4.6.
            Assert.True((bool)check.Invoke(null, new object[] { "5.0.0.0", "4.6.4" }));
            Assert.True((bool)check.Invoke(null, new object[] { "4.6.4.0", "4.6.4" }));
            Assert.False((bool)check.Invoke(null, new object[] { "4.5.9.0", "4.6.4" }));
        }

        [Fact]
        public void DisplayUnits()
        {
            // 1023 stays in bytes, 1536 / 1024 = 1.5 KB and 2621440 / 1048576 = 2.5 MB.
            // Convert.ToString makes the expected text follow the current culture's decimal
            // separator.
            Assert.Equal("1023 Bytes", TDUtils.dispayUnits(1023));
            Assert.Equal(Convert.ToString(1.5m) + " KB", TDUtils.dispayUnits(1536));
            Assert.Equal(Convert.ToString(2.5m) + " MB", TDUtils.dispayUnits(2621440));
        }
    }
}
