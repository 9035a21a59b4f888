/*
 * Drives the options panel. It cycles through the available languages with wraparound and applies
 * each choice through L.Translate. It saves the music and sound toggles to PlayerPrefs and tells
 * the main camera to reread them. Escape closes the panel through MainMenu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Options : MonoBehaviour
{
    public Toggle music;
    public Toggle sounds;

    public Text languageText;

    string[] languages;

    int languageIndex = 0;

    void Awake()
    {
        languages = Localization.Instance.AvailableLanguages;

        // Finds the current language's slot. If no entry matches, the index stays at 0.
        for (int i = 0; i < languages.Length; i++)
        {
            if (languages[i] == Localization.Instance.CurrentLanguage)
                languageIndex = i;
        }

        languageText.text = languages[languageIndex].ToUpper();

        // A missing key reads as 1, so music and sounds start switched on.
        music.isOn = PlayerPrefs.GetInt("music", 1)==1;
        sounds.isOn = PlayerPrefs.GetInt("sounds", 1) == 1;
    }

    public void LanguageRight()
    {
        languageIndex++;

        // The index wraps around: stepping right past the last language returns to 0, and
        // LanguageLeft wraps from 0 to the last one.
        if (languageIndex >= languages.Length)
            languageIndex = 0;

        languageText.text = languages[languageIndex].ToUpper();

        L.Translate(languages[languageIndex], "English");
    }

    public void LanguageLeft()
    {
        languageIndex--;

        if (languageIndex < 0)
            languageIndex = languages.Length - 1;

        languageText.text = languages[languageIndex].ToUpper();

        L.Translate(languages[languageIndex], "English");
    }

    public void MusicToggle()
    {
        PlayerPrefs.SetInt("music", music.isOn ? 1 : 0);
        PlayerPrefs.Save();

        // SendMessage calls an UpdateSettings method on the main camera's components so the new
        // setting takes effect right away.
        Camera.main.SendMessage("UpdateSettings");
    }

    public void SoundsToggle()
    {
        PlayerPrefs.SetInt("sounds", sounds.isOn ? 1 : 0);
        PlayerPrefs.Save();

        Camera.main.SendMessage("UpdateSettings");
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            MainMenu.Instance.CloseOptions();
        }
    }
}
