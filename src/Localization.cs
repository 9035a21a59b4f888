/*
 * Parses the strings resource once, on first access to Instance, into a map from key to one text
 * per language, its columns lined up with AvailableLanguages. GetText tries the current language,
 * then the fallback, then returns the key itself; Translate switches both and notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Texts from Resources/strings: the first line names the languages, each other line holds a key
/// and its text in each language, tab separated. A missing text falls back to the fallback
/// language, then to the key.
/// </summary>
public class Localization
{
    static Localization instance;

    readonly Dictionary<string, string[]> texts = new Dictionary<string, string[]>();
    string fallbackLanguage = "English";

    public event Action<string> OnTranslate;

    public static Localization Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Localization(Resources.Load<TextAsset>("strings").text);
            }
            return instance;
        }
    }

    Localization(string data)
    {
        var rows = data.Split('\n').Select(l => l.TrimEnd('\r').Split('\t')).ToArray();
        AvailableLanguages = rows[0].Skip(1).ToArray();
        // Rows of one cell, such as blank lines, are dropped; a repeated key keeps its last row.
        foreach (var row in rows.Skip(1).Where(r => r.Length > 1))
        {
            // Dropping the key cell, like the header's first cell, makes index i match
            // AvailableLanguages[i].
            texts[row[0]] = row.Skip(1).ToArray();
        }
        CurrentLanguage = "English";
    }

    public string[] AvailableLanguages { get; private set; }

    public string CurrentLanguage { get; private set; }

    public string GetText(string key)
    {
        return Find(key, CurrentLanguage) ?? Find(key, fallbackLanguage) ?? key;
    }

    public string GetText(string key, params object[] args)
    {
        return string.Format(GetText(key), args);
    }

    public void Translate(string language, string fallbackLanguage)
    {
        CurrentLanguage = language;
        this.fallbackLanguage = fallbackLanguage;
        if (OnTranslate != null)
        {
            OnTranslate(language);
        }
    }

    string Find(string key, string language)
    {
        string[] row;
        var column = Array.IndexOf(AvailableLanguages, language);
        // Any miss returns null so GetText tries the next choice: with languages English and
        // German, the row "hi\tHello\t" gives an empty German cell, so null, then English "Hello".
        if (column < 0 || !texts.TryGetValue(key, out row) || column >= row.Length || row[column].Length == 0)
        {
            return null;
        }
        return row[column];
    }
}
