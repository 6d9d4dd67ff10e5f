/*
 * Plays game audio through one AudioMixer, using a looping source each for BGM and BGS plus a
 * fixed pool of SE sources. All of them are created on this GameObject in Awake and routed to the
 * mixer groups matching "BGM", "BGS" and "SE". Callers reach the component through Instance, which
 * finds it in the scene on first use and caches it. Volume fades run as coroutines through
 * FadeVolume, and the last fade handle per source is kept so a later play can cancel it before
 * reusing that source. Mixer-wide levels go through exposed mixer parameters, and GetMixerVolumes
 * and SetMixerVolumes share a master, BGM, SE order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace Net.NorroLor.Audio
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// AudioManagerはMonobehaviourで実体が存在しないとだめなので、Findして見つけ、シングルトンを実現する
        /// </summary>
        private static AudioManager instance;

        public static AudioManager Instance
        {
            get
            {
                // Cached after the first successful find; while none exists, each access searches
                // the scene again and returns null.
                if (instance == null) instance = FindObjectOfType<AudioManager>();
                return instance;
            }
        }

        /// <summary>
        /// Must contain groups matching "BGM", "BGS" and "SE", because Awake takes the first match
        /// of each and indexing an empty match array throws.
        /// </summary>
        [SerializeField] private AudioMixer mixer;

        public enum AUDIO_TYPE
        {
            SE,
            BGM,
            BGS
        }

        public enum FADE_TYPE
        {
            NONE,
            OUT,
            IN
        }

        private AudioSource bgmSource = null;
        private AudioSource bgsSource = null;

        // SE用AudioSource
        private List<AudioSource> seSources = null;


        /// <summary>
        /// Fixes the pool size during Awake, the only place SE sources are created, so changing
        /// this later does not resize the pool.
        /// </summary>
        [SerializeField] private int MaxSE = 10;

        // SE用AudioSourceごとのフェード
        private Dictionary<AudioSource, Coroutine> seFadeCoroutines = new Dictionary<AudioSource, Coroutine>();
        /// <summary>
        /// StopBGM sets this handle and only PlayBGM clears it; while it is non-null, PlayBGM
        /// restarts even the same clip instead of ignoring the call.
        /// </summary>
        private Coroutine bgmFadeCoroutine;
        private Coroutine bgsFadeCoroutine;

        public void Awake()
        {
            //シングルトンパターンの実装、bgmは常に1つ示ないといけない
            if (this != Instance)
            {
                Destroy(this);
                return;
            }

            //bgm用AudioSourceの作成
            bgmSource = gameObject.AddComponent<AudioSource>();
            bgmSource.outputAudioMixerGroup = mixer.FindMatchingGroups("BGM")[0];
            bgmSource.loop = true;

            //bgs用AudioSourceの作成
            bgsSource = gameObject.AddComponent<AudioSource>();
            bgsSource.outputAudioMixerGroup = mixer.FindMatchingGroups("BGS")[0];
            bgsSource.loop = true;

            //se用AudioSourceを作っておく
            //seは自分が使いたい時に指定したAudioSourceを読み込み、読み込んだ後に再生する
            seSources = new List<AudioSource>();
            // With MaxSE 10, ten SE sources are added, so at most ten different clips can sound at
            // once through SelectSourceAndPlay.
            for (int i = 0; i < MaxSE; ++i)
            {
                CreateSESource();
            }
        }

        /// <summary>
        /// フェードアウトorインの処理でコールされるコルーチン
        /// </summary>
        /// <param name="source">対象となるAudioSource</param>
        /// <param name="targetVolume">ターゲット音量</param>
        /// <param name="duration">フェードアウトにかかる時間</param>
        /// <param name="onComplete">フェードアウト終了時に実行する処理があれば追加</param>
        /// <returns></returns>
        IEnumerator FadeVolume(AudioSource source, float targetVolume, float duration, Action onComplete = null)
        {
            // Steps every 0.1 seconds, e.g. 1.5 s gives 15 steps of 0.1 s; a duration under 0.1 s
            // gives zero steps, and the volume is set to the target at once.
            int loopCount = (int)(duration / 0.1f); //0.1秒毎に処理を行う
            // Spreads the whole duration over the steps, e.g. 0.25 s gives 2 steps of 0.125 s
            // rather than 0.1 s.
            float waitTime = duration / loopCount; //ループ毎に行う処理待ち時間秒
            // Starts from the source's current volume, so a fade begun mid-fade continues from
            // there; going from 1.0 to 0 over 1.5 s moves about -0.0667 per step.
            float perVolume = (targetVolume - source.volume) / loopCount;

            while (loopCount > 0)
            {
                source.volume += perVolume;

                yield return new WaitForSeconds(waitTime);
                loopCount--;
            }

            // Snaps to the exact target to remove float drift from the repeated additions before
            // onComplete runs; the stop methods use onComplete to stop the source once it is
            // silent.
            source.volume = targetVolume;
            if (onComplete != null) onComplete();
        }

        /// <summary>
        /// 再生する際に一般的に使用する処理を緩和
        /// </summary>
        /// <param name="audioClip">再生するAudioClip</param>
        /// <param name="audioType">再生対象AUDIO_TYPE</param>
        /// <param name="pitch">再生速度</param>
        /// <param name="volume">音量</param>
        public void Play(AudioClip audioClip, AUDIO_TYPE audioType, float pitch = 1.0f, float volume = 1.0f)
        {
            // SE goes through PlaySE with fadeDuration 0, so Play never fades an SE in, while BGM
            // and BGS use their single dedicated sources.
            switch (audioType)
            {
                case AUDIO_TYPE.SE:
                    PlaySE(audioClip, false, pitch, 0, volume);
                    break;
                case AUDIO_TYPE.BGM:
                    PlayBGM(audioClip, pitch, volume);
                    break;
                case AUDIO_TYPE.BGS:
                    PlayBGS(audioClip, pitch, volume);
                    break;
            }
        }

        /// <summary>
        /// SE用AudioSourceの作成 内部的に実行
        /// </summary>
        private void CreateSESource()
        {
            var se = gameObject.AddComponent<AudioSource>();
            se.outputAudioMixerGroup = mixer.FindMatchingGroups("SE")[0];
            se.loop = false;
            seSources.Add(se);
        }

        /// <summary>
        /// A one-argument call picks this overload over the optional-parameter one; both end in
        /// SelectSourceAndPlay with the same defaults.
        /// </summary>
        public void PlaySE(AudioClip clip)
        {
            SelectSourceAndPlay(clip);
        }

        /// <summary>
        /// SEを再生
        /// </summary>
        /// <param name="clip">再生したいAudioClipを渡す</param>
        /// <param name="isLoop">ループするかどうか</param>
        /// <param name="pitch">再生速度</param>
        /// <param name="fadeDuration">フェードインの秒数</param>
        public void PlaySE(AudioClip clip, bool isLoop = false, float pitch = 1f, float fadeDuration = 0f,
            float volume = 1f)
        {
            SelectSourceAndPlay(clip, isLoop, pitch, fadeDuration, volume);
        }

        private void SelectSourceAndPlay(AudioClip clip, bool isLoop = false, float pitch = 1f,
            float fadeDuration = 0f, float volume = 1f)
        {
            // Replaying a clip restarts it on the source that already holds it instead of layering
            // a second copy, e.g. two quick footsteps share one source.
            AudioSource seSource =
                seSources.FirstOrDefault(s =>
                    !s.isPlaying || s.clip == clip); // isPlayingでfalse または同じクリップが入っているならばのみ再生する

            // Every pooled source is busy with a different clip, so the request is dropped, not
            // queued.
            if (seSource == null)
            {
                Debug.Log("SE AudioSource is full");
                return;
            }

            // Cancels only a fade still running on the source that it takes.
            if (seFadeCoroutines.TryGetValue(seSource, out var seFadeCoroutine)) StopCoroutine(seFadeCoroutine);

            seSource.clip = clip;
            seSource.pitch = pitch;
            seSource.loop = isLoop;
            seSource.volume = volume;

            // With a fade the source starts silent and FadeVolume raises it to the requested
            // volume, e.g. 0 to 0.8 over 1 s in ten 0.1 s steps; the handle is stored so a later
            // play on this source can cancel it.
            if (fadeDuration > 0f)
            {
                seSource.volume = 0f;
                seSource.Play();
                seFadeCoroutines[seSource] = StartCoroutine(FadeVolume(seSource, volume, fadeDuration));
            }
            else
                seSource.Play();
        }

        /// <summary>
        /// 先頭のSE用AudioSourceでAudioClipをワンショット再生
        /// </summary>
        /// <param name="clip">AudioClipをしてい</param>
        public void PlayOneShot(AudioClip clip)
        {
            // Always uses the first pooled source regardless of what it is playing, and does not
            // change its clip, pitch or volume.
            seSources[0].PlayOneShot(clip);
        }

        /// <summary>
        /// SEの停止
        /// </summary>
        /// <param name="clip">停止するAudioClip</param>
        /// <param name="fadeDuration"></param>
        public void StopSE(AudioClip clip, float fadeDuration = 0f)
        {
            // Only a source currently playing the clip is stopped.
            AudioSource source = seSources.FirstOrDefault(s => s.isPlaying && s.clip == clip);
            if (source == null)
            {
                Debug.Log("SE " + clip.name + " is not playing");
                return;
            }

            // The fade-out replaces the stored handle and stops the source at the end; if the same
            // clip is played first, SelectSourceAndPlay picks this source, cancels the fade and
            // the stop never happens.
            if (fadeDuration > 0f)
            {
                seFadeCoroutines[source] = StartCoroutine(FadeVolume(source, 0f, fadeDuration, () => source.Stop()));
            }
            else source.Stop();
        }

        /// <summary>
        /// すべてのSEを停止する
        /// 稀に、鳴っている音を強制的に終了したいときが有り、
        /// そういう時に使用する
        /// </summary>
        public void StopAllSE()
        {
            seSources.ForEach(s => s.Stop());
        }


        /// <summary>
        /// BGMを再生
        /// </summary>
        /// <param name="bgm">AudioClipを入力</param>
        public void PlayBGM(AudioClip bgm, float pitch = 1f, float volume = 1f)
        {
            //present clip is same and not fading out
            if (bgm == bgmSource.clip && bgmSource.isPlaying && bgmFadeCoroutine == null)
            {
                //not play
                return;
            }

            // Also reached while a StopBGM fade runs: the fade is cancelled so its onComplete
            // cannot stop the new track, and the volume is reset because the fade may have left it
            // near zero.
            if (bgmFadeCoroutine != null) StopCoroutine(bgmFadeCoroutine);
            bgmFadeCoroutine = null;

            bgmSource.Stop();
            bgmSource.clip = bgm;
            bgmSource.pitch = pitch;
            bgmSource.volume = volume;
            bgmSource.Play();
        }

        public void ChangeBGMPitch(float pitch)
        {
            // Acts on the current BGM source only; the next PlayBGM sets the pitch again from its
            // argument.
            bgmSource.pitch = pitch;
        }

        /// <summary>
        /// BGMをフェードアウト
        /// </summary>
        public void StopBGM(float fadeTime = 1.5f)
        {
            // With the default 1.5 s this takes 15 steps of 0.1 s from the current volume and then
            // stops the source; the handle stays set until PlayBGM clears it.
            bgmFadeCoroutine = StartCoroutine(FadeVolume(bgmSource, 0f, fadeTime, () => bgmSource.Stop()));
        }

        /// <summary>
        /// BGSを再生
        /// </summary>
        /// <param name="bgs">AudioClipを入力</param>
        public void PlayBGS(AudioClip bgs, float pitch = 1f, float volume = 1f)
        {
            //present clip is same and not fading out
            if (bgs == bgsSource.clip && bgsSource.isPlaying && bgsFadeCoroutine == null)
            {
                //not play
                return;
            }

            // Same steps as PlayBGM, applied to the BGS source and its fade handle.
            if (bgsFadeCoroutine != null) StopCoroutine(bgsFadeCoroutine);
            bgsFadeCoroutine = null;

            bgsSource.Stop();
            bgsSource.clip = bgs;
            bgsSource.pitch = pitch;
            bgsSource.volume = volume;
            bgsSource.Play();
        }

        /// <summary>
        /// BGSをフェードアウト
        /// </summary>
        public void StopBGS(float fadeTime = 1.5f)
        {
            bgsFadeCoroutine = StartCoroutine(FadeVolume(bgsSource, 0f, fadeTime, () => bgsSource.Stop()));
        }


        public void ChangeBgmVolume(float volume)
        {
            mixer.SetFloat("BGMVolume", volume);
        }

        public void ChangeMasterVolume(float volume)
        {
            mixer.SetFloat("MasterVolume", volume);
        }

        public void ChangeSeVolume(float volume)
        {
            mixer.SetFloat("SEVolume", volume);
        }

        /// <summary>
        /// AudioMixerのボリュームを取得
        /// 0 : マスター
        /// 1 : BGM
        /// 2 : SE
        /// </summary>
        /// <returns></returns>
        public float[] GetMixerVolumes()
        {
            // The order is master, BGM, SE, and SetMixerVolumes expects the same order in an
            // array of at least three.
            float[] volumes = new float[3];
            mixer.GetFloat("MasterVolume", out volumes[0]);
            mixer.GetFloat("BGMVolume", out volumes[1]);
            mixer.GetFloat("SEVolume", out volumes[2]);

            return volumes;
        }

        /// <summary>
        /// AudioMixerのボリュームを配列から一括で設定
        /// 0 : マスター
        /// 1 : BGM
        /// 2 : SE
        /// </summary>
        /// <param name="volumeDatas"></param>
        public void SetMixerVolumes(float[] volumeDatas)
        {
            // Needs at least three entries; with only two, master and BGM are set and then reading
            // index 2 throws IndexOutOfRangeException, and entries past index 2 are ignored.
            ChangeMasterVolume(volumeDatas[0]);
            ChangeBgmVolume(volumeDatas[1]);
            ChangeSeVolume(volumeDatas[2]);
        }
    }
}
