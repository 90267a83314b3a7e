/*
 * A decoration building whose click runs the base Building behaviour and then logs a debug line.
 */
using UnityEngine;

public class DecorBuilding : Building
{
    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);
        Debug.Log("Decor click");
    }
}
