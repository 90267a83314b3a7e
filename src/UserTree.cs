/*
 * Serializable growth state for a tree building. It starts at the current time, finishes after the
 * tree's grow time, and begins with a grow count of zero and not watered.
 */
using System;

[Serializable]
public class UserTree : BaseIdClass
{
	public int userBuildingId;
	public int startTime;
	public int finishTime;
	public int growCount;
	public bool isWatered;
	
	public UserTree(TreeBuilding tree)
	{
		userBuildingId = tree.userBuilding.id;
		startTime = Helpers.GetCurrentTime();
		finishTime = Helpers.GetCurrentTime() + tree.growTime;
		growCount = 0;
		isWatered = false;
	}
}
