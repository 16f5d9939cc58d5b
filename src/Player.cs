/*
 * Runs the player and records each life so later lives replay it. The Camera class trails
 * PlayerObject at CameraPosition and leans toward the movement input. Player moves, turns, jumps,
 * attacks and talks to citizens, and every physics step it writes its position, heading and
 * animation state as one line to a new numbered file. On start it opens each earlier numbered file
 * and hands it to a spawned PlayerCopy, which replays one line per physics step. Reaching zero HP
 * closes the log and reloads the scene, so every death adds a ghost.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Camera : MonoBehaviour
{
    public GameObject PlayerObject;

    public Vector3 CameraPosition;

    public float MovePercent = 1;

    private Vector3 MovePosition = Vector3.zero;

    private void LateUpdate()
    {
        // With MovePercent 2 and full right input, the camera sits 2 units further along +x than
        // CameraPosition alone.
        MovePosition = new Vector3(Input.GetAxis("Horizontal") * MovePercent, 0, Input.GetAxis("Vertical") * MovePercent);
        transform.position = PlayerObject.transform.position + CameraPosition + MovePosition;
    }
}

public class Player : MonoBehaviour
{
    public string Inventory;

    //Character
    public float HP;

    private Rigidbody rb;
    private Animator anim;

    private float pick;

    public float MovementSpeed;
    public float RotateSpeed;

    private float hor;
    private float vert;

    public float JumpHeight;
    private float jump;

    private float attack_timer;
    private float attack;
    private bool old_is_walk;

    public GameObject WeaponObject;
    private GameObject talk_to;
    public float TalkDist;
    private float talk;
    
    public GameObject CopyPrefab;
    public string CopyPath;
    public string CopyType;
    private int copy_count;

    private FileStream write_file;
    private FileStream read_file;
    private StreamWriter writer;
    
    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();

        // StartCopy leaves copy_count at the first free number, so files 0 to copy_count-1 already
        // exist: with files 0 and 1 present, this life writes file 2 and replays 0 and 1.
        StartCopy();

        for (int i = 0; i < copy_count; i++)
        {
            Paste(i);
        }

        CanNotAttack();
    }

    private void Update()
    {
        Rotate();
        Animate();
        Talk();
        Attack();
        // Stored after Attack so the next frame can detect a change in walking and end the swing.
        old_is_walk = anim.GetBool("IsWalk");

        if(HP <= 0)
        {
            // Closing the log first flushes its buffered lines, so the next life can replay this
            // one in full.
            EndCopy();
            Application.LoadLevel(Application.loadedLevel);
        }
    }

    private void FixedUpdate()
    {
        Move();
        Jump();

        Copy();

        // Read in the physics step so OnTriggerStay, which also runs there, sees the current key
        // state.
        pick = Input.GetAxis("Pick");

        // Weapon hitboxes are enabled only while grounded and mid-swing.
        if (!anim.GetBool("IsJump")){          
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

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.tag == "Loot")
        {
            other.gameObject.GetComponent<Loot>().Marker.SetActive(true);
            // Gives PickUpAnim a fresh random spin axis on each approach.
            other.gameObject.GetComponent<Loot>().quat = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        }

        if (other.gameObject.tag == "Door")
        {
            other.gameObject.GetComponent<Animator>().SetBool("IsOpen", true);
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if(other.gameObject.tag == "Citizen")
        {
            // Touching a police citizen that is chasing this player ends the life.
            if(other.gameObject.GetComponent<Citizen>().BotType == "police" && other.gameObject.GetComponent<Citizen>().followObject == gameObject)
            {
                HP = 0;
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        // The destroying check stops one shrinking item from being picked twice; Inventory gains
        // its Name with no separator, and a Pick line is logged so the ghost replays the pickup.
        if(other.gameObject.tag == "Loot" && pick != 0 && !other.gameObject.GetComponent<Loot>().destroying)
        {
            Inventory += other.gameObject.GetComponent<Loot>().Name;
            other.gameObject.GetComponent<Loot>().Destroy();

            Copy("Pick");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Loot")
        {
            other.gameObject.GetComponent<Loot>().Marker.SetActive(false);
        }

        if (other.gameObject.tag == "Door")
        {
            other.gameObject.GetComponent<Animator>().SetBool("IsOpen", false);
        }
    }

    private void Move()
    {
        hor = Input.GetAxis("Horizontal");
        vert = Input.GetAxis("Vertical");

        // Moves the transform directly in world space, leaving the rigidbody's velocity to gravity
        // and Jump.
        rb.transform.Translate(new Vector3(hor, 0f, vert) * Time.fixedDeltaTime * MovementSpeed, Space.World);
    }

    private void Rotate()
    {
        if (hor != 0 || vert != 0)
        {
            // Atan2(hor, vert) is the heading measured from +z toward +x, converted to degrees:
            // hor 1, vert 0 gives 90. RotateTowards limits the turn to 100 times RotateSpeed
            // degrees per second.
            Quaternion rot = Quaternion.Euler(new Vector3(transform.rotation.eulerAngles.x, 360 * Mathf.Atan2(hor, vert) / (2 * Mathf.PI), transform.rotation.eulerAngles.z));

            transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, Time.deltaTime * 100f * RotateSpeed);
        }
    }

    private void Jump()
    {
        jump = Input.GetAxis("Jump");

        // Jumping needs zero vertical speed and a collider other than the player's own in the
        // small sphere just below its centre.
        if (jump != 0 && rb.velocity.y == 0 && Physics.OverlapSphere(transform.position - new Vector3(0, 0.5f, 0), 0.25f).Length > 1)
        {
            rb.velocity += new Vector3(0, JumpHeight, 0);
        }

        if(transform.position.y < -10)
        {
            HP = 0;
        }
    }

    private void Attack()
    {
        attack = Input.GetAxis("Attack");

        attack_timer -= Time.deltaTime;

        // Holding Attack starts a new swing each time the timer, reset to the weapon's AttackRate,
        // runs out.
        if (attack != 0 && attack_timer <= 0)
        {
            attack_timer = WeaponObject.GetComponent<Weapon>().AttackRate;
            anim.SetBool("IsHit", true);
        }

        if(old_is_walk != anim.GetBool("IsWalk"))
        {
            EndAttack();
        }
    }

    private void EndAttack()
    {
        anim.SetBool("IsHit", false);
    }

    private void CanAttack()
    {
        WeaponObject.GetComponents<BoxCollider>()[0].enabled = true;
        WeaponObject.GetComponents<BoxCollider>()[1].enabled = true;
    }
    
    private void CanNotAttack()
    {
        WeaponObject.GetComponents<BoxCollider>()[0].enabled = false;
        WeaponObject.GetComponents<BoxCollider>()[1].enabled = false;
    }

    private void Animate()
    {
        if(hor != 0 || vert != 0)
        {
            anim.SetBool("IsWalk", true);
        }
        else
        {
            anim.SetBool("IsWalk", false);
        }

        // The player's own collider is removed, so any collider left in the sphere means it stands
        // on something.
        List<Collider> colliders = new List<Collider>(Physics.OverlapSphere(transform.position - new Vector3(0, 0.5f, 0), 0.25f));
        for (int i = 0; i < colliders.Count; i++)
        {
            if(colliders[i].gameObject == gameObject)
            {
                colliders.RemoveAt(i);
            }
        }

        if (colliders.Count == 0)
        {
            anim.SetBool("IsJump", true);
        }
        else
        {
            anim.SetBool("IsJump", false);
        }
    }

    private void Talk()
    {
        talk = Input.GetAxis("Talk");
        if(talk != 0)
        {
            // Speaks to the first citizen within TalkDist, in the order the tag search returns
            // them.
            GameObject[] citizen = GameObject.FindGameObjectsWithTag("Citizen");

            for (int i = 0; i < citizen.Length; i++)
            {
                if(Vector3.Distance(transform.position, citizen[i].transform.position) < TalkDist)
                {
                    citizen[i].GetComponent<Citizen>().Say();
                    talk_to = citizen[i];

                    break;
                }
            }
        }
        
        if(talk_to != null)
        {
            // Moving beyond TalkDist of the last partner closes the bubble.
            if (GameObject.FindGameObjectWithTag("Dialogue") != null && Vector3.Distance(transform.position, talk_to.transform.position) > TalkDist)
            {
                talk_to.GetComponent<Citizen>().EndSay();
            }
        }
        else
        {
            // With no conversation partner, this closes the bubble through any citizen, if one
            // exists.
            talk_to = GameObject.FindGameObjectWithTag("Citizen");
            if (talk_to != null)
            {
                talk_to.GetComponent<Citizen>().EndSay();
            }
        }
    }

    private void StartCopy()
    {
        try
        {
            // CreateNew throws if the file exists, so the method retries with the next number
            // until a free one is found. Any other failure is thrown on.
            write_file = new FileStream(CopyPath + copy_count + CopyType, FileMode.CreateNew, FileAccess.Write);
            writer = new StreamWriter(write_file);
        }
        catch (IOException) when (Path.Exists(CopyPath + copy_count + CopyType))
        {
            copy_count++;
            StartCopy();
        }
    }

    private void Copy()
    {
        // Record format x|y|z|rotY|state: positions are rounded to 2 places, rotY is the
        // quaternion's y component rounded to 1 place, and state is j, w or i, plus h while
        // hitting, as in 1.25|0.5|-3|0.7|wh.
        string write = (float)System.Math.Round(transform.position.x, 2) + "|" + (float)System.Math.Round(transform.position.y, 2) + "|" + (float)System.Math.Round(transform.position.z, 2) + "|" + (float)System.Math.Round(transform.rotation.y, 1) + "|";

        if (anim.GetBool("IsJump"))
        {
            write += "j";
        }
        else if (anim.GetBool("IsWalk"))
        {
            write += "w";
        }
        else
        {
            write += "i";
        }

        if (anim.GetBool("IsHit"))
        {
            write += "h";
        }

        writer.WriteLine(write);
    }

    private void Copy(string action)
    {
        // Event lines such as Pick sit between position records, and PlayerCopy reads them before
        // the next record.
        writer.WriteLine(action);
    }

    private void EndCopy()
    {
        writer.Close();
        write_file.Close();
    }

    private void Paste(int copy_num)
    {
        try
        {
            read_file = new FileStream(CopyPath + copy_num + CopyType, FileMode.Open, FileAccess.Read);
            // Each ghost reads from its own stream, while read_file keeps only the latest one,
            // which EndPaste closes.
            Instantiate(CopyPrefab, Vector3.zero, Quaternion.identity).GetComponent<PlayerCopy>().way = read_file;
        }
        catch
        {
            // A file that cannot be opened is skipped, so that ghost is absent from this life.
            print("Can't paste!!!");
        }

    }

    private void EndPaste()
    {
        if (read_file != null)
        {
            read_file.Close();
        }
    }

    private void OnApplicationQuit()
    {
        // Closing on quit flushes the writer, so the final lines of an unfinished life still reach
        // the file.
        EndCopy();
        EndPaste();
    }
}

/// <summary>
/// The ghost of an earlier life. Each physics step it replays the next record that Player.Copy wrote
/// to the file way, and it is removed when the record runs out.
/// </summary>
public class PlayerCopy : MonoBehaviour
{
    public FileStream way;

    private StreamReader reader;
    private Animator anim;
    private bool pick;

    private void Start()
    {
        reader = new StreamReader(way);
        anim = GetComponent<Animator>();
    }

    private void FixedUpdate()
    {
        // Reading one line per physics step matches the one record Player writes per step, so the
        // ghost moves at the recorded pace.
        string record = reader.ReadLine();

        // A pickup is logged between two position records, so it is replayed with the next one.
        if (record == "Pick")
        {
            pick = true;
            record = reader.ReadLine();
        }

        if (record == null)
        {
            Destroy(gameObject);
            return;
        }

        // x|y|z|rotY|state, where rotY is the y component of a rotation about y only.
        string[] values = record.Split('|');
        float rot_y = float.Parse(values[3]);
        transform.position = new Vector3(float.Parse(values[0]), float.Parse(values[1]), float.Parse(values[2]));
        // w is rebuilt as the square root of 1 minus y squared: y 0.7 gives w near 0.714, a turn
        // of about 89 degrees about y.
        transform.rotation = new Quaternion(0, rot_y, 0, Mathf.Sqrt(1 - rot_y * rot_y));

        anim.SetBool("IsJump", values[4].Contains("j"));
        anim.SetBool("IsWalk", values[4].Contains("w"));
        anim.SetBool("IsHit", values[4].Contains("h"));
    }

    private void OnTriggerStay(Collider other)
    {
        // The pick flag stays set until the ghost touches some loot, which then starts shrinking
        // as it did for the player.
        if (other.gameObject.tag == "Loot" && pick)
        {
            other.gameObject.GetComponent<Loot>().Destroy();
            pick = false;
        }
    }
}
