/*
 * Serializable named server endpoint holding an IP string and an integer port.
 */
using System;

[Serializable]
public struct IPAndPort {
    public string name;
    public string IP;
    public int port;
}
