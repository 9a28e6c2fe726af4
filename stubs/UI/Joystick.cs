// Stand-in for the Joystick Pack asset (global namespace): Joystick and VariableJoystick. No touch input here.
using UnityEngine;

/// <summary>
/// The stick's direction (length 0..1). In the stand-in the start (example) sets Direction while
/// the stick is held and Vector2.zero when it is let go.
/// </summary>
public class Joystick : MonoBehaviour
{
    public Vector2 Direction { get; set; }
}

public class VariableJoystick : Joystick
{
}
