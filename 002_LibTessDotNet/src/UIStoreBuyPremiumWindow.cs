/*
 * Window type with no members beyond those UIBaseWindow provides.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStoreBuyPremiumWindow : UIBaseWindow
{
}
