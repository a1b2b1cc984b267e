/*
 * Turns a URL-style query string of recall options into the values needed to recall one NAS item.
 * Keys are read one by one, and the path-like values are decoded with the method given by "ec".
 * The decoded "si" value is split into numeric locator fields. The decoded "op" path supplies the
 * original path, the file name and an optional file GUID. The item name is chosen last, after the
 * preview flag and the file name are both known.
 */
using System.Collections.Specialized;
using System;
using System.Web;
using ManagedLogging;


namespace Pelvevel.Messaging.RecallService
{
    class NasRecallParameter : RecallParameter
    {
        private string _sourcePath;
        /// <summary>
        /// Defaults to 0 when "ec" is absent, and that value is then passed to every decode below.
        /// </summary>
        private int _encodingMethod;
        private string _originalFileName;
        private int _skipIndexLookup;
        private int _isPreview;
        private int _isStreaming;
        private int _isExtent;

        public String SourcePath { get { return _sourcePath; } }
        public bool IsPreview { get { return _isPreview != 0; } }
        public String OriginalFileName { get { return _originalFileName; } }
        public int SkipIndexLookup { get { return _skipIndexLookup; } }
        public bool IsStreaming { get { return _isStreaming != 0; } }
        /// <summary>
        /// Only the value 1 marks an extent item, while IsPreview and IsStreaming accept any
        /// nonzero value, so "isExtent=2" reads as false here.
        /// </summary>
        public bool isExtentBackupItem {get { return _isExtent == 1; } }


        public NasRecallParameter(String recallParameters)
        {
            string sFunctionName = "NasRecallParameter";

            ManagedLogging.EvEventLogger logger = ManagedLogging.EvEventLogger.Instance;
            logger.DebugLvl(4, sFunctionName, "recallParameters [{0}]", new Object[] { recallParameters });

            // Values come back URL-decoded, and a missing key yields null, so each block below
            // runs only when its key is present.
            NameValueCollection parameterDictionary = HttpUtility.ParseQueryString(recallParameters);

            // This must be parsed before any decode call, because every decode below uses
            // _encodingMethod.
            if (parameterDictionary["ec"] != null)
            {
                _encodingMethod = int.Parse(parameterDictionary["ec"]);
            }

            if (parameterDictionary["mb"] != null)
            {
                _sourcePath = Utils.DecodeModifiedBase64Url(parameterDictionary["mb"], _encodingMethod);
            }

            // Runs after the "mb" block, so when both keys are present the "si" value wins for
            // SourcePath. The decoded text must hold at least five colon-separated fields, for
            // example "x:2:5:7:1024" gives group 5, file 7 and offset 1024, and field 0 is never
            // read.
            if (parameterDictionary["si"] != null)
            {
                _sourcePath = Utils.DecodeModifiedBase64Url(parameterDictionary["si"], _encodingMethod);
                string[] parts = _sourcePath.Split(':');
                try
                {
                    _commCellNumber = int.Parse(parts[1]);
                }
                catch (Exception e)
                {
                    logger.DebugLvl(4, sFunctionName, "Exception in converting commcellnumber to int. Details [{0}]", new Object[] { e.Message });
                    // Only the comm cell number has a fallback; a bad or missing group, file or
                    // offset field throws out of the constructor.
                    _commCellNumber = 2;
                    logger.DebugLvl(1, sFunctionName, "Setting the commcellnumber to 2.");
                }                               
                _groupNumber = int.Parse(parts[2]);
                _afileNumber = int.Parse(parts[3]);
                _afileOffset = long.Parse(parts[4]);                
            }

            if (parameterDictionary["op"] != null)
            {
                _originalPath = Utils.DecodeModifiedBase64Url(parameterDictionary["op"], _encodingMethod);
            }

            if (parameterDictionary["ag"] != null)
            {
                _appGuid = Utils.DecodeModifiedBase64Url(parameterDictionary["ag"], _encodingMethod);
            }

            if (parameterDictionary["appid"] != null)
            {
                // Supported parameters: appid
                _appId = int.Parse(parameterDictionary["appId"]);
            }

            if (parameterDictionary["prv"] != null)
            {
                _isPreview = int.Parse(parameterDictionary["prv"]);
                // The placeholder is set whenever "prv" is present, even as "prv=0", and it
                // survives the item-name choice at the end.
                _itemName = Utils.ALWAYSRECALL_PLACEHOLDER;
            }

            if (parameterDictionary["sil"] != null)
            {
                _skipIndexLookup = int.Parse(parameterDictionary["sil"]);
            }

            if (parameterDictionary["streaming"] != null)
            {
                _isStreaming = int.Parse(parameterDictionary["streaming"]);
            }

            if (parameterDictionary["isExtent"] != null)
            {
                _isExtent = int.Parse(parameterDictionary["isExtent"]);
            }

            // The file name starts after the last slash of either kind. For "C:\dir\file.txt|g1"
            // the last backslash is at 6, so the name is first "file.txt|g1". If there is no slash
            // at all, the index is -1 and the whole path becomes the name.
            if (_originalPath != null)
            {
                int filenameStart = -1;
                int windowsSlashIndex = _originalPath.LastIndexOf('\\');
                int linuxSlashIndex = _originalPath.LastIndexOf('/');
                if (windowsSlashIndex == -1)
                {
                    filenameStart = linuxSlashIndex;
                }
                else if (linuxSlashIndex == -1)
                {
                    filenameStart = windowsSlashIndex;
                }
                else
                {
                    filenameStart = (windowsSlashIndex > linuxSlashIndex ? windowsSlashIndex : linuxSlashIndex);
                }
                _originalFileName = _originalPath.Substring(filenameStart + 1);

                // A trailing "|guid" is split off. In the example the bar is at 15, so FileGuid is
                // "g1", the path loses "|g1", and the name keeps 15-6-1 = 8 characters,
                // "file.txt".
                int vertBarIndex = _originalPath.LastIndexOf('|');
                if (vertBarIndex != -1)
                {
                    _fileGuid = _originalPath.Substring(vertBarIndex + 1);
                    _originalPath = _originalPath.Substring(0, vertBarIndex);
                    _originalFileName = _originalFileName.Substring(0, vertBarIndex - filenameStart - 1);
                }
            }
            else
            {
                _originalFileName = "";
            }

            // Always use the original filename
            // This is because evmgrc seems to append "_preview" to
            //  the end of the browse item path.
            _itemName = (_itemName == Utils.ALWAYSRECALL_PLACEHOLDER)
                ? Utils.ALWAYSRECALL_PLACEHOLDER
                : _originalFileName;

            // This provider never sets a real item key, so every parsed parameter carries -1.
            _itemKey = -1;
        }

    }
}
