using UnityEngine;

// The map's iso grid: its size in cells and the conversion between iso cells and the grid layer's plane,
// where a cell is a 2:1 diamond 1.44 wide and 0.72 high.
public static class Grid
{
	public const int LOCATION_X_SIZE = 80;
	public const int LOCATION_Y_SIZE = 80;

	const float HALF_WIDTH = 0.72f;
	const float HALF_HEIGHT = 0.36f;

	public static bool cellOnGrid(int x, int y)
	{
		return x >= 0 && x < LOCATION_X_SIZE && y >= 0 && y < LOCATION_Y_SIZE;
	}

	public static Vector2 isoToScr(Vector3 iso)
	{
		return new Vector2((iso.x - iso.y) * HALF_WIDTH, (iso.x + iso.y) * HALF_HEIGHT);
	}

	// Snaps to a cell: cell (x, y) takes the iso points above x - 1 up to x and above y - 1 up to y, so
	// isoToScr of a cell comes back as the same cell despite float error.
	public static Vector3 scrToIso(Vector3 screen)
	{
		float x = (screen.x / HALF_WIDTH + screen.y / HALF_HEIGHT) / 2;
		float y = (screen.y / HALF_HEIGHT - screen.x / HALF_WIDTH) / 2;
		return new Vector3(Mathf.CeilToInt(x - 0.01f), Mathf.CeilToInt(y - 0.01f), 0);
	}
}
