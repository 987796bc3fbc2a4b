/// <summary>
/// What the player is doing; input is read only while Idle.
/// </summary>
public enum PlayerState
{
    Idle,
    Walking,
    Attacking,
    UsingRangedWeapon,
    BeginMoveBox,
    MovingBox,
    Dead
}

/// <summary>
/// How a zombie dies. The first two are the combo falls, so a combo direction index casts to them.
/// </summary>
public enum DeathType
{
    ComboForward,
    ComboBackward,
    Stab,
    BulletHead,
    Gas
}

namespace Entities.Human
{
    public enum Direction
    {
        Forward,
        Backward,
        Left,
        Right
    }

    /// <summary>
    /// Where the attacker stands as the target sees it.
    /// </summary>
    public enum TargetRelativeDirection
    {
        FrontToYou,
        BackToYou,
        Left,
        Right
    }
}

namespace Entities.Human.Zombie
{
    public enum ZombieType
    {
        Common
    }
}

namespace AudioSystem.Ground
{
    public enum GroundSoundType
    {
        Default,
        Concrete,
        Grass,
        Metal
    }
}
