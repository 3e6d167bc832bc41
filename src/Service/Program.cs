/*
 * Chooses how to run. From a console it starts the service logic, waits for Enter and then stops
 * it; otherwise it hands the service to the service control manager.
 */
using System;
using System.ServiceProcess;

namespace UBIK.VCL.Service
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                var srunner = new ViewCacheLauncherService(args); //Test
                srunner.TestStartupAndStop(args);
            }
            else
            {
                ServiceBase.Run(new ServiceBase[]
                {
                    new ViewCacheLauncherService()
                });
            }
        }
    }
}
