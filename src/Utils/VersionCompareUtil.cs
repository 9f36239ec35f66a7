/*
 * Compares two "major.minor" version strings numerically. It returns 1 when newVer is higher, 0
 * when equal, and -1 when lower or when either string does not have exactly two parts.
 */
using System;

namespace ElneTor.Utils
{
    class VersionCompareUtil
    {
        public static int CompareVersion(string curVer, string newVer)
        {
            curVer = curVer.Trim();
            newVer = newVer.Trim();

            int nRet;
            string[] cVls = curVer.Split(new char[] { '.' });
            string[] nVls = newVer.Split(new char[] { '.' });

            // Strings like "1.2.3" or "1" fall here. Non-numeric parts pass this check and make
            // Convert.ToInt32 throw.
            if (cVls.Length != 2 || nVls.Length != 2)
            {
                return -1;
            }
            // Parts are compared as integers, not text. For example, "1.9" against "1.10" has
            // equal majors and 9 < 10, so the result is 1.
            if (Convert.ToInt32(cVls[0]) == Convert.ToInt32(nVls[0]))
            {
                if (Convert.ToInt32(cVls[1]) == Convert.ToInt32(nVls[1]))
                {
                    nRet = 0;
                }
                else if (Convert.ToInt32(cVls[1]) < Convert.ToInt32(nVls[1]))
                {
                    nRet = 1;
                }
                else
                {
                    nRet = -1;
                }
            }
            else if (Convert.ToInt32(cVls[0]) < Convert.ToInt32(nVls[0]))
            {
                nRet = 1;
            }
            else
            {
                nRet = -1;
            }

            return nRet;
        }
    }
}
