/*
 * Enemy helpers for chasing the crown, bashing and throwing stuck boulders. Attack and
 * ThrowBoulder are coroutines that stop the current task, zero the speed and fire animator
 * triggers. The hit itself and the boulder release happen in BashFromAnimation and
 * ReleaseBoulderFromAnimation. _isAttacking blocks throws and retreats while an attack runs, and
 * _cooldown keeps SeesTarget false after a bash.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Mover))]
public class Ogre : MonoBehaviour {

	public int hitDamage;
	public float bashSpotRange = 0.8f; // X Distance
	public float bashHeight = 1.75f;
	public float bashEffectRange = 1f;
	public FloatRange throwForce;
	public float bashCooldown;
    public float bashPlayerSpotRange;

    [Header("Links")]
	public Transform hand;
    public ObjectPoolSpawner bashParticles;

    [Header("Sounds")]
	public AudioEmitter bashSound;
	public AudioEmitter throwSound;

	private Animator _animator;
	private Mover _mover;
	private TaskManager _taskManager;
	private Enemy _enemy;
	private Living _living;
	private CameraDolly _camera;

	private Boulder _holdingBoulder;
	private bool _isAttacking = false;
	/// <summary>
	/// Counts down each frame in Update, and SeesTarget reports nothing until it reaches zero.
	/// </summary>
	private float _cooldown = 0f;
	
	private LayerMask _attackLayers;
	
	/// <summary>
	/// Static count of currently enabled ogres, raised in OnEnable and lowered in OnDisable.
	/// </summary>
	public static int numberOfInstances = 0;

	/// <summary>
	/// Set by the first boulder trigger contact and cleared in every LateUpdate.
	/// </summary>
	public Boulder collidingBoulder { get; set; }

	public void Awake() {
		_taskManager = Require.Component<TaskManager>(this);
		_enemy = Require.Component<Enemy>(this);
		_animator = Require.Component<Animator>(this);
		_mover = Require.Component<Mover>(this);
		_camera = Require.Component<CameraDolly>(Camera.main);
		_living = Require.Component<Living>(this);
		_attackLayers = LayerMask.GetMask(Layers.Player, Layers.Citizens, Layers.Obstacles, Layers.Tools);
	}

    private void OnEnable() {
		_living.OnDeath += HandleOnDeath;
		numberOfInstances++;
	}

	private void OnDisable() {
		// Disabling stops the task and resets the attack state, so a re-enabled ogre starts idle
		// with no cooldown.
		_taskManager.StopTask();
		collidingBoulder = null;
		_isAttacking = false;
		_cooldown = 0;
		_living.OnDeath -= HandleOnDeath;

		numberOfInstances--;
	}

	void HandleOnDeath(GameObject other) {
		Controllers.achievementController.IncrementCounter(AchievementController.Counter.KilledEnemies);
	}

	private void Update() {
		if (_cooldown > 0f) {
			_cooldown -= Time.deltaTime;
		}
	}
	
	private void LateUpdate() {
		collidingBoulder = null; // Determined in OnTriggerStay
	}

	public void ChasePlayer() {
        // The crown holder comes first, then a dropped crown.
        if (Controllers.kingdom.player.hasCrown) {
			_taskManager.DoTask(new TaskFollow(Controllers.kingdom.player.gameObject, false, false, 0f, OffsetMode.Formation));
		}
        else if (Controllers.kingdom.droppedCrown != null)
        {
            _taskManager.DoTask(new TaskFollow(Controllers.kingdom.droppedCrown.gameObject, false, false, 0f, OffsetMode.Formation));
        }
        else {
			// With no crown to chase, the ogre shuffles up to half a unit and waits two seconds.
			_taskManager.DoTask(new TaskMoveAndStay(transform.position.x + UnityEngine.Random.Range(-.5f, .5f), 2f, false, false));
		}
	}

	public void Die() {
		_living.KillImmediate();
	}

	public IEnumerator Attack() {
		_isAttacking = true;
		_taskManager.StopTask();
		_mover.SetSpeed(0f);
		_animator.SetTrigger("Bash");
		yield return new WaitForSeconds(2f);
		// The cooldown starts only after the two-second bash window ends.
		_cooldown = bashCooldown;
		_isAttacking = false;
	}
	
	public IEnumerator ThrowBoulder() {
		_isAttacking = true;
		_taskManager.StopTask();
		// Requires collidingBoulder to be set, which ShouldThrowBoulder checks.
		_holdingBoulder = collidingBoulder;
		_mover.SetSpeed(0f);
		_animator.SetTrigger("Throw");
		_holdingBoulder.transform.SetParent(hand);
		_holdingBoulder.transform.localPosition = Vector3.zero;
		_holdingBoulder.SetFake();
		yield return new WaitForSeconds(2.6f);
		_isAttacking = false;
	}

	public void ReleaseBoulderFromAnimation() {
		// Release front boulder
		_holdingBoulder.Launch(new Vector2(transform.localScale.x, 1f) * throwForce.Random(), gameObject);
		// The launch direction follows the sign of localScale.x at 45 degrees. The boulder is then
		// moved under the ogre's parent so it no longer follows the hand.
		_holdingBoulder.transform.SetParent(transform.parent);
		_holdingBoulder = null;
		throwSound.Play(transform.position);
	}
	
	public void BashFromAnimation() {
		// Get objects in an area
		List<GameObject> objects = Scanner.ScanAll(transform, bashEffectRange, _attackLayers, height: bashHeight);
		
		// Only the first matching case applies to each object: bumpable, then wall, then
		// droppable; anything else is ignored.
		foreach (GameObject o in objects) {
			// Decide how to knock stuff back:
			Bumpable bumpable = o.GetComponent<Bumpable>();
			if (bumpable != null) {
				// Ha ha, bumpped
				bumpable.BumpedInto(gameObject, 0, 3, 1.4f);
			} else {
				// Drop stuff on ground
				Wall wall = o.GetComponentInParent<Wall>();
				if (wall != null) {
					// Knock down walls.
					wall.ReceiveHit(hitDamage);
				} else {
					Droppable tool = o.GetComponent<Droppable>();
					if (tool != null) {
                        // Example: a tool at local x 3 and an ogre at 1 give about 2, so (2, 0.4)
                        // normalised is roughly (0.98, 0.2), times 4 to 5. A crown gets 5 more
                        // upward.
                        float distance = tool.transform.localPosition.x - transform.localPosition.x + Random.Range(-0.2f, 0.2f);
                        Vector2 force = new Vector2(distance, 0.4f).normalized * Random.Range(4f, 5f);
                        if (tool.tag == "Crown") {
                            force += new Vector2(0, 5);
                        }
						tool.Drop(null, force, default(Vector2), Droppable.PickUpPolicy.Anybody);
						tool.DropInWater();
					}
				}
			}
		}
		
		bashSound.Play(transform.position);
		bashParticles.Spawn();
		_camera.Shake(transform.position);
	}

	public bool SeesTarget() {
		// After the cooldown, the player counts anywhere within bashPlayerSpotRange. Anything else
		// must be within bashSpotRange in x: walls and non-tool objects count, and droppable tools
		// count only when tagged Crown.
		if (_cooldown <= 0f) {
             List<GameObject> objects = Scanner.ScanAll(transform, bashPlayerSpotRange, _attackLayers, null, 0.5f, bashHeight);
            
            foreach (GameObject o in objects) {
                // can see player whole distance
                if (o.GetComponent<Player>() != null) {
                    return true;
                }
                
                // must be close to attack other things
                if (Mathf.Abs(transform.position.x - o.transform.position.x) < bashSpotRange) {
                    if (o.GetComponentInParent<Wall>() != null) {
                        return true;
                    }
                    if (o.GetComponent<DroppableTool>() != null) {
                        if (o.tag == "Crown") {
                            return true;
                        }
                    } else {
                        return true;
                    }
                }
            }
		}
		return false;
	}

	public bool ShouldThrowBoulder() {
		if (collidingBoulder != null
            && collidingBoulder.isStuck && !_isAttacking) {
            // Only the x offset relative to the hand, along the facing, is checked, so any stuck
            // boulder at or behind the hand qualifies.
            if ((collidingBoulder.transform.position.x - hand.position.x) * transform.localScale.x < 0.0625f) {
                return true;
            }
		}
		return false;
	}
	
	public bool ShouldRetreat() {
		// A retreat order is ignored while an attack runs.
		return _enemy.orderedToRetreat && !_isAttacking;
	}

	private void OnTriggerStay2D(Collider2D other) {
		// The first boulder found is kept. A collider without a Boulder yields null, which leaves
		// room for a later one.
		if (collidingBoulder == null) {
			collidingBoulder = other.GetComponent<Boulder>();
		}
	}

}
