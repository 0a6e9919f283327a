/*
 * Runs a one-window setup for a connector service. The user first checks that the typed Firebird
 * connection string opens, which enables the save button. Saving stops the OBRERENConnector
 * service and posts the login, password and a Windows installation ID to the AuthAddress app
 * setting. On a success reply it writes the connection string to fdb.config beside the executable,
 * starts the service and closes. An installer class opens this program after installation.
 */
using FirebirdSql.Data.FirebirdClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net;
using System.ServiceProcess;
using System.Windows.Forms;

namespace SolmeVio
{
    public class SolmeVio : Form
    {
        private TextBox lgn;
        private TextBox pwd;
        private TextBox connString;
        private Button checkFDB;
        private Button auth;
        private Label fbLBL;
        private Label lgnLBL;
        private Label label1;
        private Label pwdLBL;

        public SolmeVio()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stops the service before authenticating; only the success path in AuthUser starts it
        /// again, so after a rejected login it stays stopped.
        /// </summary>
        private void Auth_Click(object sender, EventArgs e)
        {
            StopOBREREN();
            AuthUser();
        }

        private void CheckFDB_Click(object sender, EventArgs e)
        {
            try
            {
                // The box text follows "database=", so the default text
                // localhost:C:\\DB.FDB;user=... becomes database=localhost:C:\\DB.FDB;user=...; a
                // malformed string or unreachable server ends in the catch below.
                var FC = new FbConnection("database=" + connString.Text);
                FC.Open();
                if (FC.State == ConnectionState.Open)
                {
                    MessageBox.Show("Успешное соединение с базой!");
                    // Locking connString keeps the saved text equal to the tested text, and this
                    // is the only place the save button gets enabled.
                    checkFDB.Enabled = false;
                    auth.Enabled = true;
                    connString.Enabled = false;
                }
                else
                {
                    MessageBox.Show("Ошибка соединения с базой");
                }
                FC.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка соединения с базой. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first non-null OfflineInstallationId found among WMI
        /// SoftwareLicensingProduct instances, as text, or an empty string when none has one;
        /// AuthUser sends it as the id field.
        /// </summary>
        private static string getOfflineInstallId()
        {
            var scope = new ManagementScope(@"\\.\ROOT\cimv2");
            scope.Connect();
            var query = new ObjectQuery("SELECT OfflineInstallationId FROM SoftwareLicensingProduct");
            var searcher = new ManagementObjectSearcher(scope, query);
            foreach (var item in searcher.Get())
            {
                if (item["OfflineInstallationId"] != null) return item["OfflineInstallationId"].ToString();
            }
            return "";
        }

        private void AuthUser()
        {
            var request = WebRequest.Create(ConfigurationManager.AppSettings["AuthAddress"]);
            request.Method = "POST";
            // Each value is percent-escaped so an & or = inside a password cannot split the form
            // fields; ContentLength is then the UTF-8 byte count, not the character count.
            var postData = "uid=" + Uri.EscapeDataString(lgn.Text) + "&pwd=" + Uri.EscapeDataString(pwd.Text) + "&id=" + Uri.EscapeDataString(getOfflineInstallId());
            var byteArray = System.Text.Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteArray.Length;
            using (var dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }
            var response = request.GetResponse();
            var jsonReaded = "";
            using (var responseStream = response.GetResponseStream())
            using (var streamReader = new StreamReader(responseStream))
                jsonReaded += streamReader.ReadToEnd();
            response.Close();
            // Only a state member equal to success counts; a missing or different state shows the
            // error box, while request or parse exceptions are not caught here or in Auth_Click.
            dynamic jsonMap = JsonConvert.DeserializeObject(jsonReaded);
            if (jsonMap.state == "success")
            {
                auth.Enabled = false;
                lgn.Enabled = false;
                pwd.Enabled = false;
                // The file gets the raw box text, without the database= prefix the check adds.
                var config = Path.GetDirectoryName(Application.ExecutablePath) + "\\fdb.config";
                File.WriteAllText(config, connString.Text);
                StartOBREREN();
                MessageBox.Show("Настройки выполнены!");
                Close();
            }
            else
            {
                MessageBox.Show("Убедитесь в правильности введенных учетных данных и попробуйте снова", "Ошибка авторизации",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void StartOBREREN()
        {
            var ctrl = new ServiceController("OBRERENConnector");
            try
            {
                // A start failure, such as a missing service, or a WaitForStatus timeout after 15
                // s is swallowed by the empty catch.
                var timeout = TimeSpan.FromMilliseconds(15000);
                ctrl.Start();
                ctrl.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch { }
        }

        private void StopOBREREN()
        {
            var ctrl = new ServiceController("OBRERENConnector");
            try
            {
                // Here the wait is 5 s, and a stop failure or timeout is likewise ignored before
                // authentication proceeds.
                var timeout = TimeSpan.FromMilliseconds(5000);
                ctrl.Stop();
                ctrl.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch { }
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SolmeVio));
            lgn = new TextBox();
            pwd = new TextBox();
            connString = new TextBox();
            checkFDB = new Button();
            auth = new Button();
            fbLBL = new Label();
            lgnLBL = new Label();
            pwdLBL = new Label();
            label1 = new Label();
            SuspendLayout();
            var anchorAll = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            lgn.Anchor = anchorAll;
            lgn.Location = new Point(75, 38);
            lgn.Name = "lgn";
            lgn.Size = new Size(290, 20);
            lgn.TabIndex = 0;

            pwd.Anchor = anchorAll;
            pwd.Location = new Point(75, 75);
            pwd.Name = "pwd";
            pwd.Size = new Size(290, 20);
            pwd.TabIndex = 1;

            connString.Anchor = anchorAll;
            connString.Location = new Point(12, 156);
            connString.Name = "connString";
            connString.Size = new Size(353, 20);
            connString.TabIndex = 2;
            connString.Text = "localhost:C:\\\\DB.FDB;user=sysdba;password=masterkey";

            checkFDB.Anchor = anchorAll;
            checkFDB.Location = new Point(12, 215);
            checkFDB.Name = "checkFDB";
            checkFDB.Size = new Size(353, 23);
            checkFDB.TabIndex = 3;
            checkFDB.Text = "Проверить подключение к базе";
            checkFDB.UseVisualStyleBackColor = true;
            checkFDB.Click += CheckFDB_Click;

            auth.Anchor = anchorAll;
            auth.Enabled = false;
            auth.Location = new Point(12, 244);
            auth.Name = "auth";
            auth.Size = new Size(353, 23);
            auth.TabIndex = 4;
            auth.Text = "Сохранить";
            auth.UseVisualStyleBackColor = true;
            auth.Click += Auth_Click;

            fbLBL.Anchor = anchorAll;
            fbLBL.AutoSize = true;
            fbLBL.Location = new Point(12, 122);
            fbLBL.Name = "fbLBL";
            fbLBL.Size = new Size(147, 13);
            fbLBL.TabIndex = 5;
            fbLBL.Text = "Строка подключения firebird";

            lgnLBL.Anchor = anchorAll;
            lgnLBL.AutoSize = true;
            lgnLBL.Location = new Point(19, 38);
            lgnLBL.Name = "lgnLBL";
            lgnLBL.Size = new Size(38, 13);
            lgnLBL.TabIndex = 6;
            lgnLBL.Text = "Логин";

            pwdLBL.Anchor = anchorAll;
            pwdLBL.AutoSize = true;
            pwdLBL.Location = new Point(12, 78);
            pwdLBL.Name = "pwdLBL";
            pwdLBL.Size = new Size(45, 13);
            pwdLBL.TabIndex = 7;
            pwdLBL.Text = "Пароль";

            label1.Anchor = anchorAll;
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, 204);
            label1.ForeColor = SystemColors.ControlDarkDark;
            label1.Location = new Point(12, 139);
            label1.Name = "label1";
            label1.Size = new Size(337, 13);
            label1.TabIndex = 8;
            label1.Text = "Пример: localhost:С:\\\\IFKDB.FDB;user=sysdba;password=masterkey";

            BackColor = Color.LightBlue;
            ClientSize = new Size(377, 298);
            Controls.Add(label1);
            Controls.Add(pwdLBL);
            Controls.Add(lgnLBL);
            Controls.Add(fbLBL);
            Controls.Add(auth);
            Controls.Add(checkFDB);
            Controls.Add(connString);
            Controls.Add(pwd);
            Controls.Add(lgn);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "SolmeVio";
            ResumeLayout(false);
            PerformLayout();
        }
    }

    [RunInstaller(true)]
    public class Installer1 : Installer
    {

        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the installed executable, whose path arrives in the installer context as
        /// assemblypath, so the setup form opens right after installation.
        /// </summary>
        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            string assemblyPath = Context.Parameters["assemblypath"];
            Process.Start(assemblyPath);
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }

    internal static class Program
    {
        /// <summary>
        ///  アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Windows Forms needs the STA thread marked above; Run returns when the form closes,
            // as AuthUser does after success.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SolmeVio());
        }
    }
}
