/*
 * Decides when two discovery results count as the same hub, so the discovery loops can skip
 * duplicates: they must share both hub serial number and IP text.
 */
using System;
using System.Collections.Generic;
using Common;

namespace Communication
{
    internal class BonGiornoResultEqualityComparer : IEqualityComparer<BonGiornoDiscoverResult>
    {
        #region IEqualityComparer<BonGiornoDiscoverResult> Members

        public bool Equals(BonGiornoDiscoverResult x, BonGiornoDiscoverResult y)
        {
            // Serial numbers are compared with ordinal, case-sensitive string equality, so the
            // same hub seen on two different addresses gives two distinct results.
            if (x.Hub.Snr != y.Hub.Snr)
            {
                return false;
            }

            if (x.IpAddress.ToString() != y.IpAddress.ToString())
            {
                return false;
            }
            
            return true;
        }

        public int GetHashCode(BonGiornoDiscoverResult obj)
        {
            return obj.ToString().ToLower().GetHashCode();
        }

        #endregion
    }
}
