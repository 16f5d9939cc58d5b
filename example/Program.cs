/*
 * Builds the game's two scenes and plays them from standard input, where each line reads as a
 * frame count followed by axis=value words. Main registers Logo as scene 0 and 1573 (Town) as
 * scene 1, then asks for scene 0. That scene is only built at the start of the first frame that
 * runs. For each line, every axis in Axes is reset, the named axes are set, and the frames run.
 * After that, EndAttack and NewAnim are sent to the objects waiting for them, and each active
 * object is printed with the state of its components. Logo and Town put their objects together
 * through the helpers Make, Box, AddWeapon, AddCitizen and AddLoot.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the host's part that Unity plays for the game: builds its two scenes, holds the input axes
/// that each line of standard input names for that many frames, fires the clips' end events and
/// prints what the jobs change.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Every input line first sets each of these axes back to 0, so any axis a line doesn't name
    /// reads 0 during its frames. A name outside this list, once set, is never reset and stays held
    /// on later lines.
    /// </summary>
    private static readonly string[] Axes = { "Horizontal", "Vertical", "Jump", "Attack", "Pick", "Talk" };

    /// <summary>
    /// The folder of the player's record files.
    /// </summary>
    public static string Records = "records/";

    public static void Main()
    {
        Register();
        // This only records the index. Logo is built inside the first Engine.RunFrame, and it
        // relies on Logo being added first in Register.
        SceneManager.LoadScene(0);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // For example, "50 Vertical=1 Attack=1" runs 50 frames, one second at 0.02 s each,
            // with those two axes at 1 and the other four at 0.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A blank line runs no frame, fires no event, prints nothing and leaves the axes as
            // they were.
            if (words.Length == 0)
            {
                continue;
            }
            foreach (string axis in Axes)
            {
                Input.SetAxis(axis, 0);
            }
            for (int i = 1; i < words.Length; i++)
            {
                // Each word after the count is split at '='. The value is parsed with the
                // invariant culture, so "0.5" means one half under any locale.
                Input.SetAxis(words[i].Split('=')[0], float.Parse(words[i].Split('=')[1], CultureInfo.InvariantCulture));
            }
            // A count of 0 or below runs no frame, but the events after the loop still fire and
            // the state is still printed.
            for (int i = 0; i < int.Parse(words[0]); i++)
            {
                Engine.RunFrame();
            }
            // The stub Animator plays no clips, so their end events are fired here, once per input
            // line. Only active objects are found, and any of them whose Animator has IsHit set
            // gets EndAttack.
            foreach (Animator animator in UnityEngine.Object.FindObjectsOfType<Animator>())
            {
                if (animator.GetBool("IsHit"))
                {
                    animator.gameObject.SendMessage("EndAttack");
                }
            }
            // Each active CoffinDance object gets NewAnim once per input line, however many frames
            // the line ran.
            foreach (CoffinDance dancer in UnityEngine.Object.FindObjectsOfType<CoffinDance>())
            {
                dancer.gameObject.SendMessage("NewAnim");
            }
            Print();
        }
        // Reached when standard input ends. It sends OnApplicationQuit to the scripts of active
        // objects.
        Application.Quit();
    }

    public static void Register()
    {
        // Scenes are numbered in the order they are added, so Logo is 0 and "1573" is 1.
        SceneManager.AddScene("Logo", Logo);
        SceneManager.AddScene("1573", Town);
    }

    private static void Print()
    {
        Console.WriteLine("scene " + Application.loadedLevelName);
        foreach (GameObject o in UnityEngine.Object.FindObjectsOfType<GameObject>())
        {
            // The position is the world position with two decimals, so the player starts as "
            // Player (0.00, 0.50, 0.00)".
            string line = "  " + o.name + " " + o.transform.position;
            foreach (Component c in o.GetComponents<Component>())
            {
                // Each component adds the fragment of the first arm its type matches, in the
                // object's component order. A Weapon reports "live" or "off" from the first of its
                // two BoxColliders only, and components that match no arm add nothing.
                line += c switch
                {
                    Player p => " HP " + p.HP + " Inventory '" + p.Inventory + "'",
                    Citizen z => " HP " + z.HP + " follows " + (z.followObject == null ? "nobody" : z.followObject.name),
                    DestroyObject d => " HP " + d.HP,
                    Animator a => " " + a,
                    Weapon w => w.GetComponent<BoxCollider>().enabled ? " live" : " off",
                    SpriteRenderer s => s.enabled ? " shown" : " hidden",
                    DialogueFollow f => " over " + f.Follow.name,
                    AudioSource s => s.isPlaying ? " playing" : "",
                    Text t => " '" + t.text + "'",
                    Image i => " alpha " + i.color.a,
                    Loot l => " scale " + l.transform.localScale.x,
                    _ => ""
                };
            }
            Console.WriteLine(line);
        }
    }

    public static void Logo()
    {
        Make("Text_1", new Vector3(0, 1, 0)).AddComponent<Text>();
        Make("Text_2", new Vector3(0, 0, 0)).AddComponent<Text>();
        Make("Logo", new Vector3(0, 2, 0)).AddComponent<Image>();
        Make("Logo script", Vector3.zero).AddComponent<LOGO_SCRIPT>();
    }

    /// <summary>
    /// The player stands at the origin facing +z, with the crate ahead, the pickup and the door to
    /// its right, a townsperson to its left and ahead, the roof behind it and the police and the
    /// aggressive citizen farther off.
    /// </summary>
    public static void Town()
    {
        // CreateDirectory does nothing if the folder exists. The path is relative to the working
        // directory.
        Directory.CreateDirectory(Records);
        // The ground's centre is half a unit down and it is 1 high, so its top is y = 0. A body 1
        // high comes to rest at y = 0.5.
        Make("Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);

        // Ghost is made inactive once it is set up, so FindObjectsOfType and the frame loop skip
        // it. The player gets it as CopyPrefab, and Instantiate activates its clones.
        GameObject ghost = Make("Ghost", Vector3.zero, "PlayerCopy");
        ghost.AddComponent<Animator>();
        ghost.AddComponent<PlayerCopy>();
        Box(ghost, new Vector3(1, 1, 1), true);
        ghost.SetActive(false);

        GameObject player = Make("Player", new Vector3(0, 0.5f, 0), "Player");
        player.AddComponent<Rigidbody>();
        player.AddComponent<Animator>();
        Box(player, new Vector3(1, 1, 1), false);
        Player hero = player.AddComponent<Player>();
        hero.HP = 100;
        hero.MovementSpeed = 5;
        hero.RotateSpeed = 5;
        hero.JumpHeight = 5;
        hero.TalkDist = 3;
        hero.Inventory = "";
        hero.CopyPrefab = ghost;
        hero.CopyPath = Records;
        hero.CopyType = ".txt";
        // The weapon box spans z 0.3 to 1.3 and the crate spans 1.1 to 2.1, so a live hitbox
        // reaches the crate. The townsperson is exactly 1 apart in x, which is not strictly less
        // than the reach, so it is not hit from the start position.
        hero.WeaponObject = AddWeapon(player, new Vector3(0, 0, 0.8f), new Vector3(1, 1, 1), 0.2f, 50);

        Camera camera = Make("Camera", Vector3.zero).AddComponent<Camera>();
        camera.PlayerObject = player;
        camera.CameraPosition = new Vector3(0, 10, -10);

        // One inactive corpse object is shared as Dead by all four citizens.
        GameObject corpse = Make("Corpse", Vector3.zero, "Dead");
        corpse.SetActive(false);
        Citizen townsperson = AddCitizen("Townsperson", "citizen", new Vector3(-1, 0.5f, 2.5f), 30, corpse, new Vector2(15, 2.5f), new Vector2(-15, 2.5f));
        townsperson.DialogueText = new[] { "Fine weather today." };
        townsperson.DialogueSound = new[] { new AudioClip { name = "Greeting" } };
        townsperson.gameObject.AddComponent<AudioSource>();
        // At speed 1 the stub NavMeshAgent moves 0.02 units per frame. The other citizens keep its
        // default of 3.5.
        townsperson.GetComponent<NavMeshAgent>().speed = 1;
        AddCitizen("Victim", "citizen", new Vector3(-2, 0.5f, 0), 30, corpse, new Vector2(-2, 0));
        AddCitizen("Police", "police", new Vector3(10, 0.5f, -10), 5, corpse, new Vector2(10, -10));
        Citizen agressive = AddCitizen("Agressive", "agressive", new Vector3(-10, 0.5f, -10), 30, corpse, new Vector2(-10, -10));
        // This hitbox is 2 by 1 by 2 and centred on the holder, so it reaches objects around the
        // citizen rather than only ahead of it.
        agressive.WeaponObject = AddWeapon(agressive.gameObject, Vector3.zero, new Vector3(2, 1, 2), 0.5f, 25);

        GameObject bubble = Make("Dialogue", Vector3.zero, "Dialogue");
        bubble.AddComponent<SpriteRenderer>();
        DialogueFollow follow = bubble.AddComponent<DialogueFollow>();
        follow.Follow = player;
        follow.Position = new Vector3(0, 2, 0);
        // The text is nested as Dialogue, then Canvas, then Text, so it moves with the bubble.
        Make("Text", Vector3.zero, "Untagged", Make("Canvas", Vector3.zero, "Untagged", bubble.transform).transform).AddComponent<Text>();

        GameObject crate = Make("Crate", new Vector3(0, 0.5f, 1.6f));
        Box(crate, new Vector3(1, 1, 1), false);
        DestroyObject breakable = crate.AddComponent<DestroyObject>();
        breakable.HP = 150;
        // The coin is placed at the crate's centre, so its trigger overlaps the crate from the
        // start.
        breakable.Loot = AddLoot("Coin", crate.transform.position);
        breakable.Particles = Make("Particles", Vector3.zero);
        breakable.Particles.SetActive(false);
        // The gem is 2 units to the right of the player, and the reach in x is 1, so the player
        // must move before it is touched.
        AddLoot("Gem", new Vector3(2, 0.5f, 0));

        GameObject door = Make("Door", new Vector3(5, 1, 0), "Door");
        door.AddComponent<Animator>();
        Box(door, new Vector3(1, 2, 1), true);
        GameObject underRoof = Make("Under the roof", new Vector3(0, 1, -4));
        Box(underRoof, new Vector3(4, 2, 4), true);
        underRoof.AddComponent<DisableRoof>().Roof = Make("Roof", new Vector3(0, 3, -4));

        // This makes two dancers, at x = 10 and x = 12.
        for (int i = 0; i < 2; i++)
        {
            GameObject dancer = Make("Dancer " + (i + 1), new Vector3(10 + 2 * i, 0.5f, 10));
            dancer.AddComponent<Animator>();
            CoffinDance dance = dancer.AddComponent<CoffinDance>();
            dance.Speed = 1;
            dance.Dances = 3;
        }
    }

    private static GameObject Make(string name, Vector3 position, string tag = "Untagged", Transform parent = null)
    {
        GameObject made = new GameObject(name) { tag = tag };
        // The parent is set before localPosition so that the given position is local to the
        // parent. With no parent it is the world position.
        made.transform.parent = parent;
        made.transform.localPosition = position;
        return made;
    }

    private static void Box(GameObject holder, Vector3 size, bool trigger)
    {
        BoxCollider box = holder.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
    }

    private static GameObject AddWeapon(GameObject holder, Vector3 position, Vector3 size, float rate, float damage)
    {
        GameObject held = Make(holder.name + "'s weapon", position, "Untagged", holder.transform);
        Weapon weapon = held.AddComponent<Weapon>();
        weapon.AttackRate = rate;
        weapon.Damage = damage;
        Box(held, size, true);
        // The second, identical box is the second hitbox. Each box forms its own pair with a
        // target, so one entry takes Damage twice. For example, 2 × 50 comes off the crate's 150
        // HP on one swing, leaving 50.
        Box(held, size, true);
        return held;
    }

    private static Citizen AddCitizen(string name, string type, Vector3 position, float seeDist, GameObject corpse, params Vector2[] points)
    {
        GameObject body = Make(name, position, "Citizen");
        body.AddComponent<NavMeshAgent>();
        body.AddComponent<Animator>();
        Box(body, new Vector3(1, 1, 1), false);
        Citizen citizen = body.AddComponent<Citizen>();
        citizen.BotType = type;
        citizen.HP = 100;
        citizen.SeeDist = seeDist;
        citizen.RunTimer = 1;
        citizen.Dead = corpse;
        citizen.Points = points;
        // Citizens start with no lines and no sounds. Only the townsperson is given them
        // afterwards.
        citizen.DialogueText = new string[0];
        citizen.DialogueSound = new AudioClip[0];
        return citizen;
    }

    private static GameObject AddLoot(string name, Vector3 position)
    {
        GameObject pickup = Make(name, position, "Loot");
        Box(pickup, new Vector3(1, 1, 1), true);
        Loot loot = pickup.AddComponent<Loot>();
        loot.Name = name;
        loot.DestroySpeed = 2;
        // The marker sits 1 unit above the pickup and starts hidden.
        loot.Marker = Make(name + " marker", new Vector3(0, 1, 0), "Untagged", pickup.transform);
        loot.Marker.SetActive(false);
        Make(name + " spinning", Vector3.zero, "Untagged", pickup.transform).AddComponent<PickUpAnim>().AnimSpeed = 0.5f;
        return pickup;
    }
}
