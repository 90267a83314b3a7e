/*
 * Trash object cleared by paying its finalize tool cost. Clicking pulses it and opens the bottom
 * panel for that tool. Confirming collects the reward, charges the cost, plays the tool's sound,
 * adds and animates the reward, then removes the building and hides all panels.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrashBuilding : Building 
{
	public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick (fromSwype, swypeType, swypeItemId);
		PulseThisBuilding();

		List<BuildingFinalizeCostConfiguration> cutCost 		= GameConfiguration.GetBuildingFinalizeCost(userBuilding.building_id);
		List<BuildingFinalizeRewardConfiguration> finalizeReward = GameConfiguration.GetBuildingFinalizeReward(userBuilding.building_id);

		// The first cost entry's item id serves as the tool id. An empty cost list makes this
		// index throw before the panel opens.
		var finalizeToolId = cutCost [0].item_id;

		GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals (this ,finalizeToolId.ToString(), delegate {

			// The reward is added only inside the innermost callback, after both the collect and
			// the buy steps succeed.
			GameState.Instance.TryToCollect<BuildingFinalizeRewardConfiguration> (finalizeReward, "Trash", 0, delegate {					
				GameState.Instance.TryToBuy<BuildingFinalizeCostConfiguration>(cutCost, "Trash", userBuilding.building_id.ToString(), delegate {
					
					SoundPlayer.instance.PlayTrashSound(finalizeToolId);
					GameState.Instance.AddItems<BuildingFinalizeRewardConfiguration>(finalizeReward, "Trash", userBuilding.building_id);

					FlyingIcon.AnimateIcons<BuildingFinalizeRewardConfiguration> (finalizeReward, this.transform);

					RemoveBuilding();

					GameManager.instance.GUI.HideAllPanels(false);
				});
			}, false, false);
		});
	}
}
