/*
 * Internal holder of three public static strings for a product id, version and base key. They are
 * assignable fields, and instances carry no state.
 */
using System;
using System.Security.Cryptography;
using System.Management;

namespace Torrozo.Semi.Application.SecsToHost
{
	/// <summary>
	/// Summary description for SecsToHostLicense.
	/// </summary>
	internal class SecsToHostLicense
	{
		public SecsToHostLicense()
		{
		}
		#region checking constraint
		public static string ProductId = "<PRODUCT_ID>";
		public static string Version = "<VERSION_ID>";
		public static string BaseKey = "<LICENSE_BASE_KEY>";
		#endregion
	}
}
