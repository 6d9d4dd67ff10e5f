/*
 * Drives the scene that Program.BuildScene builds frame by frame and checks the player's walk
 * index and position, component state and the printed log. Each test starts from a reset world and
 * advances simulated time with Frame and Run. Fire1 is held either for one frame through Press or
 * across Run calls.
 */
using System.Linq;
using Net.NorroLor.Audio;
using Net.NorroLor.Tsugunohi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Net.NorroLor.Tsugunohi.EventController;
using Object = UnityEngine.Object;

/// <summary>Runs the scene that the example builds, frame by frame.</summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this reset clears the static world (objects,
    /// coroutines, held buttons, log) before each one.
    /// </summary>
    public GameTests() => Engine.Reset();

    private static PlayerController Player => Object.FindObjectOfType<PlayerController>();
    private static AudioSource[] Sources => AudioManager.Instance.gameObject.GetComponents<AudioSource>();
    private static string ActiveScene => SceneManager.GetActiveScene().name;

    private static void Build(int startWalkIndex)
    {
        Program.BuildScene(startWalkIndex);
        Engine.Frame();
    }

    private static void Press()
    {
        Input.held.Add("Fire1");
        Engine.Frame();
        Input.held.Remove("Fire1");
    }

    private static int Count(string line) => Engine.log.Count(l => l == line);

    [Fact]
    public void HoldingFireWalksOneUnitLeftPerStepWithAFootstep()
    {
        Build(0);
        Engine.Run(2f);
        // After two settling seconds, half a second of holding Fire1 completes one step and 0.6
        // more a second; 1.5 seconds after release the player stands at x = -2, one unit left per
        // step, with one footstep for each.
        Input.held.Add("Fire1");
        Engine.Run(0.5f);
        Assert.Equal(1, Player.walkIndex);
        Engine.Run(0.6f);
        Input.held.Remove("Fire1");
        Engine.Run(1.5f);
        Assert.Equal((2, -2f), (Player.walkIndex, Player.transform.position.x));
        Assert.Equal(2, Count("play footstep"));
    }

    [Fact]
    public void StepsRunTheirWalkEndEventsAndAStoppingEventHoldsThePlayer()
    {
        // Starting at index 2 places the player at x = -2 at once, and the crow event for that
        // index has played by the end of the first frame.
        Build(2);
        Assert.Equal(-2f, Player.transform.position.x);
        Assert.Contains("play crow", Engine.log);
        Engine.Run(2f);
        Press();
        Engine.Run(1.5f);
        Press();
        Engine.Run(1.5f);
        // Two presses reach index 4, whose event stops the player, so holding Fire1 a full second
        // leaves the index at 4; once that event has loaded Stage2, a press walks on to 5.
        Input.held.Add("Fire1");
        Engine.Run(1f);
        Assert.Equal(4, Player.walkIndex);
        Input.held.Remove("Fire1");
        Engine.Run(3f);
        Assert.Equal("Stage2", ActiveScene);
        Press();
        Engine.Run(1.5f);
        Assert.Equal(5, Player.walkIndex);
    }

    [Fact]
    public void EachEventCommandReachesItsController()
    {
        // No frame runs before WalkEndEvent9 is added, so it is in place before any Start; the
        // test expects starting at index 9 to run it.
        Program.BuildScene(9);
        Program.AddEvent(Object.FindObjectOfType<ScrollEventManager>().gameObject, "WalkEndEvent9", false,
            new Command { type = COMMAND_TYPE.PLAY_AUDIO, clip = Program.Clip("rain", 60f), audioType = AudioManager.AUDIO_TYPE.BGS },
            new Command { type = COMMAND_TYPE.SET_TEXT, text = "hello", value = 0.5f },
            new Command { type = COMMAND_TYPE.WAIT, value = 1f },
            new Command { type = COMMAND_TYPE.FADE_OUT_TEXT, value = 0.5f },
            new Command { type = COMMAND_TYPE.STOP_BGS, value = 0.5f },
            new Command { type = COMMAND_TYPE.SET_TELOP, text = "a", value = 21f },
            new Command { type = COMMAND_TYPE.LOAD_NEXT_SCENE },
            new Command { type = COMMAND_TYPE.LOAD_SCENE_BY_NAME, text = "Stage1" });
        var text = Object.FindObjectOfType<Text>();
        // At 1.5 seconds the half-second fade-in has ended (alpha 1); 4 seconds later the
        // one-second wait and the half-second fade-out are past (alpha 0).
        Engine.Run(1.5f);
        Assert.Equal(1f, text.color.a);
        Engine.Run(4f);
        Assert.Equal(0f, text.color.a);
        // "stop rain" follows the telop line because STOP_BGS does not wait for its fade, which
        // ends while the telop runs; the last two scene lines are the next-scene load and the
        // by-name load.
        Assert.Equal(new[] { "play rain", "scene Stage1", "Text: hello", "TelopText: a", "stop rain", "scene Stage2", "scene Stage1" },
            Engine.log);
    }

    [Fact]
    public void SetTextFadesInAndFadesAShownTextOutFirst()
    {
        Build(1);
        var textController = Object.FindObjectOfType<TextController>();
        var text = textController.GetComponent<Text>();
        textController.StartCoroutine(textController.SetText("one", 1f));
        Engine.Run(1.1f);
        Assert.Equal(("one", 1f), (text.text, text.color.a));
        // A second SetText on a shown text fades "one" out first: half a second in, the text is
        // unchanged and alpha is mid-fade; by 2.1 seconds "two" is fully shown.
        textController.StartCoroutine(textController.SetText("two", 1f));
        Engine.Run(0.5f);
        Assert.Equal("one", text.text);
        Assert.InRange(text.color.a, 0.3f, 0.7f);
        Engine.Run(1.6f);
        Assert.Equal(("two", 1f), (text.text, text.color.a));
        textController.StartCoroutine(textController.FadeOutText(1f));
        Engine.Run(1.1f);
        Assert.Equal(0f, text.color.a);
    }

    [Fact]
    public void SetTelopRollsTheCaptionFromBelowItsHeightToAboveIt()
    {
        Build(1);
        var telop = Object.FindObjectOfType<TelopController>();
        var rectTransform = telop.GetComponent<RectTransform>();
        // top = 4 lines × 20 + 10 = 90: the caption is expected at y = -90 after one frame,
        // between 0 and 89 at about 11.9 seconds, and at exactly 90 by 12.1.
        float top = 4 * Text.lineHeight + 10;
        telop.StartCoroutine(telop.SetTelop("a\nb\nc\nd", 2f));
        Engine.Frame();
        Assert.Equal(-top, rectTransform.anchoredPosition.y);
        Engine.Run(11.9f);
        Assert.InRange(rectTransform.anchoredPosition.y, 0f, top - 1f);
        Engine.Run(0.2f);
        Assert.Equal(top, rectTransform.anchoredPosition.y);
    }

    [Fact]
    public void ScenesLoadInTheOrderOfSceneNamesButNotFromADebugScene()
    {
        Program.BuildScene(1);
        // The build list is replaced after BuildScene but before any frame, so SceneController's
        // Start sees a first scene in a DebugScenes folder; the test expects it to stay active.
        Engine.SetBuildScenes("Assets/DebugScenes/Debug.unity", "Assets/Scenes/Stage1.unity");
        Engine.Run(0.1f);
        Assert.Equal("Debug", ActiveScene);

        Engine.Reset();
        Build(1);
        // A second frame, since a load completes on the frame after it starts.
        Engine.Frame();
        Assert.Equal("Stage1", ActiveScene);
        var sceneController = Object.FindObjectOfType<SceneController>();
        sceneController.StartCoroutine(sceneController.LoadNextScene());
        Engine.Run(0.1f);
        Assert.Equal("Stage2", ActiveScene);
        sceneController.StartCoroutine(sceneController.LoadNextScene());
        // From the last name, LoadNextScene logs an error at once instead of loading.
        Assert.Equal("error: 次のシーンは登録されていません。", Engine.log.Last());
        sceneController.StartCoroutine(sceneController.LoadSceneByName("Stage1"));
        Engine.Run(0.1f);
        Assert.Equal("Stage1", ActiveScene);
        Assert.Equal(new[] { "Main", "Stage1", "Stage2" }, SceneController.SceneNames());
    }

    [Fact]
    public void BgmAndBgsPlayWithoutRestartingAndFadeOutToAStop()
    {
        Build(1);
        var audio = AudioManager.Instance;
        var bgm = Program.Clip("bgm", 60f);
        // Sources[0] is read as the BGM source and Sources[1] as the BGS source; replaying the
        // playing BGM prints no second "play bgm" and keeps its volume at 0.5.
        audio.Play(bgm, AudioManager.AUDIO_TYPE.BGM, 1f, 0.5f);
        var rain = Program.Clip("rain", 60f);
        audio.Play(rain, AudioManager.AUDIO_TYPE.BGS);
        Engine.Run(1f);
        audio.PlayBGM(bgm);
        audio.ChangeBGMPitch(1.5f);
        Assert.Equal((1, 0.5f, 1.5f), (Count("play bgm"), Sources[0].volume, Sources[0].pitch));
        // One-second fade-outs: at 0.5 seconds the BGM still plays below volume 0.5, and by 1.2
        // seconds both have stopped.
        audio.StopBGM(1f);
        audio.StopBGS(1f);
        Engine.Run(0.5f);
        Assert.True(Sources[0].isPlaying && Sources[0].volume < 0.5f);
        Engine.Run(0.7f);
        Assert.False(Sources[0].isPlaying || Sources[1].isPlaying);
        // Playing again half-way through a fade-out is expected to cancel it, leaving both sources
        // playing at volume 1.
        audio.PlayBGM(bgm);
        audio.PlayBGS(rain);
        audio.StopBGM(1f);
        audio.StopBGS(1f);
        Engine.Run(0.5f);
        audio.PlayBGM(bgm);
        audio.PlayBGS(rain);
        Engine.Run(1f);
        Assert.Equal((true, 1f, true, 1f), (Sources[0].isPlaying, Sources[0].volume, Sources[1].isPlaying, Sources[1].volume));
    }

    [Fact]
    public void SePlaysFromItsPoolFadesAndStops()
    {
        Build(1);
        var audio = AudioManager.Instance;
        // Eleven clips: the last is expected to find no free SE source and log "SE AudioSource is
        // full", while a replay of se0 and a one-shot of se1 still play.
        var clips = Enumerable.Range(0, 11).Select(i => Program.Clip("se" + i, 5f)).ToArray();
        foreach (var clip in clips) audio.PlaySE(clip);
        audio.PlaySE(clips[0]);
        audio.PlayOneShot(clips[1]);
        Assert.Equal((0, 2, 2), (Count("play se10"), Count("play se0"), Count("play se1")));
        Assert.Contains("SE AudioSource is full", Engine.log);
        // An immediate stop and a one-second fade-out each print their stop line once within 1.1
        // seconds.
        audio.StopSE(clips[2]);
        audio.StopSE(clips[3], 1f);
        Engine.Run(1.1f);
        Assert.Equal(new[] { 2, 3 }, Enumerable.Range(0, 11).Where(i => Count("stop se" + i) == 1));
        audio.StopAllSE();
        Assert.DoesNotContain(Sources, s => s.isPlaying);

        audio.PlaySE(clips[4], false, 1f, 1f);
        var source = Sources.First(s => s.clip == clips[4]);
        Engine.Run(0.5f);
        Assert.InRange(source.volume, 0.3f, 0.7f);
        Engine.Run(0.6f);
        Assert.Equal(1f, source.volume);
    }

    [Fact]
    public void SeFadesEndAtTheirTargetAndANewSeCancelsOnlyTheFadeOnItsSource()
    {
        Build(1);
        var audio = AudioManager.Instance;
        var loop = Program.Clip("loop", 5f);
        var footstep = Program.Clip("footstep", 0.2f);
        audio.PlaySE(footstep, false, 1f, 0.05f);
        Engine.Frame();
        Assert.Equal(1f, Sources.First(s => s.clip == footstep).volume);

        audio.PlaySE(loop, true, 1f, 2f);
        var source = Sources.First(s => s.clip == loop);
        Engine.Run(0.5f);
        // A footstep played during the loop's two-second fade-in, and later its fade-out, must
        // leave that fade on the loop's own source running to its end.
        audio.PlaySE(footstep);
        Engine.Run(2f);
        Assert.Equal(1f, source.volume);
        audio.StopSE(loop, 2f);
        Engine.Run(0.5f);
        audio.PlaySE(footstep);
        Engine.Run(2f);
        Assert.False(source.isPlaying);
        audio.StopSE(loop);
        Assert.Equal("SE loop is not playing", Engine.log.Last());
    }

    [Fact]
    public void MixerVolumesGoInTheOrderMasterBgmSeAndASecondManagerDestroysItself()
    {
        Build(1);
        var audio = AudioManager.Instance;
        // GetMixerVolumes gives Master, BGM and SE, all 0 at first, so the BGM change shows as the
        // middle value.
        audio.ChangeBgmVolume(-2f);
        Assert.Equal(new[] { 0f, -2f, 0f }, audio.GetMixerVolumes());
        audio.SetMixerVolumes(new[] { -1f, -2f, -3f });
        Assert.Equal(new[] { -1f, -2f, -3f }, audio.GetMixerVolumes());
        // A second AudioManager is destroyed as it awakens: Add returns a component equal to null
        // and Instance stays the first.
        Assert.True(Program.Add<AudioManager>(new GameObject("AudioManager2")) == null);
        Assert.Same(audio, AudioManager.Instance);
    }

    [Fact]
    public void OverlappingStoppingEventsAreLoggedAsErrors()
    {
        Build(0);
        // WalkEndEvent0 also stops the player and runs from the start, so this second stopping
        // event overlaps it; the test expects exactly two error lines.
        var other = Program.AddEvent(new GameObject("Events"), "Other", true,
            new Command { type = COMMAND_TYPE.WAIT, value = 0.5f });
        other.StartCoroutine(other.ExecuteCommands());
        Engine.Run(3f);
        Assert.Equal(2, Engine.log.Count(l => l.StartsWith("error: ")));
    }
}
