// Stand-in for InControl's InControlInputModule: on the EventSystem object, it drives UI selection
// from the game's actions each frame. Submit clicks the selected Button; a move (press or repeat) goes to
// the selected object's EventTrigger and then to the Selectable's explicit neighbour. The game has no
// cancel handlers, so CancelAction is only kept.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    public class InControlInputModule : MonoBehaviour
    {
        public PlayerAction SubmitAction;
        public PlayerAction CancelAction;
        public PlayerTwoAxisAction MoveAction;

        void Update()
        {
            var es = GetComponent<EventSystem>();
            if (es == null) return;

            var selected = es.currentSelectedGameObject;
            if (SubmitAction != null && SubmitAction.WasPressed && selected != null && selected.activeInHierarchy)
            {
                var button = selected.GetComponent<Button>();
                if (button != null && button.enabled && button.interactable) button.onClick.Invoke();
            }

            selected = es.currentSelectedGameObject;
            if (MoveAction == null || selected == null || !selected.activeInHierarchy) return;
            int x = Fires(MoveAction.right) - Fires(MoveAction.left);
            int y = Fires(MoveAction.up) - Fires(MoveAction.down);
            if (x == 0 && y == 0) return;
            var dir = x < 0 ? MoveDirection.Left : x > 0 ? MoveDirection.Right : y > 0 ? MoveDirection.Up : MoveDirection.Down;

            var trigger = selected.GetComponent<EventTrigger>();
            if (trigger != null && trigger.enabled) trigger.OnMove(new AxisEventData { moveDir = dir });

            var selectable = selected.GetComponent<Selectable>();
            if (selectable == null) return;
            Selectable next = dir == MoveDirection.Left ? selectable.selectOnLeft : dir == MoveDirection.Right ? selectable.selectOnRight
                : dir == MoveDirection.Up ? selectable.selectOnUp : selectable.selectOnDown;
            if (next != null && next.gameObject.activeInHierarchy && next.interactable) es.SetSelectedGameObject(next.gameObject);
        }

        // WasRepeated is also true on the press frame.
        static int Fires(PlayerAction a) => a.WasRepeated ? 1 : 0;
    }
}
