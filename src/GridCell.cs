// Cells of LocationController.girlMap the girl may walk on: free ground (GIRL_MAP_FREE) and the map's roads (GIRL_MAP_WALKABLE).
public enum GridCell
{
	Free = LocationController.GIRL_MAP_FREE,
	OwnAtCraft = LocationController.GIRL_MAP_WALKABLE
}
