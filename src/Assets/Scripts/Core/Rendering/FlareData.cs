/*
 * Abstract asset base giving each flare kind a mesh and material.
 */
using UnityEngine;

public abstract class FlareData : ScriptableObject
{
    public	abstract Material			Material		 { get; }
    public	abstract Mesh				Mesh			 { get; }
}
