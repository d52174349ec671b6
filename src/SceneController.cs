/*
 * Runs a knife-throwing game and its menus from one scene object, keeping all state in static
 * fields so that static entry points such as StartLevel, StartNextLevel, GameOver and
 * UnlockRandomKnife can reach it without an instance. Start looks up the scene and UI objects by
 * path, loads saved progress, builds the knife shop and clears the sample level objects.
 * FixedUpdate moves the victim and villain back and forth, and Update spins the menu preview knife
 * and throws the player's knife on a click. ButtonPressed routes every UI button by the selected
 * object's name. Each level draws a fresh environment and villain from short no-repeat histories,
 * and owned knives, coins, the equipped skin and mute state persist through PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// Attached to the "Scene Controller" object, which must also carry the SoundController that Start
/// fetches.
/// </summary>
public class SceneController : MonoBehaviour {
    
    // СКОРОСТЬ ДВИЖЕНИЯ ЖЕРТВЫ
    public static float VictimSpeed = 3.0f;
    
    // ХП ЖЕРТВЫ
    public static int VictimHP = 3;
    
    // СКОРОСТЬ ДВИЖЕНИЯ ПРЕСТУПНИКА
    public static float VillainSpeed = 22.0f;
    
    // ХП ПРЕСТУПНИКА
    public static int VillainHP = 5;
    
    /// <summary>
    /// Horizontal heading fed back into LeftToRightMotion each physics step: -1 is left, 1 is
    /// right, and 0 means not yet chosen.
    /// </summary>
    public static float VictimDirection = 0f;
    public static float VillainDirection = 0f;
    /// <summary>
    /// Filled by Start through GameObject.Find; the menu checks in Update and FixedUpdate use
    /// isActiveAndEnabled on these canvases to tell menus from gameplay.
    /// </summary>
    public static UnityEngine.Canvas MainMenuCanvas, KnifeMenuCanvas, PauseMenuCanvas, GameCanvas, AdsCanvas, GiftCanvas, SureCanvas;
    public static GameObject PlayOtherAppButton;
    public static Image OtherAppFullscreenAds;
    public static Image LastUnlockedKnifeIcon;
    public static Image Coins;
    public static Text CoinsText;
    public static Text ScoreText;
    public static Text ScrollText;
    public static Text LevelText;
    public static Text ErrorText;
    public static GameObject GameScene;
    public static SoundController SController;
    /// <summary>
    /// At startup these point at the "...Sample" objects in Game Scene; ClearScene destroys them
    /// and StartLevel and SpawnPlayerKnife replace them with new instances.
    /// </summary>
    public static GameObject Environment, Cage, Knife, Victim, Villain;
    public static int Lvl = 1;
    public static GameObject CurrentKnifeView, UpDownButton, ToMainButton, MuteButton;
    public static int CurrentKnifeSkin = 1;
    /// <summary>
    /// Indexed by knife number minus one, so entry 0 is knife 1; LoadPrefs always sets entry 0 to
    /// true, which makes the first knife always owned.
    /// </summary>
    public static bool[] KnifeEnabled = new bool[20];
    /// <summary>
    /// Uses the same 0-based index as KnifeEnabled; SetPrices fills entries 1 to 19, so entry 0
    /// stays 0.
    /// </summary>
    public static int[] Price = new int[20];
    public static int SoundMuted = 0;
    /// <summary>
    /// Reload blocks throws until the next knife spawns, IsGameOver blocks throws once a run ends,
    /// and BannerShown limits the fullscreen promo to the first knife-menu visit in a session.
    /// </summary>
    public static bool IsGameOver, Reload, BannerShown;
    public static int WatchedAds = 0;
    public static int LastUnlockedKnife = 0;
    public static int ScoreCount = 0, CoinsCount = 0;
    /// <summary>
    /// Start captures these from the sample objects, so every spawned knife, victim, cage and
    /// environment and the rebuilt preview knife reuse the scene's authored placement.
    /// </summary>
    public static Vector3 VictimPos, CagePos, EnvironmentPos, KnifePosition, CurrentKnifeViewPos, CurrentKnifeViewScale;
    public static Quaternion KnifeRotation, CurrentKnifeViewRot;
    /// <summary>
    /// Ten slots because StartLevel caps villain HP at 10; the icons beyond the current HP are
    /// hidden.
    /// </summary>
    public static Image[] VillainHPIcon = new Image[10];
    public static Image[] VictimHPIcon = new Image[3];

    /// <summary>
    /// The shop shows 15 buttons for 20 knives, and ScrollState chooses which knives those buttons
    /// display.
    /// </summary>
    public static GameObject[] ItemButton = new GameObject[15];
    public static GameObject[] KnifeIcon = new GameObject[15];
    public static Text[] PriceText = new Text[15];

    /// <summary>
    /// Z depth of the menu preview knife that Update applies every frame; the 1125x2436 layout
    /// pushes it to -88.
    /// </summary>
    public static float KnifeViewZ = -55;
    /// <summary>
    /// Shop page: 1 shows knives 1-15, and 2 shows knives 7-20 on buttons 0-13.
    /// </summary>
    public static int ScrollState = 1;

    /// <summary>
    /// Recent draws, kept so that StartLevel avoids repeating an environment or villain until each
    /// option has been used.
    /// </summary>
    public static List<int> EnvList = new List<int>();
    public static List<int> VictimList = new List<int>();
    public static List<int> VillainList = new List<int>();

	/// <summary>
	/// The order matters: the UI lookups must finish before LoadPrefs, which writes to MuteButton,
	/// CoinsText, PriceText and ItemButton. SetPrices must also run before FillKnifeMenu prints the
	/// prices.
	/// </summary>
	void Start () {
        GameScene = GameObject.Find("Game Scene");
        SController = GameObject.Find("Scene Controller").GetComponent<SoundController>();
        MainMenuCanvas = GameObject.Find("[UI] Main Menu").GetComponent<Canvas>();
        KnifeMenuCanvas = GameObject.Find("[UI] Knife Menu").GetComponent<Canvas>();
        PauseMenuCanvas = GameObject.Find("[UI] Pause Menu").GetComponent<Canvas>();
        SureCanvas = GameObject.Find("[UI] Sure").GetComponent<Canvas>();
        GiftCanvas = GameObject.Find("[UI] Gift").GetComponent<Canvas>();
        GameCanvas = GameObject.Find("[UI] Game").GetComponent<Canvas>();
        ScrollText = GameObject.Find("[UI] Knife Menu/ScrollText").GetComponent<Text>();
        AdsCanvas = GameObject.Find("[UI] Ads").GetComponent<Canvas>();
        PlayOtherAppButton = GameObject.Find("[UI] Ads/OtherAppFullscreenAds/PlayOtherAppButton");
        Coins = GameObject.Find("[UI] Coins/Coins").GetComponent<Image>();
        CoinsText = GameObject.Find("[UI] Coins/CoinsText").GetComponent<Text>();
        ScoreText = GameObject.Find("[UI] Main Menu/ScoreText").GetComponent<Text>();
        LevelText = GameObject.Find("[UI] Game/LVL").GetComponent<Text>();
        ErrorText = GameObject.Find("[UI] Knife Menu/ErrorText").GetComponent<Text>();
        
        CurrentKnifeView = GameObject.Find("[UI] Main Menu/CurrentKnife");
        OtherAppFullscreenAds = GameObject.Find("[UI] Ads/OtherAppFullscreenAds").GetComponent<Image>();
        LastUnlockedKnifeIcon = GameObject.Find("[UI] Gift/GiftIcon/KnifeIcon").GetComponent<Image>();
        UpDownButton = GameObject.Find("[UI] Knife Menu/UpDownButton");
        ToMainButton = GameObject.Find("[UI] Pause Menu/ToMain");
        MuteButton = GameObject.Find("[UI] Pause Menu/MuteSound");
        Knife = GameObject.Find("Game Scene/KnifeSample");
        Victim = GameObject.Find("Game Scene/SacrificeSample");
        Villain = GameObject.Find("Game Scene/VillainSample");
        Cage = GameObject.Find("Game Scene/CageSample");
        Environment = GameObject.Find("Game Scene/EnvironmentSample");
        // These poses are recorded before ChangeKnife and ClearScene destroy the originals.
        CurrentKnifeViewPos = CurrentKnifeView.transform.position;
        CurrentKnifeViewRot = CurrentKnifeView.transform.rotation;
        KnifePosition = Knife.transform.position;
        KnifeRotation = Knife.transform.rotation;
        VictimPos = Victim.transform.position;
        CagePos = Cage.transform.position;
        EnvironmentPos = Environment.transform.position;

        // The villain HP icons start hidden, and StartLevel enables as many as the level's HP.
        for (int i = 0; i < 10; i++) {
            VillainHPIcon[i] = GameObject.Find("[UI] Game/VillainHP" + i).GetComponent<Image>();
            VillainHPIcon[i].enabled = false;
        }
        for (int i = 0; i < 3; i++) {
            VictimHPIcon[i] = GameObject.Find("[UI] Game/VictimHP" + i).GetComponent<Image>();
        }
        for (int i = 0; i < 15; i++) {
            ItemButton[i] = GameObject.Find("[UI] Knife Menu/Items/ItemButton" + i);
        }
        for (int i = 0; i < 15; i++) {
            PriceText[i] = GameObject.Find("[UI] Knife Menu/Items/ItemButton" + i + "/Price").GetComponent<Text>();
        }

        LoadPrefs();
        SetPrices();
        FillKnifeMenu();
        // Removes the sample victim, environment, cage and villain, so no level content is left in
        // place while the main menu is shown.
        ClearScene();
        // Replaces the preview with the saved skin; this also calls SavePrefs.
        ChangeKnife(CurrentKnifeSkin);
        
        ScoreText.enabled = false;
        // A zero-duration fade makes the error text transparent until a failed purchase flashes
        // it.
        ErrorText.DOFade(0f, 0f);
        KnifeMenuCanvas.enabled = false;
        PauseMenuCanvas.enabled = false;
        GiftCanvas.enabled = false;
        SureCanvas.enabled = false;
        AdsCanvas.enabled = false;

        // IPHONE X SCREEN FIX
        if (Screen.height == 2436 && Screen.width == 1125) {
            iPhoneXScreenFix();
        }
    }

    /// <summary>
    /// Motion runs only outside the main and knife menus. Setting Time.timeScale to 0 for the pause
    /// menu also stops FixedUpdate, so paused play freezes.
    /// </summary>
    private void FixedUpdate() {
        if (!MainMenuCanvas.isActiveAndEnabled && !KnifeMenuCanvas.isActiveAndEnabled) {
            // The victim stops moving once its HP reaches 0, and the villain stops once its
            // SceneObject reports IsDead.
            if (VictimHP > 0) {
                VictimDirection = LeftToRightMotion(Victim, VictimDirection, VictimSpeed, -9.2f, 0.5f);
            }
            if (!Villain.GetComponent<SceneObject>().IsDead) {
                VillainDirection = LeftToRightMotion(Villain, VillainDirection, VillainSpeed, -27.7f, 12f);
            }
        }
    }

    /// <summary>
    /// Per-frame work covers the preview knife's layout, the promo button's pulse and
    /// click-to-throw.
    /// </summary>
    private void Update() {
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;

        CurrentKnifeView.transform.Rotate(0f, -2f, 0f);
        // Screen.height is an int, so the offset uses integer division: at 1920 pixels, (1280 -
        // 1920) / 6 is -106, and the Y offset becomes -324.
        CurrentKnifeView.transform.localPosition = new Vector3(0f, (1280 - Screen.height) / 6 - 218, KnifeViewZ);
        // The scale grows with screen height, for example 1920 / 213.3 is about 9, before the
        // per-skin factor below shrinks it.
        CurrentKnifeView.transform.localScale = new Vector3(Screen.height / 213.3f, Screen.height / 213.3f, Screen.height / 213.3f);
        // Per-skin size correction: skins 2-6, 8-11, 16-18 and 20 use 0.9; skins 7 and 13-15 use
        // 0.797; skin 19 uses 0.82; and the rest (1 and 12) use 0.865.
        if (CurrentKnifeSkin > 1 && CurrentKnifeSkin < 7 ||
            CurrentKnifeSkin > 7 && CurrentKnifeSkin < 12 ||
            CurrentKnifeSkin > 15 && CurrentKnifeSkin < 19 ||
            CurrentKnifeSkin == 20) {
            CurrentKnifeView.transform.localScale *= 0.9f;
        } else if (CurrentKnifeSkin == 7 ||
            CurrentKnifeSkin == 13 ||
            CurrentKnifeSkin == 14 ||
            CurrentKnifeSkin == 15) {
            CurrentKnifeView.transform.localScale *= 0.797f;
        } else if (CurrentKnifeSkin == 19) {
            CurrentKnifeView.transform.localScale *= 0.82f;
        } else {
            CurrentKnifeView.transform.localScale *= 0.865f;
        }

        // A new tween starts only when the color sits exactly on magenta or black, so each 0.3 s
        // tween runs to completion and then reverses. The result is a pulse while the ads canvas
        // is shown.
        if (PlayOtherAppButton.GetComponent<Image>().color == Color.magenta && AdsCanvas.isActiveAndEnabled) {
            PlayOtherAppButton.GetComponent<Image>().DOColor(Color.black, 0.3f);
        } else if (PlayOtherAppButton.GetComponent<Image>().color == Color.black && AdsCanvas.isActiveAndEnabled) {
            PlayOtherAppButton.GetComponent<Image>().DOColor(Color.magenta, 0.3f);
        }

        // A click throws only during live play with no menu open, no reload pending and no UI
        // element selected, so clicks on buttons do not also throw.
        if (Input.GetMouseButtonDown(0)
        && !MainMenuCanvas.isActiveAndEnabled
        && !KnifeMenuCanvas.isActiveAndEnabled
        && !Reload
        && !IsGameOver
        && !PauseMenuCanvas.isActiveAndEnabled
        && selectedObject == null) {
            ThrowKnife();
        }
    }

    /// <summary>
    /// The held knife becomes a projectile by adding 450 to its upward speed. Reload stays set
    /// until SpawnPlayerKnife gives the player a new knife.
    /// </summary>
    private void ThrowKnife() {
        Knife.GetComponent<SceneObject>().Speed += new Vector3(0, 450f, 0);
        Knife.GetComponent<SceneObject>().IsThrown = true;
        Reload = true;
        SController.PlaySound("knife_throw");
        StartCoroutine(SpawnPlayerKnife(0.2f));
    }

    /// <summary>
    /// The knife is rebuilt from the "Knife" + CurrentKnifeSkin prefab at the recorded start pose.
    /// A new skin chosen in the shop applies from the next spawn.
    /// </summary>
    private IEnumerator SpawnPlayerKnife(float reload) {
        yield return new WaitForSeconds (reload);
        Knife = Instantiate(Resources.Load("Knife" + CurrentKnifeSkin), KnifePosition, KnifeRotation) as GameObject;
        Knife.transform.SetParent(GameScene.transform);
        Reload = false;
    }
    /// <summary>
    /// Returns the heading so that the caller can store it for the next step. Reaching or passing
    /// minX forces 1, and reaching or passing maxX forces -1. With speed 22 and a fixedDeltaTime of
    /// 0.02, the object moves 0.44 units per step.
    /// </summary>
    private float LeftToRightMotion(GameObject obj, float direction, float speed, float minX, float maxX) {
        float currentX = obj.transform.localPosition.x;
        if (direction == 0f) {
            // Used only the first time, while the stored heading is still 0.
            direction = Utility.RandomRangeExcept(-1, 2, 0);
        }
        if (currentX <= minX) {
            direction = 1f;
        }
        else if (currentX >= maxX) {
            direction = -1f;
        }
        // The vertical part comes from the object's SceneObject.Speed, so the same call also
        // applies any vertical motion set on that component.
        obj.transform.Translate(new Vector3(speed * direction * Time.fixedDeltaTime, obj.GetComponent<SceneObject>().Speed.y * Time.fixedDeltaTime, 0));
        return direction;
    }
	
    /// <summary>
    /// Shared by all UI buttons and dispatched on the selected object's name or tag. The checks are
    /// independent ifs, so a name matching two branches would run both.
    /// </summary>
    public void ButtonPressed() {
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
        if (selectedObject.name == "PlayButton") {
            MainMenuCanvas.enabled = false;
            CurrentKnifeView.SetActive(false);
            ScoreCount = 0;
            Lvl = 1;
            // Destroys the idle knife so that the zero-delay spawn below creates a fresh one with
            // the current skin.
            Destroy(Knife);
            Ads.ShowAdMobInterstitial();
            SController.PlaySound("sfx_sounds_button5");
            SoundController.PlayMusic();
            StartCoroutine(SpawnPlayerKnife(0f));
            StartLevel(Lvl);
        }
        if (selectedObject.name == "KnifeButton") {
            MainMenuCanvas.enabled = false;
            CurrentKnifeView.SetActive(false);
            KnifeMenuCanvas.enabled = true;
            SController.PlaySound("sfx_sounds_button5");
            if (!BannerShown) {
                BannerShown = true;
                AdsCanvas.enabled = true;
                RunOtherAppFullscreenAds();
            }
            
        }
        // Shop purchase or equip. The button's slot plus the page offset (0 or 6) gives the knife
        // index: on page 2, button 3 is index 9, which is knife 10.
        if (selectedObject.tag == "ItemButton") {
            // If no slot matches, the index stays at 0.
            int currentItem = 0;
            for (int i = 0; i < 15; i++) {
                if (selectedObject == ItemButton[i]) {
                    currentItem = i;
                }
            }
            int add = 0;
            if (ScrollState == 1) {
                add = 0;
            } else {
                add = 6;
            }
            // Owned knives are equipped and highlighted. A knife that can be afforded is bought,
            // saved and unlocked but not equipped. Otherwise the error text flashes.
            if (KnifeEnabled[currentItem + add]) {
                SController.PlaySound("sfx_sounds_button5");
                ChangeKnife(currentItem + add + 1);
                for (int i = 0; i < 15; i++) {
                    ItemButton[i].GetComponent<Image>().color = Color.red;
                }
                ItemButton[currentItem].GetComponent<Image>().color = new Color32(203, 226, 9, 255);
            } else if (CoinsCount >= Price[currentItem + add]) {
                CoinsCount -= Price[currentItem + add];
                CoinsText.text = CoinsCount.ToString();
                KnifeEnabled[currentItem + add] = true;
                PriceText[currentItem].enabled = false;
                KnifeIcon[currentItem].GetComponent<Image>().color = Color.white;
                SController.PlaySound("knife_gift");
                SavePrefs();
            } else {
                // Snaps the text to full opacity and then fades it out over 2 s.
                ErrorText.DOFade(1f, 0f);
                ErrorText.DOFade(0f, 2f);
                SController.PlaySound("not_enough_coins");
            }
        }
        if (selectedObject.name == "BackButton") {
            MainMenuCanvas.enabled = true;
            CurrentKnifeView.SetActive(true);
            KnifeMenuCanvas.enabled = false;
            SController.PlaySound("sfx_sounds_pause3_out");
        }
        if (selectedObject.name == "GiftBackButton") {
            GiftCanvas.enabled = false;
            SController.PlaySound("sfx_sounds_pause3_out");
        }
        if (selectedObject.name == "EquipButton") {
            GiftCanvas.enabled = false;
            EquipKnife(LastUnlockedKnife);
            SController.PlaySound("sfx_sounds_pause3_out");
        }
        if (selectedObject.name == "OptionsButton") {
            // A time scale of 0 pauses physics motion and scaled-time waits until
            // OptionsBackButton or GameOver restores 1.
            Time.timeScale = 0;
            PauseMenuCanvas.enabled = true;
            SController.PlaySound("sfx_sounds_pause3_in");
            // "Back to main" is hidden when the pause menu opens over the main menu itself.
            if (MainMenuCanvas.isActiveAndEnabled) {
                ToMainButton.SetActive(false);
            } else {
                ToMainButton.SetActive(true);
            }
        }
        if (selectedObject.name == "MuteSound") {
            SController.PlaySound("sfx_sounds_button5");
            SoundController.OnOffSound();
            string name;
            // Reads SoundMuted after OnOffSound has run, so the icon shows whatever state that
            // call leaves.
            if (SoundMuted == 1) {
                name = "Icons/sound_off";
            } else {
                name = "Icons/sound_on";
            }
            MuteButton.GetComponent<Image>().sprite = Resources.Load(name, typeof(Sprite)) as Sprite;
        }
        if (selectedObject.name == "OptionsBackButton") {
            Time.timeScale = 1;
            PauseMenuCanvas.enabled = false;
            SController.PlaySound("sfx_sounds_pause3_out");
        }
        if (selectedObject.name == "UpDownButton") {
            // Switches between pages 1 and 2, labels them "1/2" or "2/2", and flips the arrow
            // before rebuilding the visible knives.
            ScrollState = ScrollState == 1 ? 2 : 1;
            ScrollText.text = ScrollState.ToString() + "/2";
            UpDownButton.transform.Rotate(new Vector3(0, 0, 180.0f));
            SController.PlaySound("sfx_sounds_button5");
            ScrollKnives();
        }
        if (selectedObject.name == "ToMain") {
            SController.PlaySound("sfx_sounds_button5");
            StartCoroutine(GameOver(0f));
        }
        if (selectedObject.name == "CloseAdsButton") {
            // Jumps the promo panel back to Y 1500, the start point that RunOtherAppFullscreenAds
            // slides it down from.
            OtherAppFullscreenAds.GetComponent<RectTransform>().DOLocalMoveY(1500f, 0f);
            AdsCanvas.enabled = false;
        }
        if (selectedObject.name == "PrivacyButton") {
            Application.OpenURL("https://privacy.example/privacy-policy");
        }
        if (selectedObject.name == "OtherAppButton" || selectedObject.name == "PlayOtherAppButton") {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.otherapp");
        }
        if (selectedObject.name == "MoreButton") {
            Application.OpenURL("https://play.google.com/store/apps/developer?id=example_studio");
        }
        if (selectedObject.name == "RateButton") {
            Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
        }
        if (selectedObject.name == "GiftButton") {
            SureCanvas.enabled = true;
        }
        if (selectedObject.name == "Yes") {
            SureCanvas.enabled = false;
            Ads.ShowRewardedVideo();
        }
        if (selectedObject.name == "UnityAdsBackButton") {
            SureCanvas.enabled = false;
        }
    }

    /// <summary>
    /// Static so that StartNextLevel can call it. It sets villain stats from the level, draws the
    /// level's content and spawns the environment, cage, victim and villain under Game Scene.
    /// </summary>
    public static void StartLevel(int level) {
        IsGameOver = false;
        Reload = false;
        LevelText.text = "LEVEL: " + level;
        // Integer division: level 1 gives 5 HP, level 4 gives 7 and level 12 would give 11, so the
        // cap below holds it at 10 to match the icon array.
        VillainHP = 5 + level / 2;
        VillainHP = VillainHP > 10 ? 10 : VillainHP;
        // Each level adds 3.5 speed: level 1 runs at 22 and level 3 at 29.
        VillainSpeed = 22f + (level - 1) * 3.5f;
        for (int i = 0; i < VillainHP; i++) {
            VillainHPIcon[i].enabled = true;
        }
        for (int i = VillainHP; i < 10; i++) {
            VillainHPIcon[i].enabled = false; 
        }

        // Once all five environments have been used, only the last draw is kept. The next level
        // then avoids repeating it, and the draw loop below always has a free value.
        if (EnvList.Count == 5) {
            int envLast = EnvList[EnvList.Count - 1];
            EnvList.Clear();
            EnvList.Add(envLast);
        }
        // Villain and victim histories grow together and are trimmed together once all ten
        // villains have been used.
        if (VillainList.Count == 10) {
            int villainListLast = VillainList[VillainList.Count - 1];
            int victimListLast = VictimList[VictimList.Count - 1];
            VillainList.Clear();
            VictimList.Clear();
            VillainList.Add(villainListLast);
            VictimList.Add(victimListLast);
        }


        int randEnv = 0, cageIndex = 0, randVictim = 0, randVillain = 0;
        // RANDOM ENVIRONMENT!!!!
        do {
           // Random.Range with ints excludes the maximum, so this draws 1 to 5; the villain and
           // victim draws below pick 1 to 10.
           randEnv = UnityEngine.Random.Range(1,6);
        } while (EnvList.Contains(randEnv));
        EnvList.Add(randEnv);

        cageIndex = randEnv;
        // Environment 5 reuses cage 2; every other environment has a cage with the same number.
        cageIndex = cageIndex == 5 ? 2 : cageIndex;
        
        do {
            randVictim = UnityEngine.Random.Range(1,11);
        } while (VictimList.Contains(randVictim));
        VictimList.Add(randVictim);

        do {
            randVillain = UnityEngine.Random.Range(1,11);
        } while (VillainList.Contains(randVillain));
        VillainList.Add(randVillain);
        
        Environment = Instantiate(Resources.Load("Environment" + randEnv)) as GameObject;
        Environment.transform.position = EnvironmentPos;
        Environment.transform.SetParent(GameScene.transform);
        // Replaces the background with another copy of the same environment prefab.
        SetBG(randEnv);

        Cage = Instantiate(Resources.Load("Cage" + cageIndex)) as GameObject;
        Cage.transform.position = CagePos;
        Cage.transform.SetParent(GameScene.transform);

        Victim = Instantiate(Resources.Load("Sacrifice" + randEnv)) as GameObject;
        Victim.transform.position = VictimPos;
        Victim.transform.SetParent(GameScene.transform);

        // The villain keeps its prefab position, because no recorded position is applied to it.
        Villain = Instantiate(Resources.Load("Villain" + randVillain)) as GameObject;
        Villain.transform.SetParent(GameScene.transform);
    }

    /// <summary>
    /// Waits the delay, tears down the finished level and builds the next one.
    /// </summary>
    public static IEnumerator StartNextLevel(float delay) {
        yield return new WaitForSeconds(delay);
        ClearScene();
        Lvl++;
        StartLevel(Lvl);
    }

    /// <summary>
    /// Destroying the current references removes the active level objects. HP and icon colors reset
    /// here so that each level starts with 3 green victim icons and red villain icons.
    /// </summary>
    public static void ClearScene() {
        Destroy(Victim);
        Destroy(Environment);
        Destroy(Cage);
        Destroy(Villain);
        VictimHP = 3;
        VictimHPIcon[0].color = new Color32(27, 231, 0, 255);
        VictimHPIcon[1].color = new Color32(27, 231, 0, 255);
        VictimHPIcon[2].color = new Color32(27, 231, 0, 255);
        for (int i = 0; i < 10; i++) {
            VillainHPIcon[i].color = Color.red;
        }
    }

    /// <summary>
    /// Runs once at startup for page 1: it adds an icon under each of the 15 buttons, showing owned
    /// knives in white with the price hidden and locked knives as black silhouettes with the price.
    /// </summary>
    private void FillKnifeMenu() {
        for (int i = 0; i < 15; ++i) {
            KnifeIcon[i] = Instantiate(Resources.Load("KnifeIcon"), ItemButton[i].transform) as GameObject;
            KnifeIcon[i].GetComponent<Image>().sprite = Resources.Load("Icons/knife" + (i + 1), typeof(Sprite)) as Sprite;
            PriceText[i].text = Price[i].ToString();
            if (KnifeEnabled[i]) {
                KnifeIcon[i].GetComponent<Image>().color = Color.white;
                PriceText[i].enabled = false;
            } else {
                KnifeIcon[i].GetComponent<Image>().color = Color.black;
                PriceText[i].enabled = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds the visible buttons for the current page. Button i shows knife i + cur and reads
    /// array slot i + cur - 1; on page 2, button 0 shows knife 7 at Price[6], which is 180.
    /// </summary>
    private void ScrollKnives() {
        int cur = 0;
        if (ScrollState == 1) {
            cur = 1;
            // The PriceText[0] settings here are overwritten by the loop's first pass.
            // PriceText[14] keeps its page-2 value because the loop stops before slot 14.
            KnifeIcon[14].GetComponent<Image>().color = Color.white;
            ItemButton[14].GetComponent<Image>().enabled = true;
            PriceText[0].enabled = false;
            PriceText[14].enabled = true;
        } else {
            cur = 7;
            KnifeIcon[14].GetComponent<Image>().color = new Color32(0, 0, 0, 0);
            ItemButton[14].GetComponent<Image>().enabled = false;
            PriceText[0].enabled = true;
            PriceText[14].enabled = false;
        }
        for (int i = 0; i < 15; ++i) {
            // On page 2 the knives run out at button 13 (13 + 7 = 20), so the loop stops and
            // button 14 stays hidden.
            if (i + cur > 20) {
                break;
            }
            KnifeIcon[i].GetComponent<Image>().sprite = Resources.Load("Icons/knife" + (i + cur), typeof(Sprite)) as Sprite;
            PriceText[i].text = Price[i + cur - 1].ToString();
            if (CurrentKnifeSkin == i + cur) {
                ItemButton[i].GetComponent<Image>().color = new Color32(203, 226, 9, 255);
            } else {
                ItemButton[i].GetComponent<Image>().color = Color.red;
            }
            if (KnifeEnabled[i + cur - 1]) {
                KnifeIcon[i].GetComponent<Image>().color = Color.white;
                PriceText[i].enabled = false;
            } else {
                KnifeIcon[i].GetComponent<Image>().color = Color.black;
                PriceText[i].enabled = true;
            }
        }
    }

    /// <summary>
    /// knifeIndex is 0-based. The highlight lands only if the knife is visible on the current page:
    /// page 1 shows indices 0-14, and page 2 shows 6-19 on button index - 6.
    /// </summary>
    private void EquipKnife(int knifeIndex) {
        ChangeKnife(knifeIndex + 1);
        for (int i = 0; i < 15; i++) {
            ItemButton[i].GetComponent<Image>().color = Color.red;
        }
        if (knifeIndex < 15 && ScrollState == 1) {
            ItemButton[knifeIndex].GetComponent<Image>().color = new Color32(203, 226, 9, 255);
        } else if (knifeIndex > 5 && ScrollState == 2) {
            ItemButton[knifeIndex - 6].GetComponent<Image>().color = new Color32(203, 226, 9, 255);
        }
    }

    /// <summary>
    /// The preview knife is recreated under the main menu canvas with its Animator off. It is then
    /// put back at the recorded pose, and Update takes over its spin and scale.
    /// </summary>
    private void ChangeKnife(int newSkin) {
        Destroy(CurrentKnifeView);
        CurrentKnifeSkin = newSkin;
        CurrentKnifeView = Instantiate(Resources.Load("Knife" + CurrentKnifeSkin), MainMenuCanvas.transform) as GameObject;
        CurrentKnifeView.GetComponent<Animator>().enabled = false;
        CurrentKnifeView.transform.position = CurrentKnifeViewPos;
        CurrentKnifeView.transform.rotation = CurrentKnifeViewRot;
        // Persists the new skin right away, along with the rest of the saved state.
        SavePrefs();
    }

    /// <summary>
    /// Grants a random knife the player does not own and shows the gift screen. It does nothing
    /// when all 20 knives are owned; index 0 counts as owned even though it is not read from
    /// KnifeEnabled.
    /// </summary>
    public static void UnlockRandomKnife() {
        int randomKnife = 0;
        List<int> unlockedList = new List<int>();
        unlockedList.Add(0);
        for (int i = 1; i < 20; i++) {
            if (KnifeEnabled[i]) {
                unlockedList.Add(i);
            }
        }
        if (unlockedList.Count == 20) {
            return;
        }
        do {
            // Draws 1 to 19, so the first knife is never granted. The early return above keeps
            // this loop from running with no candidates.
            randomKnife = UnityEngine.Random.Range(1, 20);
        } while (unlockedList.Contains(randomKnife));
        
        KnifeEnabled[randomKnife] = true;
        // Updates the shop only when the new knife is visible on the current page: on page 2,
        // index 12 is button 6.
        if (randomKnife < 15 && ScrollState == 1) {
            PriceText[randomKnife].enabled = false;
            KnifeIcon[randomKnife].GetComponent<Image>().color = Color.white;
        } else if (randomKnife > 5 && ScrollState == 2) {
            PriceText[randomKnife - 6].enabled = false;
            KnifeIcon[randomKnife - 6].GetComponent<Image>().color = Color.white;
        }
        SController.PlaySound("knife_unlocked");
        GiftCanvas.enabled = true;
        // Stored so that the gift screen's EquipButton can equip this knife.
        LastUnlockedKnife = randomKnife;
        LastUnlockedKnifeIcon.sprite = Resources.Load("Icons/knife" + (randomKnife + 1).ToString(), typeof(Sprite)) as Sprite;
        SavePrefs();
    }

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for missing keys, so a fresh install starts unmuted with 0
    /// coins and skin 0, which is corrected to 1 below.
    /// </summary>
    private void LoadPrefs() {
        WatchedAds = PlayerPrefs.GetInt("WatchedAds");
        SoundMuted = PlayerPrefs.GetInt("SoundMuted");
        string name;
        if (SoundMuted == 1) {
            name = "Icons/sound_off";
            AudioListener.volume = 0;
        } else {
            name = "Icons/sound_on";
            AudioListener.volume = 1;
        }
        MuteButton.GetComponent<Image>().sprite = Resources.Load(name, typeof(Sprite)) as Sprite;

        CoinsCount = PlayerPrefs.GetInt("CoinsCount");
        CoinsText.text = CoinsCount.ToString();
        KnifeEnabled[0] = true;
        CurrentKnifeSkin = PlayerPrefs.GetInt("CurrentKnifeSkin");
        if (CurrentKnifeSkin == 0) {
            CurrentKnifeSkin = 1;
        }
        // Only knives 1-19 are stored, because index 0 is always owned.
        for (int i = 1; i < 20; i++) {
            if (PlayerPrefs.GetInt("KnifeEnabled" + i) == 1) {
                KnifeEnabled[i] = true;
            }
        }
        // Marks the equipped knife's button on page 1, the page the shop opens on.
        for (int i = 0; i < 15; i++) {
            if (KnifeEnabled[i]) {
                PriceText[i].enabled = false;
            } else {
                PriceText[i].enabled = true;
            }
            if (CurrentKnifeSkin == i + 1) {
                ItemButton[i].GetComponent<Image>().color = new Color32(203, 226, 9, 255);
            } else {
                ItemButton[i].GetComponent<Image>().color = Color.red;
            }
        }
        
    }

    /// <summary>
    /// Writes every persisted value and flushes with PlayerPrefs.Save. The knife flags are saved as
    /// 1 or 0 under "KnifeEnabled" + index for indices 1-19.
    /// </summary>
    public static void SavePrefs() {
        PlayerPrefs.SetInt("WatchedAds", WatchedAds);
        PlayerPrefs.SetInt("SoundMuted", SoundMuted);
        PlayerPrefs.SetInt("CoinsCount", CoinsCount);
        for (int i = 1; i < 20; i++) {
            if (KnifeEnabled[i]) {
                PlayerPrefs.SetInt("KnifeEnabled" + i.ToString(), 1);
            } else {
                PlayerPrefs.SetInt("KnifeEnabled" + i.ToString(), 0);
            }
        }
        PlayerPrefs.SetInt("CurrentKnifeSkin", CurrentKnifeSkin);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Requires an object tagged "BG" in the scene. The new copy is tagged "BG" so that the next
    /// call can find and replace it, and it inherits the old one's position and scale.
    /// </summary>
    private static void SetBG(int env) {
        GameObject currentBG = GameObject.FindGameObjectWithTag("BG");
        Vector3 pos = currentBG.transform.position;
        Vector3 scale = currentBG.transform.localScale;
        Destroy(currentBG); 
        currentBG = Instantiate(Resources.Load("Environment" + env)) as GameObject;
        currentBG.tag = "BG";
        currentBG.transform.position = pos;
        currentBG.transform.localScale = scale;
    }

    /// <summary>
    /// Shows the ads canvas and slides the promo panel to Y 0 over one second.
    /// </summary>
    private void RunOtherAppFullscreenAds() {
        AdsCanvas.enabled = true;
        OtherAppFullscreenAds.GetComponent<RectTransform>().DOLocalMoveY(0f, 1f);
    }

    /// <summary>
    /// The layout is adjusted for the taller screen with zero-duration DOTween moves, so each shift
    /// happens at once.
    /// </summary>
    private void iPhoneXScreenFix() {
        KnifeViewZ = -88;
        ScoreText.resizeTextMaxSize = 74;
        GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize = 75.5f;
        GameObject PrivacyText = GameObject.Find("[UI] Main Menu/PrivacyButton/Text");
        GameObject TitleText = GameObject.Find("[UI] Main Menu/Title");
        PrivacyText.transform.DOLocalMoveY(PrivacyText.transform.localPosition.y - 199f, 0f);
        TitleText.transform.DOLocalMoveY(TitleText.transform.localPosition.y - 132f, 0f);
        // Places the error text 85 units below the coin display's local Y, rather than offsetting
        // it from its own position.
        ErrorText.transform.DOLocalMoveY(Coins.transform.localPosition.y - 85f, 0f);
        
        GameObject[] allMovingUI = GameObject.FindGameObjectsWithTag("MovingUI");
        // Shifts the first 29 objects tagged "MovingUI" down by 197 units.
        for (int i = 0; i < 29; i++) {
            allMovingUI[i].transform.DOLocalMoveY(allMovingUI[i].transform.localPosition.y - 197f, 0f);
        }
    }

    /// <summary>
    /// Prices are indexed like KnifeEnabled, so entry 1 is knife 2.
    /// </summary>
    private void SetPrices() {
        Price[1] = 60;
        Price[2] = 80;
        Price[3] = 100;
        Price[4] = 120;
        Price[5] = 150;
        Price[6] = 180;
        Price[7] = 210;
        Price[8] = 220;
        Price[9] = 250;
        Price[10] = 300;
        Price[11] = 320;
        Price[12] = 350;
        Price[13] = 380;
        Price[14] = 400;
        Price[15] = 450;
        Price[16] = 500;
        Price[17] = 550;
        Price[18] = 700;
        Price[19] = 800;
    }

    /// <summary>
    /// Static so that other code and the ToMain button can end a run after a delay. It restores the
    /// time scale first, because ToMain is pressed while paused.
    /// </summary>
    public static IEnumerator GameOver(float delay) {
        yield return new WaitForSeconds(delay);
        Time.timeScale = 1;
        MainMenuCanvas.enabled = true;
        PauseMenuCanvas.enabled = false;
        CurrentKnifeView.SetActive(true);
        ScoreText.enabled = true;
        ScoreText.text = "score: " + ScoreCount;
        SoundController.StopMusic();
        // The level is cleared after the menu and score are shown. The next PlayButton press then
        // starts from level 1.
        ClearScene();
        Ads.ShowAdMobInterstitial();
    }
}
