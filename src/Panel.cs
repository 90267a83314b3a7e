/*
 * A base MonoBehaviour for info panels that remembers which building, animal or extension it shows
 * and whether it is hidden or mid-hide. Subclasses call an Init overload to bind a target and
 * dismiss the advice panel, and use NeedsRedraw to test a new target against the shown one. Hide
 * clears all three targets and then either plays a hide animation or deactivates the object at
 * once; enabling and disabling the object set the two flags to match.
 */
using SmartLocalization;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class Panel : MonoBehaviour
{
    public Building Building;

    public Animal Animal;

    public Extension Extension;

    public bool IsHidden = true;

    public bool IsHiding = false;

    protected string _animatorPrefix = null;

    #region Overriden actions

    // Overriden actions
    private void OnEnable()
    {
        IsHidden = false;
        IsHiding = false;
    }

    private void OnDisable()
    {
        IsHidden = true;
        IsHiding = false;
    }

    #endregion

    #region Is need to redraw

    public bool NeedsRedraw(Building building)
    {
        // For two beds the result depends on state, not identity: if either is seeded and either
        // is not ready it is true, so even the same bed keeps redrawing while it grows; two empty
        // beds, or two ready ones, give false.
        if (building is BedBuilding && Building is BedBuilding) {
            var bedBuilding = building as BedBuilding;
            var activeBedBuilding = Building as BedBuilding;
            return (bedBuilding.HasSeed || activeBedBuilding.HasSeed) && (!bedBuilding.IsReady || !activeBedBuilding.IsReady);
        }
        return building != Building;
    }

    public bool NeedsRedraw(Animal animal)
    {
        return animal != Animal;
    }

    public bool NeedsRedraw(Extension extension)
    {
        return extension != Extension;
    }

    #endregion

    #region Show

    public virtual void Init(Building building)
    {
        Building = building;
        GameManager.instance.GUI.HideAdvicePanel();
    }

    public virtual void Init(Animal animal)
    {
        Animal = animal;
        GameManager.instance.GUI.HideAdvicePanel();
    }

    public virtual void Init(Extension extension)
    {
        Extension = extension;
        GameManager.instance.GUI.HideAdvicePanel();
    }
    #endregion

    #region Hide

    public virtual void Hide(bool skipCameraRestoringPositions = false)
    {
        Building = null;
        Animal = null;
        Extension = null;

        IsHidden = true;
        if (GameManager.instance.GUI.CurrentDraggable != null) {
            GameManager.instance.GUI.CurrentDraggable.Clear();
        }

        IsHiding = true;
        
        // With no Animator the panel is deactivated at once; with one, it plays the state named
        // _animatorPrefix plus "_hide", or the object's own name when no prefix is set.
        Animator changeAnimator = GetComponent<Animator>();
        if (changeAnimator != null) {
            changeAnimator.Play(_animatorPrefix != null ? _animatorPrefix + "_hide" : gameObject.name);
        } else {
            DeactivatePanel();
        }
    }

    public virtual void DeactivatePanel()
    {
        gameObject.SetActive(false);
    }

    public virtual void ActivatePanel()
    {
        IsHidden = false;
    }

    #endregion
}
