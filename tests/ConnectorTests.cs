using System;
using System.IO;
using Newtonsoft.Json.Linq;
using OBRERENConnector;
using Xunit;

namespace Tests
{
    public class ConnectorTests
    {
        // The service as ServiceBase drives it: OnStart when the host starts it, OnStop at SIGTERM.
        class HostedConnector : Connector
        {
            public void StartAsHost() { OnStart(new string[0]); }
            public void StopAsHost() { OnStop(); }
        }

        [Fact]
        public void FireBirdAnswersRowsWithColumnNamesOrError()
        {
            File.WriteAllText(StandIn.FdbConfig, StandIn.Database);
            var fb = new FireBird();
            fb.Сonnect();
            var rows = JArray.Parse(fb.Query("select ID, NAME from PATIENTS order by ID"));
            Assert.Equal(2, rows.Count);
            Assert.Equal(1, (int)rows[0]["ID"]);
            Assert.Equal("Petrov", (string)rows[1]["NAME"]);
            Assert.Equal("{\"state\":\"error\"}", fb.Query("select nothing from nowhere"));
        }

        // One connector for the whole life of the service: a connector started in another test would
        // go on reconnecting to the same server and could answer in its place.
        [Fact]
        public void StartsAnswersReconnectsAndStops()
        {
            var sql = Path.GetTempFileName();
            File.WriteAllLines(sql, new[] { "select NAME from PATIENTS where ID = 1", "select nothing from nowhere" });
            File.WriteAllText(StandIn.FdbConfig, StandIn.Database);
            var connector = new HostedConnector();
            using (var server = StandIn.Server("ConnectorServer", sql))
            {
                connector.StartAsHost();
                server.WaitFor("t=a id=" + StandIn.MachineId);
                server.WaitFor("\"NAME\": \"Ivanov\"");
                server.WaitFor("{\"state\":\"error\"}");
            }
            using (var server = StandIn.Server("ConnectorServer", sql))
            {
                server.WaitFor("t=a id=" + StandIn.MachineId);
                server.WaitFor("\"NAME\": \"Ivanov\"");
                connector.StopAsHost();
                server.WaitFor("closed");
            }
        }
    }
}
