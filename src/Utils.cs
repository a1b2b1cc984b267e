using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;

namespace Pelvevel.Messaging.RecallService
{
    static class Utils
    {
        // The item name that asks for a recall whatever is already there: '<' and '>' can't stand in a file's name
        public const String ALWAYSRECALL_PLACEHOLDER = "<always recall>";

        const int DEFAULT_EVMGRC_PORT = 8403;

        /// <summary>
        /// Decodes a value in modified Base64 for URL (RFC 4648 base64url: '-' for '+', '_' for '/',
        /// the '=' padding left off), then reads the bytes as text in the code page that encodingMethod
        /// gives: 0 is the system's default code page, 65001 UTF-8, 1200 UTF-16.
        /// </summary>
        public static String DecodeModifiedBase64Url(String value, int encodingMethod)
        {
            String base64 = value.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return Encoding.GetEncoding(encodingMethod).GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// The location is the recall folder, optionally followed by '|' and the restored item's path
        /// </summary>
        public static void SplitRecallPathAndRestoredItemPath(String location, out String recallPath, out String restoredItemPath)
        {
            int vertBarIndex = location.IndexOf('|');
            recallPath = (vertBarIndex == -1) ? location : location.Substring(0, vertBarIndex);
            restoredItemPath = (vertBarIndex == -1) ? "" : location.Substring(vertBarIndex + 1);
        }

        public static int GetEvmgrCPortNumber()
        {
            String port = ConfigurationManager.AppSettings["EvmgrCPort"];
            return (port == null) ? DEFAULT_EVMGRC_PORT : int.Parse(port);
        }

        public static String GetEvmgrCClientName()
        {
            return ConfigurationManager.AppSettings["EvmgrCClientName"] ?? Environment.MachineName;
        }

        /// <summary>
        /// Writes an HTML page beside the recalled file that shows its name and text; returns the page's path
        /// </summary>
        public static String GeneratePreviewFile(String retrievedFile, ref bool shouldLaunch)
        {
            String previewFile = retrievedFile + "_preview.html";
            String fileName = HttpUtility.HtmlEncode(retrievedFile.Substring(retrievedFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
            File.WriteAllText(previewFile, "<html><head><meta charset=\"utf-8\"><title>" + fileName
                + "</title></head><body><h1>" + fileName
                + "</h1><pre>" + HttpUtility.HtmlEncode(File.ReadAllText(retrievedFile)) + "</pre></body></html>");
            return previewFile;
        }
    }
}
