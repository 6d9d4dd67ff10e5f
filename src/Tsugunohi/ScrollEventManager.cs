using UnityEngine;

namespace Net.NorroLor.Tsugunohi
{
    public class ScrollEventManager : MonoBehaviour
    {
        [SerializeField] private int startWalkIndex = 0;

        /// <summary>
        /// A non-zero start index moves the player to x = -startWalkIndex, one unit left per step,
        /// e.g. 5 steps puts it at -5.
        /// </summary>
        private void Start()
        {
            if (startWalkIndex != 0)
            {
                var player = PlayerController.GetInstance();
                PlayerController playerController = player.GetComponent<PlayerController>();
                playerController.walkIndex = startWalkIndex;
                player.transform.position = new Vector3(-startWalkIndex, 0, 0);
            }

            // Runs the child named WalkEndEvent plus the start index, such as WalkEndEvent0, if
            // that child exists.
            Transform start = transform.Find("WalkEndEvent" + startWalkIndex.ToString());
            if (start == null) return;
            StartCoroutine(start.GetComponent<EventController>().ExecuteCommands());
        }
    }
}
