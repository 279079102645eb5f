using System;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;

namespace ZenmeTix
{
  public static class ExcelHelpers
  {
    public static IDictionary<TKey, string> BuildSafeWorksheetNames<T, TKey>(ICollection<T> source,
                                                                             Func<T, TKey> keySelector,
                                                                             Func<T, string> nameSelector,
                                                                             Func<T, string> shorterNameFunc = null)
    {
      Ensure.ArgumentNotNull(source, "source");
      Ensure.ArgumentNotNull(keySelector, "keySelector");
      Ensure.ArgumentNotNull(nameSelector, "nameSelector");
      shorterNameFunc = shorterNameFunc ?? nameSelector;

      // Keep track of all the names we have picked so far.
      var outDictionary = new Dictionary<TKey, string>();

      foreach (var item in source)
      {
        // Excel only allows the first 31 characters in a sheet name. We want the longest one.
        var name = nameSelector(item).FirstN(31) ?? "";

        // If the previous name is shared by another sheet, something needs to change.
        // Arbitrarily limit this to 1000 just to avoid the chance of insane long loops.
        for (var i = 1; outDictionary.Values.Contains(SanitizeWorksheetName(name)) && i < 1000; i++)
        {
          name = $"{shorterNameFunc(item).FirstN(27).Trim()} {i:000}";
        }

        outDictionary[keySelector(item)] = SanitizeWorksheetName(name);
      }

      return outDictionary;
    }

    public static string SanitizeWorksheetName(string source, string replacementString = "_")
    {
      var sanitized = source;
      new[] {':', '\\', '/', '?', '*', '[', ']'}
       .ForEach(x => sanitized = sanitized.Replace(x.ToString(), replacementString));

      return sanitized;
    }
  }
}
