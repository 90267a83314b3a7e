/*
 * Shows one of five building variants according to the user's level each time UpdateState runs,
 * and hides the other four.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class HouseBuilding : Building {
	private GameObject _building;
	private GameObject _building2;
	private GameObject _building3;
	private GameObject _building4;
	private GameObject _building5;

	public override void Awake() {
		base.Awake();

		// All five children must exist under ScaleObject, or Find returns null and the gameObject
		// access fails.
		_building = transform.Find("ScaleObject/Building").gameObject;
		_building2 = transform.Find("ScaleObject/Building2").gameObject;
		_building3 = transform.Find("ScaleObject/Building3").gameObject;
		_building4 = transform.Find("ScaleObject/Building4").gameObject;
		_building5 = transform.Find("ScaleObject/Building5").gameObject;
	}

	public override void UpdateState() {
		base.UpdateState();

		int level = GameState.Instance.getUserLevel();

		// Below level 6 the first variant shows, 6 to 9 the second, 10 to 14 the third, 15 to 19
		// the fourth, and 20 and up the fifth; level 12 shows Building3.
		if (level < 6) {
			_building.SetActive(true);
			_building2.SetActive(false);
			_building3.SetActive(false);
			_building4.SetActive(false);
			_building5.SetActive(false);
		} else if (level < 10) {
			_building2.SetActive(true);
			// Variants from the second onward restart their looping animation on track 0 on every
			// call; the first has no animation set here.
			_building2.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation", true);

			_building.SetActive(false);
			_building3.SetActive(false);
			_building4.SetActive(false);
			_building5.SetActive(false);
		} else if (level < 15) {
			_building3.SetActive(true);
			_building3.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation", true);

			_building.SetActive(false);
			_building2.SetActive(false);
			_building4.SetActive(false);
			_building5.SetActive(false);
		} else if (level < 20) {
			_building4.SetActive(true);
			_building4.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation", true);

			_building.SetActive(false);
			_building2.SetActive(false);
			_building3.SetActive(false);
			_building5.SetActive(false);
		} else {
			_building5.SetActive(true);
			_building5.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "animation", true);

			_building.SetActive(false);
			_building2.SetActive(false);
			_building3.SetActive(false);
			_building4.SetActive(false);
		}
	}
}
