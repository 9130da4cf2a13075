/*
 * Links selection to pointer hover on a Selectable. Hovering selects the object, leaving clears
 * the selection, and losing selection drops the hover highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
    [RequireComponent(typeof(Selectable))]
    public class HighlightFix : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Skipped while the event system is already changing selection.
            if (!EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(this.gameObject);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // A null event still clears the Selectable's hover state.
            GetComponent<Selectable>().OnPointerExit(null);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
