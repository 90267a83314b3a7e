/*
 * Serializable seed planted in a building. Its finish time is fixed at construction, and IsReady
 * compares it with the current time.
 */
using System;

[Serializable]
public class UserSeed : BaseIdClass
{	
	public int userBuildingId;
	public int seedId;
	public int startTime;
	public int finishTime;
	
	public UserSeed(int buildingId, SeedConfiguration seed, int seedStartTime)
	{
		userBuildingId = buildingId;
		seedId = seed.id;
		startTime = seedStartTime;
		// Until Tutorial_01 is completed, every seed finishes 10 time units after its start
		// instead of after its grow_time: a start of 500 gives 510.
		if(GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01"))
		{
			finishTime = startTime + seed.grow_time;
		}
		else
		{
			finishTime = startTime + 10;
		}
	}

	public bool IsReady
	{
		// The seed counts as ready from exactly its finish time onward.
		get { return this.finishTime <= Helpers.GetCurrentTime(); }
	}
}
