/*
 * Tracks which grid cells are blocked or taken so things can be placed, keeps the walkability grid
 * girlMap, and creates building and extension objects on the grid. fillBlockCells loads terrain
 * codes from the location JSON into blockedCells and girlMap. placeBuildings, placeExtensions and
 * placeNewBuilding then instantiate prefabs and mark their footprints through occupyMapArea, which
 * records cells in takenMap, takenRoadMap or extensionMap by cell type. cellIsFree, areaIsFree and
 * getFreeArea read these maps together, so a spot is free only when the terrain, its own layer and
 * the extension layer all allow it.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System.Linq;
using System;


public class LocationController
{
	/// <summary>
	/// Top-left grid cells of the extensions. Index i belongs to extension id i + 1, so the 57
	/// entries cover ids 1 to 57, and reordering them changes which extension sits where.
	/// </summary>
	public List<Vector2> extensionPositions = new List<Vector2> {
		new Vector2 (0, 18),new Vector2 (7, 18),new Vector2 (14, 18),new Vector2 (21, 18),
		new Vector2 (0, 25),new Vector2 (7, 25),new Vector2 (14, 25),new Vector2 (21, 25),new Vector2 (28, 25),
		new Vector2 (0, 32),new Vector2 (7, 32),new Vector2 (14, 32),new Vector2 (21, 32),new Vector2 (28, 32),
		new Vector2 (0, 39),new Vector2 (7, 39),new Vector2 (14, 39),new Vector2 (21, 39),new Vector2 (28, 39),new Vector2 (63, 39),
		new Vector2 (0, 46),new Vector2 (7, 46),new Vector2 (14, 46),new Vector2 (21, 46),new Vector2 (28, 46),new Vector2 (35, 46),new Vector2 (42, 46),new Vector2 (49, 46),new Vector2 (56, 46),new Vector2 (63, 46),
		new Vector2 (0, 53),new Vector2 (7, 53),new Vector2 (14, 53),new Vector2 (21, 53),new Vector2 (28, 53),new Vector2 (35, 53),new Vector2 (42, 53),new Vector2 (49, 53),new Vector2 (56, 53),new Vector2 (63, 53),
		new Vector2 (0, 60),new Vector2 (7, 60),new Vector2 (14, 60),new Vector2 (21, 60),new Vector2 (28, 60),new Vector2 (35, 60),new Vector2 (42, 60),new Vector2 (49, 60),new Vector2 (56, 60),new Vector2 (63, 60),
		new Vector2 (   7, 67),new Vector2 (14, 67),new Vector2 (21, 67),new Vector2 (28, 67),
		                      						new Vector2 (49, 67),new Vector2 (56, 67),new Vector2 (63, 67)
	};
	private List<Vector2> girlWalkablePoints = new List<Vector2>();
	/// <summary>
	/// Layer selectors for occupyCell, freeCell and cellIsFree. Buildings and roads are kept in
	/// separate maps, so a road cell does not stop a building check and a building cell does not
	/// stop a road check.
	/// </summary>
	public const int CELL_TYPE_BUILDING = 1;
	public const int CELL_TYPE_ROAD = 2;
	public const int CELL_TYPE_EXTENSION = 3;

	/// <summary>
	/// Values stored in girlMap. A new int array starts all zero, which is GIRL_MAP_FREE.
	/// </summary>
	public const int GIRL_MAP_FREE = 0;
	public const int GIRL_MAP_BLOCKED = 1;
	public const int GIRL_MAP_WALKABLE = 2;

	private JSONNode userLocation;
	/// <summary>
	/// Each map sends column x to the list of occupied y values in that column, and a missing key
	/// means nothing is recorded there. blockedCells holds terrain from the location JSON; the
	/// other three hold placed footprints, one map per layer.
	/// </summary>
	public Dictionary<int, List<int>> blockedCells = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> takenMap = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> takenRoadMap = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> extensionMap = new Dictionary<int, List<int>>();
	public int[,] girlMap = new int[Grid.LOCATION_X_SIZE, Grid.LOCATION_Y_SIZE];
	
	public List<GameObject> buildings = new List<GameObject>();
	public List<GameObject> extensions = new List<GameObject>();
	
	/// <summary>
	/// Links each saved building record to its scene component. Dictionary.Add in placeBuildings
	/// requires that each UserBuilding is added only once.
	/// </summary>
	public Dictionary<UserBuilding, Building> PlacedBuildings = new Dictionary<UserBuilding, Building>();


	/// <summary>
	/// The parsed JSON is indexed [x][y] with string values. Codes "1", "2" and "3" all block a
	/// cell for placement, and "2" also marks it walkable on girlMap.
	/// </summary>
	public void fillBlockCells()
	{
		userLocation = JSON.Parse(GameManager.instance.userLocationJson.text);
		for (var x = 0; x < Grid.LOCATION_X_SIZE; x++)
			for (var y = 0; y < Grid.LOCATION_Y_SIZE; y++)
		{
			string m = userLocation[x][y];
			if (new string[] {"1","2","3"}.Contains(m))
			{
				if (!blockedCells.ContainsKey(x))
				{
					blockedCells[x] = new List<int>();
				}
				blockedCells[x].Add(y);

				var isWalkableRoad = (m == "2");
				if (isWalkableRoad)
				{
					girlMap[x, y] = GIRL_MAP_WALKABLE;
				}

				// Columns past 62 inside the game area are set blocked after the walkable write,
				// so blocked wins. For example, a "2" cell at (63, 10) ends as GIRL_MAP_BLOCKED.
				// Only cells with codes 1 to 3 reach this step.
				var isUnusedArea = x > 62;
				if (InGameArea(x, y))
				{
					if (isUnusedArea)
					{
						girlMap[x, y] = GIRL_MAP_BLOCKED;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Creates a scene object for each saved building in GameState, occupies its footprint, and
	/// registers it in PlacedBuildings before calling OnCreateBuilding.
	/// </summary>
	public void placeBuildings()
	{
		foreach (UserBuilding userBuilding in GameState.Instance.buildingsHolder.list)
		{
			BuildingConfiguration configuration = GameConfiguration.GetBuilding(userBuilding.building_id);
			// Uses the configured image when such a prefab exists. Otherwise it falls back to a
			// prefab chosen by type, and to "fc_21" for any type the switch does not list.
			var prefabName = "fc_21";
			if (GameManager.instance.buildings.ContainsKey(configuration.image))
			{
				prefabName = configuration.image;
			}
			else
			{
				switch(configuration.type)
				{
				case BuildingConfiguration.BUILDING_TYPE_DECOR:
				case BuildingConfiguration.BUILDING_TYPE_FENCE:
				case BuildingConfiguration.BUILDING_TYPE_ROAD:
				case BuildingConfiguration.BUILDING_TYPE_ROAD_CUSTOM:
					prefabName = "dc_topiary1";
					break;
				case BuildingConfiguration.BUILDING_TYPE_TRASH:
					prefabName = "trsh_3";
					break;
				case BuildingConfiguration.BUILDING_TYPE_ANIMALS:
					prefabName = "fc_5";
					break;
				}
			}

			GameObject buildingObject = GameObject.Instantiate(GameManager.instance.buildings[prefabName]);
			Building b = buildingObject.GetComponent<Building>();
			b.userBuilding = userBuilding;
			buildingObject.name = userBuilding.id.ToString() + " " + prefabName;
			buildingObject.transform.parent = GameManager.instance.background.gridLayer.transform;
			GameObject leftCorner = buildingObject.transform.Find("LeftCorner").gameObject;
			// Converts the grid cell to grid-layer space and then to world space. Subtracting the
			// LeftCorner child's local offset puts that child, not the pivot, on the saved cell.
			buildingObject.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint(Grid.isoToScr(new Vector2(
				userBuilding.coords_x, userBuilding.coords_y)))-leftCorner.transform.localPosition;
			
			var cellType = BuildingConfiguration.isRoad(configuration.type) ? LocationController.CELL_TYPE_ROAD : LocationController.CELL_TYPE_BUILDING;
			occupyMapArea(new Vector2(userBuilding.coords_x, userBuilding.coords_y),b.sizeX,b.sizeY, cellType);

			// Saved coordinates may lie outside the grid. Trash placed there loses its collider,
			// except in start-map edit mode.
			bool isOutOfVisibleZone = (userBuilding.coords_x < 0) || (userBuilding.coords_y < 0) 
				|| (userBuilding.coords_x >= Grid.LOCATION_X_SIZE) 
					|| (userBuilding.coords_y >= Grid.LOCATION_Y_SIZE);
			if (isOutOfVisibleZone && userBuilding.configuration.type == BuildingConfiguration.BUILDING_TYPE_TRASH 
			    && GameManager.instance.GUI.currentGameMode != MainGUI.MODE_STARTMAP_EDIT)
			{
				buildingObject.GetComponent<PolygonCollider2D>().enabled = false;
			}

			buildings.Add(buildingObject); 
			GameManager.instance.location.PlacedBuildings.Add(b.userBuilding, b);
			b.OnCreateBuilding();
		}
	}
	
	/// <summary>
	/// Only draws the grid from the location JSON; blockedCells and girlMap stay as they are.
	/// </summary>
	public void drawGrid()
	{
		userLocation = JSON.Parse(GameManager.instance.userLocationJson.text);
		GameManager.instance.background.gridLayer.GetComponent<GridController>().drawGrid(userLocation);
	}
	
	/// <summary>
	/// Skips extensions whose user record exists and is ready, so their cells are never written to
	/// extensionMap. Missing or unready records still get an object.
	/// </summary>
	public void placeExtensions()
	{
		for (int i = 0; i < extensionPositions.Count; i++)
		{
			int extensionId = i + 1;
			UserExtension userExtension = GameState.Instance.GetUserExtension(extensionId);
			if (userExtension != null && userExtension.isReady)
				continue;
			
			Vector2 extensionCoords = extensionPositions[i];
			GameObject extensionObject = GameObject.Instantiate(GameManager.instance.buildings["ext"]);
			Extension extension = extensionObject.GetComponent<Extension>();
			extension.id = extensionId;
			extension.coordX = (int)extensionCoords.x;
			extension.coordY = (int)extensionCoords.y;
			extensionObject.name = extensionId.ToString() + " ext";
			extension.userExtension = userExtension;

			extensionObject.transform.parent = GameManager.instance.background.gridLayer.transform;
			GameObject leftCorner = extensionObject.transform.Find("LeftCorner").gameObject;
			extensionObject.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint(Grid.isoToScr(new Vector2(
				extensionCoords.x, extensionCoords.y)))-leftCorner.transform.localPosition;
			
			// The extension layer makes cellIsFree reject these cells for buildings and roads
			// alike, and it also blocks girlMap.
			occupyMapArea(extensionCoords, ExtensionConfiguration.EXTENSION_SIZE, ExtensionConfiguration.EXTENSION_SIZE, LocationController.CELL_TYPE_EXTENSION);
			extension.SetBuildingsClickable(false);
			extensions.Add(extensionObject);
		}
	}
	
	/// <summary>
	/// The default isoPoint (0, 0) means "choose automatically", so a request for cell (0, 0) takes
	/// the same path. The new UserBuilding is built from the chosen cell.
	/// </summary>
	public GameObject placeNewBuilding(BuildingConfiguration buildingConfiguration, Vector2 isoPoint = default(Vector2))
	{
		GameObject buildingObject = GameObject.Instantiate(GameManager.instance.buildings[buildingConfiguration.image]);
		buildingObject.transform.parent = GameManager.instance.background.gridLayer.transform;
		Building building = buildingObject.GetComponent<Building>();
		
		if (isoPoint == default(Vector2))
		{
			Vector2 center = getCenterScreenCell();
			// Searches outward from the screen-centre cell for a footprint that is free in this
			// building's layer.
			Vector2 freeArea = GameManager.instance.location.getFreeArea((int)center.x,(int)center.y, building.sizeX, building.sizeY, LocationController.cellType(buildingConfiguration.type));
			// Until quest "Tutorial_11" is completed, the search result is replaced by the fixed
			// cell (53, 16).
			if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_11"))
			{
				freeArea = new Vector2(53, 16);
			}

			// getFreeArea returns Vector2.zero when it finds nothing. In that case the centre cell
			// is used without checking it.
			isoPoint = freeArea != Vector2.zero ? freeArea : center;
		}

		GameObject leftCorner = buildingObject.transform.Find("LeftCorner").gameObject;
		buildingObject.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint(Grid.isoToScr(isoPoint))-leftCorner.transform.localPosition;
		UserBuilding userBuilding = new UserBuilding(buildingConfiguration, (int)isoPoint.x, (int)isoPoint.y);
		building.userBuilding = userBuilding;
		var cellType = BuildingConfiguration.isRoad(buildingConfiguration.type) ? LocationController.CELL_TYPE_ROAD : LocationController.CELL_TYPE_BUILDING;
		occupyMapArea(isoPoint,building.sizeX,building.sizeY, cellType);
		buildings.Add(buildingObject);
		GameManager.instance.background.MoveToPosition(buildingObject.transform.parent.TransformPoint(buildingObject.transform.localPosition), float.NaN);
		
		return buildingObject;
	}
	
	/// <summary>
	/// Negates the grid layer's world position and converts it to a grid cell with scrToIso.
	/// </summary>
	public Vector2 getCenterScreenCell()
	{
		return (Vector2)Grid.scrToIso(-GameManager.instance.background.gridLayer.transform.position);	
	}
	
	/// <summary>
	/// Occupies the sizeX by sizeY rectangle whose low corner is position, in the layer chosen by
	/// cellType. Cells outside the grid are still recorded.
	/// </summary>
	public void occupyMapArea(Vector2 position, int sizeX, int sizeY, int cellType)
	{
		for (int i = (int)position.x; i < (int)position.x+sizeX; i++)
			for (int j = (int)position.y; j < (int)position.y+sizeY; j++)
		{
			GameManager.instance.location.occupyCell(i,j, cellType);

			if (InGameArea(i, j) && cellType == LocationController.CELL_TYPE_EXTENSION)
			{
				girlMap[i, j] = LocationController.GIRL_MAP_BLOCKED;
			}
			// Buildings block girlMap everywhere except their first column and first row. For a 3
			// by 3 building at (10, 10), cells 11 to 12 on both axes become blocked, and the five
			// cells with x = 10 or y = 10 keep their value. Roads never change girlMap here.
			if (InGameArea(i, j) && cellType == LocationController.CELL_TYPE_BUILDING 
			    && i != (int)position.x && j != (int)position.y)
			{
				girlMap[i, j] = LocationController.GIRL_MAP_BLOCKED;
			}
		}
	}
	
	/// <summary>
	/// Frees the rectangle in the given layer. For buildings and extensions, every in-area cell of
	/// the rectangle is reset to GIRL_MAP_FREE.
	/// </summary>
	public void freeMapArea(Vector2 position, int sizeX, int sizeY, int cellType)
	{
		for (int i = (int)position.x; i < (int)position.x+sizeX; i++)
			for (int j = (int)position.y; j < (int)position.y+sizeY; j++)
		{
			GameManager.instance.location.freeCell(i,j, cellType);
			if (InGameArea(i, j))
			{
				if (cellType == LocationController.CELL_TYPE_BUILDING || cellType == LocationController.CELL_TYPE_EXTENSION)
				{
					girlMap[i, j] = LocationController.GIRL_MAP_FREE;
				}
			}
		}
	}
	
	/// <summary>
	/// A cell is free when it is on the grid, is not terrain, is not taken in the requested layer
	/// and is not under an extension. Only CELL_TYPE_BUILDING and CELL_TYPE_ROAD select a layer map
	/// here.
	/// </summary>
	public bool cellIsFree(int x, int y, int cellType)
	{
		Dictionary<int, List<int>> map = null;
		if (cellType == CELL_TYPE_BUILDING)
		{
			map = takenMap;
		} else if (cellType == CELL_TYPE_ROAD)
		{
			map = takenRoadMap;
		}

		if (x < 0 || x >= Grid.LOCATION_X_SIZE 
		    || y < 0 || y >= Grid.LOCATION_Y_SIZE
		    || blockedCells.ContainsKey(x) && blockedCells[x].IndexOf(y) != -1
			|| map.ContainsKey(x) && map[x].IndexOf(y) != -1
			|| extensionMap.ContainsKey(x) && extensionMap[x].IndexOf(y) != -1
			)
		{
			return false;
		}
		else
		{
			return true;
		}

	}
	
	/// <summary>
	/// Walks a square spiral starting at (x, y). It returns the first cell whose whole area is on
	/// the grid and free, or Vector2.zero.
	/// </summary>
	public Vector2 getFreeArea(int x, int y, int sizeX, int sizeY, int cellType)
	{
		Vector2 direction = new Vector2(1,0); // 4 possible directions
		var freeAreaFound = false;
		var variants = new List<string>();
		// Ends after X*Y + 1 positions have been recorded, so the loop always terminates.
		while (variants.Count <= Grid.LOCATION_X_SIZE*Grid.LOCATION_Y_SIZE)
		{
			var currentPositionFine = Grid.cellOnGrid(x, y);
			if (currentPositionFine && areaIsFree(x, y, sizeX, sizeY, cellType))
			{
				freeAreaFound = true;
				break;
			}
			variants.Add(x + "," + y);
			// The candidate direction is the current one rotated: (1,0) to (0,-1) to (-1,0) to
			// (0,1). The walk turns whenever that neighbour is unvisited, giving the offsets
			// (0,0), (0,-1), (-1,-1), (-1,0), (-1,1), (0,1), (1,1), (1,0) and onward.
			var d1 = (int)direction.y;
			var d2 = (int)direction.y != 0 ? (int)direction.x : -(int)direction.x;
			var x2 = x + d1;
			var y2 = y + d2;
			if (variants.IndexOf(x2 + "," + y2) == -1)
			{
				direction.x = d1;
				direction.y = d2;
			}
			
			x += (int)direction.x;
			y += (int)direction.y;
		}
		return freeAreaFound ? new Vector2(x, y) : Vector2.zero;
	}

	/// <summary>
	/// Stops at the first cell that fails cellIsFree. A zero or negative size gives true.
	/// </summary>
	public bool areaIsFree(int x, int y, int sizeX, int sizeY, int cellType)
	{
		for (int i = x; i < x + sizeX; i++)
		{
			for (int j = y; j < y + sizeY; j++)
			{
				if (!cellIsFree(i, j, cellType))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Appends y with no duplicate check, so occupying a cell twice records it twice.
	/// </summary>
	public void occupyCell(int x, int y, int cellType)
	{
		Dictionary<int, List<int>> map = null;
		if (cellType == CELL_TYPE_BUILDING) 
		{
			map = takenMap;
		} else if (cellType == CELL_TYPE_ROAD)
		{
			map = takenRoadMap;
		} else if (cellType == CELL_TYPE_EXTENSION)
		{
			map = extensionMap;
		}

		if (!map.ContainsKey(x))
		{
			map.Add(x,new List<int>(){y});
		}else
		{
			map[x].Add(y);
		}
	}
	
	/// <summary>
	/// List.Remove drops a single occurrence, so a cell recorded twice stays taken until it is
	/// freed twice. Freeing an unrecorded cell does nothing.
	/// </summary>
	public void freeCell(int x, int y, int cellType)
	{
		Dictionary<int, List<int>> map = null;
		if (cellType == CELL_TYPE_BUILDING) 
		{
			map = takenMap;
		} else if (cellType == CELL_TYPE_ROAD)
		{
			map = takenRoadMap;
		} else if (cellType == CELL_TYPE_EXTENSION)
		{
			map = extensionMap;
		}

		if (map.ContainsKey(x))
		{
			List<int> values = map[x];
			values.Remove(y);	
		}
	}
	
	public void printMap(Dictionary<int, List<int>> map)
	{
		foreach (var key in map.Keys)
		{
			Debug.Log("Key " + key + " values: " + string.Join(", ", map[key].Select(x => x.ToString()).ToArray()));	
		}
	}
	
	/// <summary>
	/// Cells off the grid count as blocked. On the grid, only terrain is checked, not placed
	/// buildings or extensions.
	/// </summary>
	public bool IsBlocked(int x, int y)
	{
		if (x < 0 || x >= Grid.LOCATION_X_SIZE)
		{
			return true;
		}
		
		if (y < 0 || y >= Grid.LOCATION_Y_SIZE)
		{
			return true;
		}	
		return (blockedCells.ContainsKey(x) && blockedCells[x].IndexOf(y) != -1);
	}
	
	public bool IsExtension(int x, int y)
	{
		return (extensionMap.ContainsKey(x) && extensionMap[x].IndexOf(y) != -1);
	}
	
	public void SetExtensionsAvaliability()
	{
		foreach (var ext in extensions)
		{
			var component = ext.GetComponent<Extension>();
			component.SetAvaliablity(ExtensionIsAvaliable(component));
		}
	}
	
	/// <summary>
	/// Available when at least one cell directly beside the square is on the grid, is not terrain
	/// and is not another extension. The sides checked are the left and right columns and the rows
	/// above and below; corners are excluded, and placed buildings are ignored. For an extension at
	/// (0, 18), every left cell has x = -1, so only the other three sides can make it available.
	/// </summary>
	public bool ExtensionIsAvaliable(Extension extension)
	{
		for (var i = extension.coordY; i < extension.coordY + ExtensionConfiguration.EXTENSION_SIZE; i++)
		{
			bool isLeftBlocked = IsBlocked(extension.coordX - 1, i) || IsExtension(extension.coordX - 1, i);
			if (!isLeftBlocked)
			{
				return true;
			}

			bool isRightBlocked = IsBlocked(extension.coordX + ExtensionConfiguration.EXTENSION_SIZE, i) || IsExtension(extension.coordX + ExtensionConfiguration.EXTENSION_SIZE, i);
			if (!isRightBlocked)
			{
				return true;
			}
		}
		
		for (var i = extension.coordX; i < extension.coordX + ExtensionConfiguration.EXTENSION_SIZE; i++)
		{
			bool isTopSideBlocked = IsBlocked(i, extension.coordY - 1) || IsExtension(i, extension.coordY - 1);
			if (!isTopSideBlocked)
			{
				return true;
			}
			
			bool isBottomSideBlocked = IsBlocked(i, extension.coordY + ExtensionConfiguration.EXTENSION_SIZE) || IsExtension(i, extension.coordY + ExtensionConfiguration.EXTENSION_SIZE);
			if (!isBottomSideBlocked)
			{
				return true;
			}
		}
		
		return false;
	}

	public static int cellType(int buildingType)
	{
		return BuildingConfiguration.isRoad(buildingType) ? CELL_TYPE_ROAD : CELL_TYPE_BUILDING;
	}

	/// <summary>
	/// Matches only the saved corner cell, so a cell inside a larger footprint gives null. A
	/// groupType of 0 accepts any group, and the first match in GameState order wins.
	/// </summary>
	public Building GetBuildingOnPosition(int x, int y, int groupType = 0)
	{
		foreach (UserBuilding userBuilding in GameState.Instance.buildingsHolder.list)
		{
			if (userBuilding.coords_x == x && userBuilding.coords_y == y && PlacedBuildings.ContainsKey(userBuilding))
			{
				if (groupType == 0 || userBuilding.configuration.group_type == groupType)
				{
					return PlacedBuildings[userBuilding];
				}
			}
		}
		
		return null;
	}

	public void SetMapForEditMode(bool isAvaliable)
	{
		SetBuildingsAvailability(isAvaliable);
		SetExtensionsBuildingsAvailability(isAvaliable);
	}

	/// <summary>
	/// Only types listed in notMovableBuildigs change. They get alpha 1 when available and 0.5
	/// otherwise, and their collider follows the flag.
	/// </summary>
	public void SetBuildingsAvailability(bool isAvailable)
	{
		foreach (var building in buildings)
		{
			var buildingComponent = building.GetComponent<Building>();

			if (GameManager.instance.background.notMovableBuildigs.IndexOf(buildingComponent.userBuilding.configuration.type) != -1)
			{
				buildingComponent.setAlpha(isAvailable ? 1.0f : 0.5f);
				var itemCollider = buildingComponent.GetComponent<PolygonCollider2D>();
				// True when coordinates are outside the grid; those colliders are left untouched.
				var isOutOfVisibleZone = buildingComponent.userBuilding.coords_x < 0 || buildingComponent.userBuilding.coords_y < 0 
					|| buildingComponent.userBuilding.coords_x >= Grid.LOCATION_X_SIZE 
						|| buildingComponent.userBuilding.coords_y >= Grid.LOCATION_Y_SIZE;
				if (itemCollider != null && !isOutOfVisibleZone)
				{
					itemCollider.enabled = isAvailable;
				}
			}
		}
	}
	
	/// <summary>
	/// Re-enabling also makes the buildings inside each extension unclickable again, as
	/// placeExtensions does when it creates them.
	/// </summary>
	public void SetExtensionsBuildingsAvailability(bool isAvailable)
	{
		foreach (var extensionObject in extensions)
		{
			extensionObject.GetComponent<PolygonCollider2D>().enabled = isAvailable;
			var depthScript = extensionObject.GetComponent<DepthPositioner>();
			foreach (var rend in depthScript.innerRenderers)
			{
				rend.SetAlpha(isAvailable ? 1.0f : 0.5f);
			}

			if (isAvailable)
			{
				extensionObject.GetComponent<Extension>().SetBuildingsClickable(false);
			}
		}
	}
	
	/// <summary>
	/// The bounds are strictly positive, so cells with x = 0 or y = 0 fall outside the game area
	/// even though cellIsFree accepts them.
	/// </summary>
	public bool InGameArea(int x, int y)
	{
		return x > 0 && x < Grid.LOCATION_X_SIZE && y > 0 && y < Grid.LOCATION_Y_SIZE;
	}

	/// <summary>
	/// Returns null for a record that was never placed.
	/// </summary>
	public Building GetBuildingWithUserBuilding(UserBuilding userBuilding)
	{
		Building building;
		PlacedBuildings.TryGetValue(userBuilding, out building);
		return building;
	}
}
