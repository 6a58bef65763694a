/*
 * Serializable record of a knight's side, rank and kamikaze flag.
 */
using System;

[Serializable]
class KnightData {

    public Kingdom.Side side;
    public int rank;
    public bool kamikazeMode;
}
