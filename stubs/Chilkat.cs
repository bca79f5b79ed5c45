// Stand-in for Chilkat (a licensed component that is not served): only the members the
// project calls. The licence check stays in force: UnlockComponent always refuses.
using System;

namespace Chilkat
{
    public class Crypt2
    {
        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }
    }

    public class Cert
    {
        public bool Expired { get; private set; }

        // There is no certificate store here: no certificate is ever found.
        public bool LoadByCommonName(string commonName)
        {
            return false;
        }

        /// <summary>
        /// This stub always returns DateTime.MinValue, whereas Chilkat returns the loaded
        /// certificate's validity end date.
        /// </summary>
        public DateTime GetValidToDt()
        {
            return DateTime.MinValue;
        }
    }
}
