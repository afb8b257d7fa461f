// Stand-in for SharePoint's utilities (Microsoft.SharePoint.Utilities).
using System;
using System.Linq;
using System.Reflection;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.UserCode;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>Runs a proxy operation that SPUserCodeService.Local holds; any other is refused.</summary>
        public static object ExecuteRegisteredProxyOperation(string assemblyName, string typeName, SPProxyOperationArgs args)
        {
            if (!SPUserCodeService.Local.ProxyOperationTypes.Contains(new SPProxyOperationType(assemblyName, typeName)))
                throw new InvalidOperationException("The proxy operation type " + typeName + " (" + assemblyName + ") is not registered with the user code service.");
            Type type = Assembly.Load(new AssemblyName(assemblyName).Name).GetType(typeName, true);
            return ((SPProxyOperation)Activator.CreateInstance(type)).Execute(args);
        }
    }

    public static class SPEncode
    {
        /// <summary>Encodes each part of the URL and keeps its slashes.</summary>
        public static string UrlEncodeAsUrl(string urlToEncode)
        {
            return string.Join("/", urlToEncode.Split('/').Select(Uri.EscapeDataString));
        }
    }
}
