/*
 * Inspector check for ChanceGenerator: the TEST context-menu command initialises it with wins out
 * of attemps, logs its hits array, then logs attemps TryChance results as 1 or 0.
 */
using UnityEngine;
using System;
using Utils;

public class TestChanceGenerator : MonoBehaviour
{

    private static Converter<int, string> amn;

    public int wins = 1;
    public int attemps = 5;

    public ChanceGenerator chanceGenerator = new ChanceGenerator();


    [ContextMenu("TEST")]
    public void Test()
    {
        chanceGenerator.Init(wins, attemps);

        string s1 = string.Join(",", Array.ConvertAll(chanceGenerator.GetHitsArray(), e => e.ToString()));
        Debug.Log(string.Format("ChanceGenerator: {0}/{1} : {2}", wins, attemps, s1));

        string s2 = string.Empty;
        for (int i = 0; i < attemps; i++)
        {
            s2 += chanceGenerator.TryChance() ? "1 " : "0 ";
        }
        Debug.Log("Chances: " + s2);
    }
}
