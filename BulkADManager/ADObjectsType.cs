namespace BulkADManager
{
	/// <summary>
	/// The directory object types; ADManager indexes its property lists with these values.
	/// </summary>
	public enum ADObjectsType
	{
		AD_USERS = 0,
		AD_CONTACTS = 1,
		AD_GROUPS = 2,
		AD_COMPUTERS = 3
	}
}
