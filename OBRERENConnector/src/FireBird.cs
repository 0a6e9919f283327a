using FirebirdSql.Data.FirebirdClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace OBRERENConnector
{
    class FireBird
    {
        FbConnection conn;

        public void Сonnect()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var path = "fdb.config";
            var _baza = File.ReadAllText(path);
            conn = new FbConnection($"database={_baza}");
            conn.Open();
        }

        public string Query(string text)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = text;
                    using (var reader = cmd.ExecuteReader())
                    {
                        var rows = Serialize(reader);
                        return JsonConvert.SerializeObject(rows, Newtonsoft.Json.Formatting.Indented);
                    }
                }
            }
            catch
            {
                return "{\"state\":\"error\"}";
            }

        }
        public IEnumerable<Dictionary<string, object>> Serialize(FbDataReader reader)
        {
            var results = new List<Dictionary<string, object>>();
            var cols = new List<string>();
            for (var i = 0; i < reader.FieldCount; i++)
                cols.Add(reader.GetName(i));

            while (reader.Read())
                results.Add(SerializeRow(cols, reader));

            return results;
        }
        private Dictionary<string, object> SerializeRow(IEnumerable<string> cols, FbDataReader reader)
        {
            var result = new Dictionary<string, object>();
            foreach (var col in cols)
                result.Add(col, reader[col]);
            return result;
        }
    }
}
