/*
 * Serves recall requests for the Windows file system application type through a native recall
 * library. Retrieve parses the request string with ParseParameter, then prepares the destination
 * folder. It calls the native RecallInterface_Retrieve only when the target file is not already
 * there. It then returns the recalled file, or a preview built from it, as the result. Restore is
 * not supported.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ManagedLogging;

namespace Pelvevel.Messaging.RecallService
{
    /// <summary>
    /// The attribute carries the same application type 33 that Retrieve passes to the native call.
    /// </summary>
    [RecallServiceProvider(WINFS_APP_TYPE)]
    public class NasRecallServiceProvider : IRecallService
    {
        // Windows FS appTypeId
        const int WINFS_APP_TYPE = 33;
        /// <summary>
        /// Key under which Retrieve stores -1 in the Data of the exception it throws when the
        /// native recall fails.
        /// </summary>
        const String ERROR_CODE_KEY = "ErrorCode";

        /// <summary>
        /// All known recall request options  
        /// </summary>
        const int RESTORE_OPT_PARTIAL_RESTORE = 0x00000100;
        /// <summary>
        /// Retrieve ORs this bit in for extent backup items and RESTORE_OPT_PARTIAL_RESTORE for
        /// streaming requests. Both set gives 0x10000100.
        /// </summary>
        const int RESTORE_OPT_EXTENT_RESTORE = 0x10000000;
        

        #region DLL Import
        // DLL Import
        [DllImport("RecallInterface.dll", EntryPoint = "RecallInterface_Retrieve")]
        static extern int RecallInterface_Retrieve(
            String evMgrCClient,
            String userGUID,
            String inSourcePath,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))]
            String inDestinationPath,
            int inCommCellID,
            int inAppType,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8Marshaler))]
            String originalPath,
            bool isGuid,
            String appGuid,
            int appId,
            String clientName_required_arg, 
            StringBuilder outFailureReason,
            bool bSkipIndexLookup = false,
            int recallReqOptions = 0 /* Additional options, if any */
            );
        #endregion

        /// <summary>
        /// Returns the path of the recalled file, recalling it first if it is missing. Any failure
        /// reported by the native library surfaces as an InvalidOperationException.
        /// </summary>
        public IRetrieveResult Retrieve(String retrieveParameters, String retrieveLocation, String userGUID)
        {
            string sFunctionName = "Retrieve";

            String destinationPath;
            String restoredItemPath;
            Utils.SplitRecallPathAndRestoredItemPath(retrieveLocation, out destinationPath, out restoredItemPath);

            // Only one trailing backslash is removed, so that the later "destination + \ + name"
            // joins do not double it, for example "D:\recall\" becomes "D:\recall".
            if (destinationPath.EndsWith("\\"))
            {
                destinationPath = destinationPath.Substring(0, destinationPath.Length - 1);
            }

            // If the parent directory doesn't exist, we need to create it
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            ManagedLogging.EvEventLogger logger = ManagedLogging.EvEventLogger.Instance;

            // The cast holds because ParseParameter always builds a NasRecallParameter.
            NasRecallParameter parameterObject = (NasRecallParameter)( ParseParameter(retrieveParameters) );
            if (!String.IsNullOrEmpty(parameterObject.FileGuid))
            {
                logger.DebugLvl(4, sFunctionName, "Recalling item of fileGuid [{0}]", new Object[] { parameterObject.FileGuid });
            }
            else if (!String.IsNullOrEmpty(parameterObject.OriginalPath))
            {
                logger.DebugLvl(4, sFunctionName, "Recalling item of original path [{0}]", new Object[] { parameterObject.OriginalPath });
            }

            //
            // We need to recall only if the item in the destination path does not exist
            //
            String recallPathFileName = destinationPath + "\\" + parameterObject.OriginalFileName;
            // An existing file short-circuits the native call, but the preview step and the result
            // below still run for it.
            if (!File.Exists(recallPathFileName))
            {
                // The client is named as machine name, a tilde and the port, for example
                // "HOST~8400".
                String evmgrCClient = System.Environment.MachineName + "~" + Utils.GetEvmgrCPortNumber().ToString();
                String inCClientName = Utils.GetEvmgrCClientName();

                // if FileGuid is present, we want to use it as the original path
                bool isGuid = parameterObject.FileGuid != null && parameterObject.FileGuid != "";
                String originalPath;
                // With a GUID, the GUID is sent in place of the original path and the native call
                // is told so through isGuid.
                if (isGuid)
                {
                    originalPath = parameterObject.FileGuid;
                }
                else
                {
                    originalPath = parameterObject.OriginalPath;
                }

                String appGuid = "";
                if (parameterObject.AppGuid != null && parameterObject.AppGuid != "")
                {
                    appGuid = parameterObject.AppGuid;
                }

                // Buffer that the native call fills with failure text; the text becomes the
                // exception message.
                StringBuilder sbRecallFailureReason = new StringBuilder(2048);

                 /*
                  * Prepare the recall/restore options: any useful bitwise combination of RESTORE_OPT_* constants
                  */
                int recallReqOptions = 0x0;
                if (parameterObject.IsStreaming)
                {
                    logger.DebugLvl(4, sFunctionName, "Setting restore option as RESTORE_OPT_PARTIAL_RESTORE");
                    recallReqOptions |= RESTORE_OPT_PARTIAL_RESTORE;
                }
                
                if (parameterObject.isExtentBackupItem) {
                    logger.DebugLvl(4, sFunctionName, "Setting restore option as RESTORE_OPT_EXTENT_RESTORE");
                    recallReqOptions |= RESTORE_OPT_EXTENT_RESTORE;
                }

                // store skipIndexLookup value to a local variable and log it
                bool skipIndexLookup = Convert.ToBoolean(parameterObject.SkipIndexLookup);
                logger.DebugLvl(4, sFunctionName, "Recall request: [{0}], appid: [{1}], recallReqOptions [{2}]", new Object[] { skipIndexLookup.ToString(), parameterObject.AppId.ToString(), recallReqOptions.ToString() });
                // Only a return value of 1 counts as success; any other value throws.
                if (RecallInterface_Retrieve(
                    evmgrCClient,
                    userGUID,
                    parameterObject.SourcePath,
                    recallPathFileName,
                    parameterObject.CommCellNumber,
                    WINFS_APP_TYPE,
                    originalPath,
                    isGuid,               // is GUID
                    appGuid,
                    parameterObject.AppId,
                    inCClientName,
                    sbRecallFailureReason,
                    skipIndexLookup,
                    recallReqOptions
                    ) != 1)
                {
                    Exception retrieveException = new InvalidOperationException(sbRecallFailureReason.ToString());
                    retrieveException.Data[ERROR_CODE_KEY] = -1;
                    throw retrieveException;
                }
            }

            String retrievedFile = destinationPath + "\\" + parameterObject.OriginalFileName;

            // For previews the returned path is replaced by the generated preview file. The launch
            // flag it sets is not used afterwards.
            if (parameterObject.IsPreview)
            {
                bool shouldLaunch = true;
                retrievedFile = Utils.GeneratePreviewFile(retrievedFile, ref shouldLaunch);
            }

            if (!String.IsNullOrEmpty(parameterObject.FileGuid))
            {
                logger.DebugLvl(4, sFunctionName, "Recall item of fileGuid [{0}] succeeded", new Object[] { parameterObject.FileGuid });
            }
            else if (!String.IsNullOrEmpty(parameterObject.OriginalPath))
            {
                logger.DebugLvl(4, sFunctionName, "Recall item of original path [{0}] succeeded", new Object[] { parameterObject.OriginalPath });
            }

            // The second path is the file handed back, or its preview, and the third is the recall
            // target itself.
            return new RetrieveResult("application/octet-stream", retrievedFile, recallPathFileName, "0");
        }

        public IRestoreResult Restore(String restoreParameters)
        {
            // Any restore request fails with NotSupportedException.
            throw new NotSupportedException();
        }

        public RecallParameter ParseParameter(String recallParameters)
        {
            // Each call builds a fresh parameter object from the string, so parse errors thrown by
            // the constructor reach the caller.
            return new NasRecallParameter(recallParameters);
        }

    }
}
