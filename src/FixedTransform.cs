using UnityEngine;

/// <summary>
/// Keeps its object at world depth z while enabled.
/// </summary>
public class FixedTransform : MonoBehaviour
{
    public float z;

    void LateUpdate()
    {
        Vector3 position = transform.position;
        if (position.z != z)
        {
            position.z = z;
            transform.position = position;
        }
    }
}
