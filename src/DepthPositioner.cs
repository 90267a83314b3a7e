using System.Collections.Generic;
using UnityEngine;

// Sorts an object's renderers on the isometric map: the lower on screen, the nearer the viewer, so the
// later it draws. The renderers keep their list order among themselves.
public class DepthPositioner : MonoBehaviour
{
	public List<Renderer> innerRenderers = new List<Renderer>();

	public void updatePositions()
	{
		int order = (int)(-transform.position.y * 100);
		for (int i = 0; i < innerRenderers.Count; i++)
			innerRenderers[i].sortingOrder = order + i;
	}
}
