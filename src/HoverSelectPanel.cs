/*
 * Tracks whether this panel is selected, through the EventSystem's select and deselect callbacks,
 * and whether it is hovered. After every change it asks the HoverSelectManager to recompute which
 * highlights show. PointerEnter and PointerExit belong to no implemented interface, so they run
 * only when wired up elsewhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverSelectPanel : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public bool isSelected, isHovered;

    [SerializeField]
    private HoverSelectManager hoverManager;

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
        if (hoverManager != null)
            hoverManager.CheckPanels();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
        if (hoverManager != null)
            hoverManager.CheckPanels();
    }

    public void PointerEnter(BaseEventData eventData)
    {
        isHovered = true;
        if (hoverManager != null)
            hoverManager.CheckPanels();
    }

    public void PointerExit(BaseEventData eventData)
    {
        isHovered = false;
        if (hoverManager != null)
            hoverManager.CheckPanels();
    }

    /// <summary>
    /// Clears both flags together so the manager recomputes once instead of twice.
    /// </summary>
    public void ForceDisable()
    {
        isSelected = false;
        isHovered = false;
        if (hoverManager != null)
            hoverManager.CheckPanels();
    }
}
