// Stands in for the Unity engine's UnityEngine.EventSystems: the selection, move events, and an
// EventTrigger that hands move events to listeners (the input module sends them).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir = MoveDirection.None;
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IMoveHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        GameObject m_Selected;

        public static EventSystem current => Engine.AllObjects().Where(o => o.activeInHierarchy)
            .Select(o => o.GetComponent<EventSystem>()).FirstOrDefault(e => e != null && e.enabled);

        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;
        public void SetSelectedGameObject(GameObject selected) => m_Selected = selected;
    }

    public class EventTrigger : MonoBehaviour, IMoveHandler
    {
        readonly List<Action<BaseEventData>> m_Move = new List<Action<BaseEventData>>();
        public void AddMoveListener(Action<BaseEventData> call) => m_Move.Add(call);
        public void OnMove(AxisEventData eventData) { foreach (var a in m_Move.ToArray()) a(eventData); }
    }
}
