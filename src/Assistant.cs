/*
 * Singleton speech-bubble overlay that shows a message, can close on click, and runs a one-shot
 * callback; it also tracks tutorial progress as a state saved in PlayerPrefs. Awake must run
 * before Show or NextState, because it sets Instance, loads the saved state, caches the Text
 * component and then hides the object. NextState moves the state one step, reports it to analytics
 * and saves it.
 */
using System;
using DalriVex.Center;
using UnityEngine;
using UnityEngine.UI;

public class Assistant : MonoBehaviour
{
    private Text text;
    private bool closeByClick;
    private Action callback;

    public static Assistant Instance { get; private set; }

    public AssistantStateEnum CurrentState { get; private set; }

    private void Awake()
    {
        Instance = this;
        // A missing key reads as 0, which is FirstLaunch.
        CurrentState = (AssistantStateEnum) PlayerPrefs.GetInt("assistant");
        text = transform.FindChild("assistant/bubble/Text").GetComponent<Text>();
        gameObject.SetActive(false);
    }

    public void Show(string text, bool closeByClick, Action callback = null)
    {
        this.text.text = text;
        this.closeByClick = closeByClick;
        this.callback = callback;
        gameObject.SetActive(true);
        // Moving the overlay to the end of its parent's child list makes it draw above its
        // siblings.
        transform.SetAsLastSibling();
    }

    public void NextState()
    {
        if (CurrentState == AssistantStateEnum.Done)
        {
            return;
        }

        if (CurrentState == AssistantStateEnum.FirstLaunch)
        {
            SGStoreGameServices.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIRST_TRAINING", true);
        }

        // Done is the last member, so the guard above keeps the value from stepping past it.
        CurrentState++;
        SGAnalytics.NewDesignEvent("assistant_done:" + CurrentState);
        SGAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, "assistant_done_progress", CurrentState.ToString());
        PlayerPrefs.SetInt("assistant", (int) CurrentState);
        PlayerPrefs.Save();
    }

    public void Click()
    {
        if (closeByClick)
        {
            Close();
        }
    }

    /// <summary>
    /// The callback fires once, on the first close after Show, including forced closes from skills.
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
        if (callback != null)
        {
            var shownCallback = callback;
            callback = null;
            shownCallback();
        }
    }

    private void Update()
    {
    }

    public enum AssistantStateEnum
    {
        FirstLaunch,
        InspectingUpgrades,
        SecondLauch,
        Done
    }
}
