using UnityEngine;

/// <summary>
/// The control names of one input scheme. Language puts each field's text in place of {fieldName}
/// in the Texts strings, e.g. "Hold {pay} to drop coins".
/// </summary>
public class ControlTexts : ScriptableObject
{
    public string move;
    public string pay;
    public string gallop;
    public string menu;
}
