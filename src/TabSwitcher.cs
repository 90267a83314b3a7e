/*
 * Uses one component both for a tab group and for its tabs. A tab points to its group through
 * parentTabSwitcher and is kept in the group's tabs list while it is enabled. Clicking a tab
 * deselects the others and selects it. A selected tab is shown through the Button animator's
 * "Disabled" state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabSwitcher : MonoBehaviour
{
    /// <summary>
    /// Cast to TabSwitcher wherever it is used, so it must hold a TabSwitcher. Any other component
    /// makes the as cast null and the calls on it throw.
    /// </summary>
    public MonoBehaviour parentTabSwitcher;
    [HideInInspector]
    public int selectedTab = 0;
    [HideInInspector]
    public List<TabSwitcher> tabs = new List<TabSwitcher>();
    [HideInInspector]
    public int customTabId = -1;

    private void Awake()
    {
        if (parentTabSwitcher != null)
        {
            // Every tab needs a Button, because the click handler and the select and deselect
            // methods use it.
            Button button = GetComponent<Button>();
            
            (parentTabSwitcher as TabSwitcher).tabs.Add(this);

            button.onClick.AddListener(() =>
            {
                parentTabSwitcher.GetComponent<TabSwitcher>().DeselectAllTabsExcept(button);
                SelectThisTab();
            });   
        }
    }

    /// <summary>
    /// Enabling again adds back a tab that OnDisable removed; on the first enabling Awake has
    /// already added it.
    /// </summary>
    private void OnEnable()
    {
        if (parentTabSwitcher != null && !(parentTabSwitcher as TabSwitcher).tabs.Contains(this))
        {
            (parentTabSwitcher as TabSwitcher).tabs.Add(this);
        }
    }

    /// <summary>
    /// Disabled tabs leave the list, so the positions of the tabs after them shift.
    /// </summary>
    private void OnDisable()
    {
        if (parentTabSwitcher != null)
        {
            (parentTabSwitcher as TabSwitcher).tabs.Remove(this);
        }
    }

    /// <summary>
    /// With tabs A, B, C and B disabled, SelectTab(1) selects C. A tab with a custom id is selected
    /// only when its id matches, wherever it sits in the list.
    /// </summary>
    public void SelectTab(int tabIndex)
    {
        for (int i = 0; i < tabs.Count; ++i)
        {
            if (tabs[i].customTabId == -1)
            {
                if (tabIndex == i)
                {
                    tabs[i].GetComponent<TabSwitcher>().SelectThisTab();
                }
                else
                {
                    tabs[i].GetComponent<TabSwitcher>().DeselectThisTab();
                }
            }
            else
            {
                if (tabs[i].customTabId == tabIndex)
                {
                    tabs[i].GetComponent<TabSwitcher>().SelectThisTab();
                }
                else
                {
                    tabs[i].GetComponent<TabSwitcher>().DeselectThisTab();
                }
            }
        }
    }

    public void SelectThisTab()
    {
        Button button = GetComponent<Button>();
        button.animator.ResetTrigger("Normal");
        button.animator.SetTrigger("Disabled");
        // Setting the normal and highlighted triggers to "Disabled" keeps the selected look when
        // the pointer hovers or leaves.
        button.animationTriggers.normalTrigger = "Disabled";
        button.animationTriggers.highlightedTrigger = "Disabled";
        // Crossfades straight to the "Disabled" state, using the animator's "TransitionTime"
        // float, so the look changes at once. The animator needs that state and that parameter.
        button.animator.CrossFade("Disabled", button.animator.GetFloat("TransitionTime"));
    }

    public void DeselectAllTabsExcept(Button button)
    {
        for (int i = 0; i < tabs.Count; ++i)
        {
            // The tab's own Button is compared with the clicked one.
            if (tabs[i].GetComponent<Button>() != button)
            {
                tabs[i].GetComponent<TabSwitcher>().DeselectThisTab();
            }
        }
    }

    public void DeselectThisTab()
    {
        Button button = GetComponent<Button>();
        button.animator.ResetTrigger("Disabled");
        button.animator.SetTrigger("Normal");
        // Puts back the normal triggers that SelectThisTab replaced. No crossfade follows, so the
        // look changes through the trigger alone.
        button.animationTriggers.normalTrigger = "Normal";
        button.animationTriggers.highlightedTrigger = "Normal";
    }
}
