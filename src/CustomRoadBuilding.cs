/*
 * Shows one of sixteen road-piece children, chosen by which of the four diagonal neighbours share
 * this road's sub_type. UpdateBinds looks up neighbours two cells away, turns every piece off and
 * then turns exactly one on. It can also ask neighbouring roads to redo their own binds.
 * updateBuilding first refreshes the neighbours cached by the previous bind, then rebinds and
 * refreshes the current neighbours, so roads next to both the old and the new position update.
 */
using UnityEngine;

public class CustomRoadBuilding : Building
{
    /// <summary>
    /// Each piece is named for the sides it connects: All (four), NotXX (all but one), two-letter
    /// pairs, single sides, or None.
    /// </summary>
    public GameObject All;
    public GameObject NotTR;
    public GameObject NotTL;
    public GameObject NotBR;
    public GameObject NotBL;
    public GameObject TLBR;
    public GameObject TRBL;
    public GameObject TRBR;
    public GameObject TLBL;
    public GameObject TRTL;
    public GameObject BRBL;
    public GameObject TL;
    public GameObject TR;
    public GameObject BL;
    public GameObject BR;
    public GameObject None;

    /// <summary>
    /// Neighbours cached by the last UpdateBinds; null before the first call or where no building
    /// stands.
    /// </summary>
    Building topLeft;
    Building topRight;
    Building bottomLeft;
    Building bottomRight;

    public override void updateBuilding(bool onCreate = false)
    {
        // Refreshes the neighbours cached before this update first, then rebinds and refreshes the
        // current ones.
        UpdateNeighbours();
        UpdateBinds(true);
    }

    void UpdateNeighbours()
    {
        // Only road neighbours are refreshed, and with updateNeighbours false, so the chain stops
        // one step out instead of bouncing back.
        if (topLeft != null && topLeft is CustomRoadBuilding)
        {
            (topLeft as CustomRoadBuilding).UpdateBinds();
        }
        if (topRight != null && topRight is CustomRoadBuilding)
        {
            (topRight as CustomRoadBuilding).UpdateBinds();
        }
        if (bottomLeft != null && bottomLeft is CustomRoadBuilding)
        {
            (bottomLeft as CustomRoadBuilding).UpdateBinds();
        }
        if (bottomRight != null && bottomRight is CustomRoadBuilding)
        {
            (bottomRight as CustomRoadBuilding).UpdateBinds();
        }
    }

    public void UpdateBinds(bool updateNeighbours = false)
    {
        // Offsets in grid cells: bottom-left (x, y-2), bottom-right (x+2, y), top-left (x-2, y),
        // top-right (x, y+2).
        bottomLeft = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x, userBuilding.coords_y - 2);
        bottomRight = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x + 2, userBuilding.coords_y);
        topLeft = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x - 2, userBuilding.coords_y);
        topRight = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x, userBuilding.coords_y + 2);

        // A side connects when the neighbour's configuration has the same sub_type, whatever its
        // class.
        bool isBottomLeft = bottomLeft != null && bottomLeft.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;
        bool isBottomRight = bottomRight != null && bottomRight.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;
        bool isTopLeft = topLeft != null && topLeft.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;
        bool isTopRight = topRight != null && topRight.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;

        // Everything is switched off first so that only the branch below leaves a piece active.
        All.SetActive(false);
        NotTR.SetActive(false);
        NotTL.SetActive(false);
        NotBR.SetActive(false);
        NotBL.SetActive(false);
        TLBR.SetActive(false);
        TRBL.SetActive(false);
        TRBR.SetActive(false);
        TLBL.SetActive(false);
        TRTL.SetActive(false);
        BRBL.SetActive(false);
        TL.SetActive(false);
        TR.SetActive(false);
        BL.SetActive(false);
        BR.SetActive(false);
        None.SetActive(false);

        // Branch order matters: richer cases are tested first. With top-left, top-right and
        // bottom-left connected, NotBR is chosen before TRTL or TLBL can match.
        if (isBottomLeft && isBottomRight && isTopLeft && isTopRight)
        {
            All.SetActive(true);
        }
        else if (isBottomLeft && isBottomRight && isTopLeft)
        {
            NotTR.SetActive(true);
        }
        else if (isBottomLeft && isBottomRight && isTopRight)
        {
            NotTL.SetActive(true);
        }
        else if (isTopLeft && isTopRight && isBottomLeft)
        {
            NotBR.SetActive(true);
        }
        else if (isTopLeft && isTopRight && isBottomRight)
        {
            NotBL.SetActive(true);
        }
        else if (isTopLeft && isBottomRight)
        {
            TLBR.SetActive(true);
        }
        else if (isTopRight && isBottomLeft)
        {
            TRBL.SetActive(true);
        }
        else if (isTopRight && isBottomRight)
        {
            TRBR.SetActive(true);
        }
        else if (isTopLeft && isBottomLeft)
        {
            TLBL.SetActive(true);
        }
        else if (isTopRight && isTopLeft)
        {
            TRTL.SetActive(true);
        }
        else if (isBottomRight && isBottomLeft)
        {
            BRBL.SetActive(true);
        }
        else if (isTopLeft)
        {
            TL.SetActive(true);
        }
        else if (isTopRight)
        {
            TR.SetActive(true);
        }
        else if (isBottomLeft)
        {
            BL.SetActive(true);
        }
        else if (isBottomRight)
        {
            BR.SetActive(true);
        }
        else
        {
            None.SetActive(true);
        }

        // Neighbours are told only when asked, which keeps the neighbours' own calls from
        // recursing.
        if (updateNeighbours)
        {
            UpdateNeighbours();
        }
    }
}
