/*
 * Utility action that logs the agent with the text, or with the chosen game object when the text
 * is empty, and then ends at once.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions {
    [Category("Kingdom/Utility")]
    [Name("Debug Log")]
    public class ActionDebugLog : ActionTask {

        public BBParameter<string> text;
        public BBParameter<GameObject> theGameObject;

        protected override string info {
            get { return "Debug Log '" + text.value + "'"; }
        }

        protected override void OnExecute() {
            // An empty text makes the log show the game object parameter instead.
            if (text.value.Length > 0) {
                Debug.Log("BT Agent: '" + agent + "'\nLog: " + text.value);
            } else {
                Debug.Log("BT Agent: '" + agent + "'\nLog: " + theGameObject.value);
            }
            EndAction();
        }
    }
}
