/*
 * Runs the game's scripted tutorials and the input locks that go with them. Start copies every
 * entry of _tutorials whose name is not yet in GameState's CompletedTutorials into
 * _activeTutorials, keeping list order. Process is then called again and again, including from the
 * truck on each state change. Each call lets every active tutorial advance, and finished ones are
 * recorded, tracked and retired. CanClick and IsSomethingBlocked read the public locker fields to
 * decide whether input may go through, and ResetLockerVariables lifts all of them at once.
 * IsQuestCompleted is the lookup other classes use to gate behaviour on a finished tutorial name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Engine
{
    /// <summary>
    /// These five fields are the input locks that ResetLockerVariables clears and CanClick and
    /// IsSomethingBlocked read; a null ClickableBuilding or ClickableGuiElement means no
    /// restriction of that kind.
    /// </summary>
    public bool ManualMapScrollDisabled;
    public bool ManualZoomDisabled;

    public bool ArrowIsPointing = false;

    public Building ClickableBuilding;
    public string ClickableGuiElement;
    public bool EverythingIsBlocked;

    public bool HasWorkingTutorials = false;

    public List<string> RememberedTutorialsStepsForSession = new List<string>();

    /// <summary>
    /// Names of tutorials allowed to run while GameManager reports the player at a friend's farm;
    /// Process skips every other active tutorial there.
    /// </summary>
    private List<string> _tutorialsActiveAtFriends = new List<string>()
    {
    };

    /// <summary>
    /// Order matters: Start keeps this order in _activeTutorials, so Process gives earlier
    /// tutorials the first chance in each call.
    /// </summary>
    private List<TutorialBase> _tutorials = new List<TutorialBase>()
    {
        new Tutorial_00(),
        new Tutorial_01(),
        new Tutorial_02(),
        new Tutorial_03(),
        new Tutorial_04(),
        new Tutorial_05(),
        new Tutorial_06(),
        new Tutorial_07(),
        new Tutorial_08(),
        new Tutorial_09(),
        new Tutorial_10(),
        new Tutorial_11(),
        new Tutorial_12(),
        new Tutorial_13(),
        new Tutorial_14(),
        new Tutorial_15(),
        new Tutorial_16(),
        new Tutorial_17(),
        new Tutorial_18(),
        new Tutorial_19(),
        new Tutorial_20(),
        new Tutorial_21(),
        new Tutorial_22(),
        new Tutorial_23(),
        new Tutorial_30()
    };

    private List<TutorialBase> _activeTutorials = new List<TutorialBase>();

    public void Start()
    {
        foreach (var tutorialBase in _tutorials)
        {
            // Completion is matched by Name, so a tutorial already recorded in CompletedTutorials
            // is never activated.
            if (!GameState.Instance.CompletedTutorials.Contains(tutorialBase.Name))
            {
                _activeTutorials.Add(tutorialBase);
            }
        }
    }

    public void Process()
    {
        var anyTutorialFinished = false;
        for (var i = 0; i < _activeTutorials.Count; i++)
        {
            if (GameManager.instance.atFriendsFarm && !_tutorialsActiveAtFriends.Contains(_activeTutorials[i].Name))
            {
                continue;
            }
            // A true return from the tutorial's Start marks it finished: it is recorded, tracked,
            // removed and the locks are cleared.
            if (_activeTutorials[i].Start())
            {
                anyTutorialFinished = true;
                HasWorkingTutorials = false;
                Debug.Log("Finish tutorial: " + _activeTutorials[i].Name);
                GameState.Instance.CompletedTutorials.Add(_activeTutorials[i].Name);
                AnalyticsProcessor.TrackTutorialCompletion(_activeTutorials[i].Name);
                _activeTutorials.RemoveAt(i);
                ResetLockerVariables();
                // Stepping back keeps the index on the element that slid into slot i; e.g. with
                // [A,B,C], A finishing at i=0 leaves i at -1, the loop raises it to 0 and B is
                // checked next.
                i--;
            }
        }
        if (anyTutorialFinished)
        {
            // Checked once per call, however many tutorials finished in it.
            RateMeWindow.CheckRateMeWindow();
        }

    }

    public void ResetLockerVariables()
    {
        ManualMapScrollDisabled = false;
        ManualZoomDisabled = false;
        ClickableBuilding = null;
        ClickableGuiElement = null;
        EverythingIsBlocked = false;
    }

    public bool CanClick(GameObject gameObject)
    {

        // Non-blockable buttons pass before any lock is checked, even EverythingIsBlocked.
        if (GameManager.instance.GUI.NonBlockableButtons.Contains(gameObject))
        {
            return true;
        }


        if (EverythingIsBlocked)
        {
            return false;
        }

        if (ClickableBuilding != null)
        {
            if (gameObject == null)
            {
                return false;
            }
            Building building = gameObject.GetComponent<Building>();


            if (building != null)
            {
                // Two plant beds count as the same target when both are empty or both hold the
                // same seedId, so any matching bed may be clicked, not only the chosen one.
                if (ClickableBuilding.userBuilding != null && building.userBuilding != null &&
                    ClickableBuilding.userBuilding.configuration != null && building.userBuilding.configuration != null && 
                    ClickableBuilding.userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_PLANT && 
                    building.userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_PLANT)
                {
                    var cuttingBed = ClickableBuilding as BedBuilding;
                    var clickedBed = building as BedBuilding;

                        if (cuttingBed != null && clickedBed != null)
                        {
                            if ((cuttingBed.seed == null && clickedBed.seed == null) ||
                                (cuttingBed.seed != null && clickedBed.seed != null &&
                                cuttingBed.seed.seedId == clickedBed.seed.seedId))
                            {
                                return true;
                            }
                        }
                }
                return building == ClickableBuilding;
            }
            return false;
        }

        if (ClickableGuiElement != null)
        {
            // The element is looked up by path under the GUI root on every call; if the path
            // resolves to nothing, every click is refused.
            var uiComponent = GameManager.instance.GUI.transform.Find(ClickableGuiElement);
            return uiComponent != null && gameObject == uiComponent.gameObject;
        }

        return true;
    }

    public bool IsSomethingBlocked()
    {
        return EverythingIsBlocked || ClickableBuilding != null || ClickableGuiElement != null;
    }

    public void FinishTutorial(TutorialBase tutorial)
    {
        if (_activeTutorials.Contains(tutorial))
        {
            _activeTutorials.Remove(tutorial);
            GameState.Instance.CompletedTutorials.Add(tutorial.Name);
            AnalyticsProcessor.TrackTutorialCompletion(tutorial.Name);
        }
    }

    public void FinishAllTutorials()
    {
        // Unlike Process, this records names without analytics tracking, and it also hides the
        // arrow, the panels and the tutorial popup.
        foreach (var activeTutorial in _activeTutorials)
        {
            GameState.Instance.CompletedTutorials.Add(activeTutorial.Name);
        }
        
        _activeTutorials.Clear();
        ResetLockerVariables();
        GameManager.instance.GUI.TutorialArrow.SetActive(false);
        GameManager.instance.GUI.HideAllPanels(true);
        GameManager.instance.GUI.HideTutorialPopup();
    }

    public bool IsQuestCompleted(string questName)
    {
        return GameState.Instance.CompletedTutorials.Contains(questName);
    }
}
