using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows a highlight visual for every hovered panel, or for selected panels when none is hovered.
/// It then lines each visual up vertically with its linked object. Panels call CheckPanels on every
/// state change, and Start calls it once.
/// </summary>
public class HoverSelectManager : MonoBehaviour
{

    [System.Serializable]
    public class HoverPanel
    {
        public HoverSelectPanel panel;
        public GameObject visual;
        public Transform linkedVerticalObject;
        public HoverPanel()
        { }
    }

    [SerializeField]
    private List<HoverPanel> panels;

    // Use this for initialization
    void Start()
    {
        CheckPanels();
    }

    public void CheckPanels()
    {
        bool isAnyPanelHovered = false;

        foreach (var panel in panels)
        {
            if (panel.panel.isHovered)
            {

                isAnyPanelHovered = true;
                panel.visual.SetActive(true);
            }
            else
            {
                panel.visual.SetActive(false);
            }
        }

        // Hover takes priority, so selection highlights appear only when the pointer is over no
        // panel.
        if (!isAnyPanelHovered)
        {
            foreach (var panel in panels)
            {
                if (panel.panel.isSelected)
                {
                    panel.visual.SetActive(true);
                }
            }

        }
        
        // The layout is rebuilt first so the linked objects' positions are current before they are
        // read.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        
        foreach(var panel in panels)
        {
            var pos = panel.visual.transform.position;
            // Only the height is copied; the visual keeps its own x and z.
            pos.y = panel.linkedVerticalObject.position.y;
            panel.visual.transform.position = pos;
        }
    }

}
