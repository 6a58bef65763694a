/*
 * Tracks hit points for a game object and runs what happens when they run out. ReceiveHit
 * subtracts damage, notifies listeners and flashes every child SpriteFX. At zero or below it
 * starts Die, which disables the collider, moves the object to the CollideWithGround layer, halts
 * any behaviour graph, Mover and TaskManager, and fires OnDeath. OnDisable puts back what Awake
 * captured, so a disabled corpse comes back alive.
 */
using UnityEngine;
using System.Collections;

public class Living : MonoBehaviour, IPersistent
{
	public delegate void LivingEvent(GameObject other);

	/// <summary>
	/// When set, hits still notify listeners and flash, but currentHitPoints is left unchanged.
	/// </summary>
	public bool invurnerable;
	public int maxHitPoints = 1;
	public bool destroyOnDeath = true;

	[Header("Sounds")]
	public AudioEmitter hitSound;
	public AudioEmitter dieSound;

	SpriteFX[] _spriteFXs;
	Collider2D _collider;
    int _initialLayer;
	Sprite _initialSprite;

    public event LivingEvent OnDeath;
    public event LivingEvent OnReceiveHit;

    public int currentHitPoints { get; private set; }
    public bool isDead { get; private set; }

	/// <summary>
	/// Records the starting layer and sprite so OnDisable can restore them after Die has changed
	/// them.
	/// </summary>
	public virtual void Awake()
	{
		_spriteFXs = GetComponentsInChildren<SpriteFX>();
		_collider = Require.Component<Collider2D>(this);
        _initialLayer = gameObject.layer;
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer != null)
		{
			_initialSprite = spriteRenderer.sprite;
		}

		currentHitPoints = maxHitPoints;
	}

	public void SetHitpoints(int hitPoints)
	{
		// Sets both the maximum and the current value, so calling this on a damaged object also
		// heals it fully.
		currentHitPoints = maxHitPoints = hitPoints;
	}

    public virtual void OnDisable()
	{
        // Undoes each change Die makes, so an object disabled after dying is alive with full hit
        // points when enabled again.
        currentHitPoints = maxHitPoints;
        isDead = false;
		gameObject.layer = _initialLayer;
		_collider.enabled = true;
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

		if (spriteRenderer != null)
		{
			spriteRenderer.sprite = _initialSprite;
		}

		foreach (SpriteFX spriteFX in _spriteFXs)
		{
			spriteFX.alpha = 1f;
		}
	}
    
    public void ReceiveHit(int damage, GameObject hitter)
    {
        if (!invurnerable)
        {
            currentHitPoints -= damage;
        }

        // Listeners hear every hit, including the killing one and hits absorbed while
        // invurnerable.
        if (OnReceiveHit != null)
        {
            OnReceiveHit(hitter);
        }

        Flash();

        // A killing hit skips the hit sound because Die plays the die sound instead. Example: 3
        // hit points taking 3 damage reach 0 and die.
        if (currentHitPoints <= 0)
        {
            StartCoroutine(Die(hitter));
        }
        else if(hitSound != null)
        {
			hitSound.Play(transform.position);
        }
    }

    void Flash()
    {
        foreach(SpriteFX spriteFX in _spriteFXs)
        {
            spriteFX.FlashOverlay(0.6f, 0.2f);
        }
    }

    /// <summary>
    /// Die waits one frame here, so code later in the same frame sees isDead still false while
    /// currentHitPoints is already 0. OnDeath receives a null killer.
    /// </summary>
    public void KillImmediate()
    {
        currentHitPoints = 0;
        StartCoroutine(Die(null, true));
    }

    IEnumerator Die(GameObject killer, bool waitForNextFrame = false)
    {
        if(waitForNextFrame)
        {
            yield return null;
        }

		GetComponent<Collider2D>().enabled = false;
		isDead = true;
        gameObject.layer = LayerMask.NameToLayer(Layers.CollideWithGround);
        var graphOwner = GetComponent<NodeCanvas.Framework.GraphOwner>();

		if (graphOwner != null)
        {
            graphOwner.StopBehaviour();
        }

        var mover = GetComponent<Mover>();

        if (mover != null)
        {
            mover.SetSpeed(0f);
        }

        var taskManager = GetComponent<TaskManager>();

        if (taskManager != null)
        {
            taskManager.StopTask();
        }

        var animator = GetComponent<Animator>();

        if (animator != null)
        {
            animator.SetTrigger("Die");
        }

        if (dieSound != null)
        {
			dieSound.Play(transform.position);
        }

        if (OnDeath != null)
        {
            OnDeath(killer);
        }

        if(destroyOnDeath)
        {
			// The corpse lies for 2 seconds, then fades over 2 seconds, and the 2.1 second despawn
			// delay lets that fade finish first.
			yield return new WaitForSeconds(2f);

			foreach (SpriteFX spriteFX in _spriteFXs)
			{
				spriteFX.FadeOut(2f, SpriteFX.EndAction.None);
			}

			Lean.LeanPool.DespawnOrDestroy(gameObject, 2.1f);
		}
    }

	public void ApplyData(object data)
	{
		// A cast, so data must be a LivingData. isDead is not part of the saved data.
		var livingData = (LivingData)data;
		maxHitPoints = livingData.maxHitPoints;
		currentHitPoints = livingData.currentHitPoints;
		destroyOnDeath = livingData.destroyOnDeath;
	}

	public object RetrieveData(object instance = null)
	{
		return new LivingData
		{
			maxHitPoints = maxHitPoints,
			currentHitPoints = currentHitPoints,
			destroyOnDeath = destroyOnDeath
		};
	}

	public void Consolidate(string uniqueID)
	{

	}
}
