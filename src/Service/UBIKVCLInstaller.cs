/*
 * Registers the service for InstallUtil under the name "UBIK VCL Service". It runs as the
 * NetworkService account and has a manual start type.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace UBIK.VCL.Service
{
    //used for installing by InstallUtil
    [RunInstaller(true)]
    public class UBIKVCLInstaller : Installer
    {
        private ServiceInstaller m_ThisService;
        private ServiceProcessInstaller m_ThisServiceProcess;

        public UBIKVCLInstaller()
        {            
            m_ThisService = new ServiceInstaller();
            m_ThisServiceProcess = new ServiceProcessInstaller();

            m_ThisServiceProcess.Account = ServiceAccount.NetworkService;
            m_ThisService.ServiceName = "UBIK VCL Service";
            m_ThisService.StartType = ServiceStartMode.Manual;

            // Both installers must be added. The ServiceInstaller describes the service, and the
            // ServiceProcessInstaller supplies the account it runs under.
            Installers.Add(m_ThisService);
            Installers.Add(m_ThisServiceProcess);
        }
    }
}
