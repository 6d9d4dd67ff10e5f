/*
 * Runs the game scripts on the simulated engine: BuildScene creates what a scene file would hold,
 * setting serialized fields through Add before each Awake, and Main drives the frames. Main counts
 * event starts and ends from the EventAnnouncer and runs one frame so that each Start runs. Then,
 * for each line of standard input, it presses Fire1 for one frame, lets two simulated seconds pass
 * and prints the player's walk index and x. After input ends it keeps running frames until no
 * announced event is left running.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Net.NorroLor.Audio;
using Net.NorroLor.Tsugunohi;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static Net.NorroLor.Tsugunohi.EventController;
using Object = UnityEngine.Object;

/// <summary>
/// Does Unity's part: builds the scene's objects, then each line of input presses the fire button.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        BuildScene(args.Length > 0 ? int.Parse(args[0]) : 0);
        var eventAnnouncer = Object.FindObjectOfType<EventAnnouncer>();
        int running = 0;
        // Subscribed before the first frame because the starting index's event can begin in that
        // frame; an end seen without its start would leave running below zero, and the last loop
        // would then stop waiting.
        eventAnnouncer.onEventStartSubject.Subscribe(e =>
        {
            running++;
            Console.WriteLine("event start: " + e.name);
        });
        eventAnnouncer.onEventEndSubject.Subscribe(e =>
        {
            running--;
            Console.WriteLine("event end: " + e.name);
        });
        Engine.Frame();

        var player = Object.FindObjectOfType<PlayerController>();
        while (Console.ReadLine() != null)
        {
            // Held for exactly one frame, so the press is seen once; Run(2f) then advances 100
            // frames of 0.02 seconds for the step and any event it starts to play out.
            Input.held.Add("Fire1");
            Engine.Frame();
            Input.held.Remove("Fire1");
            Engine.Run(2f);
            Console.WriteLine("step " + player.walkIndex + ": x = " + player.transform.position.x);
        }

        while (running > 0) Engine.Frame();
    }

    /// <summary>The objects that the scene holds, with their serialized fields set.</summary>
    public static void BuildScene(int startWalkIndex)
    {
        Engine.SetBuildScenes("Assets/Scenes/Main.unity", "Assets/Scenes/Stage1.unity", "Assets/Scenes/Stage2.unity");
        var mixer = new AudioMixer(new[] { "Master", "BGM", "BGS", "SE" }, "MasterVolume", "BGMVolume", "SEVolume");
        Add<AudioManager>(new GameObject("AudioManager"), ("mixer", mixer));
        Add<SceneController>(new GameObject("SceneController"), ("sceneNames", new List<string> { "Stage1", "Stage2" }));
        Add<EventAnnouncer>(new GameObject("EventAnnouncer"));

        var player = new GameObject("Player") { tag = "Player" };
        Add<WalkableCharacter>(player, ("_footStepSound", Clip("footstep", 0.5f)));
        Add<PlayerController>(player);

        var text = new GameObject("Text");
        // The RectTransform replaces the plain Transform the GameObject constructor added; Text's
        // rectTransform casts transform to RectTransform, so this has to come before the Text.
        text.AddComponent<RectTransform>();
        Add<TextController>(text, ("_text", text.AddComponent<Text>()));

        var telop = new GameObject("Telop");
        telop.AddComponent<RectTransform>();
        var telopText = new GameObject("TelopText");
        telopText.AddComponent<RectTransform>();
        telopText.AddComponent<Text>();
        telopText.transform.parent = telop.transform;
        Add<TelopController>(telop);

        var scrollEventManager = new GameObject("ScrollEventManager");
        // Each event is a child of the scroll event manager named WalkEndEvent plus a walk index;
        // true marks an event that stops the player.
        AddEvent(scrollEventManager, "WalkEndEvent0", true,
            new Command { type = COMMAND_TYPE.PLAY_AUDIO, clip = Clip("bgm", 120f), audioType = AudioManager.AUDIO_TYPE.BGM },
            new Command { type = COMMAND_TYPE.SET_TEXT, text = "A long road runs west.", value = 1f },
            new Command { type = COMMAND_TYPE.WAIT, value = 0.5f });
        AddEvent(scrollEventManager, "WalkEndEvent2", false,
            new Command { type = COMMAND_TYPE.PLAY_AUDIO, clip = Clip("crow", 1f) },
            new Command { type = COMMAND_TYPE.SET_TEXT, text = "A crow calls.", value = 0.5f });
        AddEvent(scrollEventManager, "WalkEndEvent4", true,
            new Command { type = COMMAND_TYPE.STOP_BGM, value = 2f },
            new Command { type = COMMAND_TYPE.FADE_OUT_TEXT, value = 1f },
            new Command { type = COMMAND_TYPE.SET_TELOP, text = "The road ends here.\nNight falls.\nTo be continued", value = 10f },
            new Command { type = COMMAND_TYPE.LOAD_NEXT_SCENE });
        // Added last, so all its event children already exist when its Awake runs.
        Add<ScrollEventManager>(scrollEventManager, ("startWalkIndex", startWalkIndex));
    }

    /// <summary>
    /// A mono clip of seconds × 44100 samples, truncated to an int: 0.5 seconds gives 22050
    /// samples, which AudioClip turns back into a length of 22050 / 44100 = 0.5.
    /// </summary>
    public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    public static EventController AddEvent(GameObject scrollEventManager, string name, bool isStopPlayer, params Command[] commands)
    {
        var walkEndEvent = new GameObject(name);
        walkEndEvent.transform.parent = scrollEventManager.transform;
        return Add<EventController>(walkEndEvent, ("isStopPlayer", isStopPlayer), ("commands", new List<Command>(commands)));
    }

    /// <summary>Adds a component and sets its serialized fields before its Awake, as loading a scene does.</summary>
    public static T Add<T>(GameObject gameObject, params (string name, object value)[] fields) where T : Component, new()
    {
        // Deactivated first because the simulated AddComponent awakens a behaviour at once on an
        // active object, which would run Awake before the fields below are set.
        gameObject.SetActive(false);
        var component = gameObject.AddComponent<T>();
        // GetField on typeof(T) does not find private fields declared on a base class, and a name
        // that matches no field gives null, so SetValue throws.
        foreach (var (name, value) in fields)
            typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
        // Reactivating awakens each behaviour on the object that is not yet awake; Start waits for
        // the next Engine.Frame. A component destroyed while awakening, like a second AudioManager
        // in the tests, comes back comparing equal to null.
        gameObject.SetActive(true);
        return component;
    }
}
