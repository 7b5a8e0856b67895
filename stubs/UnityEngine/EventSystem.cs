// Stands in for the Unity engine's UnityEngine.EventSystems: the selection, move events, and an
// EventTrigger that hands move events to listeners (the input module sends them).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData { }

    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir = MoveDirection.None;
    }

    public class EventSystem : MonoBehaviour
    {
        GameObject m_Selected;

        public static EventSystem current => Engine.FirstEnabled<EventSystem>();

        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;
        public void SetSelectedGameObject(GameObject selected) => m_Selected = selected;
    }

    public class EventTrigger : MonoBehaviour
    {
        readonly List<Action<BaseEventData>> m_Move = new List<Action<BaseEventData>>();
        public void AddMoveListener(Action<BaseEventData> call) => m_Move.Add(call);
        public void OnMove(AxisEventData eventData) { foreach (var a in m_Move.ToArray()) a(eventData); }
    }
}
