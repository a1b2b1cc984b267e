/*
 * Each test runs Retrieve against a fresh archive folder holding two files, then reads the
 * recalled files and the request log to see what the provider did.
 */
using System;
using System.IO;
using Xunit;

namespace Pelvevel.Messaging.RecallService
{
    // The RecallInterface stand-in recalls from the folder named by RECALL_ARCHIVE_DIR and logs each call there
    public class RetrieveTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random archive and
        /// recall folders.
        /// </summary>
        readonly String _archive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The recall folder is not created here; the tests expect Retrieve to put files into it.
        /// </summary>
        readonly String _recallFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "recall");
        readonly NasRecallServiceProvider _provider = new NasRecallServiceProvider();

        public RetrieveTests()
        {
            Directory.CreateDirectory(_archive);
            File.WriteAllText(Path.Combine(_archive, "report.txt"), "a < b > c & d");
            File.WriteAllText(Path.Combine(_archive, "0F1E-77"), "archived by guid");
            Environment.SetEnvironmentVariable("RECALL_ARCHIVE_DIR", _archive);
        }

        static String Link(String originalPath, String options)
        {
            return "si=" + ParseParameterTests.Encode("x:5:7:9:1024") + "&op=" + ParseParameterTests.Encode(originalPath) + "&appid=12" + options;
        }

        String[] Requests()
        {
            return File.ReadAllLines(Path.Combine(_archive, "requests.log"));
        }

        [Fact]
        public void RecallsItemsByPathAndByGuid()
        {
            // The location has a trailing backslash and a '|'-separated restored path, yet the
            // expected RetrievedFile has a single separator and RecallPath equals it.
            IRetrieveResult byPath = _provider.Retrieve(Link(@"C:\data\report.txt", "&streaming=1"), _recallFolder + @"\|C:\restored", "user-1");
            // The op value names copy.txt but carries the GUID 0F1E-77, so the content comes from
            // the archive file with that name, while the recalled copy is named copy.txt.
            IRetrieveResult byGuid = _provider.Retrieve(Link(@"C:\data\copy.txt|0F1E-77", "&isExtent=1&sil=1"), _recallFolder, "user-1");

            Assert.Equal(_recallFolder + @"\report.txt", byPath.RetrievedFile);
            Assert.Equal(_recallFolder + @"\report.txt", byPath.RecallPath);
            Assert.Equal("0", byPath.ErrorCode);
            Assert.Equal("a < b > c & d", File.ReadAllText(Path.Combine(_recallFolder, "report.txt")));
            Assert.Equal("archived by guid", File.ReadAllText(byGuid.RetrievedFile));

            String[] requests = Requests();
            Assert.Equal(2, requests.Length);
            String machine = Environment.MachineName;
            // Both lines assume no EvmgrCPort or EvmgrCClientName app setting, so Utils' defaults
            // of the machine name and port 8403 appear; the second line has the GUID in place of
            // the original path.
            Assert.Equal(machine + "~8403\tuser-1\tx:5:7:9:1024\t" + _recallFolder + "\\report.txt\t5\t33\tC:\\data\\report.txt\t0\t\t12\t" + machine + "\t0\t0x100", requests[0]);
            Assert.Equal(machine + "~8403\tuser-1\tx:5:7:9:1024\t" + _recallFolder + "\\copy.txt\t5\t33\t0F1E-77\t1\t\t12\t" + machine + "\t1\t0x10000000", requests[1]);
        }

        [Fact]
        public void SkipsRecallWhenFileIsThere()
        {
            _provider.Retrieve(Link(@"C:\data\report.txt", ""), _recallFolder, "user-1");
            _provider.Retrieve(Link(@"C:\data\report.txt", ""), _recallFolder, "user-1");

            // The second call finds report.txt already in the recall folder and makes no request,
            // so the log holds one line.
            Assert.Single(Requests());
        }

        [Fact]
        public void RefusedRecallThrowsWithErrorCode()
        {
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => _provider.Retrieve(Link(@"C:\data\missing.txt", ""), _recallFolder, "user-1"));

            Assert.Contains("missing.txt", e.Message);
            // The code is a boxed int in Exception.Data, under the same key that Program prints on
            // failure.
            Assert.Equal(-1, e.Data["ErrorCode"]);
        }

        [Fact]
        public void PreviewShowsRecalledText()
        {
            IRetrieveResult result = _provider.Retrieve(Link(@"C:\data\report.txt", "&prv=1"), _recallFolder, "user-1");

            // With prv=1 the result points at the page from Utils.GeneratePreviewFile, whose text
            // is HTML-encoded, while the recalled file stays in place.
            Assert.Equal(_recallFolder + @"\report.txt_preview.html", result.RetrievedFile);
            Assert.Contains("a &lt; b &gt; c &amp; d", File.ReadAllText(result.RetrievedFile));
            Assert.True(File.Exists(Path.Combine(_recallFolder, "report.txt")));
        }
    }
}
