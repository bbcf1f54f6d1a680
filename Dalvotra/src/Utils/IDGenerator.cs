namespace Dalvotra.Utils{
	/// <summary>
	/// This one is used for the SMTP message sending.
	/// </summary>
	internal sealed class IDGenerator{
		private int ID=0;

		/// <summary>
		/// Gets the next available ID
		/// </summary>
		/// <returns></returns>
		public int GetNextID(){
			// Post-increment, so the first ID is 0; there is no locking, so concurrent callers can
			// get the same ID.
			return ID++;
		}
	}
}
