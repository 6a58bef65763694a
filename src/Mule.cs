/*
 * Makes a pack animal follow a leader through its TaskManager, and shows or hides its pack through
 * the animator's Pack flag.
 */
using UnityEngine;

public class Mule : MonoBehaviour
{
	TaskManager _taskManager;
	Animator _animator;

	void Awake()
	{
		_taskManager = Require.Component<TaskManager>(this);
		_animator = Require.Component<Animator>(this);
	}

	public void Follow(GameObject leader)
	{
		_taskManager.DoTask(new TaskFollow(leader, false, true, 0.5f, OffsetMode.Distance));
	}

	public void SetPack(bool enabled)
	{
		_animator.SetBool("Pack", enabled);
	}
}
