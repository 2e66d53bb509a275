// Plain stand-in for UnityEngine.EventSystems: the pointer/drag handler interfaces the game implements and their event data.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public class BaseEventData
    {
    }

    /// <summary>
    /// Built here without an EventSystem, which Unity's constructor requires; Unity's class also
    /// has many more fields.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 delta;
    }
}
