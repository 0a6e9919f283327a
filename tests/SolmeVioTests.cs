using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SolmeVioTests
    {
        static SolmeVio.SolmeVio Open(string connString)
        {
            var form = new SolmeVio.SolmeVio();
            form.Show();
            form.Controls["connString"].Text = connString;
            return form;
        }

        // Clicks the button as a user does and closes each message box it shows; returns their captions.
        static List<string> Click(Form form, string button)
        {
            var boxes = new List<Form>();
            using (var timer = new Timer { Interval = 200 })
            {
                // A closed box stays among the open forms until its window is destroyed.
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible && !boxes.Contains(f)).ToList())
                    {
                        boxes.Add(box);
                        box.Close();
                    }
                };
                timer.Start();
                ((Button)form.Controls[button]).PerformClick();
            }
            return boxes.Select(box => box.Text).ToList();
        }

        [Fact]
        public void CheckUnlocksSavingOnlyForAGoodDatabase()
        {
            var good = Open(StandIn.Database);
            Assert.Single(Click(good, "checkFDB"));
            Assert.True(good.Controls["auth"].Enabled);
            Assert.False(good.Controls["connString"].Enabled);
            Assert.False(good.Controls["checkFDB"].Enabled);
            good.Close();

            var bad = Open("localhost:/nowhere/none.fdb;user=sysdba;password=wrong");
            Assert.Single(Click(bad, "checkFDB"));
            Assert.False(bad.Controls["auth"].Enabled);
            Assert.True(bad.Controls["connString"].Enabled);
            bad.Close();
        }

        [Fact]
        public void SaveWritesFdbConfigOnlyAfterTheServerSignsIn()
        {
            File.Delete(StandIn.FdbConfig);
            using (var server = StandIn.Server("AuthServer", "doctor:secret"))
            {
                var form = Open(StandIn.Database);
                Click(form, "checkFDB");
                form.Controls["lgn"].Text = "doctor";
                form.Controls["pwd"].Text = "wrong";
                Assert.Equal(new[] { "Ошибка авторизации" }, Click(form, "auth"));
                server.WaitFor("uid=doctor id=" + StandIn.MachineId);
                Assert.False(File.Exists(StandIn.FdbConfig));
                Assert.True(form.Controls["lgn"].Enabled && form.Controls["pwd"].Enabled);

                form.Controls["pwd"].Text = "secret";
                Click(form, "auth");
                Assert.Equal(StandIn.Database, File.ReadAllText(StandIn.FdbConfig));
                Assert.True(form.IsDisposed);
            }
        }
    }
}
