/*
 * Exercises TDClient's naming, upload, publish, comment, unpublish and delete calls against the
 * server Env provides, once over an agent login and once through the local client, then checks the
 * failure paths. Each test builds an AgentInfo, hands it by ref to TDClient, writes a temp file
 * with Env.TempFile and runs the client calls inside Ui.Run. Results are read back from the
 * Attachment's fields, from raw HTTP status codes and from Env.OnServer lookups. xUnit makes a new
 * instance per test, so the constructor reinstalls the environment and sets noShow before every
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace PriroVel.Tests
{
    /// <summary>TDClient's file calls against the server stand-in, for a connection that is
    /// stored and tested (behind the licence check): agent and local client.</summary>
    public class ClientTests
    {
        public ClientTests()
        {
            Env.Install();
            // Set true for every test in this class, while ConnectionTests and DialogTests set it
            // false in their constructors, so each test starts from its own class's value.
            TDUtils.noShow = true;
        }

        /// <summary>
        /// Gives the HTTP status of a GET: 200 when DownloadData succeeds, otherwise the code
        /// carried by the WebException's response, so the tests can assert 403 or 410 without a try
        /// block of their own.
        /// </summary>
        static int status(string url)
        {
            try
            {
                using (WebClient web = new WebClient())
                    web.DownloadData(url);
                return 200;
            }
            catch (WebException e)
            {
                return (int)((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void AgentUploadPublishCommentUnpublishAndDelete()
        {
            TDConnectionInfo.AgentInfo info = Env.Connect();
            TDClient client = new TDClient(ref info);
            // Six hex characters from a new Guid keep the stem unique per run, so the (1) and (2)
            // suffixes below depend only on this test's own upload.
            string stem = "report-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string file = Env.TempFile(stem + ".txt", "quarterly numbers");
            Ui.Run(() =>
            {
                // Before anything with this stem is uploaded, getUniqueName already returns the
                // (1) form; after one upload it returns (2).
                string name = client.getUniqueName(stem + ".txt", null);
                Assert.Equal(stem + "(1).txt", name);
                // The 3600 and "pw" given here are what the publish checks below rely on: an
                // expiry more than 59 minutes ahead, and a password that turns a 403 into a
                // readable download.
                Attachment att = new Attachment(false, file, file, 3600, "pw", name);
                Assert.True(client.uploadFile(ref att, null, name));
                Assert.True(att.fileId > 0 && att.versionId > 0);
                Assert.True(att.canDelete);
                Assert.Equal(stem + "(2).txt", client.getUniqueName(stem + ".txt", null));

                client.publishAttachment(ref att);
                Assert.True(att.passwordProtected);
                Assert.True(DateTime.Parse(att.publishExpiryTime) > DateTime.UtcNow.AddMinutes(59));
                // Without the password query the published link answers 403; adding ?password=pw
                // returns the uploaded text.
                Assert.Equal(403, status(att.publishedUrl));
                Assert.Equal("quarterly numbers", new WebClient().DownloadString(att.publishedUrl + "?password=pw"));

                client.addComment(att, "sent to bob");
                Assert.True((bool)Env.OnServer(name)["hasComments"]);

                client.unpublishAttachment(ref att);
                // Once unpublished, the link answers 410 even with the right password.
                Assert.Equal(410, status(att.publishedUrl + "?password=pw"));

                client.deleteFile(ref att);
                Assert.Null(Env.OnServer(name));
            });
        }

        [Fact]
        public void LocalClientUploadsThroughTheImportFolder()
        {
            // Only spaceName is set, with no server URL or user, which is the shape the
            // local-client path takes.
            TDConnectionInfo.AgentInfo info = new TDConnectionInfo.AgentInfo { spaceName = Env.Space };
            TDClient client = new TDClient(ref info);
            // The umlaut and ß in the stem check that such names survive both the upload and the
            // folder listing.
            string stem = "local-grüße-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string file = Env.TempFile(stem + ".txt", "from the local client");
            Ui.Run(() =>
            {
                TDClient.ConnectionStatus status = TDClient.ConnectionStatus.InternalError;
                // The connection test fails on the licence, yet it still fills ImportVersionsPath
                // with the server data folder's import directory; spaceId is then taken from Env.
                Assert.False(client.testConnection(ref status, true));
                Assert.Equal(TDClient.ConnectionStatus.InvalidLicense, status);
                Assert.Equal(Path.Combine(Env.ServerData, "import"), info.ImportVersionsPath);
                info.spaceId = Env.SpaceId();

                // true selects the local-client path; the empty password means the published link
                // below needs no query and passwordProtected stays false.
                Attachment att = new Attachment(true, file, file, 7200, "", stem + ".txt");
                Assert.True(client.uploadFile(ref att, null, stem + ".txt"));
                Assert.True(att.fileId > 0);
                Assert.NotNull(Env.OnServer(stem + ".txt"));
                client.publishAttachment(ref att);
                Assert.False(att.passwordProtected);
                Assert.Equal("from the local client", new WebClient().DownloadString(att.publishedUrl));

                // the local client's reply keeps its bytes: the listing names the file as it is
                UploadProgressForm listing = new UploadProgressForm(new TDRequest("/api/getFullFolderContent?trashed=False&spaceId=" + info.spaceId + "&filePath=%2F", null), "listing");
                // The reply is read only after ShowDialog returns.
                listing.ShowDialog();
                Assert.Contains(stem + ".txt", new StreamReader(listing.getResponseStream()).ReadToEnd());

                // the local client gone: the upload window closes and the upload fails
                Env.WithoutLocalClient(() =>
                {
                    // Losing the local client surfaces as a TDException titled with the
                    // connection-test caption, not as a false return.
                    TDException gone = Assert.Throws<TDException>(() => client.uploadFile(ref att, null, stem + "-2.txt"));
                    Assert.Equal(TDStrings.ConnectionTestCaption, gone.errorTitle);
                });
            });
        }

        [Fact]
        public void UploadAndPublishFailures()
        {
            TDConnectionInfo.AgentInfo info = Env.Connect();
            TDClient client = new TDClient(ref info);
            string empty = Env.TempFile("empty.txt", "");
            string file = Env.TempFile("lost.txt", "nobody will see this");
            Ui.Run(() =>
            {
                Attachment att = new Attachment(false, empty, empty, 3600, "", "empty.txt");
                // An empty file makes uploadFile return false rather than throw.
                Assert.False(client.uploadFile(ref att, null, "empty.txt"));

                // A second client points at space 999999; its upload comes back without ids and
                // throws, with a message reporting fileId = 0.
                TDConnectionInfo.AgentInfo nowhere = Env.Agent();
                nowhere.spaceId = 999999;
                TDClient lost = new TDClient(ref nowhere);
                att = new Attachment(false, file, file, 3600, "", "lost.txt");
                TDException noIds = Assert.Throws<TDException>(() => lost.uploadFile(ref att, null, "lost.txt"));
                Assert.Contains("fileId = 0", noIds.Message);

                // Publishing ids that were never uploaded throws with the publish-error caption.
                att.fileId = 999999;
                att.versionId = 1;
                TDException unpublished = Assert.Throws<TDException>(() => client.publishAttachment(ref att));
                Assert.Equal(TDStrings.PublishFileErrorCaption, unpublished.errorTitle);
            });
        }
    }
}
