/*
 * An immutable value that the provider returns from Retrieve; the host prints each of its four
 * properties.
 */
using System;

namespace Pelvevel.Messaging.RecallService
{
    public class RetrieveResult : IRetrieveResult
    {
        private String _contentType;
        private String _retrievedFile;
        private String _recallPath;
        private String _errorCode;

        public String ContentType { get { return _contentType; } }
        public String RetrievedFile { get { return _retrievedFile; } }
        public String RecallPath { get { return _recallPath; } }
        public String ErrorCode { get { return _errorCode; } }

        /// <summary>
        /// Arguments go straight into the fields with no checks, so a null stays null; on success
        /// ErrorCode is "0", as RetrieveTests expects.
        /// </summary>
        public RetrieveResult(String contentType, String retrievedFile, String recallPath, String errorCode)
        {
            _contentType = contentType;
            _retrievedFile = retrievedFile;
            _recallPath = recallPath;
            _errorCode = errorCode;
        }
    }
}
