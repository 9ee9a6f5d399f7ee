/*
 * Carries three strings for one stat entry, a locale, an amount and an asset id, which only the
 * constructor sets because each setter is private.
 */
namespace Pellabex.Quaneno
{
    public class TacticInfoStat
    {
        public TacticInfoStat(string locale, string amount, string assetId)
        {
            Locale = locale;
            Amount = amount;
            AssetId = assetId;
        }

        public string Locale {
            get;
            private set;
        }

        public string Amount {
            get;
            private set;
        }

        public string AssetId {
            get;
            private set;
        }
    }
}
