using UnityEngine;

public class SOContainer : ScriptableObject
{
    public ScriptableObject[] array;
}
