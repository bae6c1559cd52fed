/// <summary>
/// Character movement states, Idle through Jumping, valued 0 to 4.
/// </summary>
public enum CharacterState
{
    Idle,
    Walking,
    Trotting,
    Running,
    Jumping
}
