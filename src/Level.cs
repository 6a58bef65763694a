using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Level : MonoBehaviour {
  private const int ScatterAttempts = 7;
  private const string BlocksScenePath = "Assets/blocks.unity";
  public const int  BlocksSceneIndex  = 1;

  public GameObject ground;
  public int        levelWidth = 50;

  public Forest forestPrefab;

  public List<ScatteredObject> scatterableObjects;
  Dictionary<string, GameObject> _contentLayers;

  public Dictionary<string, GameObject> contentLayers {
    get { return _contentLayers; }
  }

  public GameObject GetLayer(ContentLayers layer) {
    return GetLayer(layer.ToString());
  }
  
  public GameObject GetLayer(string layer) {
    if (!_contentLayers.ContainsKey(layer)) {
      KingdomException.Throw("Levelgenerator: Layer " + layer + " not found.", null);
    }
    return _contentLayers[layer];
  }

  public void ValidateLayers() {
    _contentLayers = new Dictionary<string, GameObject>();
    foreach(ContentLayers layerId in Enum.GetValues(typeof(ContentLayers))) {
      string name = layerId.ToString();
      Transform child = transform.Find(name);
      GameObject layer = child != null ? child.gameObject : null;
      if(layer == null) {
        KingdomException.Throw("LevelGenerator: Layer " + layerId + " not found in Level", null);
      }
      _contentLayers[name] = layer;
    }
  }

  public void Generate() {
    ValidateLayers();
    ClearLevel();

    if(Application.isPlaying) {
      StartCoroutine(LoadBlocksAndGenerate());
    }
  }
  
  IEnumerator LoadBlocksAndGenerate() {
    AsyncOperation loading = Application.LoadLevelAdditiveAsync(BlocksSceneIndex);
    Debug.LogFormat("F {0} Loading scene {1}", Time.frameCount, BlocksSceneIndex);
    while(!loading.isDone) {
      Debug.LogFormat("F {0} Loading Scene...", Time.frameCount);
      yield return null;
    }
    Debug.LogFormat("F {0} Load Complete", Time.frameCount);
    
    GenerateInternal();
  }

  public void ClearLevel() {
    List<GameObject> delete = new List<GameObject>();
    foreach(GameObject layer in _contentLayers.Values) {
      foreach(Transform child in layer.transform) {
        delete.Add(child.gameObject);
      }
      Parallax2D parallax = layer.GetComponent<Parallax2D>();
      if(parallax != null) {
        Vector3 pos = Vector3.zero;
        pos.z = parallax.transform.position.z;
        parallax.transform.position = pos;
      }
    }

    delete.ForEach(child => DestroyImmediate(child));
  }
  
  void GenerateInternal() {
    LevelBlock[] all = Resources.FindObjectsOfTypeAll(typeof(LevelBlock)) as LevelBlock[];
    
    Debug.LogFormat("Generating Level with {0} blocks", all.Length);
    
    LevelLayout layout = new LevelLayout(all.ToList());

    layout.Generate(levelWidth);
    
    GameObject template = GameObject.FindWithTag("LevelBlocks");
    List<LevelBlock> blocks = layout.GetBlocks();
    
    int originX = 0;
    int width   = 0;
    foreach(LevelBlock block in blocks) {
      if(block.absoluteCenter) {
        originX = -width - (block.GetWidth()/2);
      }
      width += block.GetWidth();
    }
    int seekX = originX;
    foreach(LevelBlock block in blocks) {
      block.cloneInto(this, seekX - block.GetLeft());
      seekX += block.GetWidth();
    }
    
    DestroyImmediate(template);
    
    // Size the ground
    Vector2 size = ground.GetComponent<BoxCollider2D>().size;
    size.x = width;
    ground.GetComponent<BoxCollider2D>().size = size;
    #if UNITY_EDITOR
    if(!Application.isPlaying) {
      UnityEditor.Undo.RecordObject(ground.GetComponent<BoxCollider2D>(), "Level Generation");
      UnityEditor.EditorUtility.SetDirty(ground.GetComponent<BoxCollider2D>());
    }
    #endif
    
    ground.transform.position = new Vector3(originX + size.x / 2, 0);
    
    // Furniture needs the level bounds to be finalized...
    Scatter();
    
    // Now that the real level exists, it's level bounds can be used for many things
    GenerateForests();
    
    // Randomize blocks
    Randomizer.RandomizeChildren(transform);
    
    if(Application.isPlaying) {
      Controllers.OnLevelLoaded(null);
    }
  }
  
  public void Scatter() {
    // Order tiles from left to right
    List<Tile> tiles = GetComponentsInChildren<Tile>().OrderBy(t => t.transform.localPosition.x).ToList();
    
    // Build up a dictionary though so that weird toggle string names don't litter the loop itself
    Dictionary<ScatteredObject, FieldInfo> scatterableToggles = new Dictionary<ScatteredObject, FieldInfo>();
    
    foreach(ScatteredObject scatterable in scatterableObjects) {
      if(scatterable == null) {
        continue;
      }
      
      if(scatterableToggles.ContainsKey(scatterable)) {
        KingdomException.Throw("LevelGenerator: Duplicate Scatterable", scatterable);
      }
      
      string name = "scatter" + scatterable.name.Replace(" ", String.Empty);
      FieldInfo found = typeof(Tile).GetField(name);
      
      if(found == null || found.FieldType != typeof(bool)) {
        KingdomException.Throw("Boolean toggle (" + name + ") not found on Tile.", null);
      }
      
      scatterableToggles[scatterable] = found;
    }
    
    // First scatter the higher value objects
    scatterableObjects = scatterableObjects.OrderByDescending(so => so == null ? 0 : so.spacing).ToList();
    foreach(ScatteredObject prefab in scatterableObjects) {
      if(prefab == null) {
        continue;
      }

      List<Rect> activeRegions = GetContiguousRegions(tiles, tile => (bool)scatterableToggles[prefab].GetValue(tile));
      foreach(Rect region in activeRegions) {
        ScatterObjects(prefab, region);
      }
    }
    
    ApplyParallaxCorrection();
  }
  
  public void GenerateForests() {
    IEnumerable<ForestItem> items = GetComponentsInChildren<ForestItem>().Where(f => f.enabled);
    
    foreach(ForestItem item in items) {
      item.UpdateRect(true);
    }
    
    items = items.OrderBy(f => f.rect.center.x);
    
    Forest f = null;
    foreach(ForestItem item in items) {
      if(f != null && item.OverlapsForest(f)) {
        f.SetRegion(HelperFunctions.RectUnion(f.GetRegion(), item.rect));
      } else {
        f = Cloner.Clone(forestPrefab);
        f.transform.parent = GetLayer(ContentLayers.GameLayer).transform;
        f.SetRegion(item.rect);
      }
    }
  }

  // NOTE: Changes to tree placement mean reapplying this transform is necessary
  void ApplyParallaxCorrection() {
    // Apply corrections for foreground layers after placing
    foreach(GameObject contentLayer in _contentLayers.Values) {
      Parallax2D parallax = contentLayer.GetComponent<Parallax2D>();
      if(parallax != null && parallax.ratio.x != 1) {
        foreach(Transform child in contentLayer.transform) {
          Vector3 pos = child.localPosition;
          pos.x *= parallax.ratio.x;
          child.localPosition = Dejiggler.RoundToPixels(pos);
        }
      }
    }
  }
  
  static List<Rect> GetContiguousRegions(List<Tile> tiles, Func<Tile,bool> condition) {
    List<Rect> rects = new List<Rect>();
    
    bool wasValid = false;
    Rect currentRect = new Rect();
    
    foreach(Tile tile in tiles) {
      bool isValid = condition(tile);
      if(!wasValid && isValid) {
        currentRect = new Rect(tile.GetLeft(), 0, 0, 0);
        rects.Add(currentRect);
      }
      if(isValid) {
        currentRect.max = new Vector2(tile.GetRight(), 6);
        rects[rects.Count-1] = currentRect;
      }
      wasValid = isValid;
    }
    
    return rects;
  }
  
  void ScatterObjects(ScatteredObject prefab, Rect region) {
    // scatter a star/sun/moon
    float pos = region.center.x;
    ScatterObjectAround(prefab, region, ref pos, ScatterAttempts);
    
    // First scatter objects with transparency on the left-side of the region to ensure edge cases
    // are drawn first and overlapping objects look sane
    ScatterObjectsInRegion(prefab, region, pos, region.xMin);
    
    // Now scatter the right side...
    ScatterObjectsInRegion(prefab, region, pos, region.xMax);
  }

  void ScatterObjectsInRegion(ScatteredObject prefab, Rect region, float start, float end) {
    float x = start;
    float dir = (end > start) ? 1 : -1;
    
    // Get the parallax ratio if scattered objects are tied by proximity
    float spacing = prefab.spacing;
    if(prefab.adjacent) {
      Parallax2D parallax = GetLayer(prefab.layer).GetComponent<Parallax2D>();
      if(parallax != null) {
        spacing /= parallax.ratio.x;
      }
    }
    
    // Keep scattering!
    while(dir * x < dir * end) {
      x += spacing * dir;
      ScatterObjectAround(prefab, region, ref x, ScatterAttempts);
    }
  }

  bool ScatterObjectAround(ScatteredObject prefab, Rect region, ref float x, int attempts) {
    while(attempts-- > 0) {
      // Offset the object a little
      float offset = prefab.spacing * UnityEngine.Random.Range(-prefab.irregularity, prefab.irregularity);

      // But don't offset it out of the bounds of the level
      float extends = prefab.GetHalfWidth();
      float maxOffset = region.size.x / 2 - extends;
      offset = Mathf.Clamp(offset, -maxOffset, maxOffset);

      float newX = x + offset;
      if(newX - extends < region.xMin + prefab.distFromRegionEdge) {
        break;
      }
      if(newX + extends > region.xMax - prefab.distFromRegionEdge) {
        break;
      }
      
      Vector3 pos = prefab.transform.localPosition;
      pos.x = newX;

      GameObject instance = Cloner.Clone(prefab.gameObject);
      Transform parent = GetLayer(prefab.layer).transform;

      instance.transform.parent = parent;
      instance.transform.localPosition = pos;

      bool isOverlapping = false;

      foreach(string tag in prefab.avoidOverlapWith) {
        List<GameObject> overlappable = new List<GameObject>(GameObject.FindGameObjectsWithTag(tag));
        Rect overlapRegion = GetOverlapRegion(instance);

        foreach(GameObject g in overlappable) {
          if(g == instance || g.transform.root != transform) {
            continue;
          }

          Rect otherRegion = GetOverlapRegion(g);
          if(overlapRegion.Overlaps(otherRegion)) {
            isOverlapping = true;
            break;
          }
        }

        if(isOverlapping) {
          break;
        }
      }

      if(isOverlapping) {
        DestroyImmediate(instance);
        continue;
      }

      x = newX;
      return true;
    }

    return false;
  }
  
  Rect GetOverlapRegion(GameObject go) {
    Collider2D col = go.GetComponent<BoxCollider2D>();
    if(col != null) {
     return new Rect(col.bounds.min, col.bounds.size);
    }

    GAPS gaps = go.GetComponent<GAPS>();
    if(gaps != null) {
      return gaps.GetRegion();
    }

    // Just use a 1x1 region around the transform position itself
    Vector3 offset = new Vector3(0.5f, 0.5f);
    return new Rect(go.transform.position - offset, new Vector2(1, 1));
  }
}
