using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Text;

namespace OBRERENConnector
{
    /// <summary>
    /// Lets the installer tool discover and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        ServiceProcessInstaller serviceProcessInstaller1;
        ServiceInstaller OBRERENConnectorInstaller;
        string serviceName = "OBRERENConnector";
        IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            
            using (ServiceController serviceController = new ServiceController(OBRERENConnectorInstaller.ServiceName))
            {
                int miliseconds = 60000;
                // After each of the first three failures, restart the service after 60000 ms (one
                // minute).
                startCmd(String.Format("/c sc failure \"{0}\" reset= 0 actions= restart/{1}/restart/{2}/restart/{3}", serviceName, miliseconds, miliseconds, miliseconds));
            }
        }
        public override void Uninstall(IDictionary savedState)
        {
            // Stop the service first, because a running service is only marked for deletion and
            // stays until it stops.
            startCmd(String.Format("/c net stop \"{0}\"", serviceName));
            startCmd(String.Format("/c sc delete \"{0}\"", serviceName));
        }

        public void startCmd(string args)
        {
            Process p = new Process();
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            // Console output is read in OEM code page 866.
            p.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(866);
            p.StartInfo.Arguments = args;
            p.Start();
            // Waiting keeps the commands in order, so the stop finishes before the delete starts.
            p.WaitForExit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.OBRERENConnectorInstaller = new ServiceInstaller();
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.OBRERENConnectorInstaller.Description = "Коннектор для Инфоклиники";
            this.OBRERENConnectorInstaller.DisplayName = "OBRERENConnector";
            this.OBRERENConnectorInstaller.ServiceName = "OBRERENConnector";
            this.OBRERENConnectorInstaller.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller1,
                this.OBRERENConnectorInstaller});
        }
    }
}
