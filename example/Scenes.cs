/*
 * Builds each scene's objects in code and registers the three builders with Engine under the
 * indexes below, so Engine.LoadScene can run one. Small helpers create named objects with
 * components and bind UnityEvent listeners to the scripts' public methods, and the menu, game and
 * trailer builders assemble their scenes from them. Objects meant as assets are either passed to
 * Engine.Prefab, which takes them out of the scene, or handed to Resources.Register under the path
 * the scripts load. Names and nesting matter, because Commands paths find objects by name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Unity's part: the scenes and prefabs as the editor would hold them, built in code with only what
/// the scripts look up, bind or read. Art is blank.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Engine.Scenes is keyed by these indexes, and Show prints the active one.
    /// </summary>
    public const int Menu = 0;
    public const int Game = 1;
    public const int Trailer = 2;

    public static void Register()
    {
        // Only the builders are stored; nothing is built until Engine.LoadScene calls one.
        Engine.Scenes[Menu] = BuildMenu;
        Engine.Scenes[Game] = BuildGame;
        Engine.Scenes[Trailer] = BuildTrailer;
    }

    static GameObject Go(string name, Transform parent = null, params System.Type[] components)
    {
        var go = new GameObject(name);
        // With worldPositionStays false, the local values stay as they are; a null parent leaves a
        // root object.
        go.transform.SetParent(parent, false);
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static Text Label(Transform parent, string name, string key = null)
    {
        // When a key is given, a LocalizationBehavior on the same object receives it; without a
        // key, nothing here sets the text.
        var text = Go(name, parent).AddComponent<Text>();
        if (key != null)
        {
            text.gameObject.AddComponent<LocalizationBehavior>().key = key;
        }
        return text;
    }

    static Button Button(Transform parent, string name, UnityAction action, string key = null)
    {
        // Every button gets an Image, the ButtonClick, ButtonDisabler and ButtonFixer scripts, and
        // a child label named "Text", so paths such as Menu/Play/Text reach its caption.
        var go = Go(name, parent, typeof(Image));
        var button = go.AddComponent<Button>();
        go.AddComponent<ButtonClick>();
        go.AddComponent<ButtonDisabler>();
        go.AddComponent<ButtonFixer>();
        Label(go.transform, "Text", key);
        // A null action leaves onClick with no listener; Assistant and the Play button add theirs
        // afterwards.
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    static Animator Window(Transform parent, string name)
    {
        var window = Go(name, parent).AddComponent<Animator>();
        // Windows begin closed. Commands.Shown hides anything under an animator whose last trigger
        // is "close", so a window and its buttons stay hidden until another trigger is set.
        window.SetTrigger("close");
        return window;
    }

    static Sprite Sprite(string name)
    {
        // Loads from the GUI/Textures/ folder; for example, Sprite("skill") loads
        // "GUI/Textures/skill".
        return Resources.Load<Sprite>("GUI/Textures/" + name);
    }

    static GameObject Renderer(GameObject go, string material = "Standard")
    {
        // The given name goes to Shader.Find, and CityPrefabs passes each building's own name.
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(material));
        return go;
    }

    static GameObject Canvas(string name)
    {
        // Each canvas root carries the GraphicRaycaster that Commands.Click checks before it
        // delivers clicks.
        return Go(name, null, typeof(Canvas), typeof(GraphicRaycaster));
    }

    static GameObject MainCamera()
    {
        var camera = Go("Main Camera", null, typeof(Camera), typeof(GlitchEffect));
        // The tag lets Camera.main find this camera.
        camera.tag = "MainCamera";
        var music = camera.AddComponent<MusicController>();
        // Three 90-second tracks in clips1 and three police variants of them in clips2, with
        // matching numbers.
        music.clips1 = Enumerable.Range(1, 3).Select(i => new AudioClip { name = "track" + i, length = 90 }).ToArray();
        music.clips2 = Enumerable.Range(1, 3).Select(i => new AudioClip { name = "track" + i + "_police", length = 90 }).ToArray();
        return camera;
    }

    static void Assistant(Transform parent)
    {
        var button = Button(parent, "Assistant", null);
        // Builds Assistant/assistant/bubble/Text under the button.
        Label(Go("bubble", Go("assistant", button.transform).transform).transform, "Text");
        // The Assistant script is added first, because its Click method becomes the listener.
        button.onClick.AddListener(button.gameObject.AddComponent<Assistant>().Click);
    }

    static void Loading(Transform parent)
    {
        var go = Go("Loading", parent);
        var spinner = Go("Spinner", go.transform).AddComponent<Image>();
        var loading = go.AddComponent<Loading>();
        // spritesToRotate, speeds and time are parallel arrays, each with one entry for the single
        // spinner.
        loading.spritesToRotate = new[] { spinner };
        loading.speeds = new[] { 180f };
        loading.time = new[] { 0.5f };
        loading.text = Label(go.transform, "Text");
    }

    static void BuildMenu()
    {
        // The menu camera gets MenuCameraMove, while the game scene's camera gets PlayerCamera.
        MainCamera().AddComponent<MenuCameraMove>();
        var canvas = Canvas("Menu");
        var menu = canvas.AddComponent<MainMenu>();
        var root = canvas.transform;

        Go("Splash", root, typeof(Image)).AddComponent<AutoDestroy>().time = 3;
        Go("Logo", root, typeof(Image)).AddComponent<Rotator>().axis = new Vector3(0, 0, 30);
        var top = Go("Top", root).transform;
        menu.softCurrency = Label(top, "Soft");
        menu.fuel = Label(top, "Fuel");
        var fuelTimer = Label(top, "FuelTimer").gameObject.AddComponent<FuelConsumer>();
        // The updateFuel event is created here and bound to MainMenu.UpdateTopPanel, so
        // UpdateTopPanel runs whenever FuelConsumer invokes it.
        fuelTimer.updateFuel = new UnityEvent();
        fuelTimer.updateFuel.AddListener(menu.UpdateTopPanel);
        // The Oil button lives under Top/Oil and calls OpenOfferWindow.
        menu.oilButton = Button(Go("Oil", top).transform, "Button", menu.OpenOfferWindow);

        var play = Button(root, "Play", null, "play");
        play.gameObject.AddComponent<WaveScale>();
        var sound = play.gameObject.AddComponent<PlaySound>();
        // Listeners run in the order they were added, so the "start" sound plays before menu.Play.
        play.onClick.AddListener(() => sound.Play("start"));
        play.onClick.AddListener(menu.Play);
        menu.skillsButton = Button(root, "Skills", menu.OpenSkills, "skills");
        // mainButtons holds Play and Skills, and disableButtons holds six other buttons.
        menu.mainButtons = new[] { play.gameObject, menu.skillsButton.gameObject };
        menu.gameCenterButton = Button(root, "SignIn", menu.ConnectGPGS, "sign_in");
        menu.achivButton = Button(root, "Achievements", menu.OpenAchievments);
        menu.leaderboardButton = Button(root, "Leaderboard", menu.OpenLeaderboard);
        menu.disableButtons = new[]
        {
            Button(root, "Options", menu.OpenOptions, "options"), Button(root, "Share", menu.Share, "share"),
            menu.gameCenterButton, menu.achivButton, menu.leaderboardButton, menu.oilButton
        };
        // Loaded from the same GUI/Textures/ folder that Sprite uses.
        menu.sharingTexture = Resources.Load<Texture2D>("GUI/Textures/share");

        menu.skillsWindow = SkillsWindow(root, menu);
        menu.optionsWindow = OptionsWindow(root, menu);

        menu.noFuelWindow = Window(root, "NoFuel");
        Label(menu.noFuelWindow.transform, "Text", "no_fuel");
        Button(menu.noFuelWindow.transform, "Watch", menu.WatchAdsForFuel, "watch_ad");
        Button(menu.noFuelWindow.transform, "Close", menu.CloseNoFuelWindow, "close");

        menu.noGameWindow = Window(root, "NoGame");
        Label(menu.noGameWindow.transform, "Text", "no_game");
        Button(menu.noGameWindow.transform, "Close", menu.CloseNoGameWindow, "close");

        menu.offerWindow = Window(root, "Offer");
        Label(menu.offerWindow.transform, "Text", "offer_text");
        Label(menu.offerWindow.transform, "Time").gameObject.AddComponent<OfferTime>();
        // The menu keeps the Buy button's caption Text, found with GetComponentInChildren, not the
        // Button itself; it gets no localization key.
        menu.buyOfferTextButton = Button(menu.offerWindow.transform, "Buy", menu.BuyInfinityFuel).GetComponentInChildren<Text>();
        Button(menu.offerWindow.transform, "Decline", menu.OfferDecline, "close");

        menu.rateWindow = Window(root, "Rate");
        Label(menu.rateWindow.transform, "Text", "rate_text");
        Button(menu.rateWindow.transform, "Yes", menu.RateYes, "rate_yes");
        Button(menu.rateWindow.transform, "Later", menu.RateLater, "rate_later");
        Button(menu.rateWindow.transform, "Never", menu.RateNever, "rate_never");

        Assistant(root);
        Loading(root);
    }

    static Animator SkillsWindow(Transform parent, MainMenu menu)
    {
        var window = Window(parent, "SkillsWindow");
        var skills = window.gameObject.AddComponent<Skills>();
        // Nine skills, matched by index to the Skill0 to Skill8 buttons: skillRanks and
        // skillMaxLevel are parallel arrays of nine entries.
        skills.skillRanks = new[] { 1, 2, 2, 1, 3, 2, 1, 1, 1 };
        skills.skillMaxLevel = new[] { 5, 5, 5, 5, 3, 5, 5, 5, 5 };
        skills.buttonSelectedSprite = Sprite("skill_selected");
        skills.buttonUnselectedSprite = Sprite("skill");
        skills.skillDoneImage = Sprite("skill_done");
        skills.skillDoneSelectedImage = Sprite("skill_done_selected");

        var grid = Go("skillsGrid", Go("tree", window.transform).transform, typeof(GridLayoutGroup));
        grid.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 400);
        var resizer = grid.AddComponent<GridResizer>();
        resizer.rows = 3;
        resizer.columns = 3;
        for (var i = 0; i < 9; i++)
        {
            // The copy is needed because a for-loop variable is shared by every lambda: without
            // it, every button would call Select(9), the value i has after the loop.
            var index = i;
            var button = Button(grid.transform, "Skill" + i, () => skills.Select(index));
            Label(button.transform, "Level");
            Label(button.transform, "Price");
            Label(button.transform, "Completed");
        }

        var info = Go("info", window.transform).transform;
        Label(info, "skillName");
        Label(info, "Level");
        Label(info, "Description");
        Label(Go("Price", info).transform, "Text");
        Label(Go("Time", info).transform, "Text");
        Button(info, "Button", skills.UpgradeButtonClick);
        Button(window.transform, "Close", menu.CloseSkills, "close");
        return window;
    }

    static Animator OptionsWindow(Transform parent, MainMenu menu)
    {
        var window = Window(parent, "OptionsWindow");
        var options = window.gameObject.AddComponent<Options>();
        options.music = Go("Music", window.transform).AddComponent<Toggle>();
        Label(options.music.transform, "Label", "music");
        // The new value is dropped; each change only calls MusicToggle, and Sounds does the same
        // with SoundsToggle.
        options.music.onValueChanged.AddListener(on => options.MusicToggle());
        options.sounds = Go("Sounds", window.transform).AddComponent<Toggle>();
        Label(options.sounds.transform, "Label", "sounds");
        options.sounds.onValueChanged.AddListener(on => options.SoundsToggle());
        Label(window.transform, "LanguageLabel", "language");
        options.languageText = Label(window.transform, "Language");
        Button(window.transform, "Left", options.LanguageLeft);
        Button(window.transform, "Right", options.LanguageRight);
        Button(window.transform, "Close", menu.CloseOptions, "close");
        return window;
    }

    static void BuildGame()
    {
        // Same camera as the menu's, with PlayerCamera in place of MenuCameraMove.
        MainCamera().AddComponent<PlayerCamera>();
        // While this Loader exists and World does not, Commands.Frame paces frames in real time.
        Go("Loader").AddComponent<Loader>();
        CityPrefabs();
        ObjectPrefabs();

        var canvas = Canvas("GUI");
        var gui = canvas.AddComponent<GameGUI>();
        var root = canvas.transform;
        Go("Fader", root, typeof(Image)).AddComponent<Fader>();
        gui.topPanel = Go("Top", root);
        gui.softCurrency = Label(gui.topPanel.transform, "Soft");
        gui.fuel = Label(gui.topPanel.transform, "Fuel");
        gui.exitButton = Button(root, "ExitButton", gui.ShowExitConfirm, "exit");
        gui.exitWindow = Window(root, "ExitWindow");
        Label(gui.exitWindow.transform, "Text", "exit_text");
        Button(gui.exitWindow.transform, "Close", gui.CloseExitConfirm, "close");
        Button(gui.exitWindow.transform, "Exit", gui.Exit, "exit");

        // A second root canvas with its own GraphicRaycaster; its camera begins disabled.
        gui.winCanvas = Canvas("WinCanvas").GetComponent<Canvas>();
        gui.winCanvasCamera = Go("WinCamera").AddComponent<Camera>();
        gui.winCanvasCamera.enabled = false;
        gui.winPrefab = WinPrefab();
        gui.bonusPrefab = BonusPrefab();
        // Lose is built as a button at the root, then taken out of the scene by Engine.Prefab.
        var lose = Button(null, "Lose", null);
        Label(lose.transform, "Message", "lose_text");
        gui.losePrefab = Engine.Prefab(lose.gameObject);
        // bonusesChances is parallel to bonuses: bonus1 to bonus3 get 3, and fuel and x2 get 2.
        gui.bonuses = new[] { "bonus1", "bonus2", "bonus3", "fuel", "x2" }.Select(n => Engine.Prefab(Go(n, null, typeof(Image)))).ToArray();
        gui.bonusesChances = new[] { 3, 3, 3, 2, 2 };

        var bottomSkills = Go("BottomSkills", root).AddComponent<BottomSkills>();
        for (var i = 0; i < 3; i++)
        {
            var index = i;
            // Each of the three buttons has a child Fill image; the index copy avoids sharing the
            // loop variable, as in SkillsWindow.
            Go("Fill", Button(bottomSkills.transform, "Skill" + i, () => bottomSkills.Activate(index)).transform, typeof(Image));
        }
        Assistant(root);
        Loading(root);
    }

    static GameObject WinPrefab()
    {
        var win = Go("Win");
        var buttons = Go("Buttons", win.transform).transform;
        Button(buttons, "Continue", null, "continue");
        Button(buttons, "x2", null, "x2");
        Label(Go("innerFrame", Go("frame", win.transform).transform).transform, "Text");
        Label(win.transform, "Reward").gameObject.AddComponent<LabelTicker>();
        // Built with Window, so the buy box begins closed inside the win prefab.
        var box = Window(win.transform, "msgbox_buy_x2").transform;
        Button(box, "Close", null, "close");
        Button(Go("layout", box).transform, "NO", null, "close");
        // YES goes into the layout object created on the line above, found by its name.
        Button(box.Find("layout"), "YES", null);
        return Engine.Prefab(win);
    }

    static GameObject BonusPrefab()
    {
        var bonus = Go("Bonus", null, typeof(Animator));
        Go("PrizeContainer", Button(Go("frame", bonus.transform).transform, "Image", null).transform);
        var buttons = Go("Buttons", bonus.transform).transform;
        // OneMore and Next begin at scale zero, which Commands.Shown treats as hidden.
        Button(buttons, "OneMore", null, "one_more").transform.localScale = Vector3.zero;
        Button(buttons, "Next", null, "continue").transform.localScale = Vector3.zero;
        return Engine.Prefab(bonus);
    }

    static void CityPrefabs()
    {
        const string path = "Game/World/City/Prefabs/";
        var kinds = new[] { "tall_1", "tall_2", "tall_3", "mid_1", "mid_2", "mid_3", "short_1", "short_2", "short_3", "short_4" };
        // Ten kinds, their ten "_long" variants and three extras make 23 resources, each with a
        // renderer whose shader is named after the resource.
        foreach (var name in kinds.Concat(kinds.Select(k => k + "_long")).Concat(new[] { "background", "park", "bank_1" }))
        {
            Resources.Register(path + name, Renderer(Go(name), name));
        }
        // The street prefab has its own MeshRenderer with no material set, and a child "markings"
        // with a Standard material.
        var street = Go("street", null, typeof(StreetScript), typeof(MeshRenderer));
        Renderer(Go("markings", street.transform));
        Resources.Register(path + "street", street);
        var exit = Go("exit", null, typeof(MeshRenderer));
        // The exit prefab's renderer begins disabled.
        exit.GetComponent<MeshRenderer>().enabled = false;
        Resources.Register(path + "exit", exit);

        // One flyingText prefab is shared by both world bonus kinds.
        var flyingText = Engine.Prefab(Go("flyingText", null, typeof(TextMesh), typeof(FlyingText)));
        foreach (var type in new[] { WorldBonus.BonusTypeEnum.Fuel, WorldBonus.BonusTypeEnum.Money })
        {
            // Fuel maps to fuel_bonus and Money to money_bonus; the WorldBonus sits on a child
            // named "bonus", not on the registered root.
            var name = type == WorldBonus.BonusTypeEnum.Fuel ? "fuel_bonus" : "money_bonus";
            var root = Go(name);
            var bonus = Go("bonus", root.transform, typeof(MeshRenderer)).AddComponent<WorldBonus>();
            bonus.type = type;
            bonus.flyingTextPrefab = flyingText;
            Resources.Register(path + name, root);
        }
    }

    static GameObject PoliceCar(string name, Transform parent = null)
    {
        var car = Go(name, parent, typeof(TrailRenderer));
        var lights = Renderer(Go("lights", car.transform, typeof(Light)));
        // Range 0 is the state that Commands.Show prints as "off".
        lights.GetComponent<Light>().range = 0;
        var blink = lights.AddComponent<PoliceBlink>();
        blink.light1 = Color.red;
        blink.light2 = Color.blue;
        blink.trailLight = Color.white;
        return car;
    }

    static void ObjectPrefabs()
    {
        const string path = "Game/World/Objects/Prefabs/";
        var player = Go("player", null, typeof(TrailRenderer));
        Renderer(Go("body", player.transform));
        Resources.Register(path + "player", player);

        var police = PoliceCar("police");
        // Two alert clips, loaded from the Sounds/Sounds/ folder.
        police.AddComponent<Policeman>().alerts = new[] { Resources.Load<AudioClip>("Sounds/Sounds/alert1"), Resources.Load<AudioClip>("Sounds/Sounds/alert2") };
        Resources.Register(path + "police", police);
        Resources.Register(path + "wayTip", Go("wayTip", null, typeof(WayTip), typeof(ParticleSystem)));
        // poi0 to poi2, each with a "label" child holding the TextMesh that Show prints as the
        // bank reward.
        for (var i = 0; i < 3; i++)
        {
            var poi = Go("poi" + i, null, typeof(Poi), typeof(Animator));
            Go("label", poi.transform, typeof(TextMesh));
            Resources.Register(path + "poi" + i, poi);
        }

        // Numbered from 1 (bankArrow1 to bankArrow3), unlike the poi prefabs, which start at 0.
        for (var i = 1; i <= 3; i++)
        {
            Resources.Register("GUI/Prefabs/bankArrow" + i, Go("bankArrow" + i, null, typeof(Image)));
        }
        Resources.Register("GUI/Prefabs/exit", Go("exitArrow", null, typeof(Image)));

        var locks = Go("locksMiniGame", null, typeof(Animator));
        var game = locks.AddComponent<LockGame>();
        var frame = Go("hackFrame", locks.transform).transform;
        Label(frame, "Text");
        var bar = Go("Scrollbar", frame);
        bar.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 20);
        Go("Handle", bar.transform);
        // Three panels holding 4, 8 and 12 locks named lock.1 onward; every panel begins inactive,
        // and each lock points back to the LockGame.
        foreach (var count in new[] { 4, 8, 12 })
        {
            var panel = Go("panel" + count, locks.transform);
            panel.SetActive(false);
            for (var i = 1; i <= count; i++)
            {
                var lockImage = Go("lock." + i, panel.transform, typeof(Image)).AddComponent<Lock>();
                lockImage.miniGame = game;
                lockImage.wrongLock = Sprite("lock_wrong");
                lockImage.rightLock = Sprite("lock_right");
            }
            // Each panel goes into the LockGame field that matches its lock count.
            if (count == 4) game.panel4 = panel;
            if (count == 8) game.panel8 = panel;
            if (count == 12) game.panel12 = panel;
        }
        Resources.Register("GUI/Prefabs/locksMiniGame", locks);
    }

    static void BuildTrailer()
    {
        // The trailer reuses the camera and city prefabs but builds no Loader; its VideoLoader is
        // what Commands.Frame and Show look for.
        MainCamera();
        CityPrefabs();
        var canvas = Canvas("Trailer");
        var loader = Go("VideoLoader").AddComponent<VideoLoader>();
        loader.button = Button(canvas.transform, "Go", loader.Go, "go");
        loader.toDestroy = new[] { Go("EditorCity"), Go("EditorLights") };
        loader.toMove = new[] { Go("Car", null, typeof(Animator)).GetComponent<Animator>(), Go("Camera rig", null, typeof(Animator)).GetComponent<Animator>() };
        // polices holds the PoliceBlink on each car's "lights" child, not the cars themselves.
        loader.polices = new[] { PoliceCar("PoliceCar1"), PoliceCar("PoliceCar2") }.Select(p => p.GetComponentInChildren<PoliceBlink>()).ToArray();
    }
}
