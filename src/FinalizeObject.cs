using UnityEngine;

// Marks the collider of a building's construction site; a tap on it counts as a tap on the building.
public class FinalizeObject : MonoBehaviour
{
}
