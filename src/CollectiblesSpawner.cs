/*
 * Declares two enums: three prey kinds, and tonemap modes including NONE.
 */
using UnityEngine;

public enum PreyType {
    Fly,
    Bug,
    Moth,
}

public enum Tonemap {
    NONE,
    ACES,
    NEUTRAL,
    REINHARD,
}
