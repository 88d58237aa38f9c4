// Stands in for Silverlight 5's System.Windows.IApplicationService and ApplicationServiceContext (the services in Application.ApplicationLifetimeObjects).
using System.Collections.Generic;

namespace System.Windows
{
    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext
    {
        public ApplicationServiceContext() { ApplicationInitParams = new Dictionary<string, string>(); }
        public Dictionary<string, string> ApplicationInitParams { get; private set; }
    }
}
