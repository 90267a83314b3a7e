/*
 * Pins this object to a background: UpdatePosition copies the background's local position plus its
 * BoxCollider2D offset, raised by offsetY, caching the collider after the first lookup.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
    public float width = 0;
    public float offsetY = 0;
    public float coef = 0;

    public BackgroundController background;
    BoxCollider2D backgroundCollider;

    public void UpdatePosition()
    {
        if (backgroundCollider == null)
            backgroundCollider = background.gameObject.GetComponent<BoxCollider2D>();

        float x = background.transform.localPosition.x + backgroundCollider.offset.x;
        float y = background.transform.localPosition.y + backgroundCollider.offset.y + offsetY;
        transform.localPosition = new Vector3(x, y);
    }
}
