using System.Collections;

namespace DRAVEVIO.Robotics.Processes.Dispense
{
	/// <summary>
	/// Summary description for ScopeInfoCollection.
	/// </summary>
	public class ScopeInfoCollection : ArrayList
	{
		/// <summary>
		/// Untyped list; callers add ScopeInfo items for tasks or modules.
		/// </summary>
		public ScopeInfoCollection()
		{
		}
	}
}
