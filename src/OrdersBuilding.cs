/*
 * Orders building shown in three visual stages driven by tutorial progress. The old building
 * appears before Tutorial_02, smoke appears after Tutorial_02 but before Tutorial_07, and the
 * finished building appears after that. The finished building's Spine skin shows how many orders
 * are payable or waiting. Clicking it forwards to the truck's click handler.
 */
using UnityEngine;
using System;
using Spine.Unity;
using System.Linq;

public class OrdersBuilding : Building
{
	private GameObject _buildingSmoke;
	private GameObject _buildingOld;
	private GameObject _building;

	/// <summary>
	/// Old building and smoke both start active; UpdateState then sets the stage that matches
	/// tutorial progress.
	/// </summary>
	private void Awake()
	{
		_building = transform.Find("ScaleObject/Building").gameObject;
		_buildingOld = transform.Find("ScaleObject/BuildingOld").gameObject;
		_buildingSmoke = transform.Find("ScaleObject/BuildingSmoke").gameObject;
		_building.SetActive(false);
		_buildingOld.SetActive(true);
		_buildingSmoke.SetActive(true);
	}
		
	public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick (fromSwype, swypeType, swypeItemId);
		GameManager.instance.Truck.OnClick(false);
	}

	public override void UpdateState()
	{
		base.UpdateState();

		// A stage counts as reached once its tutorial step is remembered or the whole quest is
		// completed.
		if (GameState.Instance.RememberedTutorialsSteps.Contains("Tutorial_02_2")
			|| GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_02"))
		{
			if (GameState.Instance.RememberedTutorialsSteps.Contains("Tutorial_07_1")
				|| GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_07"))
			{
				if (_buildingOld.activeSelf || _buildingSmoke.activeSelf)
				{
					_building.SetActive(true);
					_buildingOld.SetActive(false);
					_buildingSmoke.SetActive(false);
				}
				_building.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
				// Counts active orders (finish not -1 and cancel_finish_time 0) whose cost the
				// player already holds in items.
				var notFinished = GameState.Instance.ordersHolder.list.Count(
						order => order.finish != -1 
						&& order.cancel_finish_time == 0
						&& GameState.Instance.HasItems<UserOrderCost>(order.cost)
				);

				var orders = GameState.Instance.ordersHolder.list.Count(order => order.finish != -1 && order.cancel_finish_time == 0);

				// Skin names are built from the counts. For example, 2 payable orders give
				// "Ready2"; no payable but 3 active orders give "Wait3"; otherwise "default" is
				// used.
				if (notFinished > 0)
				{
					_building.GetComponent<SkeletonAnimation>().skeleton.SetSkin("Ready" + notFinished);
				}
				else if (orders > 0)
				{
					_building.GetComponent<SkeletonAnimation>().skeleton.SetSkin("Wait" + orders);
				} 
				else
				{
					_building.GetComponent<SkeletonAnimation>().skeleton.SetSkin("default");
				}
				// The pose is reset again after the skin change, so slots take the new skin's
				// setup attachments.
				_building.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
			}
			else
			{
				_buildingSmoke.SetActive(true);
				_buildingOld.SetActive(false);
				_building.SetActive(false);
			}
		}
		else
		{
			_buildingOld.SetActive(true);
			_buildingSmoke.SetActive(false);
			_building.SetActive(false);
		}
	}
}
