/*
 * Holds the decoded fields of a recall link in protected fields that a derived parser fills in;
 * the base class only reads some of them out.
 */
using System;

namespace Pelvevel.Messaging.RecallService
{
    /// <summary>
    /// The values of a recall link that every provider decodes
    /// </summary>
    public class RecallParameter
    {
        protected int _commCellNumber;
        /// <summary>
        /// Fields without a property here can be reached only from derived classes or by
        /// reflection, as ParseParameterTests does for _itemName.
        /// </summary>
        protected int _groupNumber;
        protected int _afileNumber;
        protected long _afileOffset;
        protected String _originalPath;
        protected String _appGuid;
        protected int _appId;
        protected String _itemName;
        protected int _itemKey;
        protected String _fileGuid;

        public String FileGuid { get { return _fileGuid; } }
        public String OriginalPath { get { return _originalPath; } }
        public String AppGuid { get { return _appGuid; } }
        public int AppId { get { return _appId; } }
        public int CommCellNumber { get { return _commCellNumber; } }
    }
}
