// Stand-in for Windows Management Instrumentation, which Mono ships as NotImplementedException.
// Loaded ahead of Mono's System.Management through MONO_PATH; holds only the members that
// OBRERENConnector and SolmeVio call, and answers OfflineInstallationId with this machine's id.
using System;
using System.Collections;
using System.IO;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path) { }

        public void Connect() { }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query) { }
    }

    public class ManagementBaseObject
    {
        public object this[string propertyName]
        {
            get { return propertyName == "OfflineInstallationId" ? File.ReadAllText("/etc/machine-id").Trim() : null; }
        }
    }

    public class ManagementObject : ManagementBaseObject { }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection();
        }
    }

    public class ManagementObjectCollection
    {
        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator();
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            int index = -1;

            public ManagementBaseObject Current
            {
                get { return new ManagementObject(); }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index == 0;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose() { }
        }
    }
}
