/*
 * Puts the player at a configured starting step and, after each finished walk, runs the child
 * event for the step reached.
 */
using System;
using UniRx;
using UnityEngine;

namespace Net.NorroLor.Tsugunohi
{
    public class ScrollEventManager : MonoBehaviour
    {
        [SerializeField] private int startWalkIndex = 0;

        private void Start()
        {
            var player = PlayerController.GetInstance();
            PlayerController playerController = player.GetComponent<PlayerController>();
            if (startWalkIndex != 0)
            {
                playerController.walkIndex = startWalkIndex;
                // Uses one unit of negative x per step, matching WalkableCharacter's default
                // moveUnitX of -1, so startWalkIndex 5 puts the player at x -5.
                player.transform.position = new Vector3(-startWalkIndex, 0, 0);
            }

            // 歩き終えるたびに、その歩数のイベントを実行する
            player.GetComponent<WalkableCharacter>().onWalkEndAsObservable
                .Subscribe(_ => ExecuteWalkEndEvent(playerController.walkIndex)).AddTo(this);

            // Also runs the event for the starting step, which is WalkEndEvent0 when no start is
            // set.
            ExecuteWalkEndEvent(startWalkIndex);
        }

        private void ExecuteWalkEndEvent(int walkIndex)
        {
            // Runs the child named WalkEndEvent plus the step, such as WalkEndEvent0, if that
            // child exists.
            Transform walkEndEvent = transform.Find("WalkEndEvent" + walkIndex.ToString());
            if (walkEndEvent == null) return;
            StartCoroutine(walkEndEvent.GetComponent<EventController>().ExecuteCommands());
        }
    }
}
