/*
 * Drives the order-delivery truck through a ten-state cycle: waiting empty, loading, driving off,
 * staying away, returning, waiting with the payload, unloading, turning round and settling back to
 * empty. Each change goes through SetState, which starts the matching Spine animation or DOTween
 * move. The loading, moving-up, unloading, rotating and moving-down steps advance when their
 * animation's Complete event calls IncrementState. The away trip advances from tween callbacks and
 * a coroutine instead. SendAway starts a delivery, a click on the waiting truck collects the
 * reward and unloads it, and every SetState call ends by running the tutorial engine.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Spine;
using Spine.Unity;

public class Truck : Building
{
    #region Constants

    /// <summary>
    /// FLIGHT_SPEED is passed as the tween duration in seconds for both the outbound and the return
    /// move; AWAY_TIME is the wait in seconds between them.
    /// </summary>
    private const float FLIGHT_SPEED = 3f;
    private const float AWAY_TIME = 1;

    /// <summary>
    /// The states must stay consecutive: IncrementState adds one and wraps from STATE_MOVING_DOWN
    /// back to STATE_EMPTY.
    /// </summary>
    private const int STATE_EMPTY = 1;
    private const int STATE_LOADING = 2;
    private const int STATE_MOVING_UP = 3;
    private const int STATE_MOVING_OUT = 4;
    private const int STATE_OUT = 5;
    private const int STATE_RETURNING = 6;
    private const int STATE_IDLE_WITH_PAYLOAD = 7;
    private const int STATE_UNLOADING = 8;
    private const int STATE_ROTATING = 9;
    private const int STATE_MOVING_DOWN = 10;

    #endregion

    private void Awake()
	{
		GameManager.instance.Truck = this;
		_truckOld = transform.Find("TruckOld").gameObject;
		_animation = transform.Find("animation").gameObject.GetComponent<SkeletonAnimation>();
		_startPosition = transform.localPosition;
	}

	public override void Start()
	{
		// An order whose finish is -1 is treated as loaded, so the truck starts parked with the
		// first such order, resuming in the waiting-with-payload state rather than mid-trip.
		var loadedOrders = GameState.Instance.ordersHolder.list.Where(userOrder => userOrder.finish == -1).ToList();
		if (loadedOrders.Count > 0)
		{
			_currentState = STATE_IDLE_WITH_PAYLOAD;
			_loadedOrder = loadedOrders[0];
		}
		else
		{
			_currentState = STATE_EMPTY;
		}
		SetState(_currentState);
		UpdateState();
	}

	public override void Update()
	{
		GetComponent<DepthPositioner>().updatePositions();
		// Until Tutorial_15 is completed, the camera follows the truck each frame while it drives
		// out or back.
		if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_15"))
		{
			if (_currentState == STATE_MOVING_OUT || _currentState == STATE_RETURNING)
			{
				GameManager.instance.background.MoveToPosition(transform.parent.TransformPoint(transform.localPosition));
			}
		}
	}

	public override void UpdateState()
	{
		base.UpdateState();

		// The old truck is shown until Tutorial_07 is completed or its step Tutorial_07_1 is
		// remembered; while it is shown, OnClick ignores clicks.
		if (GameState.Instance.RememberedTutorialsSteps.Contains("Tutorial_07_1") ||
			GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_07"))
		{
			_truckOld.SetActive(false);
			_animation.gameObject.SetActive(true);
		}
		else
		{
			_truckOld.SetActive(true);
			_animation.gameObject.SetActive(false);
		}
	}

	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		if (_truckOld.activeSelf)
		{
			return;
		}
		// While an unload callback is pending, only swipe clicks get through.
		if (_unloadCallback != null && !fromSwype)
		{
			return;
		}

		if (IsWaitingForUnLoading())
		{
			GameState.Instance.GetOrderReward(_loadedOrder, transform);
			UnloadTruck();
			_loadedOrder = null;
			// Blocks the next order for 5000 ms, that is, five seconds from now.
			GameManager.instance.GUI.Windows["Orders"].GetComponent<OrdersWindow>().SetNextOrderAvailabilityTime(Helpers.GetCurrentTimeInMilliseconds() + 5000);
			GameManager.instance.GUI.UpdateIndicators();
		}
		else
		{
			GameManager.instance.GUI.showWindow("Orders");
		}
	}

	public bool IsWaitingForLoading()
	{
		return _currentState == STATE_EMPTY;
	}

	public bool IsWaitingForUnLoading()
	{
		return _currentState == STATE_IDLE_WITH_PAYLOAD;
	}

	public bool IsAway()
	{
		return _currentState != STATE_EMPTY && _currentState != STATE_IDLE_WITH_PAYLOAD;
	}

	public void SendAway(UserOrder order)
	{
		_loadedOrder = order;
		IncrementState();
		// Refreshes the first desk building; GetBuildingsByType must return at least one entry, or
		// the [0] index throws.
		GameManager.instance.location.PlacedBuildings[GameState.Instance.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].UpdateState();
	}

	public void UnloadTruck()
	{
		IncrementState();
	}



	public void SetOnTruckUnload(System.Action callback)
	{
		_unloadCallback = callback;
	}

	#region Private methods

	private void SetState(int state)
	{
		switch (state)
		{
			case STATE_EMPTY:
                SoundPlayer.instance.StopWaitTruck();
				_animation.state.Complete -= IncrementState;
				_animation.state.ClearTracks();
				// The load animation is set and frozen at its start with TimeScale 0;
				// STATE_LOADING resumes it at scale 1 instead of setting a new one.
				_animation.state.SetAnimation(0, "load_front_product", false);
				_animation.state.Update(0.0001f);
				_animation.state.TimeScale = 0;
				if (_unloadCallback != null)
				{
					_unloadCallback();
					_unloadCallback = null;
				}
				break;
			case STATE_LOADING:
                SoundPlayer.instance.PlayTruckStart();
				_animation.state.TimeScale = 1;
				_animation.state.Update(0.0001f);
				// From here the Complete event advances the state, so the end of the load and of
				// the up animation each trigger the next step; STATE_MOVING_OUT unsubscribes.
				_animation.state.Complete += IncrementState;
				break;
			case STATE_MOVING_UP:
				_animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "up_front_product", false);
				_animation.state.Update(0.0001f);
				break;
			case STATE_MOVING_OUT:
                SoundPlayer.instance.PlayTruckGo();
                _animation.state.Complete -= IncrementState;
                _animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "idle_front_product", true);
				_animation.state.Update(0.0001f);
				TweenSettingsExtensions.SetEase(transform.DOLocalMove(new Vector3(0.59f, -18f, 0f), FLIGHT_SPEED), Ease.InCubic).OnComplete(() =>
				{
					// Bumps to STATE_OUT directly, without SetState, so no animation changes; the
					// coroutine calls IncrementState after AWAY_TIME to start the return.
					_currentState++;
					GameManager.instance.TutorialEngine.Process();
					StartCoroutine(CountDownReturnTruck());
				});
				break;
			case STATE_RETURNING:
                SoundPlayer.instance.PlayTruckFinish();
				_animation.skeleton.SetToSetupPose();
				_animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "idle_back_money", true);
				_animation.state.Update(0.0001f);
				TweenSettingsExtensions.SetEase(transform.DOLocalMove(_startPosition, FLIGHT_SPEED), Ease.OutCubic).OnComplete(() =>
				{
                    SoundPlayer.instance.PlayTruckWait();
                    // Moves to STATE_IDLE_WITH_PAYLOAD without SetState, since the idle_back_money
                    // loop is already playing.
                    _currentState++;
					GameManager.instance.TutorialEngine.Process();
					GameManager.instance.GUI.UpdateIndicators();
				});
				break;
			case STATE_IDLE_WITH_PAYLOAD:
                SoundPlayer.instance.PlayTruckWait();
				_animation.skeleton.SetToSetupPose();
				_animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "idle_back_money", true);
				_animation.state.Update(0.0001f);
				break;
			case STATE_UNLOADING:
				_animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "unload_back_money", false);
				_animation.state.Update(0.0001f);
				// This subscription carries unloading, rotating and moving down; STATE_EMPTY
				// removes it and then fires any pending unload callback once.
				_animation.state.Complete += IncrementState;
				break;
			case STATE_ROTATING:
				_animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "rotate_back-front", false);
				_animation.state.Update(0.0001f);
				break;
			case STATE_MOVING_DOWN:
				_animation.state.ClearTracks();
				_animation.state.SetAnimation(0, "down_front", false);
				_animation.state.Update(0.0001f);
				break;
			default:
				break;
		}
		GameManager.instance.TutorialEngine.Process();
	}

	/// <summary>
	/// The optional TrackEntry parameter lets this method be subscribed to the Spine Complete event
	/// as well as called directly.
	/// </summary>
	private void IncrementState(TrackEntry trackEntry = null)
	{
		if (_currentState >= STATE_MOVING_DOWN)
		{
			_currentState = STATE_EMPTY;
		} else
		{
			_currentState++;
		}

		SetState(_currentState);
	}

	private IEnumerator CountDownReturnTruck()
	{
		yield return new WaitForSeconds(AWAY_TIME);
		IncrementState();
	}

    #endregion

    #region Fields

    private GameObject _truckOld;
    private SkeletonAnimation _animation;

	private int _currentState;
	private Vector3 _startPosition;
	private UserOrder _loadedOrder;
	private System.Action _unloadCallback;

    #endregion
}
