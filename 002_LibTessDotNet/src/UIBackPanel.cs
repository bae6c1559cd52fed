/// <summary>
/// Window type that adds nothing to UIBaseWindow; every behavior is inherited.
/// </summary>
public class UIBackPanel : UIBaseWindow
{
}
