/*
 * Exercises Compat, which reads the companion's static flags and caches what it finds, and
 * QolConfig's helpers for reading, writing and pruning config entries that the plug-in does not
 * bind. The first test clears Compat's cache at its end, so later tests search afresh.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using InControl;
using SFQoL;
using StickRounds;
using UnityEngine;
using Xunit;

public class SharedTests
{
    [Fact]
    public void CompatReadsTheCompanionsStateOnlyWhileItIsLoaded()
    {
        Host.Load();
        RoundsMode.Armed = true;
        // Armed alone counts as Rounds mode but not as a match; a match also needs Active and the
        // game out of its menu.
        Assert.Equal((true, false), (Compat.Rounds, Compat.RoundsMatch));
        RoundsMode.Armed = false;
        RoundsMode.Active = true;
        GameManager.stillInMenu = true;
        Assert.Equal((true, false), (Compat.Rounds, Compat.RoundsMatch));
        GameManager.stillInMenu = false;
        Assert.True(Compat.RoundsMatch);
        CardPick.Picking = true;
        Assert.True(Compat.CardScreen);
        Assert.True(Compat.IsBotDevice(new BotDevice()));
        Assert.False(Compat.IsBotDevice(new InputDevice()));
        Assert.False(Compat.IsBotDevice(null));

        // Without the companion, a search after the first frame reads false and is final.
        var companion = Chainloader.PluginInfos["stickfight.stickrounds"];
        Chainloader.PluginInfos.Remove("stickfight.stickrounds");
        Forget();
        Engine.RunUntil(() => Time.frameCount > 1, 1f);
        Assert.Equal((false, false, false), (Compat.Rounds, Compat.RoundsMatch, Compat.CardScreen));
        Chainloader.PluginInfos["stickfight.stickrounds"] = companion;
        Assert.Equal((false, false, false), (Compat.Rounds, Compat.RoundsMatch, Compat.CardScreen));

        // Resets the flags and the cache so that other tests see neither.
        RoundsMode.Active = CardPick.Picking = false;
        Forget();
    }

    // Clears what Compat has found, as a new start of the game would.
    private static void Forget()
    {
        // Nulls each private static field that isn't readonly, dropping whatever Compat has
        // cached; readonly fields keep their values.
        foreach (var field in typeof(Compat).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => !f.IsInitOnly))
            field.SetValue(null, null);
    }

    [Fact]
    public void QolConfigReadsSetsAndDropsRetiredEntries()
    {
        string path = Path.GetFullPath("retired.cfg");
        // Three sections of entries that nothing binds, so every one of them is an orphan until a
        // call names its section.
        File.WriteAllText(path, "[Old]\nSpeed = 2\n\n[Transitions]\nFast = true\n\n[Keep]\nMode = 3\n");
        var config = new ConfigFile(path);

        Assert.True(QolConfig.Enabled(config, "Chat", "Shows the chat.").Value);
        Assert.Equal("2", QolConfig.Old(config, "Old", "Speed"));
        Assert.Null(QolConfig.Old(config, "Old", "Missing"));
        QolConfig.SetOld(config, "Old", "Size", "4");
        config.Save();
        Assert.Contains("Size = 4", File.ReadAllText(path));

        // Keeps orphans only in the named sections: [Old] goes, while Transitions and Keep stay.
        QolConfig.DropOld(config, "Transitions", "Keep");
        string kept = File.ReadAllText(path);
        Assert.DoesNotContain("[Old]", kept);
        Assert.Contains("Fast = true", kept);
        Assert.Contains("Mode = 3", kept);
        File.Delete(path);
        // Once the file is gone, pruning does not write it again.
        QolConfig.DropOld(config, "Transitions", "Keep");
        Assert.False(File.Exists(path));

        // With no sections named, every orphan goes, while the entry bound by Enabled stays.
        QolConfig.DropOld(config);
        string bound = File.ReadAllText(path);
        Assert.DoesNotContain("Fast", bound);
        Assert.Contains("Enabled = True", bound);
        File.Delete(path);
        QolConfig.DropOld(config);
        Assert.False(File.Exists(path));
    }
}
