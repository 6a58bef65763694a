/*
 * Marks an object for saving, with the prefab path to rebuild it from and whether its IPersistent
 * components are saved. A new GUID becomes the uniqueID the first time the ID is read while empty.
 */
using UnityEngine;

public class Persistent : MonoBehaviour
{
    public bool persistObject = true;
    public string path;
    public bool serializeComponents;

    string _uniqueID;

    public string uniqueID
    {
        get
        {
            if (string.IsNullOrEmpty(_uniqueID))
                _uniqueID = System.Guid.NewGuid().ToString();

            return _uniqueID;
        }

        set
        {
            _uniqueID = value;
        }
    }
}
