/*
 * Placement record for a starting building. The constructor copies the id, coordinates, rotation
 * and status from a UserBuilding and leaves ext_id at 0.
 */
using UnityEngine;

[System.Serializable]
public class StartBuildingConfiguration : BaseIdClass {
    public int building_id;

    public int x;
    public int y;
    public int rotation;
	public int status;
	public int ext_id;

    public StartBuildingConfiguration(UserBuilding building) {
        building_id = building.building_id;
        x = building.coords_x;
        y = building.coords_y;
        rotation = building.rotation;
		status = building.status;
    }
}
