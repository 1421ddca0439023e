/*
 * Maps ISO currency codes to currency symbols, built once at type initialization from the regions
 * of all specific cultures.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class CurrencyTools
{
    private static IDictionary<string, string> map;

    static CurrencyTools()
    {
        map = CultureInfo.GetCultures(CultureTypes.AllCultures)
          .Where(c => !c.IsNeutralCulture)
          .Select(culture =>
          {
              try
              {
                  // Cultures whose LCID cannot form a region throw here and are dropped as null.
                  return new RegionInfo(culture.LCID);
              }
              catch
              {
                  return null;
              }
          })
          .Where(ri => ri != null)
          .GroupBy(ri => ri.ISOCurrencySymbol)
          .ToDictionary(x => x.Key, x => x.First().CurrencySymbol);
    }

    public static bool TryGetCurrencySymbol(string ISOCurrencySymbol, out string symbol)
    {
        if (ISOCurrencySymbol.IsNull())
        {
            symbol = null;
            return false;
        }
        return map.TryGetValue(ISOCurrencySymbol, out symbol);
    }
}
