using UniRx;
using UnityEngine;

namespace Net.NorroLor.Tsugunohi
{
    /// <summary>
    /// Announces that it has loaded, and the start and end of each story event.
    /// </summary>
    public class EventAnnouncer : MonoBehaviour
    {
        public static Subject<Unit> onLoadEventAnnouncerSubject = new Subject<Unit>();

        public Subject<EventController> onEventStartSubject = new Subject<EventController>();
        public Subject<EventController> onEventEndSubject = new Subject<EventController>();

        public static GameObject GetInstance()
        {
            return FindObjectOfType<EventAnnouncer>().gameObject;
        }

        // Awakeで購読した側が受け取れるよう、Startで通知する
        private void Start()
        {
            onLoadEventAnnouncerSubject.OnNext(Unit.Default);
        }
    }
}
