/*
 * Runs a story event as a coroutine: ExecuteCommands announces the start through the scene's
 * EventAnnouncer, runs the serialized commands in list order through ExecuteCommand, waiting for
 * each to finish, and then announces the end. Text, telop and scene commands hand off to the first
 * active TextController, TelopController or SceneController and wait for their coroutines. Audio
 * commands call AudioManager.Instance and finish at once, and WAIT pauses for the command's
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Net.NorroLor.Audio;
using UnityEngine;

namespace Net.NorroLor.Tsugunohi
{
    /// <summary>
    /// A story event: runs its commands in order, each to its end, between its start and end
    /// announcements.
    /// </summary>
    public class EventController : MonoBehaviour
    {
        public enum COMMAND_TYPE
        {
            SET_TEXT,
            FADE_OUT_TEXT,
            SET_TELOP,
            PLAY_AUDIO,
            STOP_BGM,
            STOP_BGS,
            WAIT,
            LOAD_NEXT_SCENE,
            LOAD_SCENE_BY_NAME
        }

        /// <summary>
        /// text: the text, telop or scene name; value: the fade, velocity, wait or fade-out seconds
        /// </summary>
        [Serializable]
        public class Command
        {
            public COMMAND_TYPE type;
            public string text;
            public float value;
            public AudioClip clip;
            public AudioManager.AUDIO_TYPE audioType;
        }

        public bool isStopPlayer = false;

        [SerializeField] private List<Command> commands = new List<Command>();

        public IEnumerator ExecuteCommands()
        {
            // GetInstance throws a NullReferenceException when no active EventAnnouncer exists,
            // before any start is announced.
            var eventAnnouncer = EventAnnouncer.GetInstance().GetComponent<EventAnnouncer>();
            eventAnnouncer.onEventStartSubject.OnNext(this);

            foreach (var command in commands)
            {
                yield return StartCoroutine(ExecuteCommand(command));
            }

            // Reached only after the last command's coroutine has ended; if this behaviour is
            // destroyed midway, its coroutines are ended and no end is announced.
            eventAnnouncer.onEventEndSubject.OnNext(this);
        }

        private IEnumerator ExecuteCommand(Command command)
        {
            switch (command.type)
            {
                case COMMAND_TYPE.SET_TEXT:
                    yield return StartCoroutine(FindObjectOfType<TextController>().SetText(command.text, command.value));
                    break;
                case COMMAND_TYPE.FADE_OUT_TEXT:
                    yield return StartCoroutine(FindObjectOfType<TextController>().FadeOutText(command.value));
                    break;
                case COMMAND_TYPE.SET_TELOP:
                    yield return StartCoroutine(FindObjectOfType<TelopController>().SetTelop(command.text, command.value));
                    break;
                case COMMAND_TYPE.PLAY_AUDIO:
                    AudioManager.Instance.Play(command.clip, command.audioType);
                    break;
                // The audio cases do not yield, so a fade started by STOP_BGM or STOP_BGS runs on
                // alongside the following commands: in WalkEndEvent4 the text fade-out begins in
                // the same frame as the two-second BGM fade.
                case COMMAND_TYPE.STOP_BGM:
                    AudioManager.Instance.StopBGM(command.value);
                    break;
                case COMMAND_TYPE.STOP_BGS:
                    AudioManager.Instance.StopBGS(command.value);
                    break;
                case COMMAND_TYPE.WAIT:
                    yield return new WaitForSeconds(command.value);
                    break;
                case COMMAND_TYPE.LOAD_NEXT_SCENE:
                    yield return StartCoroutine(FindObjectOfType<SceneController>().LoadNextScene());
                    break;
                case COMMAND_TYPE.LOAD_SCENE_BY_NAME:
                    yield return StartCoroutine(FindObjectOfType<SceneController>().LoadSceneByName(command.text));
                    break;
            }
        }
    }
}
