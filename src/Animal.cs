/*
 * Drives one animal sprite inside an AnimalBuilding. Every frame it picks the hungry, fat or
 * normal Spine renderer from the UserAnimal flags. While normal, it either walks toward a random
 * target or plays a one-shot idle that chains to the next choice through the Spine Complete event.
 * Swipe clicks feed or collect through GameState, and plain clicks open the speed-up panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Random = UnityEngine.Random;

public class Animal : MonoBehaviour
{
	public const int NORMAL = 1;
	public const int HUNGRY = 2;
	public const int FAT = 3;

	public const string NORMAL_GO = "go";
	
	public List<string> normalStates;
	/// <summary>
	/// Each key is an allowed local y row, mapped to the min and max x on that row.
	/// </summary>
	Dictionary<float,Vector2> positionsRange = new Dictionary<float, Vector2>{
		{0.6f, new Vector2(-0.9f, 1.35f)},
		{0.4f, new Vector2(-0.7f, 1.85f)},
		{0.2f, new Vector2(-0.9f, 2.35f)},
		{0f, new Vector2(-1.2f, 2.35f)},
		{-0.2f, new Vector2(-1.5f, 1.9f)},
		{-0.4f, new Vector2(-1.85f, 1.5f)},
		{-0.6f, new Vector2(-1.45f, 1f)},
		{-0.8f, new Vector2(-1.1f, 0.7f)},
		{-1f, new Vector2(-0.5f, 0.4f)}
	};

	public MeshRenderer normal;
	public MeshRenderer hungry;
	public MeshRenderer fat;

	public AnimalBuilding building;
	public UserAnimal userAnimal;
	public int currentState = HUNGRY;
	public float speed;
	
	public string normalType;
	SkeletonAnimation normalAnimation;
	Vector2 targetPosition;
	
	void Start ()
	{
		normalAnimation = normal.GetComponent<SkeletonAnimation>();
	}

	void Update () {

		// Hungry wins over fat, and normal is set only when neither flag holds, so each state
		// change happens once.
		if (userAnimal.isHungry && currentState != HUNGRY) {
			setState(HUNGRY);
		} else if (userAnimal.isFat && currentState != FAT) {
			setState(FAT);
		} else if (currentState != NORMAL && !userAnimal.isFat && !userAnimal.isHungry) {
			setState (NORMAL);
		}

		if (isWalking) {
			var step = speed * Time.deltaTime;
			Vector3 newPosition =  Vector2.MoveTowards(transform.localPosition, targetPosition, step);
			transform.localPosition = new Vector3(newPosition.x, newPosition.y);
			UpdateAnimalDepth();

			// While the speed-up panel shows this animal, the walk is cut short each frame so a
			// non-walking animation is chosen.
			if (withSpeedUp || Helpers.Vector2Equal(transform.localPosition, targetPosition)) {
				SetNormalState();
			}
		}
	}
	
	public void UpdateAnimalDepth() {
		// z tracks y so animals sort by height: y 0.4 gives z 1.4.
		transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, transform.localPosition.y + 1);
	}
	
	public void setState(int state) {
		currentState = state;
		switch (state) {
		case NORMAL:
			normal.gameObject.SetActive(true);
			hungry.gameObject.SetActive(false);
			fat.gameObject.SetActive (false);
			
			SetNormalState();
			break;
			
		case HUNGRY:
			normal.gameObject.SetActive(false);
			hungry.gameObject.SetActive(true);
			fat.gameObject.SetActive (false);
			
			hungry.GetComponent<SkeletonAnimation>().timeScale = UnityEngine.Random.Range(0.8f, 1.2f);
			break;
		case FAT:
			normal.gameObject.SetActive(false);
			hungry.gameObject.SetActive(false);
			fat.gameObject.SetActive (true);

			fat.GetComponent<SkeletonAnimation>().timeScale = UnityEngine.Random.Range(0.8f, 1.2f);
			break;
		}
	}

	/// <summary>
	/// Clears tracks and removes the Complete handler first so it is never attached twice. "go"
	/// loops and sets a new target, flipping x scale to -1 when the target is to the left. Any
	/// other animation plays once and resubscribes, so its completion picks the next animation.
	/// </summary>
	void SetNormalState()
	{
		normalType = GetNextNormalType();
			
		normalAnimation.state.SetEmptyAnimations(0);
		normalAnimation.state.ClearTracks();
			
		normalAnimation.state.Complete -= SetNormalStateDelegate;
			
		if (currentState == NORMAL && normalType == NORMAL_GO)
		{
			normalAnimation.state.SetAnimation(0, normalType, true);
			targetPosition = GetNextPosition ();
			var scale = transform.localPosition.x > targetPosition.x ? -1 : 1;
			transform.localScale = new Vector2 (scale, transform.localScale.y);
			UpdateAnimalDepth();
		}
		else
		{
			normalAnimation.state.SetAnimation(0, normalType, false);
			normalAnimation.state.Complete += SetNormalStateDelegate;
		}
	}

	void SetNormalStateDelegate(TrackEntry trackEntry)
	{
		SetNormalState();
	}

	/// <summary>
	/// With speed-up it rerolls up to 50 times to avoid "go", but it can still return "go" if every
	/// roll hits it.
	/// </summary>
	string GetNextNormalType(){
		if (!withSpeedUp) {
			return normalStates [Random.Range (0, normalStates.Count)];
		} else {
			string newNormalState = normalStates [Random.Range (0, normalStates.Count)];
			for (int i = 0; i < 50; i++)
			{
				if (newNormalState != NORMAL_GO) {
					break;
				}
				newNormalState = normalStates [Random.Range (0, normalStates.Count)];
			}
			return newNormalState;
		}
	}

	/// <summary>
	/// Tries up to 51 positions and returns the last one even if another animal is still near it.
	/// </summary>
	Vector2 GetNextPosition(){
		Vector2 newPosition = GeneratePostiton ();
		for (int i = 0; i < 50; i++)
		{
			if (!building.HasAnimalNearPosition(newPosition)) {
				break;
			}
			newPosition = GeneratePostiton ();
		}
		return newPosition;
	}

	/// <summary>
	/// Picks one of the nine rows, then x within that row's range: row 0.2 gives x between -0.9 and
	/// 2.35.
	/// </summary>
	Vector2 GeneratePostiton() {
		var index = Random.Range (0, positionsRange.Keys.Count);
		var y = positionsRange.Keys.ToArray () [index];

		float x;
		Vector2 range = positionsRange [y];
		
		x = Random.Range (range.x, positionsRange [y].y);

		return new Vector2 (x, y);
	}
	
	public void OnClick(bool fromSwype = false, string swypeType = "")
	{
		Debug.Log ("On Animal Click");
		
		AnimalConfiguration animal = GameConfiguration.GetAnimal(userAnimal.animal_id);
		
		if (fromSwype) {
			
			// A swipe feeds only a hungry animal whose image matches; collecting needs a fat
			// animal and the image plus "_c_i". The two checks are independent.
			if (userAnimal.isHungry && swypeType == animal.image) {
				
				List<ItemWithCount> feedCost = new List<ItemWithCount>()
				{
					new ItemWithCount { item_id = animal.eat_item_id, item_count = animal.eat_item_count }
				};
			
				GameState.Instance.TryToBuy(feedCost, "Animal", animal.id.ToString(), () =>
				{
					this.FeedAnimal();
				    DecreasingIcon.AnimateIcons(feedCost, this.transform);
				    
				    if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel")){
				    	GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>().CheckAnimalsButtons();
				    }

				});
			
			} 
		
			if (userAnimal.isFat && swypeType == animal.image + "_c_i") {
				
				List<AnimalRecipeResultConfiguration> animalResult = GameConfiguration.GetAnimalResult(userAnimal.animal_id);
			
				GameState.Instance.TryToCollect(animalResult, "Animal", 0, () =>
				{
					FlyingIcon.AnimateIcons(animalResult, transform);
					
					// Zeroing both times clears the production cycle after collection.
					userAnimal.start_time = 0;
					userAnimal.finish_time = 0;
					
					GameManager.instance.TutorialEngine.Process();
				});
			
			}
		
		} else {
			
			Debug.Log("Animal speed up panel");
			GameManager.instance.GUI.ShowSpeedUpPanel(this);
			building.ProcessTouch (false, string.Empty, 0);
			
		}
		
		// Sound and analytics run for every click, whether or not it was a swipe.
		SoundPlayer.instance.PlayAnimalSound(userAnimal.animal_id);
		AnalyticsProcessor.TrackAnimalClick (userAnimal.animal_id);
	}
	
	public void FeedAnimal() {
		AnimalConfiguration animal = GameConfiguration.GetAnimal(userAnimal.animal_id);
		int currentTime = Helpers.GetCurrentTime();
		userAnimal.start_time = currentTime;
		// With animal.time 300 at time 1000, finish_time becomes 1300.
		userAnimal.finish_time = currentTime + animal.time;
		GameManager.instance.TutorialEngine.Process ();
	}

	public bool isWalking {
		get { return currentState == NORMAL && normalType == NORMAL_GO; }
	}

	public bool withSpeedUp  {
		get { return GameManager.instance.GUI.Panels ["SpeedUpPanel"].active && GameManager.instance.GUI.Panels ["SpeedUpPanel"].GetComponent<Panel> ().Animal == this;}
	}
}
