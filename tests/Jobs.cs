/*
 * One test a job of ../shared/JOBS.md, played as a player plays it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays each job as a player would, on the fresh game the base class builds per test. Save or
/// Restart set the prefs and rebuild the scene; Press and Player.Tap drive buttons and throws; Wait
/// or Engine.Frame advance time. Each check then reads back what the player would see from the
/// scene, the canvases, the Engine log and the prefs file.
/// </summary>
public class Jobs : Game
{
    static readonly string[] Menus = { "[UI] Knife Menu", "[UI] Pause Menu", "[UI] Gift", "[UI] Sure", "[UI] Ads" };

    static string[] GameScene() => GameObject.Find("Game Scene").transform.Cast<Transform>().Select(t => t.name).ToArray();

    [Fact]
    public void StartShowsTheMainMenuFromTheSavedPrefs()
    {
        // Save writes the prefs file and restarts, so the menu is built from 7 coins, knife 3
        // owned, skin 4 and sound muted.
        Save("CoinsCount=7", "KnifeEnabled3=1", "CurrentKnifeSkin=4", "SoundMuted=1");
        Assert.True(Shown("[UI] Main Menu"));
        Assert.All(Menus, menu => Assert.False(Shown(menu)));
        Assert.Equal("7", Coins);
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("sound_off", Image("[UI] Pause Menu/MuteSound").sprite.name);
        // An owned knife hides its price, while an unowned one on page one still shows it, here
        // 60.
        Assert.False(Text("[UI] Knife Menu/Items/ItemButton3/Price").enabled);
        Assert.Equal("60", Text("[UI] Knife Menu/Items/ItemButton1/Price").text);
        Assert.Equal(new[] { "KnifeSample" }, GameScene());
        var view = SceneController.CurrentKnifeView.transform;
        Assert.Equal("Knife4(Clone)", view.name);
        float angle = view.rotation.angle;
        Wait(0.1f);
        Assert.NotEqual(angle, view.rotation.angle);
        Assert.True(Happened("banner loaded at the bottom") && Happened("interstitial requested"));
        Assert.Same(GameObject.Find("Scene Controller").GetComponent<AudioSource>(), SoundController.MusicSource);
    }

    [Fact]
    public void PlayStartsLevelOne()
    {
        // Clears the start-up log, so only the interstitial entries caused by Play are compared at
        // the end, where they must come as shown, closed, then requested.
        Engine.Log.Clear();
        Press("PlayButton");
        Assert.False(Shown("[UI] Main Menu"));
        Assert.Equal("LEVEL: 1", Text("[UI] Game/LVL").text);
        // Level one gives the villain five of the ten health icons.
        Assert.Equal(5, Enumerable.Range(0, 10).Count(i => Image("[UI] Game/VillainHP" + i).enabled));
        var scene = GameScene();
        var environment = scene.Single(n => n.StartsWith("Environment"));
        Assert.Equal(environment, GameObject.FindGameObjectWithTag("BG").name);
        Assert.Contains(scene, n => n.StartsWith("Cage"));
        Assert.Contains(scene, n => n.StartsWith("Sacrifice"));
        Assert.Contains(scene, n => n.StartsWith("Villain"));
        Assert.Equal(-45, SceneController.Knife.transform.position.y);
        Assert.StartsWith("loop", SoundController.MusicSource.clip.name);
        Assert.Equal(new[] { "interstitial shown", "interstitial closed", "interstitial requested" }, Engine.Log.Where(e => e.StartsWith("interstitial")));
    }

    [Fact]
    public void TapThrowsTheKnifeAndTheNextComes()
    {
        Press("PlayButton");
        while (System.Math.Abs(X(SceneController.Victim) - X(SceneController.Knife)) < 3) Engine.Frame();
        var knife = SceneController.Knife;
        Player.Tap();
        Assert.True(Happened("sound knife_throw"));
        // 0.06 s after the tap the knife has left its rest height of -45 and flies up faster than
        // 450.
        Wait(0.06f);
        Assert.True(knife.transform.position.y > -45 && knife.GetComponent<SceneObject>().Speed.y > 450);
        Wait(0.14f);
        Assert.NotSame(knife, SceneController.Knife);
        Assert.Equal(-45, SceneController.Knife.transform.position.y);
    }

    [Fact]
    public void TargetsMoveAndTheVillainSwings()
    {
        Press("PlayButton");
        var (victim, villain) = (SceneController.Victim, SceneController.Villain);
        float victimX = X(victim), villainX = X(villain), villainY = villain.transform.position.y;
        Wait(0.5f);
        Assert.NotEqual(victimX, X(victim));
        Assert.NotEqual(villainX, X(villain));
        Assert.NotEqual(villainY, villain.transform.position.y);
    }

    [Fact]
    public void HittingTheVillainPaysAndItsDeathStartsTheNextLevel()
    {
        Press("PlayButton");
        var villain = SceneController.Villain;
        // The first villain hit pays one coin, saves it at once and scores one.
        var knife = Throw();
        Assert.Equal("1", Coins);
        Assert.Contains("CoinsCount=1", Saved);
        Assert.Equal(1, SceneController.ScoreCount);
        // Level one has five icons, 0 to 4, and the first hit dims the last of them, VillainHP4.
        Assert.Equal((Color)new Color32(0, 0, 0, 88), Image("[UI] Game/VillainHP4").color);
        // The knife sticks in the villain as its child, and 0.5 s later both the villain's first
        // child and the knife are gone.
        Assert.Same(villain.transform, knife.transform.parent);
        Assert.True(villain.transform.GetChild(0).gameObject.activeSelf);
        Wait(0.5f);
        Assert.False(villain.transform.GetChild(0).gameObject.activeSelf);
        Assert.DoesNotContain(knife, Engine.Objects);
        // Four more hits make five, the villain's whole health at level one, so this last throw
        // kills it.
        for (int i = 0; i < 3; i++) Throw();
        knife = Throw();
        Assert.False(villain.transform.GetChild(0).gameObject.activeSelf);
        var head = villain.transform.GetChild(1);
        float y = head.position.y;
        Wait(0.3f);
        Assert.False(head.GetComponent<Rigidbody>().isKinematic);
        Assert.True(head.position.y < y);
        Assert.DoesNotContain(knife, Engine.Objects);
        // The next level waits: still level one 0.3 s after the kill, then level two with six
        // icons and a new villain by 0.9 s.
        Assert.Equal("LEVEL: 1", Text("[UI] Game/LVL").text);
        Wait(0.6f);
        Assert.Equal("LEVEL: 2", Text("[UI] Game/LVL").text);
        Assert.Equal(6, Enumerable.Range(0, 10).Count(i => Image("[UI] Game/VillainHP" + i).enabled));
        Assert.NotSame(villain, SceneController.Villain);
    }

    [Fact]
    public void HittingTheVictimCostsAndItsDeathEndsTheGame()
    {
        // With one saved coin, the victim hit costs it and leaves 0, and the second hit below
        // cannot take the count lower.
        Save("CoinsCount=1");
        Press("PlayButton");
        var knife = Throw(false);
        Assert.Equal("0", Coins);
        Assert.True(Happened("sound victim_hit"));
        // The first victim hit dims VictimHP2 and leaves blood on the knife; the third hit kills
        // the victim.
        Assert.Equal((Color)new Color32(0, 0, 0, 88), Image("[UI] Game/VictimHP2").color);
        Assert.Equal("Blood(Clone)", knife.transform.GetChild(0).name);
        Wait(0.5f);
        Throw(false);
        Assert.Equal("0", Coins);
        Assert.Equal(0, SceneController.ScoreCount);
        var victim = SceneController.Victim.transform;
        Wait(0.5f);
        Throw(false);
        Wait(0.5f);
        // The dead victim lies turned by about 90 degrees, and the main menu comes between 0.5 and
        // 0.8 s after the third hit.
        Assert.InRange(victim.rotation.angle, 89, 91);
        Assert.False(Shown("[UI] Main Menu"));
        Wait(0.3f);
        Assert.True(Shown("[UI] Main Menu"));
        Assert.Equal("score: 0", Text("[UI] Main Menu/ScoreText").text);
        Assert.True(Happened("stop loop") && Happened("interstitial shown"));
        Wait(0.1f);
        Assert.False(SoundController.MusicSource.isPlaying);
    }

    [Fact]
    public void TheShopEquipsBuysOrRefuses()
    {
        // The first shop visit opens the ad screen over the shop, so it is closed before buying.
        Save("CoinsCount=100");
        Press("KnifeButton");
        Press("CloseAdsButton");
        Assert.True(Shown("[UI] Knife Menu"));
        // Buying item 1 at its price of 60 leaves 100 - 60 = 40 coins, hides the price and whitens
        // the icon.
        Press("ItemButton1");
        Assert.Equal("40", Coins);
        Assert.False(Text("[UI] Knife Menu/Items/ItemButton1/Price").enabled);
        Assert.Equal(Color.white, Image("[UI] Knife Menu/Items/ItemButton1/KnifeIcon(Clone)").color);
        Assert.Contains("KnifeEnabled1=1", Saved);
        // Pressing an owned item equips it: item 1 gives skin 2, colours the button and saves the
        // skin.
        Press("ItemButton1");
        Assert.Equal((Color)new Color32(203, 226, 9, 255), Image("[UI] Knife Menu/Items/ItemButton1").color);
        Assert.Equal("Knife2(Clone)", SceneController.CurrentKnifeView.name);
        Assert.Contains("CurrentKnifeSkin=2", Saved);
        // Item 2 costs more than 40, so the coins stay, and an error text appears that fades out
        // within 2 s.
        Press("ItemButton2");
        Assert.Equal("40", Coins);
        Assert.True(Text("[UI] Knife Menu/ErrorText").color.a > 0.9f);
        Assert.True(Happened("sound not_enough_coins"));
        Wait(2);
        Assert.Equal(0, Text("[UI] Knife Menu/ErrorText").color.a);
        // Page two starts at knife7, and its item 14 cannot be pressed, which Player.Press reports
        // with a non-null result.
        Press("UpDownButton");
        Assert.Equal("2/2", Text("[UI] Knife Menu/ScrollText").text);
        Assert.Equal("knife7", Image("[UI] Knife Menu/Items/ItemButton0/KnifeIcon(Clone)").sprite.name);
        Assert.NotNull(Player.Press("ItemButton14"));
        Press("BackButton");
        Assert.True(Shown("[UI] Main Menu"));
    }

    [Fact]
    public void TheFirstShopSlidesInTheOtherAppAdAndLinksOpen()
    {
        Press("KnifeButton");
        Assert.True(Shown("[UI] Ads"));
        var play = Image("[UI] Ads/OtherAppFullscreenAds/PlayOtherAppButton");
        bool black = false, magentaAgain = false;
        // Over 60 frames the play button's colour goes to black and back to magenta, and the panel
        // ends slid in at y 0.
        for (int i = 0; i < 60; i++, Engine.Frame())
        {
            black |= play.color == Color.black;
            magentaAgain |= black && play.color == Color.magenta;
        }
        Assert.True(magentaAgain);
        Assert.Equal(0, GameObject.Find("[UI] Ads/OtherAppFullscreenAds").transform.localPosition.y);
        Press("PlayOtherAppButton");
        Press("CloseAdsButton");
        Assert.False(Shown("[UI] Ads"));
        Press("BackButton");
        Press("KnifeButton");
        Assert.False(Shown("[UI] Ads"));
        Press("BackButton");
        // Five pages open: the other app from the ad, then one per link. Only the last path part
        // of each is compared, and the Rate link ends in the app's own identifier.
        foreach (var link in new[] { "PrivacyButton", "OtherAppButton", "MoreButton", "RateButton" }) Press(link);
        Assert.Equal(new[] { "details?id=com.example.otherapp", "privacy-policy", "details?id=com.example.otherapp", "developer?id=example_studio",
            "details?id=" + Application.identifier }, Engine.Log.Where(e => e.StartsWith("open ")).Select(e => e.Split('/').Last()));
    }

    [Fact]
    public void PauseStopsTimeAndMuteIsSaved()
    {
        // Options from the main menu pause with time scale 0 and hide the way back to the main
        // menu.
        Press("OptionsButton");
        Assert.Equal(0, Time.timeScale);
        Assert.False(SceneController.ToMainButton.activeSelf);
        // Mute switches the volume, the icon and the saved pref together, and a second press turns
        // all three back.
        Press("MuteSound");
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("sound_off", Image("[UI] Pause Menu/MuteSound").sprite.name);
        Assert.Contains("SoundMuted=1", Saved);
        Press("MuteSound");
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal("sound_on", Image("[UI] Pause Menu/MuteSound").sprite.name);
        Assert.Contains("SoundMuted=0", Saved);
        Press("OptionsBackButton");
        Assert.Equal(1, Time.timeScale);
        // In play the pause menu offers ToMain, and the villain stays put for 1 s while time is
        // stopped.
        Press("PlayButton");
        Press("OptionsButton");
        Assert.True(Shown("[UI] Pause Menu") && SceneController.ToMainButton.activeSelf);
        float x = X(SceneController.Villain);
        Wait(1);
        Assert.Equal(x, X(SceneController.Villain));
        Press("ToMain");
        Assert.True(Shown("[UI] Main Menu"));
        Assert.False(Shown("[UI] Pause Menu"));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void EveryThirdRewardedVideoGivesAKnife()
    {
        Press("GiftButton");
        Assert.True(Shown("[UI] Sure"));
        Press("UnityAdsBackButton");
        Assert.False(Shown("[UI] Sure"));
        // Each watched video pays 50, so three give 150, and only the third shows a gift.
        for (int i = 0; i < 3; i++)
        {
            Assert.False(Shown("[UI] Gift"));
            Press("GiftButton");
            Press("Yes");
        }
        Assert.Equal("150", Coins);
        Assert.Contains("CoinsCount=150", Saved);
        Assert.True(Shown("[UI] Gift"));
        string knife = Image("[UI] Gift/GiftIcon/KnifeIcon").sprite.name;
        // The gift icon's name is the unlocked index plus one, and Equip makes that knife's view
        // the current one.
        Assert.Equal("knife" + (SceneController.LastUnlockedKnife + 1), knife);
        Press("EquipButton");
        Assert.False(Shown("[UI] Gift"));
        Assert.Equal("K" + knife.Substring(1) + "(Clone)", SceneController.CurrentKnifeView.name);
    }

    [Fact]
    public void MusicAlternatesAndEffectsGoAfterTheirLength()
    {
        // The loop switches clips after 20.1 s and back after another 20.1 s, so two clips
        // alternate.
        Press("PlayButton");
        string first = SoundController.MusicSource.clip.name;
        Wait(20.1f);
        Assert.NotEqual(first, SoundController.MusicSource.clip.name);
        Wait(20.1f);
        Assert.Equal(first, SoundController.MusicSource.clip.name);
        // The button sound plays in a cloned AudioSource that is removed 0.6 s later.
        Press("OptionsButton");
        Assert.Contains(Engine.Live(), o => o.name == "AudioSource(Clone)");
        Wait(0.6f);
        Assert.DoesNotContain(Engine.Live(), o => o.name == "AudioSource(Clone)");
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        // Coins after the restart come to 100 - 60 for item 1, plus 50 for one video, which is 90.
        Save("CoinsCount=100");
        Press("KnifeButton");
        Press("ItemButton1");
        Press("ItemButton1");
        Press("OptionsButton");
        Press("MuteSound");
        Press("OptionsBackButton");
        Press("BackButton");
        Press("GiftButton");
        Press("Yes");
        Restart();
        Assert.Equal("90", Coins);
        Assert.Equal(Color.white, Image("[UI] Knife Menu/Items/ItemButton1/KnifeIcon(Clone)").color);
        Assert.Equal("Knife2(Clone)", SceneController.CurrentKnifeView.name);
        Assert.Equal(0, AudioListener.volume);
        // Two more videos bring the gift, so the video watched before the restart was kept in the
        // count.
        Press("GiftButton");
        Press("Yes");
        Press("GiftButton");
        Press("Yes");
        Assert.True(Shown("[UI] Gift"));
    }

    [Fact]
    public void AnIPhoneXScreenMovesTheLayout()
    {
        // Records the y of the 29 MovingUI objects on the default 720 × 1280 screen.
        var moving = GameObject.FindGameObjectsWithTag("MovingUI").ToDictionary(o => o.transform, o => o.transform.localPosition.y);
        Assert.Equal(29, moving.Count);
        Restart(1125, 2436);
        Engine.Frame();
        Assert.Equal(75.5f, GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize);
        Assert.Equal(-88, SceneController.CurrentKnifeView.transform.localPosition.z);
        Assert.Equal(450 - 132, GameObject.Find("[UI] Main Menu/Title").transform.localPosition.y);
        Assert.Equal(-199, GameObject.Find("[UI] Main Menu/PrivacyButton/Text").transform.localPosition.y);
        Assert.Equal(600 - 85, GameObject.Find("[UI] Knife Menu/ErrorText").transform.localPosition.y);
        // Every MovingUI object, matched to its old self by name and parent name, now sits 197
        // lower.
        Assert.All(GameObject.FindGameObjectsWithTag("MovingUI"), o => Assert.Equal(
            moving.Single(m => m.Key.name == o.name && m.Key.parent.name == o.transform.parent.name).Value - 197, o.transform.localPosition.y));
    }
}
