/*
 * Tracks how many peasants exist, scans for nearby tools and walks to them. The static counter is
 * raised in Awake and lowered in OnDestroy. SeesTool must run before GrabTool, because it stores
 * the target that GrabTool walks to. When the peasant's trigger touches a tool that is not picked
 * up and not tagged Crown, the tool is marked picked up, passed to Character.Promote and
 * destroyed.
 */
using System.Collections;
using UnityEngine;

public class Peasant : MonoBehaviour
{
    public static int numberOfInstances = 0;
    public float toolSpotRange = 4f;

    TaskManager _taskManager;
    Character _character;

    GameObject _target;

    void Awake()
    {
        _taskManager = Require.Component<TaskManager>(this);
        _character = Require.Component<Character>(this);

        numberOfInstances++;
    }

    void Start()
    {
        // Tutorial action - recruited beggars
        if (numberOfInstances >= 2) {
            // The tutorial step completes once two or more peasants exist when this one starts.
            Controllers.tutorialController.CompleteStep(TutorialController.Step.RecruitBeggars, true);
        }
    }

    public IEnumerator GrabTool()
    {
        var tool = _target.GetComponent<DroppableTool>();

        _taskManager.DoTask(new TaskMoveToObject(_target, true, false, 0f, OffsetMode.Formation));

        // The loop ends when the move task finishes, or earlier if the tool is picked up first by
        // this peasant or another.
        while (!_taskManager.done)
        {
            // Promoted?
            if (tool.pickedUp)
                yield break;
            
            yield return null;
        }
    }

    public bool SeesTool()
    {
        _target = Scanner.ScanAny(transform, toolSpotRange, LayerMask.GetMask(Layers.Tools), -1f, 0.5f);
        // Tools already picked up and the Crown do not count as seen.
        return _target != null && !_target.GetComponent<DroppableTool>().pickedUp && _target.tag != "Crown";
    }

    void OnTriggerStay2D(Collider2D other)
    {
        DroppableTool other_droppableTool = other.GetComponent<DroppableTool>();

        if (other_droppableTool != null && !other_droppableTool.pickedUp && other_droppableTool.tag != "Crown")
        {
            // Marking the tool first makes any later trigger check against it fail, so only one
            // character is promoted with it.
            other_droppableTool.pickedUp = true;
            _character.Promote(other_droppableTool);
            Destroy(other_droppableTool.gameObject);
        }
    }

    
    void OnDestroy()
    {
        numberOfInstances--;
    }
}
