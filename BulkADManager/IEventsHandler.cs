namespace BulkADManager
{
	/// <summary>
	/// Receives the progress of ADManager.SaveADObjects.
	/// </summary>
	public interface IEventsHandler
	{
		/// <summary>
		/// Called with the zero-based index of each saved row.
		/// </summary>
		bool onADItemSaved(int index);
	}
}
