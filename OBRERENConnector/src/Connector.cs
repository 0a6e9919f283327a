using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using WebSocket4Net;

namespace OBRERENConnector
{
    public partial class Connector : ServiceBase
    {
        WebSocket websocket;
        FireBird fb;
        IContainer components = null;

        public Connector()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            fb = new FireBird();
            fb.Сonnect();

            ConnectWS();
        }

        static string getOfflineInstallId()
        {
            var scope = new ManagementScope(@"\\.\ROOT\cimv2");
            scope.Connect();
            var query = new ObjectQuery("SELECT OfflineInstallationId FROM SoftwareLicensingProduct");
            var searcher = new ManagementObjectSearcher(scope, query);
            foreach (ManagementObject result in searcher.Get())
            {
                if (result["OfflineInstallationId"] != null)
                    return result["OfflineInstallationId"].ToString();
            }
            return "";
        }

        private void ConnectWS()
        {
            if (websocket != null) websocket.Dispose();

            websocket = new WebSocket($"{ConfigurationManager.AppSettings["ServerAddress"]}?t=a&id={getOfflineInstallId()}");
            websocket.AutoSendPingInterval = 10;// выставляет обмен ping pong сообщениями каждые N секунд
            websocket.EnableAutoSendPing = true; // вкл отправлку сообщений ping   
            websocket.Opened += Websocket_Opened;
            websocket.Closed += Websocket_Closed;
            websocket.MessageReceived += Websocket_MessageReceived;
            websocket.Open();
        }

        private void ReconnectWS()
        {
            Thread.Sleep(1000);
            if (websocket.State == WebSocketState.Closed)
            {
                try
                {
                    websocket.Open();
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    ReconnectWS();
                }
            }
        }

        private void Websocket_Closed(object sender, EventArgs e)
        {
            ReconnectWS();
        }

        private void Websocket_Opened(object sender, EventArgs e)
        {
        }

        private void Websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            websocket.Send(fb.Query(e.Message));
        }

        protected override void OnStop()
        {
            websocket.Closed -= Websocket_Closed;
            websocket.Close();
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
            this.ServiceName = "OBRERENConnector";
        }
    }
}
