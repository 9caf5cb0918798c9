// Stand-in for NGUI 3 (Tasharen): Localization, the static key -> text table of the current language.
using System.Collections.Generic;

public static class Localization
{
    private static Dictionary<string, string> mDictionary = new Dictionary<string, string>();
    private static string mLanguage = "";

    public static string language
    {
        get
        {
            return mLanguage;
        }
    }

    public static void Set(string languageName, Dictionary<string, string> dictionary)
    {
        mLanguage = languageName ?? "";
        mDictionary = dictionary ?? new Dictionary<string, string>();
        UILocalize.RefreshAll();
    }

    public static string Get(string key)
    {
        if (key == null)
        {
            return null;
        }
        string value;
        if (mDictionary.TryGetValue(key, out value))
        {
            return value;
        }
        return key;
    }

    public static bool Exists(string key)
    {
        return key != null && mDictionary.ContainsKey(key);
    }
}
