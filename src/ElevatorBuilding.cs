/*
 * Building whose Spine animation shows the elevator lowered or half raised, depending on whether
 * quest "Tutorial_22" is completed. On click it opens the "TeaserDungeon" window once the user
 * level reaches ELEVATOR_HALF_UP_LEVEL. AnimateUp plays the one-shot raise.
 */
using Spine.Unity;
using UnityEngine;

public class ElevatorBuilding : Building
{
	public const int ELEVATOR_HALF_UP_LEVEL = 6;
	public const int ELEVATOR_LEVEL = 8;

	public override void Start()
	{
		if (GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_22"))
		{
			// The Spine object may sit under ScaleObject or directly under the building. The first
			// path found is used.
			var spineObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
			// The pose is reset and the tracks cleared before setting the looping idle, so no
			// earlier animation carries over.
			spineObject.gameObject.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
			spineObject.gameObject.GetComponent<SkeletonAnimation>().state.ClearTracks();
			spineObject.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "HalfUpIdle", true);
		}
		else
		{
			var spineObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
			spineObject.gameObject.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
			spineObject.gameObject.GetComponent<SkeletonAnimation>().state.ClearTracks();
			spineObject.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "DownIdle", true);
		}
	}

	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick(fromSwype, swypeType, swypeItemId);

		var level = GameState.Instance.getUserLevel();
		// For example, level 6 or higher opens the window; at level 5 only the base click handling
		// runs.
		if (level >= ELEVATOR_HALF_UP_LEVEL)
			GameManager.instance.GUI.showWindow("TeaserDungeon");
	}

	public void AnimateUp()
	{
		var spineObject = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
		spineObject.gameObject.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
		spineObject.gameObject.GetComponent<SkeletonAnimation>().state.ClearTracks();
		// The final false plays the raise once instead of looping it.
		spineObject.gameObject.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "HalfUp", false);
	}
}
