/*
 * Plays an intro in which two text lines appear through random blanking that gets lighter each
 * tick while the Logo image fades in. After a two-second hold the lines break apart again, the
 * logo fades out, and then another scene loads. A tick fires every timer_default seconds, index1
 * and index2 count the steps of each line, and end switches from the reveal phase to the fade-out
 * phase.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LOGO_SCRIPT : MonoBehaviour
{
    /// <summary>
    /// timer starts at zero, so the first tick fires on the first frame.
    /// </summary>
    public float timer_default = 1;
    private float timer;
    private string text1 = "developed by";
    private string text2 = "SOLRAZO";

    private string main_text1 = "";
    private string main_text2 = "";
    private int index1 = 0;
    private int index2 = 0;
    private bool end = false;

    private void Start()
    {
        GameObject.Find("Text_1").GetComponent<Text>().text = "";
        GameObject.Find("Text_2").GetComponent<Text>().text = "";
        GameObject.Find("Logo").GetComponent<Image>().color = new Color(1, 1, 1, 0);
    }

    private void Update()
    {
        timer -= Time.deltaTime;

        if (!end)
        {
            if (timer <= 0)
            {
                timer = timer_default;

                if (index1 <= text1.Length)
                {
                    main_text1 = text1;

                    // Each tick makes text1.Length - index1 + 1 random picks, and Replace blanks
                    // every copy of the picked character, so more can vanish; with 12 characters,
                    // tick 0 makes 13 picks and tick 12 just one.
                    for (int i = 0; i < text1.Length - index1 + 1; i++)
                    {
                        main_text1 = main_text1.Replace(main_text1[Random.Range(0, main_text1.Length)], ' ');
                    }

                    index1++;
                    GameObject.Find("Text_1").GetComponent<Text>().text = main_text1;
                }
                else
                {
                    GameObject.Find("Text_1").GetComponent<Text>().text = text1;

                    GameObject.Find("Text_2").GetComponent<Text>().text = text2;

                    // The hold before fading out lasts 2 seconds instead of timer_default.
                    timer = 2;
                    end = true;
                }

                if(index2 <= text2.Length)
                {
                    main_text2 = text2;

                    for (int i = 0; i < text2.Length - index2 + 1; i++)
                    {
                        main_text2 = main_text2.Replace(main_text2[Random.Range(0, main_text2.Length)], ' ');
                    }

                    index2++;
                    GameObject.Find("Text_2").GetComponent<Text>().text = main_text2;
                }
                else
                {
                    GameObject.Find("Text_2").GetComponent<Text>().text = text2;
                }

                if (end)
                {
                    // Indices restart so the fade-out counts its steps from zero.
                    index1 = 0;
                    index2 = 0;
                    GameObject.Find("Logo").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                }

                // From the tick where index1 reaches 7, alpha rises by 0.2 per tick.
                if (index1 >= 7)
                {
                    GameObject.Find("Logo").GetComponent<Image>().color = new Color(1, 1, 1, GameObject.Find("Logo").GetComponent<Image>().color.a + 0.2f);
                }
            }
        }
        else
        {
            if (timer <= 0)
            {
                timer = timer_default;

                if (index1 <= text1.Length)
                {
                    main_text1 = text1;

                    // This loop runs index1 - 1 times, none for index1 0 or 1, so blanking grows
                    // as the text breaks apart.
                    for (int i = text1.Length; i > text1.Length - index1 + 1; i--)
                    {
                        main_text1 = main_text1.Replace(main_text1[Random.Range(0, main_text1.Length)], ' ');
                    }

                    index1++;
                    GameObject.Find("Text_1").GetComponent<Text>().text = main_text1;
                }
                else
                {
                    // When text1 is used up the intro ends; since index1 no longer grows, End runs
                    // again on later ticks until the new scene replaces this one.
                    timer = 0.1f;
                    GameObject.Find("Text_1").GetComponent<Text>().text = "";
                    End();
                }

                if (index2 <= text2.Length)
                {
                    main_text2 = text2;

                    for (int i = text2.Length; i > text2.Length - index2 + 1; i--)
                    {
                        main_text2 = main_text2.Replace(main_text2[Random.Range(0, main_text2.Length)], ' ');
                    }

                    index2++;
                    GameObject.Find("Text_2").GetComponent<Text>().text = main_text2;
                }
                else
                {
                    GameObject.Find("Text_2").GetComponent<Text>().text = "";
                }

                if (index1 >= 7)
                {
                   
                    GameObject.Find("Logo").GetComponent<Image>().color = new Color(1, 1, 1, GameObject.Find("Logo").GetComponent<Image>().color.a - 0.2f);
                }
            }
        }
    }

    private void End()
    {
        Application.LoadLevel("1573");
    }
}
