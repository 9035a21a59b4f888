/*
 * Drives the main menu screen. Start uses the assistant state and Wallet flags to decide whether
 * the skills button shows and whether a fuel offer, a rate prompt or a cross-promotion appears.
 * Each popup window has its own opened flag guarding its Open and Close methods; opening hides or
 * locks the main buttons and closing brings them back. UpdateTopPanel pushes fuel and currency to
 * the top bar, and Update eases the shown currency toward its new value and drives the glitch
 * effect. Play chooses between starting a run, the watch-ad fuel window and the no-game window.
 */
using GameAnalyticsSDK;
using DalriVex.Center;
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so that Options and Skills can reach CloseOptions, CloseSkills and
    /// UpdateTopPanel. It holds whichever MainMenu woke last.
    /// </summary>
    public static MainMenu Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public Texture2D sharingTexture;
    public Button gameCenterButton;
    public Button achivButton;
    public Button leaderboardButton;
    public Button skillsButton;
    public Animator skillsWindow;
    public Animator optionsWindow;
    public Animator noFuelWindow;
    public Animator noGameWindow;
    public Animator offerWindow;
    public Animator rateWindow;
    public Text softCurrency;
    public Text fuel;

    public Button oilButton;

    public Text buyOfferTextButton;

    public GameObject[] mainButtons;
    public Button[] disableButtons;

    void Start()
    {
        if (Assistant.Instance.CurrentState < Assistant.AssistantStateEnum.InspectingUpgrades)
            skillsButton.gameObject.SetActive(false);

        if (Assistant.Instance.CurrentState == Assistant.AssistantStateEnum.InspectingUpgrades)
            Assistant.Instance.Show(L.GetText("assistant_7"), true, () => { Assistant.Instance.NextState(); });

        bool offerShown = false;

        // The fuel offer appears only after a run, with the tank empty and at least one fuel ad
        // already watched, and at most once every three days (OFFER_COOLDOWN seconds since the
        // last offer).
        if (Wallet.WasInGame && Wallet.Fuel == 0 && Wallet.SeeAdsForFuel > 0)
        {
            if ((DateTime.Now - Wallet.LastOffer).TotalSeconds > Constants.OFFER_COOLDOWN)
            {
                Wallet.ReportOffer();
                OpenOfferWindow();
                offerShown = true;
            }
        }

        // At most one prompt appears per Start: the offer comes first, then the rate window.
        // Cross-promotion runs only when neither of them opened.
        if (!offerShown && !CheckRate())
            CheckCrossPromo();

        UpdateTopPanel();
        // CheckGPGS also runs every FixedUpdate, so the buttons keep following the connection
        // state after Start.
        CheckGPGS();
    }

    void CheckGPGS()
    {
        // When connected, the achievement and leaderboard buttons show and the sign-in button
        // hides; when not connected, the reverse.
        if (SGStoreGameServices.IsConnected)
        {
            gameCenterButton.gameObject.SetActive(false);
            achivButton.gameObject.SetActive(true);
            leaderboardButton.gameObject.SetActive(true);
        }
        else
        {
            gameCenterButton.gameObject.SetActive(true);
            achivButton.gameObject.SetActive(false);
            leaderboardButton.gameObject.SetActive(false);
        }
    }

    public void Share()
    {
        SGCenter.OpenShareDialog(L.GetText("game_name"), L.GetText("game_desc"), sharingTexture);
    }

    public void ConnectGPGS()
    {
        // The callback ignores both the result and the error and just re-reads the connection
        // state.
        SGStoreGameServices.Authenticate((bool result, string error) => {
            CheckGPGS();
        });
    }

    public void OpenLeaderboard()
    {
        SGStoreGameServices.ShowLeaderboard("LEADERBOARD_ID");
    }

    public void OpenAchievments()
    {
        SGStoreGameServices.ShowAchievements();
    }

    public void BuyInfinityFuel()
    {
        SGAnalytics.NewDesignEvent("offer_accept");
        // The offer window closes whether or not the purchase succeeded. Only on success are
        // infinite fuel set and the offer removed, and both happen before the panel refresh.
        SGIAP.Buy("fuel", true, (result, product, error) => {
            if (result)
            {
                Wallet.SetInfinityFuel();
                Wallet.RemoveOffer();
                UpdateTopPanel();
            }
            CloseOfferWindow();
        }, "default");
    }

    public void UpdateTopPanel()
    {
        // Every UpdateTopPanel call starts with Wallet.ConsumeFuel, so each caller of this method
        // triggers it too.
        Wallet.ConsumeFuel();

        // The fuel button's parent stays visible only during the OFFER_DURATION seconds after the
        // last offer.
        if ((DateTime.Now - Wallet.LastOffer).TotalSeconds > Constants.OFFER_DURATION)
        {
            oilButton.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            oilButton.transform.parent.gameObject.SetActive(true);
        }

        int newSoftCurrency = Wallet.Soft;
        // "last_soft" holds the balance shown on the previous refresh. If it was 1200 and the
        // wallet now holds 1500, the text starts at 1200 and Update eases it to 1500. The key is
        // rewritten at once, so the count-up plays only once.
        if (newSoftCurrency != PlayerPrefs.GetInt("last_soft", 0))
        {
            softCurrency.text = PlayerPrefs.GetInt("last_soft", 0).ToString();
            currentSoft = PlayerPrefs.GetInt("last_soft", 0);

            desiredSoft = newSoftCurrency;
            PlayerPrefs.SetInt("last_soft", newSoftCurrency);
            PlayerPrefs.Save();
        }
        else
        {
            desiredSoft = newSoftCurrency;
            currentSoft = newSoftCurrency;
        }

        // Any fuel amount above 999999 counts as unlimited and shows as ∞.
        if (Wallet.Fuel > 999999)
            fuel.text = "∞";
        else
            fuel.text = Wallet.Fuel.ToString();
    }

    public void WatchAdsForFuel()
    {
        // Only a finished video pays out. The added fuel is spent again right away by RemoveFuel
        // inside StartGame. A skipped or failed video just closes the no-fuel window.
        SGAds.ShowVideo(true, result => {
            if (result == ShowResult.Finished)
            {
                SGAnalytics.NewDesignEvent("start_game_watch_ads");
                Wallet.SeeAdsForFuel++;
                Wallet.Fuel++;
                UpdateTopPanel();
                StartGame();
            }
            else
            {
                CloseNoFuelWindow();
            }
        });
    }

    public void OfferDecline()
    {
        CloseOfferWindow();
    }

    /// <summary>
    /// There is one flag per popup. Open returns early when its flag is set and Close returns early
    /// when it is clear, so triggers are not sent twice and each DisableButtons is paired with one
    /// EnableButtons.
    /// </summary>
    bool optionsOpened;
    bool skillsOpened;
    bool noFuelOpened;
    bool offerOpened;
    bool noGameOpened;
    bool rateOpened;

    public void OpenSkills()
    {
        if (skillsOpened)
            return;

        skillsOpened = true;

        DisableButtons();

        skillsWindow.SetTrigger("open");
    }

    public void CloseSkills()
    {
        if (!skillsOpened)
            return;

        skillsOpened = false;

        EnableButtons();

        skillsWindow.SetTrigger("close");
    }

    public void OpenOptions()
    {
        if (optionsOpened)
            return;

        optionsOpened = true;

        DisableButtons();

        optionsWindow.SetTrigger("open");
    }

    public void CloseOptions()
    {
        if (!optionsOpened)
            return;

        optionsOpened = false;

        EnableButtons();

        optionsWindow.SetTrigger("close");
    }

    public void OpenRate()
    {
        if (rateOpened)
            return;

        rateOpened = true;

        DisableButtons();

        rateWindow.SetTrigger("open");
    }

    public void CloseRate()
    {
        if (!rateOpened)
            return;

        rateOpened = false;

        EnableButtons();

        rateWindow.SetTrigger("close");
    }

    /// <summary>
    /// The close calls do nothing for windows that are not open. Fuel is spent and the panel
    /// refreshed before the loading screen appears and scene index 1 loads asynchronously.
    /// </summary>
    public void StartGame()
    {
        SGAnalytics.NewDesignEvent("start_game");
        SGAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusStart, "game");
        CloseNoFuelWindow();
        CloseOfferWindow();
        Wallet.RemoveFuel();
        UpdateTopPanel();
        Loading.Instance.Show(false, null, true);
        SceneManager.LoadSceneAsync(1);
    }

    /// <summary>
    /// With no fuel left, the ad window opens only if a rewarded video is ready; otherwise the
    /// no-game window opens.
    /// </summary>
    public void Play()
    {
        if (Wallet.Fuel <= 0)
        {
            if (SGAds.IsVideoReady(true))
                OpenFuelWindow();
            else
                OpenNoGameWindow();
        }
        else
            StartGame();
    }

    void OpenFuelWindow()
    {
        if (noFuelOpened)
            return;

        noFuelOpened = true;

        DisableButtons();

        noFuelWindow.SetTrigger("open");
    }

    public void OpenOfferWindow()
    {
        if (offerOpened)
            return;

        SGAnalytics.NewDesignEvent("offer_open");
        offerOpened = true;

        // The buy button shows the price string returned for the "fuel" product.
        buyOfferTextButton.text = SGIAP.GetPrice("fuel", "$2.00");

        DisableButtons();

        offerWindow.SetTrigger("open");
    }

    public void OpenNoGameWindow()
    {
        if (noGameOpened)
            return;

        noGameOpened = true;

        DisableButtons();

        noGameWindow.SetTrigger("open");
    }

    public void CloseNoGameWindow()
    {
        if (!noGameOpened)
            return;

        noGameOpened = false;

        EnableButtons();

        noGameWindow.SetTrigger("close");
    }

    public void CloseNoFuelWindow()
    {
        if (!noFuelOpened)
            return;

        noFuelOpened = false;

        EnableButtons();

        noFuelWindow.SetTrigger("close");
    }

    public void CloseOfferWindow()
    {
        if (!offerOpened)
            return;

        offerOpened = false;

        EnableButtons();

        offerWindow.SetTrigger("close");
    }

    /// <summary>
    /// Hides every main button and locks every button in disableButtons. EnableButtons restores
    /// only the first two main buttons.
    /// </summary>
    void DisableButtons()
    {
        foreach (var b in mainButtons)
            b.SetActive(false);

        foreach (var b in disableButtons)
            b.interactable = false;
    }

    void EnableButtons()
    {
        // Button 1 comes back only once the assistant has reached InspectingUpgrades, matching the check
        // in Start. So the order of mainButtons matters.
        mainButtons[0].SetActive(true);

        if (Assistant.Instance.CurrentState >= Assistant.AssistantStateEnum.InspectingUpgrades)
            mainButtons[1].SetActive(true);

        foreach (var b in disableButtons)
            b.interactable = true;
    }

    void FixedUpdate()
    {
        CheckGPGS();
    }

    /// <summary>
    /// nextGlitch is the time of the next spike, desiredGlitch is the resting intensity and
    /// glitchEasingTime is the lerp speed.
    /// </summary>
    float nextGlitch = 0f;
    float desiredGlitch = 0.5f;
    float glitchEasingTime = 20f;

    float desiredSoft;
    float currentSoft;

    void Update()
    {
        // Intensity eases toward 0.5. The effect is switched off once it is within 0.01 of that
        // value and switched back on otherwise.
        GlitchEffect.Instance.intensity = Mathf.Lerp(GlitchEffect.Instance.intensity, desiredGlitch, Time.deltaTime * glitchEasingTime);
        if (Mathf.Abs(desiredGlitch - GlitchEffect.Instance.intensity) < 0.01f)
            GlitchEffect.Instance.enabled = false;
        else
            GlitchEffect.Instance.enabled = true;

        // Ease by 5 per second toward the target. RoundToInt rounds the shown value to the nearest,
        // so a rising or falling count reaches the target without stopping one short.
        currentSoft = Mathf.Lerp(currentSoft, desiredSoft, Time.deltaTime * 5f);
        softCurrency.text = Mathf.RoundToInt(currentSoft).ToString();

        // Random.Range on ints excludes its maximum, so a spike to intensity 5 comes every 10 to
        // 19 whole seconds, with an easing speed from 5 to 9. At speed 5 and 60 frames per second,
        // each frame closes about 8% of the gap.
        if (Time.time > nextGlitch)
        {
            nextGlitch = Time.time + UnityEngine.Random.Range(10, 20);
            GlitchEffect.Instance.intensity = 5f;
            glitchEasingTime = UnityEngine.Random.Range(5, 10);
        }
    }

    /// <summary>
    /// Asks only after a run that ended in a win, with at least 5 wins, no earlier rating and at
    /// least one day since the last ask. Returns true only when it opened the rate window.
    /// </summary>
    public bool CheckRate()
    {
        if (!Wallet.WasInGame)
            return false;

        if (!Wallet.LastWin || Wallet.Wins < 5 || Wallet.Rated || (DateTime.Now-Wallet.LastRateAsk).TotalDays < 1)
            return false;

        OpenRate();

        return true;
    }

    public void CheckCrossPromo()
    {
        if (!Wallet.WasInGame)
            return;

        // The menu's raycaster is switched off so the menu ignores clicks while the promotion
        // shows. The callback switches it back on whatever status comes back.
        GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = false;
        SGPromo.ShowPromo((status) =>
        {
            GetComponent<UnityEngine.UI.GraphicRaycaster>().enabled = true;
        });
    }

    /// <summary>
    /// RateYes and RateNever both set Rated, so CheckRate never asks again. RateLater only stamps
    /// the time, so the prompt can return after a day.
    /// </summary>
    public void RateYes()
    {
        CloseRate();

        Wallet.Rated = true;
        Wallet.LastRateAsk = DateTime.Now;

        Application.OpenURL("market://details?id=com.example.game");
    }

    public void RateLater()
    {
        Wallet.LastRateAsk = DateTime.Now;

        CloseRate();
    }

    public void RateNever()
    {
        Wallet.Rated = true;
        Wallet.LastRateAsk = DateTime.Now;

        CloseRate();
    }
}
