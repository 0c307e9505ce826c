/*
 * Plays GameScene as a player would and checks what the scripts leave on named objects. Each test
 * makes a fresh folder, usually with its own chart from Game.Chart, and starts the scene. It then
 * moves time on with Game.At and sends key, wheel and wait commands. Beat b falls at 2 + (b - 1) /
 * 2 seconds, so each time below is a beat or a distance from one.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

public class PlayTests
{
    /// <summary>
    /// Only notes whose object is active count, so a note deactivated or destroyed after its
    /// judgement drops out.
    /// </summary>
    static Note[] Notes() => Object.FindObjectsByType<Note>(FindObjectsSortMode.None).Where(n => n.gameObject.activeSelf).ToArray();
    static string Judge => Game.Text("judgeText");

    [Fact]
    public void TheShippedChartPlaysFourBeatsAfterLoadingWithNotesOnTheLineOnTheirBeat()
    {
        Game.NewFolder();
        Game.Start("GameScene");
        Game.Run("wait 0.05");
        var conductor = Game.Get<Conductor>("Conductor");
        Assert.Equal((120f, 2f), (conductor.bpm, conductor.dspSongTime));
        Assert.True(conductor.musicSource.isPlaying);
        Note first = Notes().Single();
        Assert.Equal(1f, first.targetBeat);

        // At the frame that starts at 2 s the position is exactly beat 1, the first note sits on
        // the line at (-3, -3.46), and the beat-5 note four beats ahead is already live.
        Game.At(2.0, "wait 0.0167");
        Assert.Equal(1f, conductor.songPositionInBeats);
        Assert.Equal(new Vector3(-3, -3.46f, 0), first.transform.position);
        Assert.Contains(5f, Notes().Select(n => n.targetBeat));
    }

    /// <summary>
    /// Writes a 22050 Hz mono WAV: a 100 Hz sine for the given seconds, then zeros for the silence;
    /// WriteTone(path, 2, 4) gives 132300 samples, the first 44100 of them tone.
    /// </summary>
    static void WriteTone(string path, double seconds, double silence)
    {
        using var wav = new WaveFileWriter(Path.Combine(Game.Dir, path), new WaveFormat(22050, 16, 1));
        for (int i = 0; i < 22050 * (seconds + silence); i++)
            wav.WriteSample(i < 22050 * seconds ? 0.6f * MathF.Sin(2 * MathF.PI * 100 * i / 22050) : 0);
    }

    [Fact]
    public void AudioComesFromChartsMp3ThenChartsWavThenResources()
    {
        Game.NewFolder();
        Game.Write("Charts/Le.mp3", null, Game.Data("tone.mp3"));
        WriteTone("Charts/Le.wav", 1, 0);
        // The clip's sample rate shows which file loaded: 16000 for the data mp3, 22050 for the
        // written tone and 8000 for the shipped Resources file. Deleting each file after its pass
        // makes the next start fall back one step, and with none left the scene logs a failure.
        foreach (var (frequency, file) in new[] { (16000, "Charts/Le.mp3"), (22050, "Charts/Le.wav"), (8000, "Assets/Resources/Le.wav") })
        {
            Game.Start("GameScene");
            Game.Run("wait 0.05");
            Assert.Equal(frequency, Game.Get<AudioSource>("musicSource").clip.frequency);
            Game.Write(file, null, null);
        }
        Game.Start("GameScene");
        Assert.Contains("[실패]", Game.Run("wait 0.05"));
        Assert.Empty(Notes());
    }

    [Fact]
    public void ABadChartLineIsSkippedAndWithNoChartNothingPlays()
    {
        Game.NewFolder(Game.Chart("1,0,0\nx,1,0\n2\n3,2,0"));
        Game.Start("GameScene");
        string log = Game.Run("wait 0.05");
        // The bad entries are the file's fifth and sixth lines, header included, and are reported
        // as 4 and 5 and skipped; the notes at beats 1 and 3 still load.
        Assert.Contains("4번째 줄 파싱 에러: x,1,0", log);
        Assert.Contains("5번째 줄 파싱 에러: 2", log);
        Game.At(2.0);
        Assert.Equal(new[] { 1f, 3f }, Notes().Select(n => n.targetBeat).OrderBy(b => b));

        Game.NewFolder(("Assets/Resources/Charts/Le.csv", null));
        Game.Start("GameScene");
        Assert.Contains("채보 파일을 찾을 수 없습니다", Game.Run("wait 0.05"));
        Assert.False(Game.Get<AudioSource>("musicSource").isPlaying);
        Assert.Empty(Notes());
    }

    [Fact]
    public void PressesAreJudgedByTheirDistanceFromTheNote()
    {
        // Notes 0.01, 0.03, 0.045, 0.07 and 0.09 s after the frames at 2, 3, 4, 5 and 6 s, and one on 6.5 s.
        Game.NewFolder(Game.Chart("1.02,0,0\n3.06,1,0\n5.09,2,0\n7.14,3,0\n9.18,0,0\n10,1,0"));
        Game.Start("GameScene");
        var offset = Game.Get<UnityEngine.UI.Slider>("offsetSlider");
        // Keys d, f, j and k are lanes 0 to 3, and a press with no note near still plays that
        // lane's justInput effect.
        Game.Run("press k", "release k");
        Assert.True(Game.Get<ParticleSystem>("justInput_3").isPlaying);

        // The press is 10 ms early: PERFECT for 100 points, and an early press pushes the offset
        // slider above zero.
        Game.At(2.0, "press d", "release d");
        Assert.Equal(("<color=#00FFFF>PERFECT</color>", "0000100", "1 COMBO"), (Judge, Game.Text("scoreText"), Game.Text("comboText")));
        Assert.True(offset.value > 0);
        Assert.True(Game.Get<ParticleSystem>("hit_0").isPlaying);
        // 30 ms off is GOOD for 80 points, and 45 ms is BAD for 50 points with the combo kept. 70
        // ms is a MISS that resets the combo.
        Game.At(3.0, "press f", "release f");
        Assert.Equal(("<color=yellow>GOOD</color>", "0000180"), (Judge, Game.Text("scoreText")));
        Game.At(4.0, "press j", "release j");
        Assert.Equal(("<color=grey>BAD</color>", "0000230", "3 COMBO"), (Judge, Game.Text("scoreText"), Game.Text("comboText")));
        Game.At(5.0, "press k", "release k");
        Assert.Equal(("<color=red>MISS</color>", "0000230", "0 COMBO"), (Judge, Game.Text("scoreText"), Game.Text("comboText")));

        // Stopped here so that the next assertion shows the 6.0 s press started it again.
        Game.Get<ParticleSystem>("justInput_0").Stop();
        Game.At(6.0, "press d", "release d");
        Assert.True(Game.Get<ParticleSystem>("justInput_0").isPlaying);
        Assert.Equal("<color=red>MISS</color>", Judge);
        // Pressing 1/60 s late on the 6.5 s note adds 100, taking the score from 230 to 330, and a
        // late press pulls the slider below zero.
        Game.At(6.5 + 1 / 60.0, "press f", "release f");
        Assert.Equal("0000330", Game.Text("scoreText"));
        Assert.True(offset.value < 0);
    }

    [Fact]
    public void TheComboAddsATenthOfItselfToEachHit()
    {
        // Eleven lane-0 notes, each pressed exactly on its time: eleven hits of 100 make 1100, and
        // the combo's tenths add the last 2.
        Game.NewFolder(Game.Chart(string.Join("\n", Enumerable.Range(1, 11).Select(b => $"{b},0,0"))));
        Game.Start("GameScene");
        for (int beat = 1; beat <= 11; beat++) Game.At(1.5 + beat * 0.5, "press d", "release d");
        Assert.Equal(("0001102", "11 COMBO"), (Game.Text("scoreText"), Game.Text("comboText")));
    }

    [Fact]
    public void ANoteHalfABeatPastTheLineOrOvertakenInItsLaneIsAMiss()
    {
        Game.NewFolder(Game.Chart("1,0,0\n2,2,0\n4,1,0\n4.2,1,0"));
        Game.Start("GameScene");
        // Half a beat is 0.25 s, so the beat-1 note is still unjudged at 2.23 s and missed at 2.27
        // s.
        Game.At(2.23, "wait 0.0167");
        Assert.Equal("", Judge);
        Game.At(2.27, "wait 0.0167");
        Assert.Equal("<color=red>MISS</color>", Judge);

        Game.At(2.5, "press j", "release j");
        Assert.Equal("1 COMBO", Game.Text("comboText"));
        // The lane-1 notes fall at 3.5 s and 3.6 s. At 3.62 s the first is only 0.12 s late, under
        // half a beat, yet it is missed once the next note in its lane has reached the line.
        Game.At(3.62, "wait 0.0167");
        Assert.Equal(("<color=red>MISS</color>", "0 COMBO"), (Judge, Game.Text("comboText")));
        Assert.Single(Notes(), n => n.targetBeat == 4.2f);
    }

    [Fact]
    public void ALongNoteIsPerfectWhenHeldForAtLeastSeventyPercent()
    {
        // Long notes are written start_end in beats: lane 0 runs from 2 s to 3 s, lane 1 from 4 s
        // to 5 s and lane 2 from 6 s to 7 s.
        Game.NewFolder(Game.Chart("1_3,0,5\n5_7,1,5\n9_11,2,5"));
        Game.Start("GameScene");
        var long0 = Game.Get<ParticleSystem>("long_0");
        Game.At(2.0, "press d");
        Assert.Equal(("0000100", true), (Game.Text("scoreText"), long0.isPlaying));
        // Still held at its end, the note scores a second 100 and a second combo step.
        Game.At(3.0, "wait 0.0167");
        Assert.Equal(("0000200", "2 COMBO"), (Game.Text("scoreText"), Game.Text("comboText")));
        Game.Run("release d");
        Assert.False(long0.isPlaying);

        // Held for 0.75 of the one-second note is PERFECT; held for 0.6 is a MISS.
        Game.At(4.0, "press f");
        Game.At(4.75, "release f");
        Assert.Equal(("<color=#00FFFF>PERFECT</color>", "4 COMBO"), (Judge, Game.Text("comboText")));
        Game.At(6.0, "press j");
        Game.At(6.6, "release j");
        Assert.Equal(("<color=red>MISS</color>", "0 COMBO"), (Judge, Game.Text("comboText")));
    }

    [Fact]
    public void WheelNotesDriveAndWarningsAndFastNotesFollowTheChart()
    {
        // The W1 entry at beat 1 turns warningEffect_1 on at 2 s, and the one at beat 4 turns it
        // off at 3.5 s. W_UP1 and W_DW1 are wheel notes at 2.5 s and 3 s.
        Game.NewFolder(Game.Chart("1,W1,4\n2,W_UP1,6\n3,W_DW1,7\n4,W1,3\n4,0,8\n4,1,0"));
        Game.Start("GameScene");
        GameObject warning = Game.Obj("warningEffect_1");
        Transform camera = Game.Obj("targetCamera").transform;
        Game.At(1.98, "wait 0.0167");
        Assert.False(warning.activeSelf);
        Game.At(2.0, "wait 0.0167");
        Assert.True(warning.activeSelf);

        Note fast = Notes().Single(n => n.noteAttribute == "8"), normal = Notes().Single(n => n.noteAttribute == "0");
        // Attribute 8 puts a note 1.3 times as far above the line at y = -3.46 as a plain note of
        // the same beat.
        Assert.Equal(1.3f * (normal.transform.position.y + 3.46f), fast.transform.position.y + 3.46f, 3);
        Assert.Equal(0f, Notes().Single(n => n.noteType == "WheelUp").transform.position.x);

        // A wheel move on a wheel note's time is judged DRIVE, counts toward the combo and shakes
        // the camera, which is back within 0.2 s.
        Game.At(2.5, "scroll 120", "wait 0.0167");
        Assert.Equal(("<color=#FFEF60><i>DRIIIIVEEEE!</i></color>", "1 COMBO"), (Judge, Game.Text("comboText")));
        Assert.True(Game.Get<ParticleSystem>("wheelUp").isPlaying);
        Assert.NotEqual(new Vector3(0, 0, -10), camera.position);
        Game.Run("wait 0.2");
        Assert.Equal(new Vector3(0, 0, -10), camera.position);

        // A downward scroll four frames before the 3 s note still counts.
        Game.At(2.9333, "scroll -20", "wait 0.05");
        Assert.Equal(("<color=#FFEF60><i>DRIIIIVEEEE!</i></color>", "2 COMBO"), (Judge, Game.Text("comboText")));
        Assert.True(Game.Get<ParticleSystem>("wheelDown").isPlaying);
        Game.At(3.5, "wait 0.0167");
        Assert.False(warning.activeSelf);
    }

    [Fact]
    public void BassZoomsSpeedsAndBloomsAndHitsShakeTheCamera()
    {
        Game.NewFolder(Game.Chart("1,0,1\n2,1,2"));
        // The music now comes from this WAV, so the 100 Hz tone sounds from 2 s to 4 s and silence
        // follows.
        WriteTone("Charts/Le.wav", 2, 4);
        Game.Start("GameScene");
        var camera = Game.Get<Camera>("targetCamera");
        var particle = Game.Get<ParticleSystem>("backgroundParticle");
        Game.Get<Volume>("globalVolume").profile.TryGet(out Bloom bloom);
        Game.At(1.9, "wait 0.0167");
        Assert.Equal((5f, 1f), (camera.orthographicSize, particle.simulationSpeed));

        foreach (var (time, key) in new[] { (2.0, "d"), (2.5, "f") })
        {
            Game.At(time, "press " + key);
            Assert.NotEqual(new Vector3(0, 0, -10), camera.transform.position);
            Game.Run("release " + key, "wait 0.2");
            Assert.Equal(new Vector3(0, 0, -10), camera.transform.position);
        }
        // The tone zoomed the camera in, sped up the particles and raised bloom; two seconds into
        // the silence all three are near rest again.
        Assert.True(camera.orthographicSize < 4.9f);
        Assert.True(particle.simulationSpeed > 2f);
        Assert.True(bloom.intensity.value > 2.5f);

        Game.At(6.0, "wait 0.0167");
        Assert.True(camera.orthographicSize > 4.99f);
        Assert.True(particle.simulationSpeed < 1.1f);
        Assert.True(bloom.intensity.value < 2.1f);
    }

    [Fact]
    public void BackquoteRestartsTheSceneWithAZeroScore()
    {
        Game.NewFolder();
        Game.Start("GameScene");
        Game.At(2.0, "press d");
        Assert.Equal("0000100", Game.Text("scoreText"));
        // Backquote reloads GameScene: the score is 0, the beat position is below -2 because the
        // song clock started over, and the beat-1 note is live again.
        Game.Run("press backquote", "wait 0.05");
        Assert.Equal(("GameScene", "0000000"), (Game.Scene, Game.Text("scoreText")));
        Assert.True(Game.Get<Conductor>("Conductor").songPositionInBeats < -2);
        Assert.Contains(1f, Notes().Select(n => n.targetBeat));
    }
}
