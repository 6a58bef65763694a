/*
 * Read-only parts of a dialogue statement: text, audio clip and meta string.
 */
using UnityEngine;

namespace NodeCanvas.DialogueTrees {
    public interface IStatement {
        string text { get; }
        AudioClip audio { get; }
        string meta { get; }
    }
}
