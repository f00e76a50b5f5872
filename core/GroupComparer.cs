using System.Collections.Generic;
using Solredex.CC;
using Solredex.CC.MainModel;

namespace Solredex.CC
{
	/// <summary>
	/// Two groups are equal when their GroupID values match, so duplicates collapse in sets and
	/// Distinct.
	/// </summary>
	public class GroupComparer : IEqualityComparer<MainModel.CarteGroup>
	{
		public bool Equals(CarteGroup x, CarteGroup y)
		{
			// Check if both refer to the same object
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
			{
				return false;
			}

			// Check if the GroupIDs are the same
			return x.GroupID == y.GroupID;
		}

		/// <summary>
		/// Hashes only GroupID, matching Equals; null hashes to zero.
		/// </summary>
		public int GetHashCode(CarteGroup group)
		{
			if (ReferenceEquals(group, null))
			{
				return 0;
			}

			// Get hash code for the GroupID
			int groupIDHashCode = group.GroupID.GetHashCode();

			return groupIDHashCode;
		}
	}
}
