/// <summary>
/// Platforms the code tells apart, valued android 0, editor 1, PC 2.
/// </summary>
public enum Device
{
	android,
	editor,
	PC  
}
