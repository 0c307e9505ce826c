/*
 * Drives TitleScene and the scenes it leads to. The tests cover the panels, the song list built
 * from the JSON files under Assets/Songs plus the shipped song, and the scroller that snaps the
 * list to one item. They also cover settings, which are saved when the panel closes and read at
 * the next start. Each test starts from a fresh folder, sends key, click, set, scroll and wait
 * commands, and reads texts, panel states and GlobalData.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TitleTests
{
    [Fact]
    public void AnyKeyListsTheSongsAndEnterAfterAClickLoadsTheClickedChart()
    {
        // A second song beside the shipped Le; its chartName, not its title, becomes the chart
        // that GameScene is asked for.
        Game.NewFolder(("Assets/Songs/Bee.json",
            "{\"songTitle\":\"Bee\",\"artistName\":\"Ann\",\"chartistName\":\"Cy\",\"bpm\":90,\"length\":125,\"chartName\":\"BeeChart\",\"difficulty\":7}"));
        Game.Start("TitleScene");
        Game.Run("wait 0.1", "press a", "release a");
        Assert.False(Game.Obj("startPanel").activeSelf);
        Assert.True(Game.Obj("selectPanel").activeSelf);
        var items = Game.All("SongItem(Clone)").Select(o => o.GetComponent<SongItem>()).ToList();
        Assert.Equal(new[] { "Bee", "Le" }, items.Select(i => i.titleText.text));
        Assert.Equal(("Artist : Ann", "Chartist : Cy", "7"), (items[0].artistText.text, items[0].chartistText.text, items[0].difficultText.text));

        // Enter does nothing until a song has been clicked.
        Game.Run("press enter", "release enter");
        Assert.Equal("TitleScene", Game.Scene);

        Game.Run("click SongItem(Clone) 0");
        Assert.True(Game.Obj("detailPanel").activeSelf);
        Assert.Equal("Bee", Game.Text("songTitleText"));
        // The description shows bpm, then difficulty, then the 125 s length as minutes:seconds
        // with no zero padding: 2:5.
        Assert.Equal("90\n7\n2:5", Game.Text("descriptionText"));
        Game.Run("press enter");
        Assert.Equal("GameScene", Game.Scene);
        Assert.Equal("BeeChart", GlobalData.instance.selectedSongName);
    }

    /// <summary>
    /// A and B plus the shipped Le make three list items, whose snap positions are 1, 0.5 and 0.
    /// </summary>
    static void ThreeSongs()
    {
        Game.NewFolder(("Assets/Songs/A.json", "{\"songTitle\":\"A\"}"), ("Assets/Songs/B.json", "{\"songTitle\":\"B\"}"));
        Game.Start("TitleScene");
        Game.Run("press a", "wait 0.5");
    }

    [Fact]
    public void ADragSnapsToTheNearestItemWhichIsFocused()
    {
        ThreeSongs();
        var scroll = Game.Get<ScrollRect>("scrollRect");
        // A drag that stops just short of the top snaps back to 1; a drag to 0.4 snaps to 0.5, the
        // middle item.
        Game.Run("set scrollRect 0.995");
        Assert.Equal(0.995f, scroll.verticalNormalizedPosition);
        Game.Run("wait 0.35");
        Assert.Equal(1f, scroll.verticalNormalizedPosition);

        Game.Run("set scrollRect 0.4", "wait 0.3");
        Assert.Equal(0.5f, scroll.verticalNormalizedPosition);
        // One more frame lets the focus effect follow: the centred item has full scale and alpha,
        // and its neighbours have 0.8 scale and 0.5 alpha.
        Game.Run("wait 0.0167");
        var items = Game.All("SongItem(Clone)");
        Assert.Equal(new[] { 0.8f, 1f, 0.8f }, items.Select(i => i.transform.localScale.x));
        Assert.Equal(new[] { 0.5f, 1f, 0.5f }, items.Select(i => i.GetComponent<CanvasGroup>().alpha));
    }

    [Fact]
    public void TheWheelCancelsASnapAndSnapToItemIgnoresAnIndexOutOfRange()
    {
        ThreeSongs();
        var scroller = Game.Get<ContextFocusScroller>("ContextFocusScroller");
        var scroll = Game.Get<ScrollRect>("scrollRect");
        // Index 3 is past the last item, so the list stays at the top.
        scroller.SnapToItem(3);
        Game.Run("wait 0.4");
        Assert.Equal(1f, scroll.verticalNormalizedPosition);

        scroller.SnapToItem(2);
        Game.Run("wait 0.05");
        float cancelledAt = scroll.verticalNormalizedPosition;
        // A wheel move stops the snap where it is; the list later settles on the middle item at
        // 0.5.
        Game.Run("scroll 1");
        Assert.Equal(cancelledAt, scroll.verticalNormalizedPosition);
        Game.Run("wait 0.4");
        Assert.Equal(0.5f, scroll.verticalNormalizedPosition);

        // Index 2, the last item, snaps to the bottom, 0.
        scroller.SnapToItem(2);
        Game.Run("wait 0.4");
        Assert.Equal(0f, scroll.verticalNormalizedPosition);
    }

    [Fact]
    public void SettingsWriteAtOnceSaveOnCloseAndLoadAtTheNextStart()
    {
        Game.NewFolder();
        Game.Start("TitleScene");
        Assert.Equal((1f, 0f, 5f), (GlobalData.instance.masterVolume, GlobalData.instance.syncOffset, GlobalData.instance.noteSpeed));
        Game.Run("press escape", "release escape");
        Assert.True(Game.Obj("settingPanel").activeSelf);
        Assert.Equal(("0ms", "100", "5"), (Game.Text("offsetText"), Game.Text("volumeText"), Game.Text("speedText")));

        // The sliders change GlobalData and their texts at once, but the save file appears only
        // when escape closes the panel.
        Game.Run("set volumeSlider 0.755", "set speedSlider 7");
        Assert.Equal((0.755f, 7f), (GlobalData.instance.masterVolume, GlobalData.instance.noteSpeed));
        Assert.Equal(("75", "7"), (Game.Text("volumeText"), Game.Text("speedText")));
        Assert.False(File.Exists("Saves/GlobalData.json"));
        Game.Run("press escape");
        Assert.False(Game.Obj("settingPanel").activeSelf);
        Assert.True(File.Exists("Saves/GlobalData.json"));

        // These values can only come from Saves/GlobalData.json: the music source takes the volume
        // and the conductor takes the note speed.
        Game.Start("GameScene");
        Game.Run("wait 0.1");
        Assert.Equal((0.755f, 7f), (GlobalData.instance.masterVolume, GlobalData.instance.noteSpeed));
        Assert.Equal(0.755f, Game.Get<AudioSource>("musicSource").volume);
        Assert.Equal(7f, Game.Get<Conductor>("Conductor").mainNoteSpeed);
    }

    [Fact]
    public void SyncButtonLoadsSyncSceneAndExitButtonQuits()
    {
        Game.NewFolder();
        Game.Start("TitleScene");
        Game.Run("press escape", "click syncButton");
        Assert.Equal("SyncScene", Game.Scene);

        Game.Start("TitleScene");
        Game.Run("click exitButton");
        Assert.True(Engine.Quitting);
    }

    [Fact]
    public void DropdownSampleShowsBothValuesOrAnErrorWhileUnset()
    {
        Game.NewFolder();
        Game.Start("DropdownSample");
        // Before any selection the button reports an error; once both dropdowns are set, it prints
        // their values, the one without a placeholder first.
        Game.Run("click button");
        Assert.Equal("Error: Please make a selection", Game.Text("text"));
        Game.Run("set dropdownWithoutPlaceholder 2", "set dropdownWithPlaceholder 0", "click button");
        Assert.Equal("Selected values:\n2 - 0", Game.Text("text"));
    }
}
