/*
 * Moves a character one step sideways with a vertical bob, plays a footstep SE, and reports each
 * step's start and end through UniRx subjects. WalkEvent is the full step: it signals the start,
 * starts the tweens and waits for the X tween to finish before signalling the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Net.NorroLor.Audio;
using UniRx;
using UnityEngine;

namespace Net.NorroLor.Tsugunohi
{
    public class WalkableCharacter : MonoBehaviour
    {
        public float moveUnitX = -1f;
        [SerializeField] private float moveUnitY = -0.25f;
        [SerializeField] private float moveDuration = 1f;

        public bool isWalking { get; private set; } = false;

        private Subject<Unit> _onWalkStartSubject = new Subject<Unit>();
        public IObservable<Unit> onWalkStartAsObservable => _onWalkStartSubject;


        private Subject<Unit> _onWalkEndSubject = new Subject<Unit>();
        public IObservable<Unit> onWalkEndAsObservable => _onWalkEndSubject;

        [SerializeField] private AudioClip _footStepSound;

        // ロード時のポジション
        private Vector3 _firstPosition;


        private void Start()
        {
            // The Y tweens always return to this height, while X moves from the current position,
            // so steps add up along X only.
            _firstPosition = this.transform.position;
        }

        public void WalkAnimation(float moveAmountX, float moveAmountY)
        {
            // Only the X tween's completion clears this; with the defaults the character dips 0.25
            // over 0.5 s, rises back over 0.5 s and moves x by -1 over 1 s.
            isWalking = true;

            AudioManager.Instance.PlaySE(_footStepSound);

            // Y軸の移動は半周する
            this.transform.DOMoveY(_firstPosition.y + moveAmountY, moveDuration / 2).SetEase(Ease.Linear)
                .OnComplete(() =>
                    this.transform.DOMoveY(_firstPosition.y, moveDuration / 2));

            // X軸の移動は1周する
            this.transform.DOMoveX(transform.position.x + moveAmountX, moveDuration).SetEase(Ease.Linear)
                .OnComplete(() => { isWalking = false; });
        }

        public void WalkAnimation() => WalkAnimation(moveUnitX, moveUnitY);
        public void WalkAnimation(float moveAmountX) => WalkAnimation(moveAmountX, moveUnitY);


        // 左右の移動
        public IEnumerator WalkEvent()
        {
            // Sent before the tweens start, so PlayerController marks itself as walking within the
            // same call.
            _onWalkStartSubject.OnNext(Unit.Default);
            WalkAnimation();

            yield return new WaitWhile(() => isWalking);
            _onWalkEndSubject.OnNext(Unit.Default);
        }
    }
}
