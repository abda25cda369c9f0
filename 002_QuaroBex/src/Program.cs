using System.ServiceProcess;

namespace QuaroBex
{
    static class Program
    {
        /// <summary>
        /// Entry point when started by the service control manager.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new HBService());
        }
    }
}
