// Stand-in for the Windows service manager behind System.ServiceProcess.ServiceController, which Mono
// does not implement: GetServices, ServiceName and Status only. The services are the records that the
// sc stand-in (stubs/bin/sc) keeps, a file a service, its state on the first line.
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private const string Records = "/Windows/System32/config/services";

        public string ServiceName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Records))
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(Records).Select(record => new ServiceController
            {
                ServiceName = Path.GetFileName(record),
                Status = File.ReadLines(record).First() == "RUNNING" ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped
            }).ToArray();
        }
    }
}
