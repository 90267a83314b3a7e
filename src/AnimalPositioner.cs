/*
 * Keeps a list of inner objects and calls updatePositions once on Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalPositioner : MonoBehaviour
{
	public List<GameObject> innerObjects;
	public AnimalPositioner() { }

	void Start () {
	    updatePositions();
	}

	public void updatePositions()
	{
	}
	
}
