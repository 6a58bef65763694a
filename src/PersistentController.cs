/*
 * Saves and restores the level through a single BinaryFormatter file, storage.dat, under the
 * persistent data path. Save records the ground collider and every direct child of each content
 * layer that has a persisting Persistent, storing its prefab path, position, scale and, when
 * components are serialized, each IPersistent component's data by type name. Load clears the
 * level, rebuilds the objects from Resources and applies their component data. It then regenerates
 * forests and calls Consolidate on each component, which can look up other objects by unique ID
 * through GetGameObject. An autosave runs five seconds after the kingdom becomes safe on a day
 * later than the one loaded.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[Serializable]
public class Storage
{
    /// <summary>
    /// Keyed by content layer name; Load looks up one entry for every layer the level has.
    /// </summary>
    public Dictionary<string, LayerData> layers;
	public object directorData;
	public object kingdomData;
	public object techUpgradesData;
    public float groundSizeX;
    public float groundSizeY;
    public float groundPositionX;
    public float groundPositionY;
    public float groundOffsetX;
    public float groundOffsetY;
    /// <summary>
    /// ShouldLoadLevel compares this with the controller's version and rejects a mismatch unless
    /// ignoreVersion is set.
    /// </summary>
    public int version;
	public object achievementControllerData;

	public Storage()
	{
        layers = new Dictionary<string, LayerData>();
	}
}

[Serializable]
public class LayerData
{
    public List<ObjectData> objects;

    public LayerData()
    {
        objects = new List<ObjectData>();
    }
}

[Serializable]
public class ObjectData
{
    public string name;
    public string prefabPath;
    /// <summary>
    /// Null when the object's components are not serialized; such objects have an empty
    /// componentsData and are neither indexed nor consolidated on load.
    /// </summary>
    public string uniqueID;
    public float localPositionX;
    public float localPositionY;
    /// <summary>
    /// Z is kept in world space while x and y are local, matching how CreateGameObject restores
    /// them.
    /// </summary>
    public float positionZ;
    public float localScaleX;
    /// <summary>
    /// Keyed by component type name, which Load passes to GetComponent(string) to find the
    /// component again.
    /// </summary>
    public Dictionary<string, object> componentsData;

    public ObjectData()
    {
        componentsData = new Dictionary<string, object>();
    }
}


public class PersistentController : Controller 
{
    public bool autoSave = true;
    public int version;
    public bool ignoreVersion;
    /// <summary>
    /// When set, each save is also copied to a file whose name carries the current day and clock
    /// time.
    /// </summary>
    public bool copySavedFiles;
    public bool logsEnabled;

    Level _level;
    string _filename;
    Dictionary<string, GameObject> _indexedObjects;
    /// <summary>
    /// Day number at the last load, 0 until a load happens; autosave waits for a later day so
    /// loading does not save the same day again.
    /// </summary>
    int _loadedDay;

    void Awake()
    {
        _level = FindObjectOfType<Level>();
        _level.ValidateLayers();
        _filename = Application.persistentDataPath + "/storage.dat";

        // Removed again in OnDestroy, so the static event keeps no handler for a destroyed
        // controller.
        Kingdom.OnBecameSafe += HandleOnBecameSafe;
    }

    void HandleOnBecameSafe ()
    {
        // Loading on day 5 means the first autosave comes on day 6; no autosave runs on day 0 or
        // after the final wave spawns.
        if (autoSave && Controllers.director.currentDay > 0 && Controllers.director.currentDay > _loadedDay 
            && !Controllers.enemyController.finalWaveSpawned) {
            StartCoroutine(SaveDelayed());
        }
    }

    IEnumerator SaveDelayed()
    {
        yield return new WaitForSeconds(5);
        this.Save();
    }

    public override void Init()
    {
    }

    /// <summary>
    /// Returns true only when the file exists, deserializes without a SerializationException, and
    /// its version matches or is ignored.
    /// </summary>
    public bool ShouldLoadLevel()
    {
        if (File.Exists(_filename))
        {
            FileStream file = File.Open(_filename, FileMode.Open);
            
            Storage storage = null;
            bool deserializationError = false;
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                storage = (Storage)bf.Deserialize(file);
            }
            catch (SerializationException ex)
            {
                Debug.LogWarning("Error deserializing save file. Reason: " + ex.Message);
                deserializationError = true;
            }
            finally
            {
                // The finally block releases the file even when deserializing throws.
                file.Close();
            }

            if (deserializationError)
                return false;
            
            if (ignoreVersion || storage.version == this.version)
                return true;
            else
                Debug.Log("Save file version: " + storage.version + " is too old. Deleting saved game!");
        }

        return false;
    }

    public void Save()
    {
        Log("------------\n");
        Log("SAVING...\n");

        // Storage interface
        // --------

        Storage storage = new Storage();
        storage.version = version;

        // Position, offset and size of the ground collider are stored so Load can restore the
        // ground's extent.
        BoxCollider2D groundCollider = Require.UniqueGameObjectWithTag("Ground").GetComponent<BoxCollider2D>();
        storage.groundPositionX = groundCollider.transform.position.x;
        storage.groundPositionY = groundCollider.transform.position.y;
        storage.groundOffsetX = groundCollider.offset.x;
        storage.groundOffsetY = groundCollider.offset.y;
        storage.groundSizeX = groundCollider.size.x;
        storage.groundSizeY = groundCollider.size.y;

        int savedCount = 0;
        foreach (var pair in _level.contentLayers)
        {
            var layer = new LayerData();
            storage.layers.Add(pair.Key, layer);

            foreach (Transform item in pair.Value.transform)
            {
                ObjectData objectData = GetObjectData(item);
                if (objectData != null)
                {
                    // Components are saved only for objects with an ID, which GetObjectData sets
                    // only when serializeComponents is on.
                    if (!string.IsNullOrEmpty(objectData.uniqueID))
                    {
                        Log("--- " + item.name + " ---\n");
                    
                        // Save components
                        foreach (var persistentComponent in item.GetComponents<IPersistent>())
                        {
                            // Keys are type names, so an object can store one component of each
                            // type; Dictionary.Add throws on a repeated key.
                            objectData.componentsData.Add(persistentComponent.GetType().Name, persistentComponent.RetrieveData());
                            Log("Serializing component: " + persistentComponent.GetType().Name);
                        }

                        Log("------\n");
                    }

                    layer.objects.Add(objectData);
                }
                else
                {
                    Log("NOT SERIALIZED: " + item.name);
                }

                // The counter counts every child visited, including the ones not serialized.
                savedCount++;
            }
        }

        if (Application.isPlaying) {
            Controllers.OnLevelSaved(storage);
        }

        // Save storage
        BinaryFormatter formatter = new BinaryFormatter();
        // The old file is deleted, then a new one is created and written in full.
        File.Delete(_filename);
        FileStream file = File.Create(_filename);
        formatter.Serialize(file, storage);
        file.Close();

        if (copySavedFiles)
        {
            var day = Controllers.director.currentDay;
            var time = System.DateTime.Now.ToString("hh-mm-ss d-M-y");
            File.Copy(_filename, _filename + string.Format(".day{0}.{1}", day, time));
        }
            
        Log("DONE... " + savedCount + " objects\n");
        Log("------------\n");
    }

    void Log(string s)
    {
        if (logsEnabled)
            Debug.Log(s);
    }

    /// <summary>
    /// Returns null for children without Persistent or with persistObject off, which Save logs and
    /// skips. Reading uniqueID here creates a GUID if the object had none.
    /// </summary>
    ObjectData GetObjectData(Transform element)
    {
        Persistent persistent = element.GetComponent<Persistent>();

        if (persistent != null && persistent.persistObject)
        {
            return new ObjectData()
            {
                name = element.name,
                prefabPath = persistent.path,
                uniqueID = persistent.serializeComponents ? persistent.uniqueID : null,
                localPositionX = element.localPosition.x,
                localPositionY = element.localPosition.y,
                positionZ = element.position.z,
                localScaleX = element.localScale.x
            };
        }

        return null;
    }

    GameObject CreateGameObject(ObjectData objectData, Transform parent)
    {
        // A missing prefab path is reported through KingdomException.
        var resource = Resources.Load<GameObject>(objectData.prefabPath);
        if (resource == null)
            KingdomException.Throw("PersistentController: couldn't load resource named: " + objectData.prefabPath, null);

        var instance = Instantiate(resource);
        instance.name = objectData.name;
        if (instance.GetComponent<Persistent>() != null)
            instance.GetComponent<Persistent>().uniqueID = objectData.uniqueID;
        instance.transform.localPosition = new Vector3(objectData.localPositionX, objectData.localPositionY, 0);
        instance.transform.localScale = new Vector3(objectData.localScaleX, 1, 1);
        instance.transform.parent = parent;
        // Z is applied last, in world space, because it was saved from the world position.
        instance.transform.position = new Vector3(instance.transform.position.x, instance.transform.position.y, objectData.positionZ);

        return instance;
    }

    public void Load()
    {
        Debug.Log("------------\n");
        Debug.Log("LOADING...\n");
        // The level is cleared first so the rebuilt objects replace what is there.
        _level.ClearLevel();

        _indexedObjects = new Dictionary<string, GameObject>();

        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Open(_filename, FileMode.Open);
        
        Storage storage = (Storage)bf.Deserialize(file);
        file.Close();

        var persistentComponentsList = new Dictionary<string, List<IPersistent>>();

        var groundCollider = Require.UniqueGameObjectWithTag("Ground").GetComponent<BoxCollider2D>();
        groundCollider.transform.position = new Vector3(storage.groundPositionX, storage.groundPositionY, 0);
        groundCollider.offset = new Vector2(storage.groundOffsetX, storage.groundOffsetY);
        groundCollider.size = new Vector2(storage.groundSizeX, storage.groundSizeY);

        foreach (var pair in _level.contentLayers)
        {
            // The indexer throws KeyNotFoundException if the save has no entry for one of the
            // level's layers.
            LayerData layer = storage.layers[pair.Key];
            foreach (ObjectData objectData in layer.objects)
            {
                GameObject instance = CreateGameObject(objectData, pair.Value.transform);

                // Index object
                if (!string.IsNullOrEmpty(objectData.uniqueID))
                    _indexedObjects.Add(objectData.uniqueID, instance);

                // Persistent components
                List<IPersistent> lazyPersistentComponentsList = null;
                foreach (var componentPair in objectData.componentsData)
                {
                    // The component is found again by the type name used as its key in Save.
                    var persistentComponent = instance.GetComponent(componentPair.Key) as IPersistent;
                    persistentComponent.ApplyData(componentPair.Value);

                    if (lazyPersistentComponentsList == null)
                    {
                        // Optmization: Create list of persistent components (once)
                        lazyPersistentComponentsList = new List<IPersistent>();
                        // Keyed by uniqueID, which is set whenever componentsData has entries,
                        // because Save fills componentsData only for objects with an ID.
                        persistentComponentsList.Add(objectData.uniqueID, lazyPersistentComponentsList);
                    }

                    // Add persistent component
                    lazyPersistentComponentsList.Add(persistentComponent);
                }
            }
        }

        // Forests and child randomization run only after every saved object exists.
        _level.GenerateForests();
        Randomizer.RandomizeChildren(_level.transform);

        // Consolidate references between IPersistent components
        foreach (var pair in persistentComponentsList)
            foreach (var persistentComponent in pair.Value)
                persistentComponent.Consolidate(pair.Key);

        if (Application.isPlaying) {
            Controllers.OnLevelLoaded(storage);
        }

        // Dropping the index means GetGameObject works only while Load runs, for example from
        // Consolidate.
        _indexedObjects = null;
        _loadedDay = Controllers.director.currentDay;
        Debug.Log("DONE... \n");
        Debug.Log("------------\n");
    }

    public GameObject GetGameObject(string uniqueID)
    {
        // Throws for an unknown ID, and outside Load the index is null.
        return _indexedObjects[uniqueID];
    }

    public void DeleteSavedGame()
    {
        File.Delete(_filename);
    }

    void OnDestroy()
    {
        Kingdom.OnBecameSafe -= HandleOnBecameSafe;
    }
}
