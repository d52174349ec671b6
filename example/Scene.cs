/*
 * The engine's part: the scene that it would load, built in code in its plainest form. It holds the
 * objects that the scripts find by name, with the components and tags that they use, and the assets
 * that Resources.Load finds. Missing art is a blank placeholder that carries its name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Builds in code every object and asset that the game's scripts look up, so that the first
/// Engine.Frame has a scene to run; nothing is cleared first, so a second call would add a second
/// copy of each scene object.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Tag shared by most menu elements; the background, the knife sample and the shop items get
    /// BG, Knife and ItemButton instead, and the rest stay Untagged.
    /// </summary>
    const string Moving = "MovingUI";

    /// <summary>
    /// Each name becomes a half-second clip at the Resources path Sound/NAME; the two loops are
    /// added separately, at 20 s each.
    /// </summary>
    static readonly string[] Sounds = {
        "knife_throw", "knife_gift", "knife_unlocked", "not_enough_coins", "victim_hit", "victim_dead", "boss_hit",
        "boss_dead", "sfx_sounds_button5", "sfx_sounds_pause3_in", "sfx_sounds_pause3_out" };

    public static void Build(int width, int height)
    {
        Screen.width = width;
        Screen.height = height;
        // Assets come before any scene object because AddComponent runs Awake at once on an active
        // scene object: the controller's scripts below wake as they are added and can already load
        // every asset, but no object built after them exists yet.
        Assets();

        var controller = new GameObject("Scene Controller");
        controller.AddComponent<AudioSource>();
        controller.AddComponent<SceneController>();
        controller.AddComponent<SoundController>();
        controller.AddComponent<Ads>();
        // Player.Screen counts a Game Scene child as on screen while its world y lies within plus
        // or minus this size, so the samples at y -45 and 25 are shown.
        new GameObject("Main Camera").AddComponent<Camera>().orthographicSize = 64;
        EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
        // Player.Screen prints the name of the first live object tagged BG, which is this one.
        Add("Background", null, 0, 0, "BG");

        var game = new GameObject("Game Scene");
        Add("KnifeSample", game, -4, -45, "Knife").AddComponent<SceneObject>();
        Add("SacrificeSample", game, -4, -15);
        Add("VillainSample", game, 0, 25);
        Add("CageSample", game, -4, -15);
        Add("EnvironmentSample", game, 0, 0);

        // A canvas is a top-level object with a Canvas component; Player.Press refuses a button
        // unless it or an ancestor has an enabled Canvas, and Player.Screen lists each enabled
        // canvas.
        var menu = Canvas("[UI] Main Menu");
        Text("Title", menu, 450, "KNIFE THROW");
        Text("ScoreText", menu, 300, "", Moving);
        Add("CurrentKnife", menu, 0, -218);
        // Buttons are Images centred at x 0, so KnifeButton and GiftButton, and MoreButton and
        // RateButton, share a place.
        foreach (var (name, y) in new[] { ("PlayButton", -100), ("KnifeButton", -250), ("GiftButton", -250), ("OtherAppButton", -400),
            ("MoreButton", -480), ("RateButton", -480) })
            Image(name, menu, y, Moving);
        Text("Text", Image("PrivacyButton", menu, -560, Moving).gameObject, 0, "Privacy Policy");

        var shop = Canvas("[UI] Knife Menu");
        Text("ScrollText", shop, -520, "1/2", Moving);
        Text("ErrorText", shop, 420, "Not enough coins!");
        Image("UpDownButton", shop, -520, Moving);
        Image("BackButton", shop, -600, Moving);
        var items = Add("Items", shop, 0, 0, Moving);
        // A 3-column grid: x = i % 3 * 200 - 200 gives -200, 0 or 200, and y = 300 - i / 3 * 150
        // runs from 300 down to -300 in 5 rows; for example, i = 7 gives x 0, y 0.
        for (int i = 0; i < 15; i++)
            Text("Price", Add("ItemButton" + i, items, i % 3 * 200 - 200, 300 - i / 3 * 150, "ItemButton").AddComponent<Image>().gameObject, 0, "");

        var pause = Canvas("[UI] Pause Menu");
        Image("ToMain", pause, 100, Moving);
        Image("MuteSound", pause, 0, Moving);
        Image("OptionsBackButton", pause, -100, Moving);

        var sure = Canvas("[UI] Sure");
        Text("Question", sure, 100, "Watch a video for 50 coins?", Moving);
        Image("Yes", sure, 0, Moving);
        Image("UnityAdsBackButton", sure, -100, Moving);

        var gift = Canvas("[UI] Gift");
        Image("KnifeIcon", Image("GiftIcon", gift, 100, Moving).gameObject, 0);
        Image("EquipButton", gift, -100, Moving);
        Image("GiftBackButton", gift, -200, Moving);

        var play = Canvas("[UI] Game");
        Text("LVL", play, 560, "", Moving);
        Image("OptionsButton", play, 600, Moving);
        // Ten icons from x -180 to 180 in steps of 40; i = 9 gives 9 * 40 - 180 = 180.
        for (int i = 0; i < 10; i++) Add("VillainHP" + i, play, i * 40 - 180, 500).AddComponent<Image>();
        for (int i = 0; i < 3; i++) Add("VictimHP" + i, play, i * 40 - 40, -560, Moving).AddComponent<Image>();

        var ads = Canvas("[UI] Ads");
        // Through Add's component list this becomes the only RectTransform in the scene;
        // Player.Screen names its child's colour as magenta.
        var fullscreen = Add("OtherAppFullscreenAds", ads, 0, 1500, "Untagged", typeof(RectTransform)).AddComponent<Image>();
        Image("PlayOtherAppButton", fullscreen.gameObject, -300).color = Color.magenta;
        Image("CloseAdsButton", ads, 560, Moving);

        var coins = Canvas("[UI] Coins");
        Image("Coins", coins, 600, Moving);
        Text("CoinsText", coins, 600, "", Moving);
    }

    /// <summary>
    /// Registers each prefab, sprite and clip under the path that Resources.Load takes: 20 knives
    /// with icons, 5 environments and sacrifices, 4 cages, 10 villains and one each of Blood,
    /// AudioSource and KnifeIcon.
    /// </summary>
    static void Assets()
    {
        for (int i = 1; i <= 20; i++)
        {
            // The scale is also the collider box: for copies without a scaled parent, a 1 x 6
            // knife and a 20 x 12 villain overlap when their centres are less than 10.5 apart in x
            // and 9 in y.
            var knife = Prefab("Knife" + i, "Knife", 1, 6);
            knife.AddComponent<SceneObject>();
            knife.AddComponent<Collider>();
            // Kinematic, so the engine's fixed step applies no gravity while the flag stays set.
            knife.AddComponent<Rigidbody>().isKinematic = true;
            knife.AddComponent<Animator>();
            Resources.Add("Icons/knife" + i, new Sprite { name = "knife" + i });
        }
        for (int i = 1; i <= 5; i++)
        {
            Prefab("Environment" + i);
            var victim = Prefab("Sacrifice" + i, "Victim", 2, 8);
            victim.AddComponent<SceneObject>();
            victim.AddComponent<HitDetection>();
            victim.AddComponent<Collider>();
        }
        for (int i = 1; i <= 4; i++) Prefab("Cage" + i);
        for (int i = 1; i <= 10; i++)
        {
            var villain = Prefab("Villain" + i, "Enemy", 20, 12);
            villain.transform.localPosition = new Vector3(0, 25, 0);
            villain.AddComponent<SceneObject>();
            villain.AddComponent<HitDetection>();
            villain.AddComponent<Collider>();
            // Clone copies the inactive flag, so every villain copy starts with this hidden.
            Add("RedModel", villain, 0, 0).SetActive(false);
            // Local offsets are multiplied by the villain's scale, so the head sits 0.3 * 12 = 3.6
            // above the villain's centre in world units.
            Add("Head", villain, 0, 0.3f).AddComponent<Rigidbody>().isKinematic = true;
            Add("Body", villain, 0, -0.1f).AddComponent<Rigidbody>().isKinematic = true;
        }
        Prefab("Blood").AddComponent<ParticleSystem>();
        Prefab("AudioSource").AddComponent<AudioSource>();
        Prefab("KnifeIcon").AddComponent<Image>();
        Resources.Add("Icons/sound_on", new Sprite { name = "sound_on" });
        Resources.Add("Icons/sound_off", new Sprite { name = "sound_off" });
        foreach (var sound in Sounds) Resources.Add("Sound/" + sound, new AudioClip { name = sound, length = 0.5f });
        for (int i = 1; i <= 2; i++) Resources.Add("Sound/loop" + i, new AudioClip { name = "loop" + i, length = 20f });
    }

    /// <summary>Made outside the scene, so its scripts wake only in its copies.</summary>
    static GameObject Prefab(string path, string tag = "Untagged", float width = 1, float height = 1)
    {
        // Resources.Add marks the object as an asset, so it and its children stay out of
        // Engine.Live, and Find, the tag searches and the frame loop skip them.
        var prefab = Resources.Add(path, new GameObject(path) { tag = tag });
        prefab.transform.localScale = new Vector3(width, height, 1);
        return prefab;
    }

    static GameObject Add(string name, GameObject parent, float x, float y, string tag = "Untagged", params System.Type[] components)
    {
        var o = new GameObject(name, components) { tag = tag };
        // With worldPositionStays false nothing is recomputed, so the next line's values are local
        // to the parent; a null parent leaves the object at the top level.
        o.transform.SetParent(parent?.transform, false);
        o.transform.localPosition = new Vector3(x, y, 0);
        return o;
    }

    static GameObject Canvas(string name)
    {
        var canvas = new GameObject(name);
        canvas.AddComponent<Canvas>();
        return canvas;
    }

    /// <summary>
    /// Images and texts are always centred at x 0; only Add takes an x.
    /// </summary>
    static Image Image(string name, GameObject parent, float y, string tag = "Untagged") => Add(name, parent, 0, y, tag).AddComponent<Image>();

    static void Text(string name, GameObject parent, float y, string text, string tag = "Untagged") =>
        Add(name, parent, 0, y, tag).AddComponent<Text>().text = text;
}
