using UnityEngine;

/// <summary>
/// A held weapon. Its two BoxColliders are the hitboxes that the holder switches on while swinging;
/// AttackRate is the seconds between swings. Each live hitbox takes Damage off the HP of whatever it
/// enters, but never off the holder, its parent.
/// </summary>
public class Weapon : MonoBehaviour
{
    public float AttackRate;
    public float Damage;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == transform.parent.gameObject)
        {
            return;
        }

        if (other.gameObject.GetComponent<Citizen>() != null)
        {
            other.gameObject.GetComponent<Citizen>().HP -= Damage;
        }

        if (other.gameObject.GetComponent<Player>() != null)
        {
            other.gameObject.GetComponent<Player>().HP -= Damage;
        }

        if (other.gameObject.GetComponent<DestroyObject>() != null)
        {
            other.gameObject.GetComponent<DestroyObject>().HP -= Damage;
        }
    }
}
