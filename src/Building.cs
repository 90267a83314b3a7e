/*
 * Base behaviour shared by placed buildings: touch routing, highlight pulsing, moving with a
 * placement grid, rotation, sorting layers and press animations. ProcessTouch filters touches
 * through the tutorial, then calls the subclass OnClick for finalized buildings and offers the
 * finalize or speed-up flows otherwise. pickUp frees the building's map cells and shows the grid;
 * putDown occupies the cells at the current coordinates and hides it. Coordinates changed in
 * between by placeOnIsoPositions therefore decide where the building lands. Most visual changes go
 * through the renderers listed in the DepthPositioner, so subclasses add their child renderers
 * there.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Building : MonoBehaviour {
    public bool canBePlaced = true;

    /// <summary>
    /// Building currently showing the gray selection pulse, shared across all buildings.
    /// PulseThisBuilding and StopPulsingThis keep it in step.
    /// </summary>
    public static Building CurrentlyPulsingBuilding;

    /// <summary>
    /// One-shot callback run at the start of the next Update, then cleared.
    /// </summary>
    public System.Action onFirstUpdate;

    public int sizeX;
    public int sizeY;
    GameObject grid;
    System.Collections.Generic.List<GameObject> cellList;
    System.Collections.Generic.List<GameObject> arrowsList;

    public UserBuilding userBuilding;
    public bool isUp;
    public bool movedFromMouseDown;
    protected Indicator indicator;
    protected DepthPositioner depthPositioner;
    /// <summary>
    /// Chooses between exclamation and mark in SetBuildingIndicator; any value other than
    /// EXCLAMATION_INDICATOR shows the mark.
    /// </summary>
    protected int indicatorType = Indicator.EXCLAMATION_INDICATOR;

    /// <summary>
    /// Scale applied to scaleObject while it is pressed: slightly wider and shorter than normal.
    /// </summary>
    public float pressScaleX = 1.02f, pressScaleY = 0.95f;
    public GameObject scaleObject;
    
    /// <summary>
    /// Pulse state read by Update. _pulseLow sets the direction of the blend between white and
    /// _pulseColor, and _pulseTime is the progress of the current half cycle.
    /// </summary>
    private bool _pulseIsActive;
    private bool _pulseLow;
    private float _pulseTime;
    private Color _pulseColor = new Color(0, 0.5f, 0);
    private float _pulseDuration = 1f;

    public virtual void Awake() {
        depthPositioner = GetComponent<DepthPositioner>();
    }

 	public virtual void Start () {
        // Fetched again so the field is set even if an overriding Awake skipped base.Awake.
        if(depthPositioner == null) {
            depthPositioner = GetComponent<DepthPositioner>();
        }

        UpdateState();
    }

    public virtual void Update () {
        // Clearing the callback right after running it means each assignment fires at most once.
        if(onFirstUpdate != null) {
            onFirstUpdate();
        }

        onFirstUpdate = null;

        if (_pulseIsActive) {
            // _pulseTime grows by deltaTime divided by _pulseDuration and flips direction once it
            // exceeds _pulseDuration. With the default of 1, each half cycle takes about one
            // second.
            _pulseTime += Time.deltaTime / _pulseDuration;
            setColor(_pulseLow ? Color.Lerp(Color.white, _pulseColor, _pulseTime) : Color.Lerp(_pulseColor, Color.white, _pulseTime));
            if (_pulseTime > _pulseDuration) {
                _pulseTime = 0f;
                _pulseLow = !_pulseLow;
            }
        }
    }

    public virtual void ProcessTouch(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
        // Touches are dropped entirely, including the analytics call, while the tutorial blocks
        // everything or does not allow this object.
        if (GameManager.instance.TutorialEngine.EverythingIsBlocked) {
            return;
        }

        if (!GameManager.instance.TutorialEngine.CanClick(gameObject)) {
            return;
        }

        // Trucks and both chest types skip the finalized check and always receive OnClick.
        if(this is Truck || this is FlyingChest || this is AdsChest) {
            OnClick(fromSwype, swypeType, swypeItemId);
        }else if(userBuilding.Finalized) {
            OnClick(fromSwype, swypeType, swypeItemId);
        } else if(!fromSwype && userBuilding.finish_time <= Helpers.GetCurrentTime()) {
            GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.Finalize, userBuilding.id);
            GameManager.instance.GUI.showWindow("FinalizeWindow", userBuilding, () => {
                FinalizableObject finalizableObject = GetComponent<FinalizableObject>();
                if(finalizableObject == null) {

                    userBuilding.status = UserBuilding.STATUS_FINALIZED;

                    if(this is MineBuilding) {
                        ((MineBuilding)this).UpdateState();
                    }

                } else {

                    finalizableObject.Finalize();

                }
            });
        } else if (!fromSwype) {
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
        }

        // The click is tracked for any non-null userBuilding after whichever branch ran.
        if(userBuilding != null) {
            AnalyticsProcessor.TrackBuildingClick(userBuilding.building_id);
        }
    }

    public virtual void SetBuildingIndicator(bool isActive)
    {
        // The indicator is created once, from the "indicator" resource. It goes at a
        // TutorialArrowPosition child if there is one, otherwise sizeY*0.18 above the origin (0.36
        // for sizeY 2). Its renderer joins the DepthPositioner so it sorts and mirrors with the
        // building.
        if (indicator == null)
        {
            Indicator indicatorPrefab = Resources.Load<Indicator>("indicator");
            indicator = Instantiate(indicatorPrefab);
            indicator.transform.parent = gameObject.transform;

			Transform tutorialArrowPosition = transform.Find ("TutorialArrowPosition");
			if (tutorialArrowPosition != null) {
                indicator.transform.localPosition = tutorialArrowPosition.transform.localPosition;
            } else {
                indicator.transform.localPosition = new Vector3(0, sizeY * 0.36f / 2);
            }

			DepthPositioner dp = GetComponent<DepthPositioner>();
			dp.innerRenderers.Add(indicator.GetComponent<MeshRenderer>());
			dp.updatePositions();
        }

        if (isActive)
        {
		    if (indicatorType == Indicator.EXCLAMATION_INDICATOR)
		    {
			    indicator.ShowExclamation();
		    }
		    else
		    {
			    indicator.ShowMark();
		    }
        } 
        else 
        {
            indicator.HideIndicator();
        }
	}



	public virtual void UpdateState()
	{}

    public virtual void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
        // The base click only logs and plays the building's sound; subclasses call it first.
        Debug.Log("Base building click");

        SoundPlayer.instance.PlayBuildingSound(userBuilding.configuration);
    }

    //перемещение зданий
	public void pickUp () 
    {
        // Lifts the building for moving. It frees its current cells before colouring the grid, so
        // its own footprint does not read as blocked. It then switches to the MovingBuilding
        // layer, starts a green pulse and computes canBePlaced to enable or disable the save
        // button.
        isUp = true;
        canBePlaced = true;
        movedFromMouseDown = false;
        GameManager.instance.location.freeMapArea(new Vector2(userBuilding.coords_x, userBuilding.coords_y), sizeX, sizeY, cellType);
        setColor(Color.green);
        changeLayer("MovingBuilding");
        showGrid();
        colorGrid();
        _pulseLow = true;
        _pulseIsActive = true;
        _pulseColor = new Color(0, 0.5f, 0);
        setAvailability();
        GameManager.instance.GUI.buttonSave.interactable = canBePlaced;
    }

    public void putDown () 
    {
        // Occupies the cells at the current coordinates without consulting canBePlaced, so
        // placement validity has to be settled before this call. Afterwards it restores white, the
        // road or building layer and depth order, hides the grid, and lets the girl leave blocked
        // cells.
        isUp = false;
        canBePlaced = true;
        GameManager.instance.location.occupyMapArea(new Vector2(userBuilding.coords_x, userBuilding.coords_y), sizeX, sizeY, cellType);
        _pulseIsActive = false;
        _pulseColor = new Color(0, 0.5f, 0);
        setColor(Color.white);

        if (BuildingConfiguration.isRoad(userBuilding.configuration.type))
        {
            changeLayer("Roads");
        }
        else 
        {
            changeLayer("Buildings");
        }
        depthPositioner.updatePositions();
        hideGrid();
        updateBuilding(false);
        GameManager.instance.background.girl.MoveIfOnBlockedPlace();
	}

    public void StopPulsingThis() {
        // Acts only when this building holds the shared pulse, so it never stops another
        // building's pulse.
        if(CurrentlyPulsingBuilding == this) {
            PulseWithBlack(false);
            CurrentlyPulsingBuilding = null;
        }
    }

    public void PulseThisBuilding() {
        // Turns off the previous building's pulse first, so through these calls at most one
        // building keeps the gray pulse.
        if(CurrentlyPulsingBuilding != this) {

            if (CurrentlyPulsingBuilding != null) {
                CurrentlyPulsingBuilding.PulseWithBlack(false);
            }

            PulseWithBlack(true);

            CurrentlyPulsingBuilding = this;
        }
    }

    /// <summary>
    /// true starts a gray pulse from 0.7 gray. false stops any pulse, including pickUp's green one,
    /// and resets to white and the default green.
    /// </summary>
    public void PulseWithBlack(bool value) {
        if(value) {
            _pulseLow = true;
            _pulseIsActive = true;
            _pulseColor = new Color(0.7f, 0.7f, 0.7f);
            setColor(new Color(0.7f, 0.7f, 0.7f));
        } else {
            _pulseIsActive = false;
            _pulseColor = new Color(0, 0.5f, 0);
            setColor(Color.white);
        }
    }

    public int cellType
    {
        get
        {
            // Roads occupy road cells; every other type occupies building cells.
            return BuildingConfiguration.isRoad(userBuilding.configuration.type) ? LocationController.CELL_TYPE_ROAD : LocationController.CELL_TYPE_BUILDING;
        }
    }
    
    public void invertRotation()
    {
        // Toggles rotation between 0 and 1; any other stored value becomes 1.
        if (userBuilding.rotation == 0)
        {
            userBuilding.rotation = 1;
        } 
        else 
        {
            userBuilding.rotation = 0;
        }
        updateRotation();
    }

    public void updateRotation() {
        if (depthPositioner != null) {
			foreach (Renderer renderer in depthPositioner.innerRenderers)
            {
                Vector3 localScale = renderer.transform.localScale;
                // Rotation 0 forces a positive x scale and any other value a negative one. Using
                // Math.Abs makes repeated calls give the same result instead of flipping back and
                // forth.
                int sign = (userBuilding.rotation == 0 ) ? 1 : -1;
                renderer.transform.localScale = new Vector3(Math.Abs(localScale.x) * sign, localScale.y, localScale.z);
            }
        }
    }

    public void setIsoPosition(Vector2 isoPosition) {

        // movedFromMouseDown is set only when the integer cell changes. The cast truncates toward
        // zero, so 3.7 becomes 3 and -0.5 becomes 0.
        if (userBuilding.coords_x != (int)isoPosition.x || userBuilding.coords_y != (int)isoPosition.y) {
            movedFromMouseDown = true;
        }

        userBuilding.coords_x = (int)isoPosition.x;
        userBuilding.coords_y = (int)isoPosition.y;
    }

    public void placeOnIsoPositions (Vector2 isoPosition) 
    {
        setIsoPosition(isoPosition);
        // Converts the iso cell to world space through the grid layer, then offsets the transform
        // so the left corner lands on that point.
        Vector3 screen = GameManager.instance.background.gridLayer.transform.TransformPoint(Grid.isoToScr(isoPosition));
        GameObject cornerToMove = GetComponent<CornersPositioner>().leftCorner;
        transform.position = screen - cornerToMove.transform.localPosition;
        updateBuilding();
    }

    public void changeLayer(string layerName) {
        
		if (depthPositioner)
        {
			foreach(Renderer renderer in depthPositioner.innerRenderers) {
                // For fence-type buildings, the left and right fence renderers are skipped and
                // keep their own sorting layer.
                bool isFenceAnyway = BuildingConfiguration.isFence(userBuilding.configuration.type) && ((this as FenceBuilding).leftFence == renderer.gameObject || (this as FenceBuilding).rightFence == renderer.gameObject);
				if(isFenceAnyway)
				{
					continue;
				}
                renderer.sortingLayerName = layerName;
            }
        }
    }

    public void setAvailability()
    {
        // Bounds are checked only for the origin cell. Every footprint cell is then tested with
        // cellIsFree, and the first occupied one ends the scan. For example, a 2x2 building at
        // (5,7) checks (5,7), (5,8), (6,7) and (6,8).
        if (userBuilding.coords_x < 0 || userBuilding.coords_y < 0 || 
            userBuilding.coords_x > Grid.LOCATION_X_SIZE || userBuilding.coords_y > Grid.LOCATION_Y_SIZE)
        {
            canBePlaced = false;
            colorGrid();
            return;
        }
        for (int i = userBuilding.coords_x; i < userBuilding.coords_x + sizeX; i++)
        {
            for (int j = userBuilding.coords_y; j < userBuilding.coords_y + sizeY; j++)
            {
                if (!GameManager.instance.location.cellIsFree(i, j, cellType))
                {
                    canBePlaced = false;
                    colorGrid();
                    return;
                }
            }
        }
        canBePlaced = true;
        colorGrid();
    }

    void setColor(Color newColor) {
		if (depthPositioner)
        {
			foreach(Renderer renderer in depthPositioner.innerRenderers) {
				Helpers.SetColor(renderer, newColor);
            }
        }
    }

    public virtual void setAlpha(float alpha) {
        if (depthPositioner) {
            foreach (Renderer renderer in depthPositioner.innerRenderers) {
                Helpers.SetAlpha(renderer, alpha);
            }
        }
    }

    public void showGrid () 
    {
        // The grid is built once, on first show, and reused afterwards.
        if(grid == null) {
            createGrid();
        }
        grid.SetActive(true);
    }

    public void hideGrid () 
    {
        if (grid != null)
        {
            grid.SetActive(false);
        }
    }

    void createGrid () {
        if (grid != null)
        {
            return;
        };
        grid = new GameObject();
        grid.transform.parent = transform;
        grid.transform.localPosition = Vector3.zero;
        cellList = new System.Collections.Generic.List<GameObject> ();
        GameObject prototype = GameManager.instance.background.gridLayer.GetComponent<GridController>().gridCell;
        for (int i = 0; i < sizeX; i++) {
            for (int j = 0; j < sizeY; j++) {
                GameObject cell = Instantiate(prototype);
                cell.transform.parent = grid.transform;
                cell.GetComponent<SpriteRenderer>().sortingLayerName = "MovingBuilding";
                cellList.Add(cell);
                // Lays out a diamond of cells 0.72 wide and 0.36 tall. For sizeX 2, cell (0,0)
                // sits at (-0.36, 0) and cell (1,1) at (0.36, 0). Cells are added with i as the
                // outer loop, which getGridCell relies on.
                float localX = (i + j + 1 - sizeX) * 0.72f / 2;
                float localY = (j - i) * 0.36f / 2;
                cell.transform.localPosition = new Vector3(localX, localY);
            }
        }
        arrowsList = new System.Collections.Generic.List<GameObject> ();
        // One arrow per diagonal corner. The two with scaleY -1 are drawn half transparent.
        addArrow(-1, -1);
        addArrow(1, -1);
        addArrow(-1, 1);
        addArrow(1, 1);
    }

    void addArrow(int scaleX, int scaleY) {
        GameObject arrow=new GameObject();
        arrow.name = string.Format("arrow {0} {1}",scaleX,scaleY);
        SpriteRenderer arrowSprite = arrow.AddComponent<SpriteRenderer>();
        if (scaleY == -1) {
            arrowSprite.color = new Color(1, 1, 1, 0.5f);
        }
        arrowSprite.sprite = GameManager.instance.icons["arrow_move"];
        arrow.transform.parent = grid.transform;
        // The offset is a quarter of the footprint width plus 0.18, and a quarter of its height
        // plus 0.09. scaleX sets the horizontal sign and scaleY the opposite vertical sign, and
        // the same values mirror the sprite.
        arrow.transform.localPosition = new Vector3(
            scaleX*(sizeX * 0.72f / 4 + 0.18f), 
            -scaleY*(sizeY * 0.36f / 4 + 0.09f));
        arrow.transform.localScale = new Vector3(scaleX, scaleY);
        arrow.GetComponent<SpriteRenderer>().sortingLayerName="MovingBuilding";
        arrowsList.Add(arrow);
    }

    GameObject getGridCell (int x, int y) 
    {
        // The index x*sizeY + y matches the creation order. It returns null before the grid exists
        // or past the end.
        int index = x * sizeY + y;
        if(cellList == null || index > cellList.Count - 1)
            return null;
        return cellList[index];
    }

    void colorGrid () {
        for (int x = 0; x < sizeX; x++) {
            for (int y = 0; y < sizeY; y++) {
                // Depends on createGrid having run, since getGridCell returns null otherwise. Each
                // cell is tinted green when free and red when blocked, while all cells and arrows
                // take a sorting layer from the overall canBePlaced result.
                SpriteRenderer cell = getGridCell(x, y).GetComponent<SpriteRenderer>();
                if (GameManager.instance.location.cellIsFree(userBuilding.coords_x + x, userBuilding.coords_y + y, 
                    LocationController.cellType(userBuilding.configuration.type))) {
                    cell.color = new Color(0, 1, 0, 0.5f);
                } else {
                    cell.color = new Color(1, 0, 0, 0.5f);
                }
            }
        }
        Debug.Log("Color grid " + canBePlaced);
        foreach (GameObject cell in cellList) {
            cell.GetComponent<SpriteRenderer>().sortingLayerName = canBePlaced ? "MovingBuilding" : "NotAvaliableGrid";
        }

        foreach (GameObject arrow in arrowsList) {
            arrow.GetComponent<SpriteRenderer>().sortingLayerName = canBePlaced ? "MovingBuilding" : "NotAvaliableGrid";
        }
    }

    public virtual void updateBuilding(bool onCreate = false) {
        // The base only reapplies rotation; subclasses extend this to refresh their contents.
        updateRotation();
    }

    public void updatePositions() {
        if(depthPositioner == null) {
            return;
        }

        depthPositioner.updatePositions();
    }

    public virtual void OnCreateBuilding() {
        // The creation path passes onCreate true, which subclasses use to load saved contents only
        // once.
        updateBuilding(true);
    }

    public void SetOrderInLayer(int order) {
		if (depthPositioner)
		{
			foreach(Renderer renderer in depthPositioner.innerRenderers) {
				renderer.sortingOrder = order;
			}
		}
    }

    public virtual void RemoveBuilding() {
        // Deletes the saved record, frees its map cells, removes it from the location's building
        // list and destroys the object.
        GameState.Instance.buildingsHolder.delete(userBuilding);

        GameManager.instance.location.freeMapArea(new Vector2(userBuilding.coords_x, userBuilding.coords_y), sizeX, sizeY, cellType);
        GameManager.instance.location.buildings.Remove(gameObject);
        Destroy(gameObject);
    }

    public void MouseDownAnimation() {
        
        // Skipped without a scaleObject or in edit mode. DOKill stops any running tween so the new
        // one starts from the current scale.
        if (!scaleObject || GameManager.instance.background.isEditMode) {
            return;
        }

        scaleObject.transform.DOKill();
        scaleObject.transform.DOScale(new Vector3(pressScaleX, pressScaleY, 1), 0.1f);
    }

    public void MouseUpAnimation() {
        
        if (!scaleObject || GameManager.instance.background.isEditMode) {
            return;
        }

        scaleObject.transform.DOKill();
        scaleObject.transform.DOScale(new Vector3(1, 1, 1), 0.1f);
    }

    public void ClickAnimation() {

        if (!scaleObject || GameManager.instance.background.isEditMode) {
            return;
        }

        scaleObject.transform.DOKill();

        // Plays a 0.15-second squash to the pressed scale, followed by a 0.1-second return to
        // normal.
        Sequence sequence = DOTween.Sequence();

        sequence.Append(scaleObject.transform.DOScale(new Vector3(pressScaleX, pressScaleY, 1), 0.15f));
        sequence.Append(scaleObject.transform.DOScale(new Vector3(1, 1, 1), 0.1f));
    }
}
