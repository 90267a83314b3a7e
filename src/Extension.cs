using SmartLocalization;
using UnityEngine;

// A locked 7 by 7 plot of land. A plot that borders open land can be bought: the price and the level
// are those of the next extension in extensions_10 (the first bought is row 1, and so on). Once bought
// it takes the row's time; when that has passed a tap pays the finalize cost, gives the reward and
// opens the plot.
public class Extension : MonoBehaviour
{
	const int SIZE = ExtensionConfiguration.EXTENSION_SIZE;

	public int id;
	public int coordX;
	public int coordY;
	public UserExtension userExtension;

	bool _isAvailable;

	public void SetAvaliablity(bool isAvailable)
	{
		_isAvailable = isAvailable;
		transform.Find("Available").gameObject.SetActive(isAvailable);
	}

	// Buildings standing on a locked plot can't be tapped.
	public void SetBuildingsClickable(bool isClickable)
	{
		foreach (var placed in GameManager.instance.location.PlacedBuildings)
		{
			if (placed.Key.coords_x >= coordX && placed.Key.coords_x < coordX + SIZE
				&& placed.Key.coords_y >= coordY && placed.Key.coords_y < coordY + SIZE)
				placed.Value.GetComponent<PolygonCollider2D>().enabled = isClickable;
		}
	}

	public void OnClick()
	{
		if (!GameManager.instance.TutorialEngine.CanClick(gameObject))
			return;
		AnalyticsProcessor.TrackExtensionClick(id);
		if (!_isAvailable)
			return;

		if (userExtension == null) {
			ExtensionConfiguration configuration;
			if (!GameConfiguration.extensionConfiguration.dict.TryGetValue(GameState.Instance.extensionsHolder.list.Count + 1, out configuration))
				return;
			if (GameState.Instance.getUserLevel() < configuration.user_level) {
				GameManager.instance.GUI.ShowAnimTextMessage(transform.position, LanguageManager.Instance.GetTextValue("items_panel_level_needed") + " " + configuration.user_level);
				return;
			}
			// FinalizeWindow takes the price and closes before it calls back.
			GameManager.instance.GUI.showWindow("FinalizeWindow", configuration, () => {
				userExtension = new UserExtension(id, configuration);
				GameState.Instance.extensionsHolder.add(userExtension);
				AnalyticsProcessor.TrackExpansionBuy();
			});
		} else if (userExtension.needFinalize) {
			// The holder numbers extensions in the order they were bought, as extensions_10 does.
			int number = userExtension.id;
			GameState.Instance.TryToBuy(GameConfiguration.GetExtesionFinalizeCost(number), "Extension", number.ToString(), () => {
				var reward = GameConfiguration.GetExtensionReward(number);
				GameState.Instance.AddItems(reward, "Extension", number);
				FlyingIcon.AnimateIcons(reward, transform);
				Open();
			});
		} else if (userExtension.isBuilding) {
			GameManager.instance.GUI.ShowSpeedUpPanel(this);
		}
	}

	void Open()
	{
		userExtension.status = UserExtension.STATUS_READY;
		LocationController location = GameManager.instance.location;
		location.freeMapArea(new Vector2(coordX, coordY), SIZE, SIZE, LocationController.CELL_TYPE_EXTENSION);
		location.extensions.Remove(gameObject);
		SetBuildingsClickable(true);
		location.SetExtensionsAvaliability();
		GameManager.instance.GUI.HideAllPanels();
		Destroy(gameObject);
	}
}
