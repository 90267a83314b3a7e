/*
 * Stores a reference back to its Animal and has no behaviour.
 */
using UnityEngine;

public class AnimalCollideCatcher : MonoBehaviour
{
	public Animal animal;
	public AnimalCollideCatcher() { }
}
