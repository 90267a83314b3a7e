/*
 * Drives the dock's look, up to three boats and the GUI boat button. Awake caches three front/back
 * boat pairs and seven dock graphics. UpdateState picks the destroyed or repaired look from
 * tutorial progress; the repaired look sizes the pier to the level's boat_count and places bought
 * boats through RedrawBoats. Each boat's step lives in _shipStates. ChangeBoatState moves it
 * forward one step per call and tweens the back copy out on departure and the front copy in on
 * arrival.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

public class DockBuilding : Building
{
    /// <summary>
    /// Users below this level get the teaser window instead of DockWindow.
    /// </summary>
    public const int BOATS_LEVEL = 5;

    /// <summary>
    /// Index i in these lists matches the UserBoat whose index is i. The back copy is used while
    /// loading and departing, and the front copy while arriving and unloading.
    /// </summary>
    private List<GameObject> _shipsFront = new List<GameObject>();
    private List<GameObject> _shipsBack = new List<GameObject>();
    /// <summary>
    /// Holds one SHIP_STATE_* value per boat.
    /// </summary>
    private List<int> _shipStates = new List<int>();
    /// <summary>
    /// Passed to DOLocalMove as its duration, so each trip takes this many seconds whatever the
    /// distance.
    /// </summary>
    private const float BOAT_SPEED = 10f;
    /// <summary>
    /// Berth positions, read in Awake from each back copy.
    /// </summary>
    private List<KeyValuePair<float, float>> _shipsInitialPositions = new List<KeyValuePair<float, float>>();

    /// <summary>
    /// All three boats leave to and return from the same local point.
    /// </summary>
    private List<KeyValuePair<float, float>> _shipsAwayPositions = new List<KeyValuePair<float, float>>
    {
        new KeyValuePair<float, float>(11.77f, -4.65f),
        new KeyValuePair<float, float>(11.77f, -4.65f),
        new KeyValuePair<float, float>(11.77f, -4.65f)
    };

    /// <summary>
    /// Cycle: NOT_PLACED to WAITING_FOR_LOAD, then DISPATCHING, AWAY, ARRIVING, WAITING_FOR_UNLOAD,
    /// and back to WAITING_FOR_LOAD. Only RedrawBoats moves a boat out of NOT_PLACED.
    /// </summary>
    private const int SHIP_STATE_NOT_PLACED = -1;
    private const int SHIP_STATE_WAITING_FOR_LOAD = 0;
    private const int SHIP_STATE_DISPATCHING = 1;
    private const int SHIP_STATE_AWAY = 2;
    private const int SHIP_STATE_ARRIVING = 3;
    private const int SHIP_STATE_WAITING_FOR_UNLOAD = 4;

    /// <summary>
    /// DockOld is the destroyed look; Dock0 is always on once repaired, and the rest depend on the
    /// boat count.
    /// </summary>
    private GameObject _dockOld;
    private GameObject _dock0;
    private GameObject _dock1;
    private GameObject _dock1Plus;
    private GameObject _dock2;
    private GameObject _dock2Plus;
    private GameObject _dock3;

    private const int DOCK_STATE_DESTROYED = 0;
    private const int DOCK_STATE_REPAIRED = 1;
    /// <summary>
    /// Set by SetDestroyedState and SetStateBasedOnBoats.
    /// </summary>
    private int _dockState;

    void Awake()
    {
        // Children Boat1Front to Boat3Back must exist; both copies start hidden and unplaced.
        for (int i = 1; i <= 3; i++)
        {
            _shipsFront.Add(transform.Find("Boat" + i + "Front").gameObject);
            _shipsFront.Last().SetActive(false);
            _shipsBack.Add(transform.Find("Boat" + i + "Back").gameObject);
            _shipsBack.Last().SetActive(false);
            _shipStates.Add(SHIP_STATE_NOT_PLACED);
            _shipsInitialPositions.Add(new KeyValuePair<float, float>(_shipsBack.Last().transform.localPosition.x, _shipsBack.Last().transform.localPosition.y));
            // The front copy is moved to the back copy's berth x and y with z set to 0, so both
            // copies share the same starting point.
            _shipsFront.Last().transform.localPosition = new Vector3(_shipsBack.Last().transform.localPosition.x, _shipsBack.Last().transform.localPosition.y, 0);
        }
        
        _dockOld = transform.Find("DockOld").gameObject;
        _dock0 = transform.Find("Dock0").gameObject;
        _dock1 = transform.Find("Dock1").gameObject;
        _dock1Plus = transform.Find("Dock1+").gameObject;
        _dock2 = transform.Find("Dock2").gameObject;
        _dock2Plus = transform.Find("Dock2+").gameObject;
        _dock3 = transform.Find("Dock3").gameObject;
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // The dock counts as repaired once tutorial step Tutorial_17_2 is remembered or quest
        // Tutorial_17 is completed.
        if (GameState.Instance.RememberedTutorialsSteps.Contains("Tutorial_17_2") ||
            GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_17"))
        {
            SetStateBasedOnBoats(LevelConfiguration.getCurrentLevelConfiguration().boat_count);
        }
        else
        {
            SetDestroyedState();
        }
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        int currentLevel = GameState.Instance.getUserLevel();
        if (currentLevel >= BOATS_LEVEL)
        {
            GameManager.instance.GUI.showWindow("DockWindow");
        }
        else
        {
            GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_DOCK, () => { });
        }
    }

    public override void SetBuildingIndicator(bool isActive)
    {
        base.SetBuildingIndicator(isActive);

        // After the base call, the indicator is taken out of the DepthPositioner's renderers and
        // given a fixed sortingOrder, so depth updates no longer re-sort it.
        var dp = GetComponent<DepthPositioner>();
        dp.innerRenderers.Remove(indicator.GetComponent<MeshRenderer>());
        indicator.GetComponent<MeshRenderer>().sortingOrder = 32756;
    }

    public void RedrawBoats()
    {
        // Walks indices 0 to BoughtBoats-1 and takes the first UserBoat with that index. Only
        // boats still NOT_PLACED change, so calling this again leaves moving boats alone.
        for (int i = 0; i < GameState.Instance.BoughtBoats; i++)
        {
            UserBoat userBoat = (from boat in GameState.Instance.boatsHolder.list where boat.index == i select boat).ToList()[0];

            if (_shipStates[i] == SHIP_STATE_NOT_PLACED)
            {
                // waiting for load
                if (userBoat.start_time <= 0)
                {
                    _shipStates[i] = SHIP_STATE_WAITING_FOR_LOAD;
                    _shipsBack[i].SetActive(true);
                    _shipsFront[i].SetActive(false);
                    _shipsBack[i].GetComponent<SkeletonAnimation>().state.ClearTracks();
                    _shipsBack[i].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
                    _shipsBack[i].GetComponent<SkeletonAnimation>().skeleton.SetSkin("Boxes_x" + userBoat.cost.Count);
                    _shipsBack[i].GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
                }
                else
                {
                    // A sent boat with an empty result stays AWAY with both copies hidden. One
                    // with results waits at the berth as the idle front copy.
                    if (userBoat.result.Count == 0)
                    {
                        _shipStates[i] = SHIP_STATE_AWAY;
                    }
                    // returns
                    else
                    {
                        _shipStates[i] = SHIP_STATE_WAITING_FOR_UNLOAD;
                        _shipsBack[i].SetActive(false);
                        _shipsFront[i].SetActive(true);
                        _shipsFront[i].GetComponent<SkeletonAnimation>().state.ClearTracks();
                        _shipsFront[i].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each call moves the boat one step. Both transforms' tweens are killed first, without
    /// completing them, so an older tween cannot keep moving the boat or run its OnComplete.
    /// </summary>
    public void ChangeBoatState(int shipIndex)
    {
        // departure
        if (_shipStates[shipIndex] == SHIP_STATE_WAITING_FOR_LOAD)
        {
            _shipStates[shipIndex] = SHIP_STATE_DISPATCHING;
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "move", true);
            DOTween.Kill(_shipsFront[shipIndex].transform, false);
            DOTween.Kill(_shipsBack[shipIndex].transform, false);
            
            // Departure eases in toward the away point. Only reaching it sets AWAY, and a call
            // made before that skips straight to arriving.
            _shipsBack[shipIndex].transform.DOLocalMove(
                    new Vector3(_shipsAwayPositions[shipIndex].Key, _shipsAwayPositions[shipIndex].Value, 0),
                    BOAT_SPEED, false).SetEase(Ease.InQuad)
                .OnComplete(() => { _shipStates[shipIndex] = SHIP_STATE_AWAY; });
        }
        // arrive
        else if (_shipStates[shipIndex] == SHIP_STATE_DISPATCHING || _shipStates[shipIndex] == SHIP_STATE_AWAY)
        {
            // Arrival is also taken from DISPATCHING, so it can cut a departure short. The front
            // copy always restarts at the away point and eases out to the berth.
            _shipStates[shipIndex] = SHIP_STATE_ARRIVING;
            _shipsBack[shipIndex].SetActive(false);
            _shipsFront[shipIndex].SetActive(true);
            _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
            _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "move", true);
            
            DOTween.Kill(_shipsFront[shipIndex].transform, false);
            DOTween.Kill(_shipsBack[shipIndex].transform, false);
            _shipsFront[shipIndex].transform.localPosition = new Vector3(_shipsAwayPositions[shipIndex].Key, _shipsAwayPositions[shipIndex].Value, 0);
            
            _shipsFront[shipIndex].transform.DOLocalMove(
                    new Vector3(_shipsInitialPositions[shipIndex].Key, _shipsInitialPositions[shipIndex].Value, 0),
                    BOAT_SPEED, false).SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    _shipStates[shipIndex] = SHIP_STATE_WAITING_FOR_UNLOAD;
                    _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
                    _shipsFront[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
                });
        }
        else if (_shipStates[shipIndex] == SHIP_STATE_ARRIVING || _shipStates[shipIndex] == SHIP_STATE_WAITING_FOR_UNLOAD)
        {
            // From arriving or waiting for unload, the boat returns to loading. The back copy
            // snaps to the berth, and its box skin is rebuilt from the boat's current cost count.
            _shipStates[shipIndex] = SHIP_STATE_WAITING_FOR_LOAD;
            _shipsBack[shipIndex].SetActive(true);
            _shipsFront[shipIndex].SetActive(false);
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.ClearTracks();
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
            DOTween.Kill(_shipsFront[shipIndex].transform, false);
            DOTween.Kill(_shipsBack[shipIndex].transform, false);
            _shipsBack[shipIndex].transform.localPosition = new Vector3(_shipsInitialPositions[shipIndex].Key, _shipsInitialPositions[shipIndex].Value, 0);
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().skeleton.SetSkin("Boxes_x" + (from userBoat in GameState.Instance.boatsHolder.list where userBoat.index == shipIndex select userBoat).ToList()[0].cost.Count);
            _shipsBack[shipIndex].GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
        }
    }

    public void SetDestroyedState()
    {
        // Shows only DockOld and hides the GUI boat button.
        _dockState = DOCK_STATE_DESTROYED;
        _dockOld.SetActive(true);
        _dock0.SetActive(false);
        _dock1.SetActive(false);
        _dock1Plus.SetActive(false);
        _dock2.SetActive(false);
        _dock2Plus.SetActive(false);
        _dock3.SetActive(false);

        GameManager.instance.GUI.transform.Find("NormalMode/BottomGUI/BottomRightButtons/GUI_Boat_Button").gameObject.SetActive(false);
    }

    /// <summary>
    /// Example: boatNumber 1 shows Dock0 and Dock1; 2 shows Dock0, Dock1+ and Dock2; 3 or more
    /// shows Dock0, Dock1+, Dock2+ and Dock3. Values below 1 act like 1.
    /// </summary>
    public void SetStateBasedOnBoats(int boatNumber)
    {
        _dockState = DOCK_STATE_REPAIRED;
        _dockOld.SetActive(false);
        _dock0.SetActive(true);
        if (boatNumber > 1)
        {
            _dock1.SetActive(false);
            _dock1Plus.SetActive(true);

            if (boatNumber > 2)
            {
                _dock2.SetActive(false);
                _dock2Plus.SetActive(true);
                _dock3.SetActive(true);
            }
            else
            {
                _dock2.SetActive(true);
                _dock2Plus.SetActive(false);
                _dock3.SetActive(false);
            }
        }
        else
        {
            _dock1.SetActive(true);
            _dock1Plus.SetActive(false);
            _dock2.SetActive(false);
            _dock2Plus.SetActive(false);
            _dock3.SetActive(false);
        }
        // Boats are placed before the boat button is shown again.
        RedrawBoats();
        
        GameManager.instance.GUI.transform.Find("NormalMode/BottomGUI/BottomRightButtons/GUI_Boat_Button").gameObject.SetActive(true);
    }

    public override void setAlpha(float alpha)
    {
        // Fades only the seven dock graphics; the boats and the indicator keep their alpha.
        Helpers.SetAlpha(_dockOld.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock0.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock1.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock1Plus.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock2.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock2Plus.GetComponent<Renderer>(), alpha);
        Helpers.SetAlpha(_dock3.GetComponent<Renderer>(), alpha);
    }
}
