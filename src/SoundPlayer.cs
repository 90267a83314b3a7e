using UnityEngine;

// Plays the game's sounds and its background music. Each sound is an AudioSource on a child named
// after it: the fixed sounds by their own names, a building, an animal or a tool by its image.
// The player's choices are kept in GameState, which is saved with the game.
public class SoundPlayer : MonoBehaviour
{
	public static SoundPlayer instance;

	public AudioSource currentBackground;

	void Awake()
	{
		instance = this;
		currentBackground = transform.Find("Background").GetComponent<AudioSource>();
	}

	void Start()
	{
		SetMusicEnabled(GameState.Instance.MusicEnabled);
		SetSoundsEnabled(GameState.Instance.SoundsEnabled);
	}

	public void SetMusicEnabled(bool isEnabled)
	{
		GameState.Instance.MusicEnabled = isEnabled;
		currentBackground.mute = !isEnabled;
	}

	public void SetSoundsEnabled(bool isEnabled)
	{
		GameState.Instance.SoundsEnabled = isEnabled;
		foreach (Transform sound in transform)
			if (sound != currentBackground.transform)
				sound.GetComponent<AudioSource>().mute = !isEnabled;
	}

	void Play(string sound)
	{
		AudioSource source = transform.Find(sound).GetComponent<AudioSource>();
		source.mute = !GameState.Instance.SoundsEnabled;
		source.Play();
	}

	public void PlayBuildingSound(BuildingConfiguration building) { Play(building.image); }
	public void PlayAnimalSound(int animalId) { Play(GameConfiguration.GetAnimal(animalId).image); }
	public void PlayTrashSound(int toolId) { Play(GameConfiguration.GetItem(toolId).image); }
	public void PlayPutSound() { Play("Put"); }
	public void PlayHarvestSound() { Play("Harvest"); }
	public void PlayMoney() { Play("Money"); }
	public void PlayStarSound() { Play("Star"); }
	public void PlayLevelUp() { Play("LevelUp"); }
	public void PlayBoat() { Play("Boat"); }
	public void PlayOrderHouse() { Play("OrderHouse"); }
	public void PlayTruckStart() { Play("TruckStart"); }
	public void PlayTruckGo() { Play("TruckGo"); }
	public void PlayTruckFinish() { Play("TruckFinish"); }
	// The waiting truck's sound loops until the truck is unloaded.
	public void PlayTruckWait() { Play("TruckWait"); }
	public void StopWaitTruck() { transform.Find("TruckWait").GetComponent<AudioSource>().Stop(); }
}
