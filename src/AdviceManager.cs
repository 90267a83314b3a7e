/*
 * Decides when to show the next hint from Adviser. Each frame, Update checks two cool-downs: 60
 * since an advice was last closed or taken, and 15 since any item count changed. It also needs no
 * friend visit, tutorial, window or panel to be active. Only then does it ask Adviser for the next
 * advice and show it. TakeAdvice lets gameplay code mark the current advice as followed, which
 * restarts the 60 cool-down and hides the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdviceManager : MonoBehaviour
{
    private const int LAST_ADVICE_TIMEOUT = 60;
    private const int UPDATE_WAREHOUSE_TIMEOUT = 15;

    private Adviser _adviser;

    private int _lastAdviceTime;
    /// <summary>
    /// Both start at zero, so each cool-down only holds advice back once its event has set a time.
    /// </summary>
    private int _updateWarehouseTime;

    private Adviser.AdviceHolder _currentAdvice;
    /// <summary>
    /// Each of these types points at one building, so TakeAdvice also requires the acted-on
    /// building id to match.
    /// </summary>
    private List<Adviser.AdviceType> concreteBuildingAdvices = new List<Adviser.AdviceType>() { 
        Adviser.AdviceType.Finalize,
        Adviser.AdviceType.GetAnimal,
        Adviser.AdviceType.GetProduct,
        Adviser.AdviceType.UpdateWarehouse
    };

    private void Awake()
    {
        _adviser = new Adviser(GameState.Instance, GameManager.instance);
    }

    private void Start()
    {
        EventManager.StartListening("EventManager.ItemCountChanged", UpdateWarehouseChange);
        EventManager.StartListening("EventManager.AdviceClosed", UpdateAdviceClosed);
    }

    private void UpdateWarehouseChange()
    {
        _updateWarehouseTime = Helpers.GetCurrentTime();
    }

    private void UpdateAdviceClosed()
    {
        _lastAdviceTime = Helpers.GetCurrentTime();
    }

    private void Update()
    {
        // Time is measured with Helpers.GetCurrentTime in both the stamps and this check, so the
        // timeouts are in its units.
        bool allowShowing = _lastAdviceTime + LAST_ADVICE_TIMEOUT < Helpers.GetCurrentTime();

        if (allowShowing)
        {
            bool warehouseAllowable = _updateWarehouseTime + UPDATE_WAREHOUSE_TIMEOUT < Helpers.GetCurrentTime();

            if (warehouseAllowable && CanShowAdvice())
            {
                Adviser.AdviceHolder nextAdvice = _adviser.GetAdvice();
                if (nextAdvice != null)
                {
                    GameManager.instance.GUI.ShowAdvicePanel(nextAdvice);
                    _currentAdvice = nextAdvice;
                }
            }
        }
    }

    private bool CanShowAdvice()
    {
        return !GameManager.instance.atFriendsFarm && !GameManager.instance.TutorialIsActive && !GameManager.instance.GUI.AnyWindowIsVisible() && !GameManager.instance.GUI.AnyPanelIsVisible();
    }

    public void TakeAdvice(Adviser.AdviceType adviceType, int buildingId = 0)
    {
        if (_currentAdvice == null)
        {
            return;
        }
        if (adviceType != _currentAdvice.adviceType)
        {
            return;
        }

        bool isConcreteBuildingAdvice = concreteBuildingAdvices.IndexOf(adviceType) > -1;
        // For example, GetProduct advice on building 12 ignores TakeAdvice(GetProduct, 7) but
        // accepts building id 12.
        if (isConcreteBuildingAdvice && _currentAdvice.adviceBuilding.userBuilding.id != buildingId)
        {
            return;
        }

        _lastAdviceTime = Helpers.GetCurrentTime();
        GameManager.instance.GUI.HideAdvicePanel(false);
    }
}
