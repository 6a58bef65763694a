/*
 * Members a dialogue participant exposes: name, portrait as texture and sprite, color, position,
 * transform, and a speech string that is the only writable member.
 */
using UnityEngine;

namespace NodeCanvas.DialogueTrees {
    public interface IDialogueActor {
        string name { get; }
        Texture2D portrait { get; }
        Sprite portraitSprite { get; }
        Color dialogueColor { get; }
        Vector3 dialoguePosition { get; }
        Transform transform { get; }

        string speech { get; set; }
    }
}
