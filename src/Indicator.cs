/*
 * Shows a looping alert animation of one of two types, switches to its idle variant on completion,
 * and hides by deactivating the object.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class Indicator : MonoBehaviour {
	public static int EXCLAMATION_INDICATOR = 2;
	public static int MARK_INDICATOR = 1;

	private SkeletonAnimation animation;
	private int indicatorType;
	private bool indicatorIsShowing;

	private void Start () {
		InitAnimation();
	}

	private void InitAnimation () {
		// The lookup is lazy, so Show or Hide called before Start still finds the component.
		if (animation == null) {
			animation = GetComponent<SkeletonAnimation>();
		}
	}

	public void ShowExclamation () {
		indicatorType = EXCLAMATION_INDICATOR;
		ShowIndicator();
	}

	public void ShowMark () {
		indicatorType = MARK_INDICATOR;
		ShowIndicator();
	}

	private void ShowIndicator () {
		// While the indicator is already showing, further Show calls return here without
		// restarting the animation.
		if (indicatorIsShowing) {
			return;
		}

		InitAnimation();

		indicatorIsShowing = true;

		animation.skeleton.SetToSetupPose();
		animation.state.ClearTracks();
		gameObject.SetActive(true);
		animation.state.SetAnimation(0, "Alert" + indicatorType, true);
		// Removed first, so repeated show and hide keep a single handler.
		animation.state.Complete -= SetIdleIndicator;
		animation.state.Complete += SetIdleIndicator;
	}

	private void SetIdleIndicator (TrackEntry trackEntry=null) {
		// A completion that arrives after HideIndicator is ignored.
		if (!indicatorIsShowing) {
			return;
		}

		// The name is built from the type, so the exclamation settles into Alert2_idle.
		animation.state.SetAnimation(0, "Alert" + indicatorType + "_idle", false);
	}

	public void HideIndicator () {
		InitAnimation();
		indicatorIsShowing = false;
		gameObject.SetActive(false);
	}
}
