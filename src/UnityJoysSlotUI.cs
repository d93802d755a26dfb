/*
 * Two pointer-driven UI components. JoystickUI turns a press or drag inside its rect into
 * Direction, a vector of length 0 to 1 that the knob follows, and clears it on release. SlotUI
 * tells a short tap, which shows item info, apart from a drag, which moves the item through the
 * owner's drag methods and onto another slot via TryMove. Inside a scroll view, a drag that starts
 * before the hold time is handed to the ScrollRect instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JoystickUI : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public RectTransform knob;
    public Vector2 Direction;
    public float radius = 95f;

    public void OnPointerDown(PointerEventData e)
    {
        // The knob grows while pressed, and OnDrag runs at once so that a plain tap also sets a
        // direction.
        knob.localScale = Vector3.one * 1.12f;
        OnDrag(e);
    }

    public void OnDrag(PointerEventData e)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, e.position, e.pressEventCamera, out Vector2 local);
        // The offset is capped at radius, so Direction never exceeds length 1; for example, radius
        // 95 and a pointer at (190, 0) give knob (95, 0) and Direction (1, 0).
        Vector2 clamped = Vector2.ClampMagnitude(local, radius);
        knob.anchoredPosition = clamped;
        Direction = clamped / radius;
    }

    public void OnPointerUp(PointerEventData e)
    {
        ResetStick();
    }

    /// <summary>
    /// Public, so the stick can also be released without a pointer event.
    /// </summary>
    public void ResetStick()
    {
        knob.localScale = Vector3.one;
        knob.anchoredPosition = Vector2.zero;
        Direction = Vector2.zero;
    }
}

public class SlotUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    public GameBootstrap owner;
    public InvSlot slot;
    public ScrollRect scroll;

    /// <summary>
    /// Inside a scroll view, a press shorter than this is a tap and a longer one picks up the item.
    /// </summary>
    const float HoldTime = 0.25f;
    float downTime;
    bool pressed, dragging, forwardToScroll;

    public bool ItemDragging { get; private set; }

    public void OnPointerDown(PointerEventData e)
    {
        pressed = true;
        downTime = Time.unscaledTime;
    }

    public void OnPointerUp(PointerEventData e)
    {
        // A tap opens the info only for a filled slot and only when no drag has started.
        if (pressed && !dragging && slot.item != null && Time.unscaledTime - downTime < HoldTime)
            owner.ShowItemInfo(slot);
        pressed = false;
        transform.localScale = Vector3.one;
    }

    void Update()
    {
        // Inside a scroll view, a filled slot enlarges slightly once the hold time has passed,
        // marking that a drag will move the item.
        if (pressed && !dragging && scroll != null && slot.item != null && Time.unscaledTime - downTime >= HoldTime)
            transform.localScale = Vector3.one * 1.08f;
    }

    public void OnBeginDrag(PointerEventData e)
    {
        dragging = true;
        // Without a scroll view, any drag moves the item at once; inside one, the press must have
        // lasted HoldTime, otherwise the drag scrolls the list.
        bool held = scroll == null || Time.unscaledTime - downTime >= HoldTime;
        if (slot.item != null && held)
        {
            ItemDragging = true;
            transform.localScale = Vector3.one;
            owner.BeginItemDrag(slot, e);
            return;
        }
        if (scroll != null)
        {
            forwardToScroll = true;
            // This slot received the drag events, so begin, drag and end are passed to the
            // ScrollRect by hand.
            ExecuteEvents.Execute<IBeginDragHandler>(scroll.gameObject, e, ExecuteEvents.beginDragHandler);
        }
    }

    public void OnDrag(PointerEventData e)
    {
        if (ItemDragging)
        {
            owner.MoveGhost(e);
            return;
        }
        if (forwardToScroll)
            ExecuteEvents.Execute<IDragHandler>(scroll.gameObject, e, ExecuteEvents.dragHandler);
    }

    public void OnEndDrag(PointerEventData e)
    {
        if (ItemDragging)
            owner.EndItemDrag(slot);
        else if (forwardToScroll)
            ExecuteEvents.Execute<IEndDragHandler>(scroll.gameObject, e, ExecuteEvents.endDragHandler);
        // All drag flags reset after every drag, whichever branch ran.
        ItemDragging = false;
        forwardToScroll = false;
        dragging = false;
        pressed = false;
    }

    public void OnDrop(PointerEventData e)
    {
        // A move happens only when the dragged object is a SlotUI carrying an item; the owner
        // decides its outcome in TryMove.
        SlotUI from = e.pointerDrag != null ? e.pointerDrag.GetComponent<SlotUI>() : null;
        if (from != null && from.ItemDragging)
            owner.TryMove(from.slot, slot);
    }

    /// <summary>
    /// Clears press and drag state when the slot is disabled in the middle of a gesture.
    /// </summary>
    void OnDisable()
    {
        ItemDragging = false;
        forwardToScroll = false;
        dragging = false;
        pressed = false;
        transform.localScale = Vector3.one;
    }
}
