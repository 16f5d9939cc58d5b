/*
 * Drives the game's scenes one frame at a time through scripted input, and checks each job by
 * reading scene objects, animator flags, component fields and the record files a life writes. Town
 * gives every test a fresh record folder and scene, and Frames sets all input axes before stepping
 * the engine. Many assertions rest on exact frame counts and positions, e.g. 20 frames of walking
 * reach x = 2. Because engine and input state are shared, the tests must run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine's state is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, on the example's own scenes, then the rules that the jobs rest on.
/// </summary>
public class Jobs
{
    /// <summary>
    /// Registers the scenes once, before any test in the class loads one.
    /// </summary>
    static Jobs() => Scenes.Register();

    private static GameObject Town(string records = null)
    {
        // A new temporary folder, ending in a slash, keeps record files such as "0.txt" from
        // earlier tests out of this run; passing an existing folder lets a test reload onto
        // records it already wrote.
        Scenes.Records = records ?? Directory.CreateTempSubdirectory().FullName + "/";
        SceneManager.LoadScene("1573");
        // The scene is stepped once before the player is looked up by its tag.
        Frames(1);
        return GameObject.FindGameObjectWithTag("Player");
    }

    /// <summary>
    /// Holds one axis at the value, and the others at 0, for that many frames.
    /// </summary>
    private static void Frames(int count, string axis = "", float value = 1)
    {
        // Every axis is written on each call, so any axis not named is released; Frames(10) after
        // Frames(1, "Jump") holds jump for a single frame.
        foreach (string each in new[] { "Horizontal", "Vertical", "Jump", "Attack", "Pick", "Talk" })
        {
            Input.SetAxis(each, each == axis ? value : 0);
        }
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame();
        }
    }

    /// <summary>
    /// GameObject.Find only returns an active object with that name, so a missing or hidden object
    /// makes this throw.
    /// </summary>
    private static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>
    /// The player turns left to the victim and swings once, near the townsperson.
    /// </summary>
    private static void KillVictim()
    {
        // The frame counts fit the scene layout: nine frames of left input, then fifteen of
        // attack, land the swing on the victim.
        Frames(9, "Horizontal", -1);
        Frames(15, "Attack");
    }

    [Fact]
    public void LogoTypesTheCreditFadesTheLogoInAndOutThenLoadsTheTown()
    {
        SceneManager.LoadScene(0);
        Frames(1);
        string typed = Get<Text>("Text_1").text;
        Assert.NotEqual("developed by", typed);
        // After one frame the credit is only partly shown; each of its 12 characters must be
        // either a space or the matching letter, so the text fills in place.
        Assert.All(Enumerable.Range(0, 12), i => Assert.Contains(typed[i], " " + "developed by"[i]));
        bool shown = false, faded = false;
        // Runs for at most 2000 frames while the Logo scene is loaded; faded only counts once
        // shown has latched, so the fade must follow the full display.
        for (int i = 0; i < 2000 && Application.loadedLevelName == "Logo"; i++)
        {
            shown |= Get<Text>("Text_1").text == "developed by" && Get<Text>("Text_2").text == "SOLRAZO" && Get<Image>("Logo").color.a == 1;
            faded |= shown && Get<Image>("Logo").color.a < 0.5f;
            Frames(1);
        }
        Assert.True(shown && faded);
        Assert.Equal("1573", Application.loadedLevelName);
    }

    [Fact]
    public void PlayerWalksAndTurnsToFaceTheWayWhileTheCameraFollowsLeaning()
    {
        GameObject player = Town();
        Frames(20, "Horizontal");
        // Twenty frames of input give x = 2, or 0.1 a frame, and a yaw of 90 faces along +x.
        Assert.Equal(2, player.transform.position.x, 2);
        Assert.Equal(90, player.transform.rotation.eulerAngles.y, 1);
        Assert.True(player.GetComponent<Animator>().GetBool("IsWalk"));
        // Vector3.ToString rounds to two decimals, so the camera's position is compared to 0.01;
        // its x of 3 is one ahead of the player's 2.
        Assert.Equal("(3.00, 10.50, -10.00)", GameObject.Find("Camera").transform.position.ToString());
    }

    [Fact]
    public void PlayerJumpsAndFallingOffTheTownReloadsIt()
    {
        GameObject player = Town();
        Frames(1, "Jump");
        Frames(10);
        Assert.True(player.transform.position.y > 1);
        Assert.True(player.GetComponent<Animator>().GetBool("IsJump"));
        float lowest = 0;
        // Starts at 12 for the load, jump and ten waiting frames already run, so after the loop it
        // counts the frames of this life, which must match the line count of its record.
        int frames = 12;
        for (; frames < 1000 && player != null; frames++)
        {
            lowest = Math.Min(lowest, player.transform.position.y);
            Frames(1, "Horizontal");
        }
        // Unity's == reports a destroyed object as null, which is why this is not Assert.Null.
        Assert.True(player == null && lowest < -10);
        Assert.Equal(100, GameObject.FindGameObjectWithTag("Player").GetComponent<Player>().HP);
        Assert.Equal(frames, File.ReadAllLines(Scenes.Records + "0.txt").Length);
    }

    [Fact]
    public void SwingHitsOnlyOnTheGroundWithTheWeaponsDamageAndNeverItsHolder()
    {
        GameObject player = Town();
        BoxCollider[] hitboxes = player.GetComponent<Player>().WeaponObject.GetComponents<BoxCollider>();
        Frames(2, "Attack");
        Assert.True(player.GetComponent<Animator>().GetBool("IsHit"));
        Assert.True(hitboxes[0].enabled && hitboxes[1].enabled);
        // The crate starts at 150 and takes two hits of 50, while the holder's HP stays 100.
        Assert.Equal(150 - 2 * 50, Get<DestroyObject>("Crate").HP);
        Assert.Equal(100, player.GetComponent<Player>().HP);
        // After a jump the swing flag is still set, but both hitboxes are off, so nothing is hit
        // in the air.
        Frames(1, "Jump");
        Frames(4);
        Assert.True(player.GetComponent<Animator>().GetBool("IsHit"));
        Assert.False(hitboxes[0].enabled || hitboxes[1].enabled);
    }

    [Fact]
    public void BrokenCrateIsRemovedAndShowsItsLootAndParticles()
    {
        GameObject player = Town();
        Frames(2, "Attack");
        // EndAttack is sent directly between the two bursts of attack input; after them the crate
        // is gone and its Coin and particle clone exist.
        player.SendMessage("EndAttack");
        Frames(12, "Attack");
        Assert.Null(GameObject.Find("Crate"));
        Assert.NotNull(GameObject.Find("Coin"));
        Assert.NotNull(GameObject.Find("Particles(Clone)"));
    }

    [Fact]
    public void LootMarkerShowsOnEnterAndHidesOnExitAndPickTakesTheLoot()
    {
        GameObject player = Town();
        Loot gem = Get<Loot>("Gem");
        Frames(15, "Horizontal");
        Assert.True(gem.Marker.activeSelf);
        // Any rotation away from identity shows the spinning child has turned.
        Assert.NotEqual(Quaternion.identity, GameObject.Find("Gem spinning").transform.rotation);
        Frames(15, "Horizontal", -1);
        Assert.False(gem.Marker.activeSelf);
        Frames(15, "Horizontal");
        Frames(3, "Pick");
        Assert.Equal("Gem", player.GetComponent<Player>().Inventory);
        // Picking shrinks the gem at once, and 30 frames later the object is destroyed.
        Assert.True(gem.transform.localScale.x < 1);
        Frames(30);
        Assert.True(gem == null);
    }

    [Fact]
    public void TalkShowsTheLineOverTheSpeakerWithItsClipAndWalkingOffHidesIt()
    {
        Town();
        Frames(1, "Talk");
        GameObject bubble = GameObject.FindGameObjectWithTag("Dialogue");
        GameObject speaker = GameObject.Find("Townsperson");
        Assert.True(bubble.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal("Fine weather today.", bubble.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
        // The bubble sits 2 units above the speaker, compared to two decimals.
        Assert.Equal((speaker.transform.position + new Vector3(0, 2, 0)).ToString(), bubble.transform.position.ToString());
        Assert.True(speaker.GetComponent<AudioSource>().isPlaying);
        Frames(20, "Vertical", -1);
        Assert.False(bubble.GetComponent<SpriteRenderer>().enabled);
        Assert.False(speaker.GetComponent<AudioSource>().isPlaying);
        foreach (GameObject citizen in GameObject.FindGameObjectsWithTag("Citizen"))
        {
            UnityEngine.Object.Destroy(citizen);
        }
        // Destroy takes effect at the end of a frame, so one frame runs before attack input, which
        // must still start a swing with no citizens left.
        Frames(1);
        Frames(1, "Attack");
        Assert.True(GameObject.FindGameObjectWithTag("Player").GetComponent<Animator>().GetBool("IsHit"));
    }

    [Fact]
    public void CitizenWithNoLineHidesTheBubble()
    {
        Town();
        Frames(1, "Talk");
        // Say is called directly on the victim, which has no line; the bubble is hidden and its
        // text emptied.
        Get<Citizen>("Victim").Say();
        GameObject bubble = GameObject.FindGameObjectWithTag("Dialogue");
        Assert.False(bubble.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal("", bubble.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
    }

    [Fact]
    public void CitizenPatrolsItsPointsInTurnAndWrapsToTheFirst()
    {
        Town();
        NavMeshAgent agent = Get<NavMeshAgent>("Townsperson");
        float[] targets = { agent.destination.x };
        // Records each change in the destination's x, starting from the first, for up to 3000
        // frames until three values are seen; 15, -15, 15 shows the patrol wrapping back to its
        // first point.
        for (int i = 0; i < 3000 && targets.Length < 3; i++)
        {
            Frames(1);
            targets = agent.destination.x == targets[^1] ? targets : targets.Append(agent.destination.x).ToArray();
        }
        Assert.Equal(new[] { 15f, -15f, 15f }, targets);
    }

    [Fact]
    public void WitnessSetsThePoliceOnTheKillerThenFleesAndThePoliceKillTheKiller()
    {
        GameObject player = Town();
        Get<Citizen>("Agressive").SeeDist = 0;
        KillVictim();
        Assert.True(Get<Citizen>("Police").followObject == player);
        Frames(60);
        // The fleeing destination lies 25 units from the player along both x and z.
        Vector3 away = Get<NavMeshAgent>("Townsperson").destination - player.transform.position;
        Assert.Equal(25, Math.Abs(away.x), 2);
        Assert.Equal(25, Math.Abs(away.z), 2);
        for (int i = 0; i < 1000 && player != null; i++)
        {
            Frames(1);
        }
        Assert.True(player == null);
    }

    [Fact]
    public void AggressiveWitnessGoesAfterTheKillerAndSwingsItsWeaponAtIt()
    {
        Player player = Town().GetComponent<Player>();
        KillVictim();
        Assert.True(Get<Citizen>("Agressive").followObject == player.gameObject);
        // Runs until the first damage or 1000 frames; two hits of 25 leave 50.
        for (int i = 0; i < 1000 && player.HP == 100; i++)
        {
            Frames(1);
        }
        Assert.Equal(100 - 2 * 25, player.HP);
    }

    [Fact]
    public void KilledCitizenIsRemovedAndLeavesItsCorpseInItsPlace()
    {
        Town();
        Vector3 place = GameObject.Find("Victim").transform.position;
        KillVictim();
        Assert.Null(GameObject.Find("Victim"));
        // The corpse appears at the victim's exact position, to two decimals.
        Assert.Equal(place.ToString(), GameObject.FindGameObjectWithTag("Dead").transform.position.ToString());
    }

    [Fact]
    public void DoorOpensWhileThePlayerIsInItAndTheRoofHidesOverThePlayer()
    {
        Town();
        Animator door = Get<Animator>("Door");
        Frames(20, "Vertical", -1);
        // Find skips inactive objects, so null here means the roof is hidden or gone.
        Assert.Null(GameObject.Find("Roof"));
        Frames(20, "Vertical", 1);
        Assert.NotNull(GameObject.Find("Roof"));
        Frames(45, "Horizontal");
        Assert.True(door.GetBool("IsOpen"));
        Frames(30, "Horizontal");
        Assert.False(door.GetBool("IsOpen"));
    }

    [Fact]
    public void EachLifeIsRecordedAndAGhostReplaysItPickUpIncluded()
    {
        Town();
        string records = Scenes.Records;
        Frames(15, "Horizontal");
        Frames(1, "Pick");
        Frames(5);
        // The record is read only after Quit.
        Application.Quit();
        string[] lines = File.ReadAllLines(records + "0.txt");
        Assert.Equal(22 + 1, lines.Length);
        Assert.Equal("Pick", lines[17]);
        // Field 4 of each '|'-separated line must be "i" on the first line and "w" on a walking
        // frame.
        Assert.Equal(new[] { "i", "w" }, new[] { lines[0], lines[2] }.Select(l => l.Split('|')[4]));

        // Reloads onto the same folder: the new life writes 1.txt while a ghost replays 0.txt,
        // walking and picking the gem before it is removed.
        Town(records);
        GameObject ghost = GameObject.FindGameObjectWithTag("PlayerCopy");
        Assert.True(File.Exists(records + "1.txt"));
        Frames(10);
        Assert.True(ghost.transform.position.x > 0 && ghost.GetComponent<Animator>().GetBool("IsWalk"));
        Frames(40);
        Assert.True(ghost == null);
        Assert.Null(GameObject.Find("Gem"));
    }

    [Fact]
    public void RecordThatCannotBeOpenedPrintsCantPasteAndTheGameGoesOn()
    {
        string records = Directory.CreateTempSubdirectory().FullName + "/";
        // A directory named 0.txt cannot be opened as a record; console output is captured to
        // check the message and restored afterwards.
        Directory.CreateDirectory(records + "0.txt");
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        GameObject player = Town(records);
        Frames(10, "Horizontal");
        Assert.True(File.Exists(records + "1.txt"));
        Assert.Equal(1, player.transform.position.x, 2);
        // HP 0 ends the life; deleting the folder then makes the next record write fail with
        // DirectoryNotFoundException, and one more frame must still run.
        player.GetComponent<Player>().HP = 0;
        Frames(1);
        Directory.Delete(records, true);
        Frames(1);
        Console.SetOut(console);
        Assert.Contains("Can't paste!!!", output.ToString());
        Assert.Contains("DirectoryNotFoundException", output.ToString());
    }

    [Fact]
    public void DancersMoveForwardAndPickARandomDanceAtEachClipsEnd()
    {
        Town();
        GameObject dancer = GameObject.Find("Dancer 1");
        Frames(50);
        // Fifty frames plus the load frame give 51 steps of 0.02 from z = 10.
        Assert.Equal(10 + 51 * 0.02f, dancer.transform.position.z, 2);
        int[] dances = Enumerable.Range(0, 30).Select(_ =>
        {
            // Each NewAnim must set Dance to 0, 1 or 2, and across 30 calls at least one must be
            // nonzero.
            dancer.SendMessage("NewAnim");
            return dancer.GetComponent<Animator>().GetInteger("Dance");
        }).ToArray();
        Assert.All(dances, d => Assert.InRange(d, 0, 2));
        Assert.Contains(dances, d => d > 0);
    }
}
