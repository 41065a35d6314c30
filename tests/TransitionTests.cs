/*
 * Times a round's end at two speeds, checks that starting a match divides the game's first
 * durations by the speed, and checks when Speed.Current ignores the setting.
 */
using FasterTransitions;
using StickRounds;
using UnityEngine;
using Xunit;

public class TransitionTests
{
    [Fact]
    public void TheRoundsEndTakesTheGamesOwnTimeDividedByTheSpeed()
    {
        Host.Load();
        Plugin.SpeedSetting.Value = 1f;
        float normal = Host.Round("Plain");
        Plugin.SpeedSetting.Value = 2f;
        float fast = Host.Round("Plain");

        // The game's own waits and moves come to 5.5 s; each adds up to a frame.
        Assert.InRange(normal, 5.5f, 5.8f);
        // For a normal run of 5.6 s, the fast run must fall between 2.65 and 2.95 s.
        Assert.InRange(fast, normal / 2f - 0.15f, normal / 2f + 0.15f);
    }

    [Fact]
    public void StartMatchDividesTheGamesFirstDurationsByTheCurrentSpeed()
    {
        Host.Load();
        var game = Host.Game;
        // Taken before any start, so the expected values are the game's own.
        float move = game.movePlayerTime, slide = game.mapAnimation.duration, settle = game.mapAnimation.duration2;

        float[] Start(float speed)
        {
            Plugin.SpeedSetting.Value = speed;
            game.StartMatch();
            Engine.RunUntil(() => false, 2f);
            return new[] { game.movePlayerTime, game.mapAnimation.duration, game.mapAnimation.duration2 };
        }

        Assert.Equal(new[] { move / 2f, slide / 2f, settle / 2f }, Start(2f));
        // Equal results from a repeat show that the division starts from the first values each
        // time; compounding would give move / 4 the second time.
        Assert.Equal(Start(2f), Start(2f));
        Assert.Equal(new[] { move / 2.5f, slide / 2.5f, settle / 2.5f }, Start(2.5f));
    }

    [Fact]
    public void SpeedIsOneOnlineAndInRoundsModeAndElseTheSettingHeldToOneToThree()
    {
        Host.Load();
        Plugin.SpeedSetting.Value = 2f;
        Assert.Equal(2f, Speed.Current);

        // Each override is cleared right after its check, so the next one is tested alone.
        MatchmakingHandler.IsNetworkMatch = true;
        Assert.Equal(1f, Speed.Current);
        MatchmakingHandler.IsNetworkMatch = false;
        RoundsMode.Armed = true;
        Assert.Equal(1f, Speed.Current);
        RoundsMode.Armed = false;
        RoundsMode.Active = true;
        Assert.Equal(1f, Speed.Current);
        RoundsMode.Active = false;

        // 7 is held down to 3, and 0.5 is held up to 1.
        Plugin.SpeedSetting.Value = 7f;
        Assert.Equal(3f, Speed.Current);
        Plugin.SpeedSetting.Value = 0.5f;
        Assert.Equal(1f, Speed.Current);
    }
}
