/*
 * Providers are found by their attribute, built with Activator.CreateInstance, which needs a
 * public parameterless constructor, and called through Retrieve.
 */
using System;

namespace Pelvevel.Messaging.RecallService
{
    /// <summary>
    /// What the host calls on a recall-service provider
    /// </summary>
    public interface IRecallService
    {
        /// <summary>
        /// A refused recall comes back as an exception carrying Data["ErrorCode"], which the host
        /// prints.
        /// </summary>
        IRetrieveResult Retrieve(String retrieveParameters, String retrieveLocation, String userGUID);
        IRestoreResult Restore(String restoreParameters);
        RecallParameter ParseParameter(String recallParameters);
    }

    public interface IRetrieveResult
    {
        String ContentType { get; }
        String RetrievedFile { get; }
        String RecallPath { get; }
        String ErrorCode { get; }
    }

    public interface IRestoreResult
    {
    }
}
