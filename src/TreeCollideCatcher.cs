/*
 * Component that only holds a reference to its TreeBuilding.
 */
using SmartLocalization;
using UnityEngine;

public class TreeCollideCatcher : MonoBehaviour
{
    public TreeBuilding tree;
}
