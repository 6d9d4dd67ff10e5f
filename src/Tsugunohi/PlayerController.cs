/*
 * Turns a held Fire1 button into one walk step at a time, and blocks input while an event flagged
 * isStopPlayer runs. Walking is tracked through WalkableCharacter's start and end streams, and
 * EventAnnouncer is subscribed only after it reports it has loaded. walkIndex rises before each
 * walk, so walk-end listeners read the step just finished.
 */
using System;
using UniRx;
using UnityEngine;

namespace Net.NorroLor.Tsugunohi
{
    public class PlayerController : MonoBehaviour
    {
        public int walkIndex = 0;
        private EventAnnouncer _eventAnnouncer;

        // 操作を受け付けているかどうか
        private bool _isWaiting = false;
        private bool isWalking = false;

        public bool isShowLog = false;

        /// <summary>
        /// Looks the player up by tag on every call and returns null when no object has the Player
        /// tag.
        /// </summary>
        public static GameObject GetInstance()
        {
            return GameObject.FindGameObjectWithTag("Player");
        }

        private WalkableCharacter _walkableCharacter;

        private void Awake()
        {
            _walkableCharacter = GetComponent<WalkableCharacter>();

            _walkableCharacter.onWalkStartAsObservable.Subscribe(_ => { isWalking = true; })
                .AddTo(this);

            _walkableCharacter.onWalkEndAsObservable.Subscribe(_ => { isWalking = false; })
                .AddTo(this);

            //イベントが登録されるまで待機
            EventAnnouncer.onLoadEventAnnouncerSubject.First().Subscribe(a =>
                {
                    // First() keeps only the first load notice, so these subscriptions are made
                    // once and end with this object through AddTo.
                    _eventAnnouncer = EventAnnouncer.GetInstance().GetComponent<EventAnnouncer>();

                    _eventAnnouncer.onEventStartSubject.Where(e => e.isStopPlayer)
                        .Subscribe(e =>
                        {
                            if (_isWaiting)
                                Debug.LogError(e.name + "により待機命令が来ましたが、別イベントによりすでに待機状態になっています。待機命令が重なると意図しないタイミングで待機解除されます。");
                            if (isShowLog) Debug.Log(e + "より待機命令");
                            _isWaiting = true;
                        }).AddTo(this);

                    _eventAnnouncer.onEventEndSubject.Where(e => e.isStopPlayer)
                        .Subscribe(e =>
                        {
                            if (_isWaiting == false)
                                Debug.LogError(e.name + "により待機解除命令が来ましたが、別イベントによりすでに待機解除されています。");
                            if (isShowLog) Debug.Log(e + "より待機解除命令");
                            _isWaiting = false;
                        }).AddTo(this);
                })
                .AddTo(this);
        }

        private void Update()
        {
            //待機時間中
            if (_isWaiting) return;

            // 入力を受けて、移動する
            if (Input.GetButton("Fire1") && !isWalking)
            {
                walkIndex++;
                // StartCoroutine runs WalkEvent to its first yield at once, so the walk-start
                // notice sets isWalking before the next frame and a held button cannot start two
                // walks.
                StartCoroutine(_walkableCharacter.WalkEvent());
            }
        }
    }
}
