/*
 * Checks what ParseParameter reads out of a link; values are built with Encode so that no test
 * relies on hand-written Base64.
 */
using System;
using System.Reflection;
using System.Text;
using Xunit;

namespace Pelvevel.Messaging.RecallService
{
    public class ParseParameterTests
    {
        /// <summary>
        /// Produces base64url of the UTF-8 bytes with the '=' padding removed, the form that
        /// Utils.DecodeModifiedBase64Url reverses: "ab" becomes "YWI=" and then "YWI".
        /// </summary>
        internal static String Encode(String value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        static NasRecallParameter Parse(String query)
        {
            return (NasRecallParameter)new NasRecallServiceProvider().ParseParameter(query);
        }

        [Fact]
        public void FullLinkIsDecoded()
        {
            // ec=65001 selects UTF-8 for decoding, so the accented and 'ÿ' characters must come
            // through intact; the '|' in the op value separates the original path from the file
            // GUID.
            NasRecallParameter parameter = Parse("ec=65001&si=" + Encode("x:5:7:9:1024") + "&op=" + Encode(@"C:\Dåta\Übersichtÿÿ~.txt|{8F1C-22}")
                + "&ag=" + Encode("app-guid") + "&appid=12&sil=1&streaming=1&isExtent=1");

            Assert.Equal("x:5:7:9:1024", parameter.SourcePath);
            Assert.Equal(5, parameter.CommCellNumber);
            Assert.Equal(@"C:\Dåta\Übersichtÿÿ~.txt", parameter.OriginalPath);
            Assert.Equal("Übersichtÿÿ~.txt", parameter.OriginalFileName);
            Assert.Equal("{8F1C-22}", parameter.FileGuid);
            Assert.Equal("app-guid", parameter.AppGuid);
            Assert.Equal(12, parameter.AppId);
            Assert.Equal(1, parameter.SkipIndexLookup);
            Assert.True(parameter.IsStreaming);
            Assert.True(parameter.isExtentBackupItem);
            Assert.False(parameter.IsPreview);
        }

        [Fact]
        public void OtherLinkForms()
        {
            // Without a '|' in the op value FileGuid stays null, and a path with '/' separators
            // still yields its last segment as the file name.
            NasRecallParameter parameter = Parse("mb=" + Encode("mb:source") + "&op=" + Encode("/srv/data/report.txt"));
            Assert.Equal("mb:source", parameter.SourcePath);
            Assert.Equal("/srv/data/report.txt", parameter.OriginalPath);
            Assert.Equal("report.txt", parameter.OriginalFileName);
            Assert.Null(parameter.FileGuid);

            parameter = Parse("op=" + Encode(@"C:\a\b.txt") + "&prv=1");
            Assert.True(parameter.IsPreview);
            // _itemName has no property, so reflection reads it; with prv=1 it must equal the
            // always-recall placeholder.
            Assert.Equal(Utils.ALWAYSRECALL_PLACEHOLDER, typeof(RecallParameter).GetField("_itemName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(parameter));

            // A second field that isn't a number doesn't throw; the expected value is 2.
            Assert.Equal(2, Parse("si=" + Encode("x:cc:7:9:1024")).CommCellNumber);
        }
    }
}
