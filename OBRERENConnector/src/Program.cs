using System.ServiceProcess;

namespace OBRERENConnector
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new Connector()
            };
            // Blocks until the service stops, and works only when the service control manager
            // starts the process.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
