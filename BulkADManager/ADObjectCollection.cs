/*
 * Pairs a directory search result with the object type it holds and a limit defaulting to -1.
 */
using System.DirectoryServices;

namespace BulkADManager
{
	public class ADObjectCollection
	{
		public ADObjectCollection(ADObjectsType collectionType)
		{
			objectsType = collectionType;
		}
		public ADObjectsType objectsType;
		public SearchResultCollection searchResult;
		public int licenseLimit = -1;
	}
}
