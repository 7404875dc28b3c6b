namespace Architecture.MVC.Controller
{
    /// <summary>
    /// Plain C# controller driven by a ControllerList instead of the engine.
    /// </summary>
    public abstract class BaseController
    {
        public virtual void Awake()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }
}
