// Does the host's part: finds the provider for an app type, has it retrieve an item and prints the result.
// Usage: RecallHost.exe <app type> <recall parameters> <recall location> <user GUID>
using System;
using System.Reflection;
using Pelvevel.Messaging.RecallService;

class Program
{
    static int Main(String[] args)
    {
        int appType = int.Parse(args[0]);
        foreach (Type type in Assembly.Load("NasRecallServiceProvider").GetTypes())
        {
            RecallServiceProviderAttribute attribute = (RecallServiceProviderAttribute)Attribute.GetCustomAttribute(type, typeof(RecallServiceProviderAttribute));
            if (attribute == null || attribute.AppType != appType)
            {
                continue;
            }
            IRecallService service = (IRecallService)Activator.CreateInstance(type);
            try
            {
                IRetrieveResult result = service.Retrieve(args[1], args[2], args[3]);
                Console.WriteLine("ContentType: " + result.ContentType);
                Console.WriteLine("RetrievedFile: " + result.RetrievedFile);
                Console.WriteLine("RecallPath: " + result.RecallPath);
                Console.WriteLine("ErrorCode: " + result.ErrorCode);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.Message);
                Console.WriteLine("ErrorCode: " + e.Data["ErrorCode"]);
                return 1;
            }
        }
        Console.WriteLine("No provider for app type " + args[0]);
        return 1;
    }
}
