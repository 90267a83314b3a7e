/*
 * Positions four corner markers around a Building according to its grid size and hides them when
 * the game runs. ExecuteInEditMode makes Awake and Start also run in the editor. Each of them
 * looks up the Building on the same object, so RepositionCorners has one before it is called.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CornersPositioner : MonoBehaviour
{
    public GameObject leftCorner;
    public GameObject rightCorner;
    public GameObject topCorner;
    public GameObject bottomCorner;
    Building building;

    void Awake()
    {
        if (building == null)
            building = gameObject.GetComponent<Building>();
    }

	// Use this for initialization
	void Start () 
    {
        // In play mode the markers are only hidden. Their edit-time positions are left as they
        // are.
        if (Application.isPlaying)
        {
            leftCorner.SetActive(false);
            rightCorner.SetActive(false);
            topCorner.SetActive(false);
            bottomCorner.SetActive(false);
        }

        if (building == null)
            building = gameObject.GetComponent<Building>();
	}
    public void RepositionCorners()
    {
        // isEditor is also true in play mode inside the editor, so the markers move there too. In
        // a built player this method does nothing.
        if (Application.isEditor)
        {
            // Offsets are half the span from the center. For example, sizeX 3 gives (3-1)*0.72/2 =
            // 0.72, so left sits at -0.72 and right at 0.72. sizeY 3 puts top and bottom at ±0.36.
            leftCorner.transform.localPosition = new Vector2(-(building.sizeX - 1) * 0.72f / 2, 0);
            rightCorner.transform.localPosition = new Vector2((building.sizeX - 1) * 0.72f / 2, 0);
            topCorner.transform.localPosition = new Vector2(0, (building.sizeY - 1) * 0.36f / 2);
            bottomCorner.transform.localPosition = new Vector2(0, -(building.sizeY - 1) * 0.36f / 2);
        }
    }
}
