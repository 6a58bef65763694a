/*
 * Runs a destructible enemy portal that the kingdom tracks, that sends defense waves while
 * provoked, and that releases a collapse wave and debris when it dies. Awake wires hit and death
 * events from Living. Start registers the spawner, hides the portal and cracks, and starts
 * SpawnCheck, which polls once a second until death. Once Open has run (from a hit, or through
 * SpawnEnemies) and a player or citizen is in range, SpawnCheck waits a random delay and then
 * repeats defense waves. On death, Crumble takes over and destroys the object 30 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour, IPersistent
{
    public AnimationCurve crackAlpha;

    public AudioEmitter provokedSound;


    [Header("Guardians")]
    public float spawnInterval;

    /// <summary>
    /// Range that SpawnCheck draws from for the wait between provocation and the first defense
    /// wave; defaults to 2 to 16 seconds.
    /// </summary>
    public FloatRange spawnDelay = new FloatRange(2.0f, 16.0f);

    public Wave defenseWave;
    public Wave collapseWave;
    /// <summary>
    /// Scan radius that CharacterNear passes to Scanner.ScanAny.
    /// </summary>
    public float spawnTriggerRange;

    public bool outerSpawner;


    [Header("Links")]
    public SpriteFX portal;

    public SpriteRenderer[] sprites;

    public DebrisGroup[] debris;

    public ParticlePlayground.PlaygroundParticlesC particles;

    public SpriteFX cracks;

    /// <summary>
    /// Set by Open and cleared by Close; SpawnCheck spawns only while this and CharacterNear are
    /// both true.
    /// </summary>
    bool _opened;
    
    Living _living;

    AudioPlayer _audioPlayer;

	// Use this for initialization
	void Awake ()
    {
        _living = Require.Component<Living>(this);

        // Both handlers are removed again in OnDestroy.
        _living.OnDeath += HandleOnDeath;

        _living.OnReceiveHit += HandleOnReceiveHit;

        _audioPlayer = Require.Component<AudioPlayer>(this);
	}

    void Start()
    {
        Controllers.kingdom.AddEnemySpawner(this);

        portal.FadeOut(1.0f, SpriteFX.EndAction.None);

        cracks.alpha = 0.0f;

        StartCoroutine(SpawnCheck());

        foreach (DebrisGroup dg in debris)
        {
            // Reparenting moves the debris out of this object's hierarchy, so Destroy at the end
            // of Crumble does not remove it; the copied local scale keeps it matching the
            // spawner's size.
            dg.transform.SetParent(transform.parent);
            dg.transform.localScale = transform.localScale;
            dg.gameObject.SetActive(false);
        }
    }

    IEnumerator SpawnCheck()
    {
        while (!_living.isDead)
        {
            if (_opened && CharacterNear())
            {
                portal.FadeIn(0.5f);

                particles.gameObject.SetActive(true);

                provokedSound.Play(transform.position);

                // Grace period before the first wave; the loop below then re-checks both
                // conditions before each wave.
                yield return new WaitForSeconds(spawnDelay.Random());

                while (_opened && CharacterNear())
                {
                    SpawnDefenseWave();

                    yield return new WaitForSeconds(spawnInterval);
                }

                portal.FadeTo(0.5f, 0.3f);
            }
            else
            {
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    public bool CharacterNear()
    {
        return Scanner.ScanAny(transform, spawnTriggerRange, LayerMask.GetMask(Layers.Player, Layers.Citizens)) != null;
    }

    public void Open()
    {
        if (!_opened)
        {
            _opened = true;

            portal.FadeTo(2.0f, 0.3f);
        }
    }

    public void Close()
    {
        if (_opened)
        {
            _opened = false;

            portal.FadeOut(2.0f, SpriteFX.EndAction.None);
        }
    }
	
	void SpawnDefenseWave()
    {
        // An empty list spawns nothing and does not call Open; closeAfter is false so the portal
        // stays open and the SpawnCheck loop continues.
        List<EnemyType> enemies = Controllers.enemyController.GetEnemies(defenseWave, Controllers.director.currentDay);

        if (enemies.Count > 0)
            SpawnEnemies(enemies, 3.0f, null, false);
    }

    void SpawnCollapseWave(float totalDuration)
    {
        Controllers.kingdom.isSafe = false;

        // Crumble has already removed this spawner, so, for example, 3 remaining regular spawners
        // give a count of 1.
        int count = 4 - Controllers.kingdom.NumRegularSpawners();

        List<EnemyType> enemies = Controllers.enemyController.GetEnemies(collapseWave, count);

        // closeAfter takes its default of true, so the portal closes once the spawn window ends.
        SpawnEnemies(enemies, totalDuration, Controllers.enemyController.CreateHorde(0));
    }

    public void SpawnEnemies(List<EnemyType> enemies, float totalTime, Horde horde, bool closeAfter = true)
    {
        Open();

        StartCoroutine(SpawnEnemiesInternal(enemies, totalTime, horde, closeAfter));
    }

    /// <summary>
    /// Keeps the spawner invulnerable for the whole window of totalTime, which every per-enemy
    /// coroutine shares.
    /// </summary>
    IEnumerator SpawnEnemiesInternal(List<EnemyType> enemies, float totalTime, Horde horde, bool closeAfter)
    {
        _living.invurnerable = true;

        foreach (EnemyType enemyType in enemies)
        {
            // Each enemy gets its own delay in [0, totalTime]; after that delay it waits another
            // 0.3 s, so with totalTime 3 an enemy can still appear at 3.3 s, after AllSpawned.
            StartCoroutine(SpawnEnemyLater(enemyType, Random.Range(0.0f, totalTime), horde));
        }

        yield return new WaitForSeconds(totalTime);

        if (horde != null)
            horde.AllSpawned();

        _living.invurnerable = false;

        if (closeAfter)
            Close();
    }

    IEnumerator SpawnEnemyLater(EnemyType enemyType, float delay, Horde horde)
    {
        yield return new WaitForSeconds(delay);

        particles.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.3f);

        // Enemies still pending when their horde disbands are dropped.
        if (horde != null && horde.disbanded)
            yield break;

        Vector3 position = new Vector3(transform.position.x, 0.875f, 0.0f);

        Enemy enemy = Controllers.enemyController.InstantiateEnemy(enemyType, position);

        enemy.transform.parent = transform.parent;

        if (horde != null)
            enemy.GetComponent<Enemy>().AddToHorde(horde);
    }

    void HandleOnDeath(GameObject killer)
    {
        StartCoroutine(Crumble());
    }

    void HandleOnReceiveHit(GameObject hitter)
    {
        // A hit that kills does not reopen the portal; HandleOnDeath handles that case.
        if (_living.currentHitPoints > 0)
            Open();
    }

    IEnumerator Crumble()
    {
        // Unregistering first keeps this spawner out of the NumRegularSpawners count in
        // SpawnCollapseWave.
        Controllers.kingdom.RemoveEnemySpawner(this);

        StartCoroutine(FlickerCracks(1.0f));

        SpawnCollapseWave(3.0f);

        yield return new WaitForSeconds(3.0f);

        StartCoroutine(FlickerCracks(1.0f));

        Close();

        foreach (DebrisGroup dg in debris)
        {
            dg.gameObject.SetActive(true);

            dg.CrumblePercentage(1.0f);
        }

        foreach (SpriteRenderer sr in sprites)
        {
            sr.gameObject.SetActive(false);
        }

        _audioPlayer.FadeOut(5.0f);

        // Leaves 30 s for the debris, the audio fade and the collapse spawns to play out before
        // the object goes.
        yield return new WaitForSeconds(30.0f);

        Destroy(gameObject);
    }

    /// <summary>
    /// Drives the crack alpha along crackAlpha, with elapsed time scaled to 0..1 over totalTime.
    /// </summary>
    IEnumerator FlickerCracks(float totalTime)
    {
        float elapsed = 0.0f;

        while (elapsed < totalTime)
        {
            elapsed += Time.deltaTime;

            cracks.alpha = crackAlpha.Evaluate(elapsed / totalTime);

            yield return null;
        }
    }

    #region IPersistent implementation

    /// <summary>
    /// Only outerSpawner is saved and restored; the portal, opened and health state are not.
    /// </summary>
    public void ApplyData(object data)
    {
        EnemySpawnerData enemySpawnerData = (EnemySpawnerData)data;

        outerSpawner = enemySpawnerData.outerSpawner;
    }

    public object RetrieveData(object instance = null)
    {
        return new EnemySpawnerData(){outerSpawner = outerSpawner};
    }

    public void Consolidate(string uniqueID)
    {
    }

    #endregion

    void OnDestroy()
    {
        // Also unregistered in Crumble; this covers a spawner that is destroyed without dying.
        Controllers.kingdom.RemoveEnemySpawner(this);

        _living.OnDeath -= HandleOnDeath;

        _living.OnReceiveHit -= HandleOnReceiveHit;
    }
}
