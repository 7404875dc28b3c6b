namespace Gameplay
{
    /// <summary>
    /// The boss's phase; a new boss starts in EnterLevel.
    /// </summary>
    public enum BossState
    {
        EnterLevel,
        Chase,
        ShootRay,
        Death
    }
}
