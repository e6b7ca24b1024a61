namespace BulkADManager
{
	/// <summary>
	/// Reads parts of an ADsPath such as "LDAP://server/CN=name,DC=corp,DC=example".
	/// </summary>
	public class AdsPathParser
	{
		public enum ADS_FORMAT_ENUM
		{
			ADS_FORMAT_X500 = 5
		}

		/// <summary>
		/// ADS_FORMAT_X500 gives the path in X.500 form, LDAP://server/DN.
		/// </summary>
		public static string RetrieveAdsPathPart(string adsPath, ADS_FORMAT_ENUM format)
		{
			string path = adsPath.Trim();
			int providerEnd = path.IndexOf("://");
			if (providerEnd != -1)
				path = path.Substring(providerEnd + 3);
			return "LDAP://" + path;
		}
	}
}
