/*
 * The rules, branches and error paths that the jobs rest on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Pins down the rules under the jobs, calling SceneController and Utility directly where a player
/// cannot easily reach the branch, such as high levels, every knife owned or every environment
/// used. Calls that could loop forever run in a Task with a five-second limit, so a hang becomes a
/// failed assertion.
/// </summary>
public class Rules : Game
{
    [Fact]
    public void NoThrowFromAMenuWhilePausedReloadingOrWithAButtonSelected()
    {
        // Taps in the main menu, while paused and with a button selected must not throw. Of the
        // two taps in play at the end, only the first throws, because the second lands during the
        // reload.
        Player.Tap();
        Press("PlayButton");
        Press("OptionsButton");
        Player.Tap();
        Press("OptionsBackButton");
        EventSystem.current.currentSelectedGameObject = GameObject.Find("[UI] Game/OptionsButton");
        Engine.Tapped = true;
        Engine.Frame();
        Engine.Tapped = false;
        Assert.Equal(0, Engine.Log.Count(e => e == "sound knife_throw"));
        Player.Tap();
        Player.Tap();
        Assert.Equal(1, Engine.Log.Count(e => e == "sound knife_throw"));
    }

    [Fact]
    public void ThePageTwoItemsAreKnivesSevenToTwenty()
    {
        Save("CoinsCount=180");
        Press("KnifeButton");
        Press("CloseAdsButton");
        Press("UpDownButton");
        // With 180 coins, the first item of page two costs all of them and unlocks pref index 6,
        // one below the knife7 its icon shows.
        Press("ItemButton0");
        Assert.Contains("KnifeEnabled6=1", Saved);
        Assert.Equal("0", Coins);
    }

    [Fact]
    public void VillainHealthRisesToTenAndSpeedWithEachLevel()
    {
        Press("PlayButton");
        SceneController.StartLevel(2);
        Assert.Equal((6, 25.5f), (SceneController.VillainHP, SceneController.VillainSpeed));
        SceneController.StartLevel(12);
        // Level one has five points and level two six, so level twelve tests the cap of ten.
        Assert.Equal(10, SceneController.VillainHP);
        Assert.All(SceneController.VillainHPIcon, icon => Assert.True(icon.enabled));
    }

    [Fact]
    public void ARandomKnifeIsALockedOneWhileAnyIsLocked()
    {
        // Range(2, 18) owns knives 2 to 19, which leaves knife 1 for the pick.
        Save(Enumerable.Range(2, 18).Select(i => "KnifeEnabled" + i + "=1").ToArray());
        Assert.True(Task.Run(SceneController.UnlockRandomKnife).Wait(5000));
        Assert.Equal(1, SceneController.LastUnlockedKnife);
        Assert.True(Shown("[UI] Gift"));
        Press("GiftBackButton");
        SceneController.UnlockRandomKnife();
        Assert.False(Shown("[UI] Gift"));
    }

    [Fact]
    public void SkippedOrFailedVideosPayNothingAndDoNotCount()
    {
        // Only the two finished videos pay, 2 × 50 = 100, and only they count, so the next video
        // is the third that counts and brings the gift.
        foreach (var result in new[] { ShowResult.Skipped, ShowResult.Failed, ShowResult.Finished, ShowResult.Finished })
        {
            Advertisement.result = result;
            Press("GiftButton");
            Press("Yes");
        }
        Assert.Equal("100", Coins);
        Assert.True(Happened("warning: Video was skipped") && Happened("error: Video failed to show"));
        Assert.False(Shown("[UI] Gift"));
        Press("GiftButton");
        Press("Yes");
        Assert.True(Shown("[UI] Gift"));
    }

    [Fact]
    public void RandomRangeExceptNeverReturnsTheException()
    {
        Assert.All(Enumerable.Range(0, 200), _ => Assert.NotEqual(0, Utility.RandomRangeExcept(-1, 2, 0)));
    }

    [Fact]
    public void TheVillainsSwingReverses()
    {
        Press("PlayButton");
        var villain = SceneController.Villain.GetComponent<SceneObject>();
        var swings = new List<int>();
        for (int i = 0; i < 60; i++, Engine.Frame())
            if (villain.Speed.y != 0 && (swings.Count == 0 || swings[^1] != Math.Sign(villain.Speed.y))) swings.Add(Math.Sign(villain.Speed.y));
        Assert.True(swings.Count >= 3);
    }

    [Fact]
    public void TheTargetsTurnBackAtTheirBounds()
    {
        Press("PlayButton");
        SceneController.Victim.transform.localPosition = new Vector3(0.6f, -15, 0);
        SceneController.Villain.transform.localPosition = new Vector3(-27.8f, 25, 0);
        Wait(0.1f);
        Assert.True(X(SceneController.Victim) < 0.6f && X(SceneController.Villain) > -27.8f);
    }

    [Fact]
    public void EnvironmentsDoNotRepeatBeforeAllFiveWereUsed()
    {
        Press("PlayButton");
        for (int level = 2; level <= 5; level++) SceneController.StartLevel(level);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, SceneController.EnvList.OrderBy(e => e));
        int last = SceneController.EnvList[4];
        // After a full round, level six starts a new list holding two values, and its new pick
        // differs from level five's environment.
        Assert.True(Task.Run(() => SceneController.StartLevel(6)).Wait(5000));
        Assert.Equal(2, SceneController.EnvList.Distinct().Count());
        Assert.NotEqual(last, SceneController.EnvList[1]);
    }
}
