/*
 * Keeps a Text set to the localized string for key, upper-cased when upper is set, at Start and
 * again each time Localization raises OnTranslate.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizationBehavior : MonoBehaviour
{

    public string key;
    public bool upper;
    Text text;


    // Use this for initialization
    void Start()
    {
        text = GetComponent<Text>();
        Instance_OnTranslate(null);

        Localization.Instance.OnTranslate += Instance_OnTranslate;
    }
    void OnDestroy()
    {
        // Unsubscribing stops the singleton's event from calling into this destroyed component.
        Localization.Instance.OnTranslate -= Instance_OnTranslate;
    }

    void Instance_OnTranslate(string newLanguage)
    {
        text.text = L.GetText(key);
        if (upper) text.text = text.text.ToUpper();
    }

}
