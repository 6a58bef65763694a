/*
 * A single field tile that stays hidden until it is first farmed. Each ReceiveFarming call
 * advances the stage and the sprite, and pays coins after farmPoints calls. A field left alone for
 * decayInterval decays once; if it is still untended after another interval and is the last in its
 * chain, it destroys itself. Fields form chains under a farmhouse through Link, which passes
 * ownership, direction and distance down to the children. A linked field that is farmed at the end
 * of its chain grows a new field outward. Persistence stores the stage, the frame and the decay
 * state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
class FarmlandData
{
    public float decayCountdown;
    public bool hasDecayed;
    public int stage;
    public bool isFarmed;
    /// <summary>
    /// Index into frames; -1 if the current sprite is not in the list.
    /// </summary>
    public int frame;
}

[RequireComponent(typeof(ClearSpaceOnStart))]
public class Farmland : MonoBehaviour, IPersistent 
{
    public int coinYield;
    public float decayInterval;

    public Vector2 coinDropForce;

    public List<Sprite> frames, backgroundFrames;

    public AnimationCurve stages;


    public SpriteRenderer backgroundRenderer;

    private bool _isFarmed;

    private SpriteRenderer _renderer;

    private ClearSpaceOnStart _clearer;

    /// <summary>
    /// -1 for a left row and 1 for a right row, as set by Link.
    /// </summary>
    private int _direction;

    private float _decayCountdown;

    private bool _hasDecayed;

    /// <summary>
    /// 0 for the seed, and each child has one more.
    /// </summary>
    private int _distanceToFarmhouse;

    private bool _linked;

    #region stages
    public int farmPoints = 10;
    public int stage
    {
        get;
        private set;
    }
    #endregion

    #region farmers
    public Farmer farmer
    {
        get;
        set;
    }
    #endregion

    #region cultivation
    public float spacing = 3.25f;
    

    Farmland _child;
    public Farmland child
    {
        get
        {
            return _child;
        }
        set
        {
            _child = value;
        }
    }
    #endregion

    #region farmhouse 
    public Farmhouse farmhouse
    {
        get;
        private set;
    }
    #endregion

    #region linked
    private bool linked
    {
        get
        {
            return _linked; 
        }
        set
        {
            // Every assignment registers or unregisters the field with the kingdom, including when
            // the value is the same as before.
            _linked = value;

            if (value)
            {
                Controllers.kingdom.AddFarmland(this);
            }
            else
            {
                Controllers.kingdom.RemoveFarmland(this);
            }
        }
    }
    #endregion

    void Awake()
    {
        _renderer = Require.Component<SpriteRenderer>(this);
        
        _clearer = Require.Component<ClearSpaceOnStart>(this);
        
        // Includes inactive children; everything stays hidden until the first ReceiveFarming.
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
        {
            r.enabled = false;
        }
    }

    void SetFrame(int frame)
    {
        frame = Mathf.Clamp(frame, 0, frames.Count - 1);

        _renderer.sprite = frames[frame];

        // Uses the same clamped index, so backgroundFrames needs at least as many entries as
        // frames.
        backgroundRenderer.sprite = backgroundFrames[frame];
    }

    // Update is called once per frame
    void Update()
    {
        _decayCountdown -= Time.deltaTime;

        // The countdown starts at zero, so a field that was never farmed decays on its first
        // Update; after one more decayInterval it destroys itself if it has no child.
        if (_decayCountdown < 0.0f)
        {
            _decayCountdown = decayInterval;

            if (!_hasDecayed)
            {
                _hasDecayed = true;

                // stumps if it's grown sufficiently, otherwise revert to bare soil 
                if (stage > 4)
                {
                    SetFrame(frames.Count - 1);
                }
                else
                {
                    SetFrame(0);
                }

                stage = 0;
            }   
            else
            {
                // check if we are the last one.
                if (_child == null)
                {
                    // destroy if uncared for.
                    Destroy(gameObject);
                }
            }
        }
    }

    public void ReceiveFarming()
    {
        if (!_isFarmed)
        {
            // unhide everything
            foreach(SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
            {
                r.enabled = true;
            }
            
            _isFarmed = true;
            
            _clearer.ClearNow();
        }
        
        // Farming restarts the countdown and cancels any decayed state.
        _decayCountdown = decayInterval;
        
        _hasDecayed = false;
        
        stage++;
        
        if (stage >= farmPoints)
        {
            // For example, with farmPoints 10 the tenth farming pays out and the stage drops back
            // to 0.
            StartCoroutine(DropCoins());
            stage = 0;
        }
        
        // update sprite frame
        float animTime = stages.keys[stages.length - 1].time;

        SetFrame(Mathf.RoundToInt(stages.Evaluate(animTime * stage / farmPoints)));
        
        // if this field is linked, and if this is the last child in my column, spawn a new field in my direction
        if (linked && _child == null && _distanceToFarmhouse < farmhouse.maxFarmlandsPerSide - 1)
        {
            Vector2 position = transform.position;
            position.x += spacing * _direction;

            Farmland newFarmland = CreateOrFindExisting(position);
            
            if (newFarmland != null)
            {
                // Only adopts a field that has no owner or already belongs to this farmhouse, so
                // two rows never share a field.
                if (newFarmland.farmhouse == null || newFarmland.farmhouse == farmhouse)
                {
                    _child = newFarmland;

                    // linking passes down the chain
                    _child.Link(farmhouse, _direction, _distanceToFarmhouse + 1);
                }
            }
        }
    }
    
    IEnumerator DropCoins()
    {
        float farmlandWidth = 2.0f;
        
        for(int i = 0; i < coinYield; i++)
        {
            Vector2 force = new Vector2(UnityEngine.Random.Range(-coinDropForce.x, coinDropForce.x),
                                        coinDropForce.y);
            // Spreads the coins across a 2-unit width at a fixed height; coins leave 0.1 s apart.
            Vector2 offset = new Vector2((UnityEngine.Random.value - 0.5f) * farmlandWidth, 0.875f);

            Coin coin = Lean.LeanPool.Spawn(Controllers.holder.coinPrefab);

            coin.Drop(backgroundRenderer.gameObject, force, offset, Droppable.PickUpPolicy.Nobody);

            yield return new WaitForSeconds(0.1f);
        }
    }



    // figures out who owns what
    public void Link(Farmhouse newFarmhouse, int direction, int distanceToFarmhouse = 0)
    {
        // if this has already been linked to another farm. that's bad.
        if (farmhouse != null && farmhouse != newFarmhouse)
        {
            Debug.LogWarningFormat(this, "Trying to link farm {0} of another farmhouse {1} (currently {2})", this, newFarmhouse, farmhouse);

            return;
        }

        linked = true;
        farmhouse = newFarmhouse;
        _direction = direction;
        _distanceToFarmhouse = distanceToFarmhouse;

        if (_child != null)
            _child.Link(newFarmhouse, direction, distanceToFarmhouse + 1);
    }

    public void Unlink()
    {
        // Cascades to the whole chain below, clearing ownership and kingdom registration.
        linked = false;
        farmhouse = null;

        if (_child != null)
        {
            _child.Unlink();
        }
    }
    #region static methods

    /// <summary>
    /// Checks the prefab-width area from y 0 to 2 on the NotFarmable layer. When nothing is there,
    /// it places a new field under the game layer. Otherwise it returns a Farmland above the
    /// blocking collider, which is null when the blocker is not farmland.
    /// </summary>
    public static Farmland CreateOrFindExisting(Vector2 newPosition)
    {
        Farmland farmlandPrefab = Controllers.holder.farmlandPrefab;

        float width = farmlandPrefab.GetComponent<GAPS>().GetRegion().width;

        Vector2 min = new Vector2(newPosition.x - width / 2, 0);
        Vector2 max = new Vector2(newPosition.x + width / 2, 2);
        
        Farmland newFarmland = null;

        // add a new farmland
        Collider2D overlap = Physics2D.OverlapArea(min, max, LayerMask.GetMask(Layers.NotFarmable));

        if (overlap == null)
        {
            // instantiate a farmland and link it.
            newFarmland = Instantiate(farmlandPrefab);
            
            newFarmland.transform.position = newPosition;
            
            newFarmland.transform.parent = Controllers.kingdom.gameLayer;
        }
        else
        {
            newFarmland = overlap.GetComponentInParent<Farmland>();
        }

        return newFarmland;
    }
    #endregion
    #region IPersistent implementation

    public void ApplyData(object data)
    {
        FarmlandData farmlandData = (FarmlandData)data;

        // Replays farming to rebuild stage and sprite, at least once for a field farmed before, so
        // one back at stage zero after a payout or decay shows again; the saved stage, frame and
        // countdown then override what the replay set.
        for (int i = 0; i < Mathf.Max(farmlandData.stage, farmlandData.isFarmed ? 1 : 0); i++)
        {
            ReceiveFarming();
        }

        // Overrides what the replay set, as does each of the lines below.
        stage = farmlandData.stage;

        SetFrame(farmlandData.frame);

        _decayCountdown = farmlandData.decayCountdown;

        _hasDecayed = farmlandData.hasDecayed;
    }

    public object RetrieveData(object instance = null)
    {
        return new FarmlandData()
        {
            decayCountdown = _decayCountdown,
            hasDecayed = this._hasDecayed,
            stage = this.stage,
            isFarmed = _isFarmed,
            frame = frames.IndexOf(_renderer.sprite)
        };
    }

    public void Consolidate(string uniqueID)
    {
    }

    #endregion

    void OnDestroy()
    {
        // Unregisters the field and clears ownership for the rest of the chain below it.
        Unlink();
    }

}
