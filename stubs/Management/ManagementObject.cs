// Stand-in for the System.Management (WMI) types that IisApplicationPoolManager calls; IIS's WMI
// provider is a Windows server. It parses the object path "Class.Name='value'" and keeps each
// application pool's state in memory: 1 started, 3 stopped.
using System;
using System.Collections.Generic;
using System.Text;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // A property that was never set throws KeyNotFoundException here, while
            // System.Management throws a ManagementException for an unknown property.
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private const string PoolPrefix = "W3SVC/APPPOOLS/";
        private static readonly Dictionary<string, int> poolStates = new Dictionary<string, int>();
        private readonly string pool;

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
        {
            string key = ParseKey(pathString);
            if (key.StartsWith(PoolPrefix, StringComparison.OrdinalIgnoreCase))
                key = key.Substring(PoolPrefix.Length);
            if (key.Length == 0)
                throw new ManagementException("Not found");
            pool = key;
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            var result = new ManagementBaseObject();
            lock (poolStates)
            {
                int state;
                // A non-empty pool name that was never seen counts here as a started pool, where
                // WMI throws a ManagementException (Not found) for a pool that does not exist.
                if (!poolStates.TryGetValue(pool, out state))
                    state = 1;
                switch (methodName)
                {
                    case "Start": state = 1; break;
                    case "Stop": state = 3; break;
                    case "Recycle": break;
                    case "GetState": result["ReturnValue"] = state; break;
                    default: throw new ManagementException("Invalid method");
                }
                poolStates[pool] = state;
            }
            return result;
        }

        /// <summary>Reads the quoted value of "Class.Name='value'", where \\ and \' stand for \ and '.</summary>
        private static string ParseKey(string path)
        {
            int start = path.IndexOf("='", StringComparison.Ordinal);
            if (start < 0 || !path.EndsWith("'", StringComparison.Ordinal))
                throw new ManagementException("Invalid object path");
            var key = new StringBuilder();
            for (int i = start + 2; i < path.Length - 1; i++)
            {
                if (path[i] == '\\')
                    i++;
                else if (path[i] == '\'')
                    throw new ManagementException("Invalid object path");
                key.Append(path[i]);
            }
            return key.ToString();
        }
    }
}
