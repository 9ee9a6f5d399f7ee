/*
 * Holds the running client's version and the minimum allowed version as parsed three-part numbers,
 * and decides whether the client is out of date. Both setters parse "major.minor.increment" text.
 * Any other shape logs an error and stores null, and IsClientOutOfDate then reports true. IsOlder
 * compares major first, then minor, then increment.
 */
namespace Pellabex.Quaneno
{
    public static class ClientVersionManager
    {
        public static ClientVersion ClientVersion { get; private set; }
        public static ClientVersion MinClientVersion { get; private set; }

        public static bool IsClientOutOfDate
        {
            get
            {
                // An unknown version on either side counts as out of date.
                if (MinClientVersion == null || ClientVersion == null)
                {
                    // We don't know the version yet
                    return true;
                }

                return ClientVersion.IsOlder(MinClientVersion);
            }
        }

        public static void SetMinClientVersion(string raw)
        {
            MinClientVersion = Parse(raw);
        }

        public static void SetClientVersion(string raw)
        {
            ClientVersion = Parse(raw);
        }

        public static ClientVersion Parse(string raw)
        {
            // "1.4.10" splits into three parts and gives (1, 4, 10). "1.4" has two parts and gives
            // null. A non-numeric part such as "1.x.0" makes Convert.ToInt32 throw rather than
            // return null.
            var versionSplit = raw.Split('.');
            if (versionSplit.Length == 3)
            {
                return new ClientVersion(System.Convert.ToInt32(versionSplit[0]), System.Convert.ToInt32(versionSplit[1]), System.Convert.ToInt32(versionSplit[2]));
            }
            
            UnityEngine.Debug.LogError($"Wrong version format: {raw}");
            return null;
        }
    }

    public class ClientVersion
    {
        public readonly int major;
        public readonly int minor;
        public readonly int increment;

        public ClientVersion(int major, int minor, int increment)
        {
            this.major = major;
            this.minor = minor;
            this.increment = increment;
        }

        /// <summary>
        /// Comparing 1.4.10 with 1.5.0: the majors are equal and minor 4 &lt; 5, so the result is
        /// true. Equal versions return false.
        /// </summary>
        public bool IsOlder(ClientVersion compare)
        {
            if (this.major < compare.major)
            {
                return true;
            }
            else if (this.major > compare.major)
            {
                return false;
            }

            if (this.minor < compare.minor)
            {
                return true;
            }
            else if (this.minor > compare.minor)
            {
                return false;
            }

            if (this.increment < compare.increment)
            {
                return true;
            }
            else if (this.increment > compare.increment)
            {
                return false;
            }

            return false;
        }
    }
}
