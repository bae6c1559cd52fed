/*
 * Window type with no behaviour of its own beyond UIBaseWindow.
 */
using UnityEngine;

public class UIMainWindow : UIBaseWindow
{
}
