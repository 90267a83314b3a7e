/*
 * Swaps a mesh's material for the move-building material while pulsing, keeping the original
 * texture, and restores the original later; the original is captured only once, so repeated
 * SetPulseMaterial calls never save the pulse material as native.
 */
using UnityEngine;

public class PulseMaterialChanger : MonoBehaviour
{
    public MeshRenderer changeObject;
    private Material _nativeMaterial;
    private bool firstUpdate = true;
    private bool isPulsing = false;

    public PulseMaterialChanger()
    {
    }

    public void Update()
    {
        // The pulse material is applied on the first frame only if pulsing was requested before
        // that frame.
        if (firstUpdate && isPulsing)
        {
            firstUpdate = false;
            SetPulseMaterial();
        }
    }

    private void SaveNativeMaterial()
    {
        if (_nativeMaterial == null)
        {
            _nativeMaterial = changeObject.material;
        }
    }

    public void SetPulseMaterial()
    {
        isPulsing = true;
        SaveNativeMaterial();
        changeObject.material = GameManager.instance.moveBuildingMaterial;
        changeObject.material.mainTexture = _nativeMaterial.mainTexture;

    }

    public void SetNativeMaterial()
    {
        isPulsing = false;
        changeObject.material = _nativeMaterial;
    }
}
