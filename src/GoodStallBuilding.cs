using UnityEngine;

/// <summary>
/// Stall whose tap only shows a teaser window.
/// </summary>
public class GoodStallBuilding : Building {
	//-----building options-----
	public const int GOOD_STALL_LEVEL = 19;
	//Следующий метод переопределен из-за клика на здание (то есть на башню)
	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
		// Tapping the building opens the teaser window with payload 4.
		GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_GOOD_STALL, ()=>{}); //Первый этап, когда еще невозможно прокачать эту башню
	}
}
