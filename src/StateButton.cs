/*
 * Shows one of several sprites on this object's Image and clamps the index, so with 4 sprites
 * setState(7) shows sprite 3 and setState(-2) shows sprite 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateButton : MonoBehaviour
{
	public GameObject indicator;
	public Sprite[] states;

	private int current_state;

	public void setState(int state){
		current_state = Mathf.Max (0,Mathf.Min (state, states.Length-1));
		GetComponent<Image>().sprite = states[current_state];
	}
}
