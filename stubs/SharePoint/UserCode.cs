// Stand-in for SharePoint's full-trust proxy operations (Microsoft.SharePoint.UserCode).
using System;

namespace Microsoft.SharePoint.UserCode
{
    [Serializable]
    public abstract class SPProxyOperationArgs { }

    public abstract class SPProxyOperation
    {
        public abstract object Execute(SPProxyOperationArgs args);
    }

    /// <summary>A registered operation, equal to another of the same assembly and type name.</summary>
    public class SPProxyOperationType
    {
        public SPProxyOperationType(string assemblyName, string typeName)
        {
            AssemblyName = assemblyName;
            TypeName = typeName;
        }

        public string AssemblyName { get; private set; }

        public string TypeName { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as SPProxyOperationType;
            return other != null && other.AssemblyName == AssemblyName && other.TypeName == TypeName;
        }

        public override int GetHashCode() { return (AssemblyName + "|" + TypeName).GetHashCode(); }
    }
}
