using System;

namespace Pelvevel.Messaging.RecallService
{
    /// <summary>
    /// Marks a recall-service provider with the app type that it serves; the host finds providers by it
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RecallServiceProviderAttribute : Attribute
    {
        private int _appType;

        public int AppType { get { return _appType; } }

        public RecallServiceProviderAttribute(int appType)
        {
            _appType = appType;
        }
    }
}
