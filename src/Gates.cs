using UnityEngine;

/// <summary>
/// Refreshes depth sorting for both gate halves.
/// </summary>
public class Gates : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public DepthPositioner gates1;
	public DepthPositioner gates2;

	public void UpdatePositions() {
		gates1.updatePositions();
		gates2.updatePositions();
	}
}
