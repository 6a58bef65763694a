public class KingdomException {

    /// <summary>
    /// Always throws; the context argument is accepted but not used.
    /// </summary>
    public static void Throw(string message, UnityEngine.Object context = null) {
        var ex = new System.Exception(message);
        throw ex;
    }
}
