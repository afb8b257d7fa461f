using System;
using System.Management;

namespace TelroDor
{
	/// <summary>
	/// This class is used to do various IIS management tasks
	/// </summary>
	public class IisApplicationPoolManager
	{
		/// <summary>
		/// This static method is used to stop an IIS Application Pool
		/// </summary>
		/// <remarks>
		/// If the application pool cannot be stopped then a ManagementException will be thrown
		/// </remarks>
		public static bool StopIisApplicationPool(string appPool)
		{
			ManagementObject appPoolMo;
			try
			{
				// The pool is addressed by its metabase path, so the name is escaped before being
				// placed inside the quoted key.
				appPoolMo = new ManagementObject("root\\MicrosoftIISv2",
					"IIsApplicationPool.Name='W3SVC/APPPOOLS/" + EscapeWmiValue(appPool) + "'",
					null);

				appPoolMo.InvokeMethod("Stop",
					null,
					null);
			}
			catch (ManagementException)
			{
				throw;
			}

			// True is the only value returned; failure is reported by the exception instead.
			return true;
		}

		/// <summary>
		/// This static method is used to start an IIS Application Pool
		/// </summary>
		/// <remarks>
		/// If the application pool cannot be started then a ManagementException will be thrown
		/// </remarks>
		public static bool StartIisApplicationPool(string appPool)
		{
			try
			{
				ManagementObject appPoolMo = new ManagementObject("root\\MicrosoftIISv2",
					"IIsApplicationPool.Name='W3SVC/APPPOOLS/" + EscapeWmiValue(appPool) + "'",
					null);

				appPoolMo.InvokeMethod("Start",
					null,
					null);
			}
			catch (ManagementException)
			{
				throw;
			}

			return true;
		}

		/// <summary>
		/// This static method is used to recycle an IIS Application Pool
		/// </summary>
		/// <remarks>
		/// If the application pool cannot be recycled then a ManagementException will be thrown
		/// </remarks>
		public static bool RecycleIisApplicationPool(string appPool)
		{
			try
			{
				ManagementObject appPoolMo = new ManagementObject("root\\MicrosoftIISv2",
					"IIsApplicationPool.Name='W3SVC/APPPOOLS/" + EscapeWmiValue(appPool) + "'",
					null);

				appPoolMo.InvokeMethod("Recycle",
					null,
					null);
			}
			catch(ManagementException)
			{
				throw;
			}

			return true;
		}

		/// <summary>
		/// Returns an integer corresponding to Application pool state of appPool
		/// </summary>
		public static int CheckIisApplicationPoolStatus(string appPool)
		{
			int status;

			try
			{
				// Unlike stop, start and recycle, this reads the WebAdministration namespace,
				// whose key is the bare pool name without the W3SVC/APPPOOLS/ prefix.
				ManagementObject appPoolMo = new ManagementObject("root\\WebAdministration",
					"ApplicationPool.Name='" + EscapeWmiValue(appPool) + "'",
					null);

				ManagementBaseObject outParams =
					appPoolMo.InvokeMethod("GetState",
						null,
						null);

				// The state arrives in ReturnValue and is returned as a raw number; callers must
				// interpret it.
				status = Convert.ToInt32(outParams["ReturnValue"].ToString());
			}
			catch(ManagementException)
			{
				throw;
			}

			return status;
		}

		/// <summary>
		/// Escapes a value for use inside a quoted WMI object path key
		/// </summary>
		private static string EscapeWmiValue(string value)
		{
			// Null or empty input is returned unchanged, so the object path ends with an empty key
			// and the failure surfaces from WMI.
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// Backslashes are doubled before quotes are escaped; reversed, the backslash added for
			// a quote would itself be doubled, leaving the quote unescaped. Example: a'b becomes
			// a\'b.
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}
	}
}
