using UnityEngine;

/// <summary>
/// Declares no members, so attaching it adds no behaviour of its own.
/// </summary>
public class CustomizeCarManualInGarage : MonoBehaviour
{
}//eof class
