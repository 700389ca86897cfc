/*
 * Checks that BounceSettings round-trips through its file in a fresh temporary folder, how Load
 * treats a messy file, and the defaults when no file exists.
 */
using Bounce.Core;

namespace Bounce.Tests;

public sealed class SettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bounce-settings-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void Save_then_Load_gives_the_same_values()
    {
        new BounceSettings { InitialBallCount = 9, Speed = 1.75f, BallSize = 2.5f, AutoReset = true, WhiteBackground = true }
            .Save(_dir);

        var loaded = BounceSettings.Load(_dir);

        Assert.Equal((9, 1.75f, 2.5f, true, true),
            (loaded.InitialBallCount, loaded.Speed, loaded.BallSize, loaded.AutoReset, loaded.WhiteBackground));
    }

    [Fact]
    public void Load_skips_comments_and_unknown_keys_takes_aliases_ignores_bad_values_and_clamps()
    {
        // Lines starting with # or ; are comments, colour is unknown, a line without = is skipped,
        // InitialBalls and WhiteBackground are accepted as keys with spaces around = allowed, and
        // on counts as true.
        File.WriteAllLines(Path.Combine(_dir, BounceSettings.FileName),
        [
            "# initial=3",
            "; speed=2",
            "colour=red",
            "no equals sign",
            "InitialBalls = 99",
            "speed=fast",
            "size=0.1",
            "autoreset=maybe",
            "WhiteBackground=on",
        ]);

        var loaded = BounceSettings.Load(_dir);

        // 99 clamps to the maximum, fast fails to parse so speed stays 1, 0.1 clamps up to the
        // minimum size, and maybe leaves auto-reset off.
        Assert.Equal(BounceSettings.MaxInitialBalls, loaded.InitialBallCount);
        Assert.Equal(1f, loaded.Speed);
        Assert.Equal(BounceSettings.MinBallSize, loaded.BallSize);
        Assert.False(loaded.AutoReset);
        Assert.True(loaded.WhiteBackground);
    }

    [Fact]
    public void A_missing_file_gives_the_defaults()
    {
        var loaded = BounceSettings.Load(_dir);

        // Defaults are 2 balls, speed 1, size 1, with auto-reset and the white background off.
        Assert.Equal((2, 1f, 1f, false, false),
            (loaded.InitialBallCount, loaded.Speed, loaded.BallSize, loaded.AutoReset, loaded.WhiteBackground));
    }
}
