/*
 * Behaviour-tree action that picks a destination x for the chosen wander mode and gives the
 * TaskManager one move-and-stay task with a random stay time. It ends once the manager reports
 * done, and stopping the action stops the task.
 */
using UnityEngine;
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

[Category("Kingdom")]
[Name("Move And Stay")]
public class ActionMoveAndStay : ActionTask<TaskManager>
{
    public enum WanderType {
        Close,
        NearCampfire,
        BetweenForests,
        WithinKingdom,
        ToRandomShop,
        OutsideBorder,
        InHabitat
    }

    /// <summary>
    /// Minimum distance kept beyond a border in OutsideBorder mode; the actual distance is drawn
    /// between this value and range.
    /// </summary>
    private const float OutsideBorderMin = 2f;
    public WanderType wanderType;
    public float range = 5f;
	public FloatRange stayDuration = new FloatRange(3f, 5f);
	
	protected override string info {
		get {
			// A stay range of zero to zero labels the node as a plain move.
			if (stayDuration.min == 0f && stayDuration.max == 0f) {
                return string.Format("Move To {0} ±{1}", wanderType, range);
            } else {
                return string.Format("Move And Stay {0} ±{1} for {2}-{3}s", wanderType, range, stayDuration.min, stayDuration.max);
            }
		}
	}

    protected override void OnExecute()
    {
        float destX = 0f;
        switch (wanderType) {
            case WanderType.Close:
                destX = agent.transform.position.x + UnityEngine.Random.Range(-range, range);
                break;
            case WanderType.BetweenForests:
                destX = UnityEngine.Random.Range(Controllers.kingdom.leftForest, Controllers.kingdom.rightForest);
                break;
            case WanderType.ToRandomShop:
                List<PayableShop> shops = Controllers.kingdom.shops;
                if (shops.Count > 0) {
                    destX = shops[UnityEngine.Random.Range(0, shops.Count)].transform.position.x;
                } else {
                    // When there are no shops, the agent wanders anywhere between the kingdom
                    // borders instead.
                    destX = UnityEngine.Random.Range(Controllers.kingdom.leftBorder, Controllers.kingdom.rightBorder);
                }
                break;
            case WanderType.WithinKingdom:
                destX = UnityEngine.Random.Range(Controllers.kingdom.leftBorder, Controllers.kingdom.rightBorder);
                break;
            case WanderType.OutsideBorder:
                // The agent leaves through the border on its own side of the campfire. For
                // example, with rightBorder 20 and range 5, the destination lands between 22 and
                // 25.
                if (agent.transform.position.x > Controllers.kingdom.campfirePosition) {
                    destX = Controllers.kingdom.rightBorder + UnityEngine.Random.Range(OutsideBorderMin, range);
                } else {
                    destX = Controllers.kingdom.leftBorder - UnityEngine.Random.Range(OutsideBorderMin, range);
                }
                break;
            case WanderType.NearCampfire:
                destX = Controllers.kingdom.campfirePosition + UnityEngine.Random.Range(-range, range);
                break;
            case WanderType.InHabitat:
                // This mode requires a Wildlife component with a habitat, and the x is drawn
                // within the habitat's horizontal span.
                Wildlife wildlife = agent.GetComponent<Wildlife>();
                destX = UnityEngine.Random.Range(wildlife.habitat.xMin, wildlife.habitat.xMax);
                break;
        }

        // The stay time is drawn once per execution from stayDuration.
        agent.DoTask(new TaskMoveAndStay(destX, stayDuration.Random(), false, false));
    }

    protected override void OnUpdate()
    {
        if (agent.done) {
            EndAction();
        }
    }

    protected override void OnStop() {
        agent.StopTask();
    }
}
