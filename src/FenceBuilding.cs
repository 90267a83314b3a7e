/*
 * Fence segment that shows its left or right joining piece only when a building of the same sub
 * type stands two cells away in that direction. After updating its own joins it refreshes the
 * neighbouring fences, so joins on both sides of a link stay consistent.
 */
using UnityEngine;

public class FenceBuilding : Building 
{
	public GameObject leftFence;
	public GameObject rightFence;

	private Building topLeft;
	private Building topRight;
	private Building bottomLeft;
	private Building bottomRight;

	public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick (fromSwype, swypeType, swypeItemId);
		Debug.Log ("Fence click");
	}

	/// <summary>
	/// Neighbours are searched within the same group type at a distance of 2. (x, y-2) drives
	/// leftFence and (x+2, y) drives rightFence. The top neighbours at (x-2, y) and (x, y+2) have
	/// this fence as their own bottom-right and bottom-left neighbour, so they are refreshed too.
	/// Each refresh only moves further up the grid, so the chain ends at the last fence in that
	/// direction.
	/// </summary>
	public void updateBinds(){
		bottomLeft = GameManager.instance.location.GetBuildingOnPosition (userBuilding.coords_x, userBuilding.coords_y - 2, userBuilding.configuration.group_type);
		leftFence.SetActive (bottomLeft != null && bottomLeft.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type);

		bottomRight = GameManager.instance.location.GetBuildingOnPosition (userBuilding.coords_x + 2, userBuilding.coords_y, userBuilding.configuration.group_type);
		rightFence.SetActive (bottomRight != null && bottomRight.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type);

		topLeft = GameManager.instance.location.GetBuildingOnPosition (userBuilding.coords_x - 2, userBuilding.coords_y, userBuilding.configuration.group_type);
		if (topLeft != null && topLeft is FenceBuilding)
			(topLeft as FenceBuilding).updateBinds ();

		topRight = GameManager.instance.location.GetBuildingOnPosition (userBuilding.coords_x, userBuilding.coords_y + 2, userBuilding.configuration.group_type);
		if (topRight != null && topRight is FenceBuilding)
			(topRight as FenceBuilding).updateBinds ();

	}

	/// <summary>
	/// The cached neighbours come from the last updateBinds call and may differ from those at the
	/// current coordinates. Refreshing them first updates fences around the previous position
	/// before this fence recomputes its own joins.
	/// </summary>
	override public void updateBuilding(bool onCreate = false){

		if (topLeft != null && topLeft is FenceBuilding)
			(topLeft as FenceBuilding).updateBinds ();

		if (topRight != null && topRight is FenceBuilding)
			(topRight as FenceBuilding).updateBinds ();

		if (bottomLeft != null && bottomLeft is FenceBuilding)
			(bottomLeft as FenceBuilding).updateBinds ();

		if (bottomRight != null && bottomRight is FenceBuilding)
			(bottomRight as FenceBuilding).updateBinds ();

		updateBinds ();
	}

}
