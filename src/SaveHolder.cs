using UnityEngine;

// Lives through scene loads (the preloader makes it): save is the player's own game kept while a
// friend's farm is visited, startSave a save handed to the first load, UserFBId the linked account.
public class SaveHolder : MonoBehaviour
{
	public static SaveHolder instance;

	public string save;
	public string startSave;
	public long UserFBId;

	public bool HasStartSave { get { return !string.IsNullOrEmpty(startSave); } }

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}
}
