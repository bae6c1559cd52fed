/*
 * Declares obsolete Android dialog outcomes, YES through CLOSED, valued 0 to 5.
 */
using Prime31;
using System;
using UnityEngine;

[Obsolete]
public enum AndroidDialogResult
{
    YES,
    NO,
    RATED,
    REMIND,
    DECLINED,
    CLOSED
}
