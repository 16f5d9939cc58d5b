/*
 * Each frame after movement, places the bubble at Follow's position plus the Position offset.
 */
using UnityEngine;

public class DialogueFollow : MonoBehaviour
{
    public GameObject Follow;
    public Vector3 Position;

    private void LateUpdate()
    {
        if (Follow != null)
        {
            transform.position = Follow.transform.position + Position;
        }
    }
}
