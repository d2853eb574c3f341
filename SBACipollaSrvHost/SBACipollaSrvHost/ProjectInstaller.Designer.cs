using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SBACipollaSrvHost
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        private IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private ServiceInstaller serviceInstaller2;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            serviceProcessInstaller1 = new ServiceProcessInstaller();
            serviceInstaller1 = new ServiceInstaller();
            serviceInstaller2 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            serviceInstaller1.Description = "Auxiliarymiddleware for Contoso SBA";
            serviceInstaller1.DisplayName = "Contoso SandBalst Agent Cipolla";
            serviceInstaller1.ServiceName = "CpSbaCipolla";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;
            // 
            // serviceInstaller2
            // 
            serviceInstaller2.ServiceName = "CpSbaUpdater";
            serviceInstaller2.ServicesDependedOn = new[] { "CpSbaCipolla" };
            serviceInstaller2.StartType = ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            Installers.AddRange(new Installer[] { serviceProcessInstaller1, serviceInstaller1, serviceInstaller2 });
        }
    }
}
