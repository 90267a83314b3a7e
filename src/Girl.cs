/*
 * Drives the walking character on the location grid. WalkTo checks a target cell against girlMap,
 * asks PathFinder for a route and primes nextPoint. Update then moves toward each waypoint, pops
 * the next node on arrival and turns idle when the path runs out. SetGirlObject swaps the front
 * and back skeletons and their animations to match direction and state, and the remaining helpers
 * relocate the character onto a free cell.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine.Unity;
using LitJson;

public class Girl : Building {

	public SkeletonAnimation girlFront;
	public SkeletonAnimation girlBack;
	public float moveSpeed;
	public float animationSpeed;

	public const int STATE_GO = 1;
	public const int STATE_IDLE = 2;
	public const int STATE_DIG = 3;

	int state;
	bool isFront = true;
	/// <summary>
	/// Vector2.zero means no current target; Update does nothing while it holds that value.
	/// </summary>
	Vector2 nextPoint = Vector2.zero;

	List<PathFinder.Node> path;

	void Start() {
		depthPositioner = GetComponent<DepthPositioner>();
		SetGirlObject(STATE_IDLE, true, true);

		girlFront.timeScale = animationSpeed;
		girlBack.timeScale = animationSpeed;
	}

	void Update() {
		if (nextPoint != Vector2.zero) {
			float step = moveSpeed * Time.deltaTime;
			Vector3 newPosition = Vector2.MoveTowards(transform.localPosition, nextPoint, step);
			transform.localPosition = new Vector3(newPosition.x, newPosition.y);

			depthPositioner.updatePositions();

			if (Helpers.Vector2Equal(transform.localPosition, nextPoint)) {
				if (path == null || path.Count == 0) {
					nextPoint = Vector2.zero;
					SetGirlObject(STATE_IDLE, true, true);
				} else {
					Vector2 prevPoint = nextPoint;
					// Path nodes are iso cells, and the 0.72 and 0.36 offsets are applied before
					// the screen conversion, the same as in WalkTo.
					nextPoint = Grid.isoToScr(new Vector3(path[0].x - 0.72f, path[0].y - 0.36f));
					path.RemoveAt(0);

					// Faces front when moving down the screen and left when x decreases; equal
					// coordinates give back and right.
					bool isFront = ((!Helpers.CoordsAreEqueal(nextPoint.y, prevPoint.y)) && nextPoint.y < prevPoint.y) ? true : false;
					bool isLeft = ((!Helpers.CoordsAreEqueal(nextPoint.x, prevPoint.x)) && nextPoint.x < prevPoint.x) ? true : false;

					SetGirlObject(STATE_GO, isFront, isLeft);
				}
			}
		}
	}

	public void WalkTo(Vector2 goal) {
		if (!GameManager.instance.location.InGameArea((int)goal.x, (int)goal.y) ||
				GameManager.instance.location.girlMap[(int)goal.x, (int)goal.y] != LocationController.GIRL_MAP_FREE) {
			Debug.Log("Can't go there");
			return;
		}

		Vector2 start = Helpers.WorldToIso(transform.position);

		path = PathFinder.Find(start, goal, GameManager.instance.location.girlMap);

		if (path == null) {
			return;
		}

		// The first node is dropped and the next one becomes nextPoint and is removed too, so
		// Update continues with what remains.
		path.RemoveAt(0);

		nextPoint = Grid.isoToScr(new Vector3(path[0].x - 0.72f, path[0].y - 0.36f));
		path.RemoveAt(0);

		SetGirlObject(STATE_GO, (nextPoint.y < transform.localPosition.y), (nextPoint.x < transform.localPosition.x));
	}

	public void StopWalking() {
		nextPoint = Vector2.zero;
		path = null;
		SetGirlObject(STATE_IDLE, true, true);

		MoveIfOnBlockedPlace();
	}

	public void MoveIfOnBlockedPlace() {
		Vector2 startPoint = Helpers.WorldToIso(transform.position);

		if (GameManager.instance.location.girlMap[(int) startPoint.x, (int) startPoint.y] != LocationController.GIRL_MAP_FREE) {
			MoveToFreePlace(startPoint);
		}
	}

	public void MoveToFreePlace(Vector2 startPoint = default(Vector2)) {
		// With the default argument, the search starts from the cell at the screen centre.
		if (startPoint == Vector2.zero) {
			startPoint = GameManager.instance.location.getCenterScreenCell();
		}

		Vector2 freeArea = GameManager.instance.location.getFreeArea((int)startPoint.x, (int)startPoint.y, 1, 1, LocationController.CELL_TYPE_BUILDING);

		// A zero result means no free 1x1 cell was found, so the character falls back to the
		// background's start position.
		if (freeArea == Vector2.zero) {
			transform.localPosition = GameManager.instance.background.girlStartPosition;
		} else {
			transform.localPosition = Grid.isoToScr(new Vector3(freeArea.x, freeArea.y));
		}

		updatePositions();
	}

	public void WalkToBuilding(Building building) {
		// Targets the cell at the building's x coordinate plus sizeX, just past its x extent.
		Vector2 buildingPosition = new Vector2(building.userBuilding.coords_x + building.sizeX, building.userBuilding.coords_y);

		WalkTo(buildingPosition);
	}

	public void SetGirlObject(int state, bool isFront, bool isLeft, bool forceAnimate = false) {
		// Unsubscribed first so at most one SetIdle handler stays attached; it is added again only
		// for front idle.
		girlFront.state.Complete -= SetIdle;

		bool stateChanged = (this.state != state);
		bool isFrontChanged = (this.isFront != isFront);

		this.state = state;
		this.isFront = isFront;

		if (isFront) {
			girlFront.gameObject.SetActive(true);
			girlBack.gameObject.SetActive(false);

			string animation = "idle1";

			switch (state) {
			case STATE_GO:
				animation = "go2";
				break;
			case STATE_IDLE:
				animation = Random.Range(0, 2) != 0 ? "idle2" : "idle1";
				break;
			}

			// Restarts only on a change of state or facing, or when forced; otherwise the current
			// track keeps playing.
			if (stateChanged || isFrontChanged || forceAnimate) {
				girlFront.state.SetEmptyAnimations(0f);

				girlFront.state.ClearTracks();

				if (state == STATE_IDLE) {
					// Idle plays once, and on completion SetIdle forces a restart with a freshly
					// picked idle1 or idle2, so the idles alternate at random.
					girlFront.state.SetAnimation(0, animation, false);
					girlFront.state.Complete += SetIdle;
				} else {
					girlFront.state.SetAnimation(0, animation, true);
				}
			}
		} else {
			girlFront.gameObject.SetActive(false);
			girlBack.gameObject.SetActive(true);

			// The back view has one looping walk animation, used in every state.
			if (stateChanged || isFrontChanged) {
				girlBack.state.SetEmptyAnimations(0f);
				girlBack.state.ClearTracks();

				girlBack.state.SetAnimation(0, "go-back", true);
			}
		}

		Vector3 frontScale = girlFront.gameObject.transform.localScale;
		// The two skeletons are flipped in opposite directions, so left sets scale x to 1 on the
		// front and to -1 on the back.
		frontScale.x = isLeft ? 1 : -1;
		girlFront.gameObject.transform.localScale = frontScale;

		Vector3 backScale = girlBack.gameObject.transform.localScale;
		backScale.x = isLeft ? -1 : 1;
		girlBack.gameObject.transform.localScale = backScale;
	}

	void SetIdle(Spine.TrackEntry trackEntry = null) {
		SetGirlObject(STATE_IDLE, true, true, true);
	}
}
