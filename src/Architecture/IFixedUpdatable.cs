namespace Architecture.Interfaces
{
    /// <summary>
    /// A controller that the ControllerList also steps on each physics step.
    /// </summary>
    public interface IFixedUpdatable
    {
        void FixedUpdate();
    }
}
