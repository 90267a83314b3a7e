/*
 * A tutorial step for level 8 and above, after Tutorial_22, that runs while the storage window is
 * open and guides the player to its sell panel. While the sell panel is hidden, it shows a first
 * hint, points an arrow at the second icon in the grid and returns false. Once the panel is
 * active, it removes the arrow, shows a second hint and returns true.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class Tutorial_23 : TutorialBase
{
	public Tutorial_23 ()
	{
		Name = "Tutorial_23";
	}

	public override bool Start()
	{
		if(!HasCompletedTutorial("Tutorial_22"))
			return false;
		
		if(GetCurrentLevelOnGui() < 8)
			return false;
		
		if(!GameManager.instance.GUI.IsWindowVisible("StorageWindow"))
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		
		if(!GameManager.instance.GUI.transform.Find("StorageWindow/SellPanel").gameObject.activeSelf)
		{
			GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial33_hint1"), new Vector2(-260, 230));
			
			// GetChild(1) picks the second icon, so the grid must hold at least two children.
			string itemName1 = GameManager.instance.GUI.transform.Find("StorageWindow/ScrollView/Viewport/Content/IconsGrid").GetChild(1).gameObject.name;
			PointArrowToGuiElement("StorageWindow/ScrollView/Viewport/Content/IconsGrid/"+itemName1, 0);
			
			return false;
		}
		
		RemoveArrow();
		
		GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial33_hint2"), new Vector2(60, 230));
		
		return true;
	}
}
