using UnityEngine;

// On a building that redraws itself when finished: Finalize marks it finished and updates it at once.
public class FinalizableObject : MonoBehaviour
{
	public void Finalize()
	{
		Building building = GetComponent<Building>();
		building.userBuilding.status = UserBuilding.STATUS_FINALIZED;
		building.UpdateState();
	}
}
