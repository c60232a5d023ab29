// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which mono on
// Linux does not implement. It knows one service, "Bonjour Service", whose status is kept in this
// process: it starts Running, and Stop and Start change it.
namespace System.ServiceProcess
{
    using System.Threading;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController
    {
        private static ServiceControllerStatus bonjourStatus = ServiceControllerStatus.Running;

        public ServiceController(string name)
        {
            // As the real one does for a service that is not installed.
            if (name != "Bonjour Service")
            {
                throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
            }
        }

        public ServiceControllerStatus Status
        {
            get { return bonjourStatus; }
        }

        public void Stop()
        {
            bonjourStatus = ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            bonjourStatus = ServiceControllerStatus.Running;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime deadline = DateTime.Now + timeout;
            while (bonjourStatus != desiredStatus)
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(100);
            }
        }
    }
}
