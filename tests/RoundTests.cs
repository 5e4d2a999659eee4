/*
 * Tests for opening the game and for playing rounds to their end. They cover the tutorial, saved
 * settings, the four dropping columns, dot-type thresholds, chaining joins with lines, each way a
 * round can die, speed ramping, the bonus meter and bonus rounds, and what follows game over. Most
 * tests start from `Round`, which skips the tutorial by saving a best score of 10 and silences the
 * columns so only spawned dots exist. Timings are driven by `wait` commands and by `Until`, which
 * steps at most 1800 frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Opening, a round and its end, each way.
/// </summary>
public class RoundTests : Play
{
    [Fact]
    public void ATutorialRoundPlaysToTheMenuAndIsSaved()
    {
        // Six seconds lets the first tutorial dot arrive under the hand before it is touched.
        Do("press StartGame", "wait 6");
        Assert.Contains("menu=Game state=playing mode=classic score=0", Status);
        Assert.Contains("speed=0.50", Status);
        var hand = game.GetComponentInChildren<Hand>().pointer.transform;
        Assert.True((hand.position - Dots[0].transform.position).magnitude < 0.1f);
        Touch(hand.position);
        Assert.Contains("score=1", Status);
        Assert.True((hand.position - Dots[1].transform.position).magnitude < 0.1f);
        // The tutorial round is left to end on its own through a missed dot.
        Until(() => game.state == "menu");
        Assert.Contains("speed=0.00", Status);
        Assert.Contains("death=miss", Log);
        Assert.Contains("eSocial: ReportScore 1", Log);
        var stopped = Dots.Select(d => d.transform.position).ToList();
        Do("wait 1.9");
        // For 1.9 s after game over, every dot that existed stays exactly where it stopped.
        Assert.Equal(stopped, Dots.Take(stopped.Count).Select(d => d.transform.position));
        Assert.Contains("menu=Game", Status);
        Do("wait 0.2", "press AddStars 5", "quit");
        // By 2.1 s after game over, the end-of-round Game menu has given way to Main.
        Assert.Contains("menu=Main", Status);
        Open();
        // The 5 stars and the best score of 1 survive a restart through the prefs file.
        Assert.Contains("stars=5 best=1", Status);
    }

    [Fact]
    public void OpeningRestoresWhatWasSaved()
    {
        Assert.Equal("©2017 ELVONIA.COM v1.0 b2", GameObject.Find("Version").GetComponent<Text>().text);
        Assert.Contains("stars=0 best=0", Status);
        Assert.Contains("theme=Default sound=on", Status);
        PlayerPrefs.SetInt("stars", 40);
        PlayerPrefs.SetInt("bestScore", 12);
        PlayerPrefs.SetString("currentTheme", "Night");
        PlayerPrefs.SetInt("soundOn", 0);
        PlayerPrefs.SetInt("adsOn", 0);
        PlayerPrefs.SetInt("starDoubler", 1);
        PlayerPrefs.SetFloat("bonus", 0.5f);
        PlayerPrefs.SetFloat("bonusDivisor", 400);
        Open();
        Assert.Contains("stars=40 best=12", Status);
        Assert.Contains("theme=Night sound=off", Status);
        Assert.False(game.adsOn);
        Assert.True(game.starDoubler);
        Do("press StartGame");
        Assert.Contains("mode=classic", Status);
        // A round started with these saved settings runs at 1.20.
        Assert.Contains("speed=1.20", Status);
        game.score = 100;
        Do("press GameOver");
        // The 100 points add 100 / 400 = 0.25 to the saved 0.5, giving 0.75.
        Assert.Equal(0.75f, game.bonus);
    }

    [Fact]
    public void AClassicRoundDropsGoodDotsFromFourColumns()
    {
        Round(false);
        Assert.Contains("state=playing mode=classic score=0", Status);
        Do("wait 2.2");
        // With the columns left running, 2.2 s is enough for dots from all four x positions to
        // appear.
        Assert.Equal(new[] { -2.19f, -0.73f, 0.73f, 2.19f }, Dots.Select(d => d.transform.position.x).Distinct().OrderBy(x => x));
        Assert.All(Dots, d => Assert.Equal("good", d.type));
    }

    [Fact]
    public void DotTypesFollowTheDrawOnceTheScoreIsAboveOne()
    {
        Round();
        var dot = Spawn(0.73f, 5);
        // At a score of 0, a draw of 5 that would be bad later still yields a good dot.
        Assert.Equal("good", dot.type);
        game.score = 2;
        dot.Reset(20);
        // Above a score of 1, 20 draws bad, 23 draws star and 24 draws good. A bad dot shows its
        // bad object instead of the visible one.
        Assert.Equal("bad", dot.type);
        Assert.True(dot.badObject.activeSelf);
        Assert.False(dot.visibleObject.activeSelf);
        dot.Reset(23);
        Assert.Equal("star", dot.type);
        dot.Reset(24);
        Assert.Equal("good", dot.type);
        game.mode = "bonus";
        // In bonus mode the boundary moves, so 33 is still bad but 34 is already a star.
        dot.Reset(33);
        Assert.Equal("bad", dot.type);
        dot.Reset(34);
        Assert.Equal("star", dot.type);
    }

    [Fact]
    public void TheTutorialPointsAtTheFirstDotsAndEndsAfterThree()
    {
        Do("press StartGame");
        Quiet();
        var dots = new[] { -2.19f, -0.73f, 0.73f }.Select(x => Spawn(x, 50)).ToArray();
        var hand = game.GetComponentInChildren<Hand>().pointer;
        // The hand starts exactly on the first spawned dot.
        Assert.Equal(dots[0].transform.position, hand.transform.position);
        Do("wait 3");
        // The tutorial speed holds at 0.50 after three seconds.
        Assert.Contains("speed=0.50", Status);
        Join(dots[0]);
        Assert.True((hand.transform.position - dots[1].transform.position).magnitude < 0.1f);
        Join(dots[1]);
        Join(dots[2]);
        // After three joins the hand hides. Three seconds later the speed is above 1.1 and the
        // music plays.
        Assert.False(hand.activeSelf);
        Do("wait 3");
        Assert.True(game.speed > 1.1f);
        Assert.True(game.music.isPlaying);
    }

    [Fact]
    public void JoinedDotsChainWithLinesAndRetireOffscreen()
    {
        Round();
        var first = Spawn(-2.19f, 50);
        Do("wait 0.5");
        var second = Spawn(-0.73f, 50);
        Join(first);
        Join(second);
        // Joining an already joined dot again adds no score and no line.
        Join(first);
        Assert.Contains("score=2 stars=0", Status);
        Assert.Contains("lines=1", Status);
        // A joined dot's collider is switched off.
        Assert.False(second.visibleObject.GetComponent<SphereCollider>().enabled);
        var star = Spawn(0.73f, 22);
        Join(star);
        // A star counts toward both score and stars, and it extends the chain by one line.
        Assert.Contains("score=3 stars=1", Status);
        Assert.Contains("lines=2", Status);
        Do("wait 0.5");
        // Joined dots are scaled up past 1.5 within half a second.
        Assert.True(first.visibleObject.transform.localScale.x > 1.5f);
        Until(() => !first.gameObject.activeSelf);
        // A joined dot leaving the screen does not end the round.
        Assert.Contains("state=playing", Status);
        Assert.True(second.transform.position.y < -3.5f);
    }

    [Fact]
    public void TouchingABadDotEndsTheRound()
    {
        Round();
        // The score is raised above 1 so a draw of 10 makes a bad dot.
        game.score = 2;
        Join(Spawn(0.73f, 10));
        Assert.Contains("state=menu", Status);
        Assert.Contains("death=touch_hit", Log);
        Assert.Equal(1, eTracker.GetInt("death_touch", 0));
    }

    [Fact]
    public void AJoinedLineAcrossABadDotEndsTheRound()
    {
        Round();
        game.score = 2;
        var left = Spawn(-2.19f, 50);
        Spawn(0.73f, 10);
        var right = Spawn(2.19f, 50);
        Join(left);
        Assert.Contains("state=playing", Status);
        // The line from the left dot to the right one crosses the bad dot at 0.73, and that alone
        // ends the round.
        Join(right);
        Assert.Contains("state=menu", Status);
        Assert.Contains("death=line_hit", Log);
    }

    [Fact]
    public void AMissedDotEndsTheRoundWhichIsSavedReportedAndFollowedByTheMenu()
    {
        Round();
        Join(Spawn(0.73f, 50));
        // This second dot is never joined, so it falls off the screen as a miss.
        Spawn(-0.73f, 50);
        Until(() => game.state == "menu");
        Assert.Contains("Analytics game_over: score=1, dots=1, stars=0, version=1.0 b2, death=miss", Log);
        Assert.Contains("eSocial: ReportProgress CgkIyoKsvogBEAIQCw 1", Log);
        Assert.Contains("eSocial: ReportScore 1 CgkIyoKsvogBEAIQAQ", Log);
        Assert.True(PlayerPrefs.GetFloat("topSpeed", 0) > 1.2f);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { "games_started", "dots_joined", "death_miss" }.Select(n => eTracker.GetInt(n, 0)));
        // One point with the default settings moves the bonus meter from 0 to 0.01.
        Assert.Equal(0.01f, game.bonus);
        Do("wait 1.9");
        Assert.DoesNotContain("eAds: InterShow", Log);
        Do("wait 0.2");
        // The interstitial ad appears between 1.9 s and 2.1 s after game over.
        Assert.Contains("eAds: InterShow", Log);
        Assert.Contains("menu=Main", Status);
        Do("press StartGame");
        Assert.Contains("speed=0.50", Status);
    }

    [Fact]
    public void AfterARoundTheMenuHintsThemesUntilOneIsChosen()
    {
        // With ads off and enough stars, the menu after a round goes to Themes instead of showing
        // an ad, until a theme is chosen.
        PlayerPrefs.SetInt("adsOn", 0);
        PlayerPrefs.SetInt("stars", 10);
        Round();
        Do("press GameOver", "wait 2.1");
        Assert.Contains("menu=Themes", Status);
        Assert.DoesNotContain("eAds: InterShow", Log);
        Do("press SetTheme Night", "press StartGame", "press GameOver", "wait 2.1");
        Assert.Contains("menu=Main", Status);
    }

    [Fact]
    public void AReadySpecialIsCollectedAfterARound()
    {
        Round();
        eSpecial.ready = true;
        eSpecial.specialID = "com.elvonia.dots.stars_50";
        Do("press GameOver", "wait 2.1");
        // A ready special is granted after the round and shown in its own menu. Its ready flag is
        // then cleared.
        Assert.Contains("menu=Special", Status);
        Assert.Contains("stars=50", Status);
        Assert.False(eSpecial.ready);
    }

    [Fact]
    public void SpeedRampsEachSecondUpToTheCapAndThePitchFollows()
    {
        // A divisor of 1000 keeps the score of 101 from filling the bonus meter, so the next round
        // stays classic.
        PlayerPrefs.SetFloat("bonusDivisor", 1000);
        Round();
        game.score = 101;
        Do("wait 10.5", "press GameOver");
        Assert.Equal(1.27f, PlayerPrefs.GetFloat("topSpeed", 0), 3);
        Do("press StartGame");
        Quiet();
        game.score = 50;
        Do("wait 10.5", "press GameOver");
        // The saved top speed rises from 1.27 to 1.435 over the second ten-second round.
        Assert.Equal(1.435f, PlayerPrefs.GetFloat("topSpeed", 0), 3);
        Do("press StartGame");
        Quiet();
        Do("wait 60");
        Assert.True(game.music.pitch > 1.02f);
        Do("press GameOver");
        // A full minute drives the speed to its cap of 2.5. The music pitch rises with it.
        Assert.Equal(2.5f, PlayerPrefs.GetFloat("topSpeed", 0), 3);
    }

    [Fact]
    public void AFullBonusBringsARoundOfStarsThatAMissedStarEnds()
    {
        PlayerPrefs.SetFloat("bonus", 0.95f);
        Round();
        game.score = 9;
        Do("press GameOver");
        // From 0.95, nine points fill the meter to 1, where it is capped.
        Assert.Equal(1f, game.bonus);
        Do("press StartGame");
        Quiet();
        Assert.Contains("mode=bonus", Status);
        // A full meter starts a bonus round at 1.25.
        Assert.Contains("speed=1.25", Status);
        Assert.Equal(new[] { "bad", "star" }, new[] { Spawn(-0.73f, 33), Spawn(0.73f, 34) }.Select(d => d.type));
        Until(() => game.state == "menu");
        Assert.Contains("death=miss", Log);
        // Missing a star ends the bonus round and empties the meter.
        Assert.Equal(0f, game.bonus);
        Do("press StartGame");
        Quiet();
        game.score = 50;
        Do("press GameOver");
        // Fifty points now add 0.25, which is 1/200 per point.
        Assert.Equal(0.25f, game.bonus);
    }

    [Fact]
    public void CheckLastDotEndsTheRoundOnlyForTheNewestJoinedDot()
    {
        Round();
        var first = Spawn(-2.19f, 50);
        var second = Spawn(-0.73f, 50);
        Join(first);
        Join(second);
        game.CheckLastDot(first);
        // Checking `first` does nothing while `second` is the newest joined dot.
        Assert.Equal("playing", game.state);
        game.ClearDot(second);
        game.CheckLastDot(first);
        // Once `second` is cleared, `first` is the newest joined dot, and checking it ends the
        // round.
        Assert.Equal("menu", game.state);
    }
}
