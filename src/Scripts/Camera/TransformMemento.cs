/*
 * Snapshots a transform's world position, world rotation and local scale and writes them back on
 * demand; the constructor takes the first snapshot, and Store can overwrite it any number of
 * times.
 */
using UnityEngine;

namespace Utils
{
    public class TransformMemento
    {
        Vector3 storedPos = new Vector3();
        Vector3 storedScale = new Vector3(1, 1, 1);
        Quaternion storedRot = Quaternion.identity;

        public TransformMemento(Transform tr)
        {
            Store(tr);
        }

        public void Store(Transform tr)
        {
            storedPos = tr.position;
            storedScale = tr.localScale;
            storedRot = tr.rotation;
        }

        public void Restore(Transform tr)
        {
            tr.position = storedPos;
            tr.localScale = storedScale;
            tr.rotation = storedRot;
        }
    }
}
