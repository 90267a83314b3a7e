/*
 * Creates the GameManager prefab unless a GameManager instance already exists.
 */
using UnityEngine;

public class Loader : MonoBehaviour {
    public GameObject gameManager;

	void Awake () {
        if (GameManager.instance == null) {
            Instantiate(gameManager);
        }
	}
}
