/*
 * Installer run by the install tooling through the RunInstaller attribute. It registers the
 * service process and one service with its name, display name and description.
 */
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

namespace Torritix.Obviria.ServiceShell
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components = null;
        private ServiceProcessInstaller ServiceProcessInstaller;
        private ServiceInstaller ServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceProcessInstaller = new ServiceProcessInstaller();
            ServiceInstaller = new ServiceInstaller();

            this.ServiceProcessInstaller.Password = null;
            this.ServiceProcessInstaller.Username = null;
            
            this.ServiceInstaller.Description = "Container for the torritix service modules";
            this.ServiceInstaller.DisplayName = "Torritix Service Shell";
            this.ServiceInstaller.ServiceName = "Main";
            
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
												this.ServiceProcessInstaller,
												this.ServiceInstaller });

        }
    }
}
