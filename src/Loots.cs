/*
 * Loot shrinks all axes at DestroySpeed once Destroy flags it, removing itself when scale x
 * reaches zero. PickUpAnim spins a child around its parent Loot's quat, which Player randomizes on
 * approach.
 */
using UnityEngine;

public class Loot : MonoBehaviour
{
    public string Name;

    public GameObject Marker;

    public Vector3 quat;
    
    public float DestroySpeed;

    internal bool destroying = false;

    private void Update()
    {
        if (destroying)
        {
            if (transform.localScale.x > 0)
            {
                transform.localScale -= new Vector3(1, 1, 1) * Time.deltaTime * DestroySpeed;
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    public void Destroy()
    {
        destroying = true;
    }
}

public class PickUpAnim : MonoBehaviour
{
    public float AnimSpeed;

    private void Update()
    {
        transform.Rotate(transform.parent.GetComponent<Loot>().quat * Time.deltaTime * 360 * AnimSpeed);
    }
}
