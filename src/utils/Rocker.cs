/*
 * Registers a virtual joystick component as a receiver of drag, begin-drag, end-drag and cancel
 * events from the EventSystem; every handler body is empty, so the events it receives produce no
 * movement or output.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace utils
{
    //虚拟摇杆的操作实现
    public class Rocker : MonoBehaviour,
            IDragHandler,
            IBeginDragHandler,
            IEndDragHandler,
            ICancelHandler
    {


        private void Awake()
        {
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        public void OnCancel(BaseEventData eventData)
        {
        }

    }
}
