/*
 * Drives a NavMesh citizen that loops through Points or chases followObject, reacts to attacks it
 * witnesses, and speaks through one shared dialogue bubble. Each physics step it looks for the
 * player or a PlayerCopy standing within 1.5 units of a "Dead"-tagged body that lies inside
 * SeeDist of this citizen, while that figure's animator shows IsHit. Bystanders answer through
 * CallPolice, while "agressive" and "police" citizens chase the culprit, and aggressive ones swing
 * through Attack. HP at or below zero swaps the citizen for the Dead prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;

public class Citizen : MonoBehaviour
{
    public string[] DialogueText;

    public AudioClip[] DialogueSound;

    private GameObject DialogueObject;

    public float HP;

    public string BotType;
    public float SeeDist;

    public Vector2[] Points;
    private Vector2 MovePoint;
    /// <summary>
    /// Starts before the first index so the NextPoint call in Start selects Points[0].
    /// </summary>
    private int now_point = -1;

    public GameObject followObject;

    private Rigidbody rb;
    private Animator anim;
    private NavMeshAgent agent;

    public GameObject Dead;

    private float attack_timer;
    private float attack;
    private bool old_is_walk;
    /// <summary>
    /// Summoning budget that CallPolice spends; once it is negative the citizen flees instead.
    /// </summary>
    public float RunTimer;

    public GameObject WeaponObject;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();

        if(WeaponObject != null)
        {
            CanNotAttack();
        }

        DialogueObject = GameObject.FindGameObjectWithTag("Dialogue");
        // DialogueObject is shared by every citizen, so each one that starts up hides the bubble
        // and clears its text.
        EndSay();

        NextPoint();
    }

    void Update()
    {
        if (followObject == null)
        {
            if (BotType == "agressive")
            {
                // With no target, an aggressive citizen clears attack so Attack drops IsHit.
                attack = 0;
            }

            // Arrival is judged by 10-unit grid cell, not by distance: x 23 and a point at x 27
            // both truncate to cell 2, and the int cast truncates toward zero.
            if ((int)(transform.position.x / 10) == (int)(MovePoint.x / 10) && (int)(transform.position.z / 10) == (int)(MovePoint.y / 10))
            {
                NextPoint();
            }

            agent.SetDestination(new Vector3(MovePoint.x, transform.position.y, MovePoint.y));
            anim.SetBool("IsWalk", true);
        }
        else
        {
            MovePoint = new Vector2(followObject.transform.position.x, followObject.transform.position.z);

            agent.SetDestination(new Vector3(MovePoint.x, transform.position.y, MovePoint.y));
            anim.SetBool("IsWalk", true);
        }

        if(BotType == "agressive")
        {
            Attack();
            // Recorded after Attack so the next frame's Attack can tell whether IsWalk changed and
            // end the swing.
            old_is_walk = anim.GetBool("IsWalk");
        }

        if(HP <= 0)
        {
            // Destroy takes effect at the end of the frame, so transform is still valid for
            // placing the Dead prefab.
            Destroy(gameObject);
            Instantiate(Dead, transform.position, transform.rotation);
        }
    }

    private void FixedUpdate()
    {
        GameObject[] dead = GameObject.FindGameObjectsWithTag("Dead");
        GameObject[] copys = GameObject.FindGameObjectsWithTag("PlayerCopy");
        GameObject player = GameObject.FindGameObjectWithTag("Player");

        for (int i = 0; i < copys.Length; i++)
        {
            for (int j = 0; j < dead.Length; j++)
            {
                // Only the first matching body per copy counts, but later copies and then the
                // player, checked below, overwrite followObject, so the player wins when both
                // match.
                if (Vector3.Distance(transform.position, dead[j].transform.position) < SeeDist && Vector3.Distance(dead[j].transform.position, copys[i].transform.position) < 1.5f && copys[i].GetComponent<Animator>().GetBool("IsHit"))
                {
                    if(BotType != "agressive" && BotType != "police")
                    {
                        CallPolice(copys[i]);
                        break;
                    }

                    attack = 1;
                    followObject = copys[i];
                    break;
                }
            }
        }

        for (int j = 0; j < dead.Length; j++)
        {
            if (Vector3.Distance(transform.position, dead[j].transform.position) < SeeDist && Vector3.Distance(dead[j].transform.position, player.transform.position) < 1.5f && player.GetComponent<Animator>().GetBool("IsHit"))
            {
                if (BotType != "agressive" && BotType != "police")
                {
                    CallPolice(player);
                    break;
                }

                attack = 1;
                followObject = player;
                break;
            }
        }

        // More than one collider means something besides this citizen's own collider is under it,
        // so it is grounded.
        if (Physics.OverlapSphere(transform.position - new Vector3(0, 0.5f, 0), 0.1f).Length > 1)
        {
            anim.SetBool("IsJump", false);
        }
        else
        {
            anim.SetBool("IsJump", true);
        }

        // Hitboxes are live only for an aggressive citizen that is grounded and whose animator
        // shows IsHit, so they stay off during airborne swings.
        if (BotType == "agressive")
        {
            if (!anim.GetBool("IsJump"))
            {
                if (anim.GetBool("IsHit"))
                {
                    CanAttack();
                }
                else
                {
                    CanNotAttack();
                }
            }
            else
            {
                CanNotAttack();
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Door")
        {
            other.gameObject.GetComponent<Animator>().SetBool("IsOpen", true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Door")
        {
            other.gameObject.GetComponent<Animator>().SetBool("IsOpen", false);
        }
    }

    void NextPoint()
    {
        now_point++;

        // Wraps to the first point so the route loops; an empty Points array throws on index 0.
        if(now_point >= Points.Length)
        {
            now_point = 0;
        }

        MovePoint = Points[now_point];
    }

    /// <summary>
    /// Only a single-entry DialogueText is shown; with more entries neither branch runs and the
    /// bubble is left as it was.
    /// </summary>
    public void Say()
    {
        if(DialogueText.Length == 0)
        {
            DialogueObject.GetComponent<SpriteRenderer>().enabled = false;
            DialogueObject.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "";
        }
        else if(DialogueText.Length == 1)
        {
            DialogueObject.GetComponent<DialogueFollow>().Follow = gameObject;
            DialogueObject.GetComponent<SpriteRenderer>().enabled = true;
            DialogueObject.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = DialogueText[0];

            // Player.Talk can call Say every frame while Talk is held, and the isPlaying check
            // keeps the clip from restarting each time.
            if (DialogueSound.Length != 0 && !GetComponent<AudioSource>().isPlaying)
            {
                GetComponent<AudioSource>().PlayOneShot(DialogueSound[0]);
            }
        }
    }

    public void EndSay()
    {
        if(DialogueSound.Length != 0)
        {
            GetComponent<AudioSource>().Stop();
        }

        DialogueObject.GetComponent<SpriteRenderer>().enabled = false;
        DialogueObject.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = "";
    }

    private void Attack()
    {
        attack_timer -= Time.deltaTime;

        // Example: with AttackRate 0.5 and attack at 1, IsHit is raised at most once every 0.5
        // seconds, and the timer keeps falling between swings.
        if (attack != 0 && attack_timer <= 0)
        {
            attack_timer = WeaponObject.GetComponent<Weapon>().AttackRate;
            anim.SetBool("IsHit", true);
        }
        else if(attack == 0)
        {
            anim.SetBool("IsHit", false);
        }

        if(old_is_walk != anim.GetBool("IsWalk"))
        {
            EndAttack();
        }
    }

    private void CallPolice(GameObject new_follow)
    {
        // While the budget is at or above zero, the witness stops where it stands and every police
        // citizen is set to chase new_follow.
        if(RunTimer >= 0)
        {
            MovePoint = new Vector2(transform.position.x, transform.position.z);

            Citizen[] citizen = FindObjectsOfType<Citizen>();
            for(int i = 0; i < citizen.Length; i++)
            {
                if(citizen[i].BotType == "police")
                {
                    citizen[i].followObject = new_follow;
                }
            }
        }
        else
        {
            // Once the budget is spent the witness flees 25 units diagonally from new_follow: at x
            // 10, z 40 with both flips 1, the target is (35, 65). FixedUpdate calls this each step
            // the crime is seen, so the corner is re-rolled each step.
            bool y_bool = false, x_bool = false;

            if (Random.Range(0, 2) == 1)
            {
                y_bool = true;
            }

            if (Random.Range(0, 2) == 1)
            {
                x_bool = true;
            }
            
            MovePoint = new Vector2(new_follow.transform.position.x, new_follow.transform.position.z);

            if (y_bool)
            {
                MovePoint += new Vector2(0, 25);
            } else
            {
                MovePoint += new Vector2(0, -25);
            }

            if (x_bool)
            {
                MovePoint += new Vector2(25, 0);
            }
            else
            {
                MovePoint += new Vector2(-25, 0);
            }
        }

        RunTimer -= Time.deltaTime;
    }

    private void EndAttack()
    {
        anim.SetBool("IsHit", false);
    }

    private void CanAttack()
    {
        // The weapon needs at least two BoxColliders, and both are toggled together.
        WeaponObject.GetComponents<BoxCollider>()[0].enabled = true;
        WeaponObject.GetComponents<BoxCollider>()[1].enabled = true;
    }
    
    private void CanNotAttack()
    {
        WeaponObject.GetComponents<BoxCollider>()[0].enabled = false;
        WeaponObject.GetComponents<BoxCollider>()[1].enabled = false;
    }
}
