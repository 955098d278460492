using UnityEngine;

[AddComponentMenu("")]
public class SimpleFloatingObject : FloatingObject {
    
    #region Public methods  

    /// <summary>
    /// Функция вызывается при перемещении начала координат
    /// </summary>
    /// <param name="originOffset">Смещение мира</param>
    public override void OnChangeWorldOrigin(Vector3 originOffset) {
        // Moves against the origin shift so the object keeps its place relative to the anchor.
        transform.localPosition -= originOffset;
    }

    #endregion
}
