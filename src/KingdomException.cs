/// <summary>
/// Throw raises a plain System.Exception that carries only the message.
/// </summary>
public class KingdomException {

    public static void Throw(string message, UnityEngine.Object context = null) {
        throw new System.Exception(message);
    }
}
