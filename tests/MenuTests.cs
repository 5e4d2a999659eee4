/*
 * Tests for themes, sound, store purchases, video and quest rewards, sharing, menu buttons,
 * particle effects and leaving the app. Each test drives the scene through `Do` commands or by
 * calling the `eIAP`, `eAds` and `eQuests` callbacks directly. It then checks components,
 * `Status`, `Log`, `PlayerPrefs` or `eTracker`. Several tests call `Open` again to confirm a
 * change survived a restart from the saved prefs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Themes, sound, purchases, rewards, quests, sharing, the menus and their buttons, and leaving.
/// </summary>
public class MenuTests : Play
{
    /// <summary>
    /// Looks the label up by object name on each read, so it follows whatever the current menu last
    /// wrote.
    /// </summary>
    string RewardText { get { return GameObject.Find("Reward").GetComponent<Text>().text; } }

    [Fact]
    public void ChoosingAThemeRecoloursTheGameAndIsSaved()
    {
        Round();
        // Type 50 draws a good dot, and x 0.73 is one of the four column positions.
        var dot = Spawn(0.73f, 50);
        Join(dot);
        var night = game.themes.Single(t => t.name == "Night");
        Do("press SetTheme Night");
        var background = GameObject.Find("Background");
        Assert.Equal(night.gradientColor, background.GetComponent<GradientUI>().gradientColor);
        var corners = background.GetComponent<Image>().vertices;
        Assert.Equal(new[] { night.backColor, night.gradientColor }, new[] { corners[0].color, corners[1].color });
        Assert.Equal(night.dotColor, game.scoreUI.color);
        Assert.Equal(night.backColor, game.bottomMatte.GetComponent<MeshRenderer>().sharedMaterial.color);
        Assert.Equal(night.dotColor, dot.GetComponentInChildren<ParticleSystem>().startColor);
        Assert.Equal(night.dotColor, dot.visibleObject.GetComponent<SpriteRenderer>().color);
        // The theme changes the dot's sprite as well as its colour.
        Assert.Equal("ring", dot.visibleObject.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Same(night.music, game.music.clip);
        // This flag stops the menu from steering to Themes after a round once a theme has been
        // picked.
        Assert.Equal(1, PlayerPrefs.GetInt("hintTheme", 0));
        game.music.Stop();
        // Choosing the theme that is already on leaves the stopped music silent, so music is only
        // restarted when the theme actually changes.
        Do("press SetTheme Night");
        Assert.False(game.music.isPlaying);
        Open();
        Assert.Contains("theme=Night", Status);
    }

    [Fact]
    public void SoundTogglesAndIsRemembered()
    {
        Do("press ToggleSound");
        Assert.Equal(0, AudioListener.volume);
        Open();
        Assert.Contains("sound=off", Status);
        Assert.Equal(0, AudioListener.volume);
        Do("press ToggleSound");
        Assert.Equal(1, AudioListener.volume);
    }

    [Fact]
    public void PurchasesGrantTheirProductsAndAFailureNothing()
    {
        // A failed purchase must leave the doubler off; only the success callback grants it.
        eIAP.onStoreFailed("com.elvonia.dots.doubler");
        Assert.False(game.starDoubler);
        eIAP.onStoreSuccess("com.elvonia.dots.doubler");
        Assert.True(game.starDoubler);
        // Buying the doubler must not start the music.
        Assert.False(game.music.isPlaying);
        Assert.DoesNotContain("Doubler", Shown("Main"));
        eIAP.onStoreRestore("com.elvonia.dots.removeads");
        Assert.False(game.adsOn);
        eIAP.onStoreSuccess("com.elvonia.dots.stars_100");
        // A 100-star pack gives 200 stars here because the doubler was already owned.
        Assert.Contains("stars=200", Status);
        // With ads removed and the doubler owned, Main drops those offers and keeps only these two
        // children visible.
        Assert.Equal(new[] { "Facebook", "Display" }, Shown("Main"));
        eIAP.onStoreSuccess("com.elvonia.dots.theme_night");
        Assert.Contains("theme=Night", Status);
        Open();
        Assert.True(game.starDoubler);
        Assert.False(game.adsOn);
    }

    [Fact]
    public void AWatchedVideoOrAClaimShowsTheReward()
    {
        // A failed video leaves the player on Main without a reward.
        eAds.onVideoFailed();
        Assert.Contains("menu=Main", Status);
        game.reward = 5;
        eAds.onVideoSuccess();
        Assert.Contains("menu=Reward", Status);
        // A video with `reward` at 5 is expected to give 25 stars, which is five times the reward.
        Assert.Equal("+25", RewardText);
        Do("press ChangeMenu Main", "press ClaimReward 7");
        // A claim shows its own amount rather than the multiplied video reward.
        Assert.Equal("+7", RewardText);
        Do("press ChangeMenu Main");
        eIAP.onStoreSuccess("com.elvonia.dots.doubler");
        eAds.onVideoSuccess();
        // With the doubler the same video reward doubles from 25 to 50.
        Assert.Equal("+50", RewardText);
    }

    [Fact]
    public void TheRewardLabelRefreshesOnUpdateUI()
    {
        Do("press ChangeMenu Reward");
        game.reward = 10;
        // Any theme change re-runs the UI update, which rewrites the label from the current
        // `reward`.
        Do("press SetTheme Night");
        Assert.Equal("+10", RewardText);
    }

    [Fact]
    public void QuestsSwitchThemeClaimStarsAndCountDotsWhileTheirThemeIsOn()
    {
        Round();
        // Setting `current` before accepting makes the Night quest the active one, so accepting it
        // switches the theme.
        eQuests.current = "Night";
        eQuests.onAccepted("Night");
        Assert.Contains("theme=Night", Status);
        Join(Spawn(-0.73f, 50));
        Join(Spawn(0.73f, 50));
        Do("press GameOver");
        // The two dots joined while the quest's theme is on are reported as one increment of 2.
        Assert.Contains("eQuests: IncrementEvent CgkIyoKsvogBEAIQDQ 2", Log);
        eQuests.onClaimed("30");
        Assert.Contains("menu=Reward", Status);
        Assert.Equal("+30", RewardText);
    }

    [Fact]
    public void WithTheDoublerTheDotsJoinedLeaveTheStarsOut()
    {
        Round();
        eIAP.onStoreSuccess("com.elvonia.dots.doubler");
        eQuests.current = "Default";
        Join(Spawn(-2.19f, 50));
        Join(Spawn(-0.73f, 50));
        // Type 22 draws a star, so two good dots and two stars are joined here.
        Join(Spawn(0.73f, 22));
        Join(Spawn(2.19f, 22));
        Do("press GameOver");
        // Score counts all four joins and dots counts only the two good ones. The stars are
        // doubled from 2 to 4.
        Assert.Contains("score=4, dots=2, stars=4", Log);
        Assert.Contains("eQuests: IncrementEvent CgkIyoKsvogBEAIQDQ 2", Log);
        Assert.Equal(2, eTracker.GetInt("dots_joined", 0));
        Assert.Contains("stars=4", Status);
    }

    [Fact]
    public void StarsDoubleOnlyWhenEarnedAndNeverGoBelowZero()
    {
        Round();
        Do("press AddStars 2");
        Assert.Equal("+2", game.starsRoundUI.text);
        Do("press GameOver");
        eIAP.onStoreSuccess("com.elvonia.dots.doubler");
        Do("press AddStars 5");
        // The 2 earned in the round plus 5 doubled to 10 makes 12; the doubler applies to stars
        // added after the purchase.
        Assert.Contains("stars=12", Status);
        Do("press AddStars -20");
        // Taking away 20 from 12 clamps the total at 0.
        Assert.Contains("stars=0", Status);
        // The tracker holds only the 2 stars earned before the doubler was bought.
        Assert.Equal(2, eTracker.GetInt("stars_collected", 0));
    }

    [Fact]
    public void ShareHandsOnTheLastScore()
    {
        Round();
        game.score = 12;
        // The share text uses the score of the round that just ended.
        Do("press GameOver", "press Share");
        Assert.Contains("I just scored 12 in #jointhedots", Log);
    }

    [Fact]
    public void ButtonsChangeMenusWaitAndShowTheWatermark()
    {
        Do("press ChangeMenu Themes");
        Assert.Equal(new[] { "Themes" }, Shown("Menus"));
        // The wait restarts on each press. It is still running 0.8 s after the second press and
        // 1.3 s after the first, and it has ended by 1.1 s after the second.
        Do("press ButtonWait", "wait 0.5", "press ButtonWait", "wait 0.8");
        Assert.False(game.buttonReady);
        Do("wait 0.3");
        Assert.True(game.buttonReady);
        Do("press ShowWatermark false");
        Assert.False(game.watermark[0].activeSelf);
        game.score = 5;
        Do("press AddStarScore");
        // A score of 5 is expected to show a star score of 80.
        Assert.Equal(80, game.showStarScore);
    }

    [Fact]
    public void MainOffersOnePersonalButtonPickedEachTimeItIsShown()
    {
        var personal = new[] { "Earn", "Facebook", "NoAds", "Doubler", "Sound" };
        // Exactly one of the personal buttons is visible, and Sound is never the one picked.
        Assert.Single(Shown("Main").Intersect(personal));
        Assert.DoesNotContain("Sound", Shown("Main"));
        Do("press ChangeMenu Themes");
        game.adsOn = false;
        game.starDoubler = true;
        Do("press ChangeMenu Main");
        // Showing Main again re-picks the button. With ads off and the doubler owned, only
        // Facebook is left to offer.
        Assert.Equal(new[] { "Facebook" }, Shown("Main").Intersect(personal));
    }

    [Fact]
    public void ThemesOffersThePurchasesThatApply()
    {
        // The short wait lets the Themes menu finish showing before its children are read.
        Do("press ChangeMenu Themes", "wait 0.1");
        Assert.Equal(new[] { "NoAds", "Doubler" }, Shown("Themes"));
        eIAP.onStoreRestore("com.elvonia.dots.removeads");
        Do("press ChangeMenu Main", "press ChangeMenu Themes");
        Assert.Equal(new[] { "Doubler" }, Shown("Themes"));
    }

    [Fact]
    public void TheDisplayForcesAReadyGiftAndOffersButtonsByName()
    {
        Assert.Single(Shown("Display"));
        var display = GameObject.Find("Display").GetComponent<ButtonDisplay>();
        display.maxButtons = 6;
        display.buttons[1].name = "Rate";
        Do("press ChangeMenu Themes", "press ChangeMenu Main");
        // Raising `maxButtons` and renaming a child to Rate lets four named buttons show, with
        // Gift first.
        Assert.Equal(new[] { "Gift", "Rate", "NoAds", "Doubler" }, Shown("Display"));
        // A timer started an hour ago makes the gift ready, and a ready gift is then shown alone.
        PlayerPrefs.SetString("eBonusTimer.start", DateTime.UtcNow.AddHours(-1).Ticks.ToString());
        Open();
        Assert.Equal(new[] { "Gift" }, Shown("Display"));
    }

    [Fact]
    public void AnEffectGoesOnceItsParticlesHaveDied()
    {
        var effect = UnityEngine.Object.Instantiate(game.particlePrefab, Vector3.zero, Quaternion.identity);
        effect.gameObject.SetActive(true);
        effect.GetComponent<ParticleSystem>().Emit(10);
        // The effect outlives 4.9 s and is destroyed by 5.6 s, once its ten particles have died.
        Do("wait 4.9");
        Assert.True(effect);
        Do("wait 0.7");
        Assert.False(effect);
        var kept = UnityEngine.Object.Instantiate(game.particlePrefab, Vector3.zero, Quaternion.identity);
        // With `OnlyDeactivate` the object is kept and only switched off. Re-enabling it starts
        // the check again.
        kept.GetComponent<CFX_AutoDestructShuriken>().OnlyDeactivate = true;
        kept.gameObject.SetActive(true);
        Do("wait 0.6");
        Assert.True(kept && !kept.gameObject.activeSelf);
        kept.gameObject.SetActive(true);
        Do("wait 0.6");
        Assert.False(kept.gameObject.activeSelf);
    }

    [Fact]
    public void LeavingTheAppSetsTheGiftReminder()
    {
        Do("pause", "resume", "quit");
        // Across pause, resume and quit, the reminder text is logged exactly twice, and the
        // reminders are cleared once.
        Assert.Equal(2, Log.Split("Your free stars are ready!").Length - 1);
        Assert.Contains("eGift: reminders cleared", Log);
    }
}
