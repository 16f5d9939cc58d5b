using UnityEngine;

/// <summary>
/// Moves forward at a constant speed and plays a random dance picked from the range [0, Dances).
/// </summary>
public class CoffinDance : MonoBehaviour
{
    public float Speed;

    public int Dances;

    private Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();
    }

    private void Update()
    {
        transform.Translate(Vector3.forward * Time.deltaTime * Speed);
    }

    /// <summary>
    /// Called by an animation event at the end of each dance clip.
    /// </summary>
    private void NewAnim()
    {
        anim.SetInteger("Dance", Random.Range(0, Dances));
    }
}
