using System;
using System.Collections;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Security.AccessControl;

namespace SystemUtilities
{
	/// <summary>
	/// Used to manage product codes in hash tables
	/// </summary>
	public class ProductRegisterCodes
	{
		/// <summary>
		/// GUID strings are the keys. Hashtable lookups are case-sensitive, so a GUID in different
		/// letter case is not found.
		/// </summary>
		protected Hashtable m_productGuids = new Hashtable(2000);

		//
		// Do a benchmark to be sure that the spead will be good on long lists
		//
		private HighPerformanceTimer m_timer = new HighPerformanceTimer();

		public ProductRegisterCodes()
		{
		}

		// IsGuidExists
		public bool IsGuidExists(string guidToCheck)
		{
			// The two elapsed readings are taken around the lookup but never used, so the method
			// returns only the lookup result.
			double ts1 = m_timer.Elapsed;

			bool result = m_productGuids.ContainsKey(guidToCheck);

			double ts2 = m_timer.Elapsed;

			return result;
		}
	}
}
