/*
 * Opens the Lottery window on click, and switches its Spine animation between looping "idle" and
 * "ready" states.
 */
using Spine.Unity;
using UnityEngine;

public class LotteryBuilding : Building
{
	public const int SPIN_PRICE = 5;
	public const int STATE_IDLE = 1;
	public const int STATE_SHINING = 2;
	int _currentState = STATE_IDLE;

	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick(fromSwype, swypeType, swypeItemId);
		GameManager.instance.GUI.showWindow("Lottery");
	}

	public override void UpdateState()
	{
		base.UpdateState();

		// Ready when the ticket count reaches SPIN_PRICE (5) or LotteryPayed is set. _currentState
		// keeps the animation from restarting on every update.
		if (GameState.Instance.getItemCount(ItemConfiguration.ITEM_TICKET, false) >= SPIN_PRICE || GameState.Instance.LotteryPayed)
		{
			if (_currentState != STATE_SHINING)
			{
				// Looks for the Spine object under ScaleObject first, then directly under the
				// root.
				var spineObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
				spineObject.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ready", true);
				_currentState = STATE_SHINING;
			}
		} else
		{
			if (_currentState != STATE_IDLE)
			{
				var spineObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
				spineObject.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "idle", true);
				_currentState = STATE_IDLE;
			}
		}
	}
}
