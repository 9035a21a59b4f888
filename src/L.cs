/*
 * Static shorthand that forwards key lookups, with or without format arguments, and language
 * changes to the Localization singleton.
 */
using UnityEngine;
public class L {

    public static string GetText(string key, params object[] args)
    {
        return Localization.Instance.GetText(key, args);
    }

    public static string GetText(string key)
    {
        return Localization.Instance.GetText(key);
    }

    public static void Translate(string language, string fallbackLanguage = "English")
    {
        Localization.Instance.Translate(language, fallbackLanguage);
    }
}
