using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SyncTests
{
    // In SyncScene beat b falls at 1 + b / 2 seconds; the press comes this many frames late.
    static void Press(int beat, int framesLate) => Game.At(1 + beat * 0.5 + framesLate / 60.0, "press space", "release space");

    [Fact]
    public void SteadyPressesUnlockSavingTheFilteredAverageForTitleAndGame()
    {
        Game.NewFolder();
        Game.Start("SyncScene");
        Game.At(1.5, "wait 0.0167");
        Assert.Equal(new[] { 1f, 3f, 5f }, Object.FindObjectsByType<SyncNote>(FindObjectsSortMode.None).Select(n => n.targetBeat).OrderBy(b => b));
        var save = Game.Get<Button>("saveButton");
        for (int beat = 1; beat <= 7; beat++) Press(beat, 1);
        Assert.False(save.interactable);
        // 0.15 s late stays within reach of the median, but the quartile fence leaves it out of the average.
        Press(8, 9);
        Assert.True(save.interactable);
        Assert.Equal("Filtered Avg: +17 ms\nCurrent: 150 ms\nSamples: 8 (Good streak: 8)", Game.Text("offsetText"));

        Game.Run("click saveButton");
        Assert.Equal("TitleScene", Game.Scene);
        Assert.Equal(1 / 60f, GlobalData.instance.syncOffset, 4);
        Game.Run("press escape", "release escape");
        Assert.Equal(GlobalData.instance.syncOffset + "ms", Game.Text("offsetText"));
        Game.Run("click SongItem(Clone)", "press enter", "wait 0.05");
        Assert.Equal(GlobalData.instance.syncOffset, Game.Get<Conductor>("Conductor").playerSyncOffset);
    }

    [Fact]
    public void APressFarFromTheMedianOfTheLastThreeIsIgnoredAndResetClears()
    {
        Game.NewFolder();
        Game.Start("SyncScene");
        Press(1, 0);
        Press(2, 0);
        Press(3, 6);
        // 10 frames late: 0.167 s from the median 0, though only 0.133 s from the mean.
        Press(4, 10);
        Assert.Equal("Filtered Avg: +33 ms\nCurrent: 167 ms [IGNORED]\nSamples: 3 (Good streak: 0)", Game.Text("offsetText"));
        Press(5, 8);
        Assert.EndsWith("Samples: 4 (Good streak: 1)", Game.Text("offsetText"));

        Game.Run("press r");
        Assert.Equal("Waiting for input...", Game.Text("offsetText"));
        Assert.Equal(0f, Game.Get<Slider>("offsetSlider").value);
        Game.Run("release r");
        Press(7, 0);
        Assert.EndsWith("Samples: 1 (Good streak: 1)", Game.Text("offsetText"));
    }
}
