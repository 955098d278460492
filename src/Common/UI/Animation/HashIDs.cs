/*
 * Caches the Animator hash of the Activate trigger once, so callers pass an int instead of hashing
 * the string on every call.
 */
using UnityEngine;

public static class HashIDs
{
    public static readonly int activateTrigger = Animator.StringToHash("Activate");
}
