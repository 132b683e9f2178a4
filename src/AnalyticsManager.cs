using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Counts the functions used in this run (an entry per module, tool or action, e.g.
/// "Dicom/Tools/Slice") with the product type. AppManager posts the JSON on quit.
/// </summary>
public static class AnalyticsManager
{
    private static string s_ProductType = "";
    private static readonly Dictionary<string, int> s_Entries = new Dictionary<string, int>();

    public static void SetProductType(string productType)
    {
        s_ProductType = productType;
    }

    public static void RegisterEntry(string entry)
    {
        s_Entries.TryGetValue(entry, out int count);
        s_Entries[entry] = count + 1;
    }

    /// <summary>
    /// e.g. {"product_type":"windows","functionalities":{"Anatomy":2,"Dicom/Tools/Slice":1}}
    /// </summary>
    public static string GetAnalyticsJSONContent()
    {
        return JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "product_type", s_ProductType },
            { "functionalities", s_Entries }
        });
    }
}
