/*
 * On click, shows the airport teaser window with an empty completion callback.
 */
using UnityEngine;

public class AirportBuilding : Building
{
    public const int AIRPORT_LEVEL = 50;

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_AIRPORT, () =>
        {
        });
    }
}
