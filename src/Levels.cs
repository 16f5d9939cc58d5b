/*
 * Holds two scene helpers. The first is a breakable object that, once its HP falls to zero,
 * removes itself, reveals its hidden Loot and spawns optional particles. The second is a trigger
 * that hides Roof while the player stays inside it.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour
{
    public float HP;

    public GameObject Particles;
    public GameObject Loot;

    private void Start()
    {
        // Loot must be assigned, since it is hidden here and shown on break.
        Loot.SetActive(false);
    }

    private void Update()
    {
        if (HP <= 0)
        {
            Destroy(gameObject);
            Loot.SetActive(true);
            if (Particles != null)
            {
                Instantiate(Particles, transform.position, transform.rotation);
            }
        }
    }
}

public class DisableRoof : MonoBehaviour
{
    public GameObject Roof;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            Roof.SetActive(false);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            Roof.SetActive(true);
        }
    }
}
