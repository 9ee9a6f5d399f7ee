/*
 * ReportCrashes is an empty static method, so calling it does nothing.
 */
using Firebase;
using Pellabex.Utils;
using UnityEngine;
using Pellabex.Analytics;

namespace Pellabex.Quaneno
{
    public class CrashReportManager
    {
        public static void ReportCrashes()
        {
        }
    }
}
