using System.Collections.Generic;
using Architecture.Interfaces;
using Architecture.MVC.Controller;

namespace Architecture.InjectionContainer
{
    /// <summary>
    /// The controllers of one root view, stepped with it; each pass runs over a copy, so a controller
    /// may add or remove others meanwhile.
    /// </summary>
    public class ControllerList
    {
        private readonly List<BaseController> _controllers = new List<BaseController>();

        public void Add(BaseController controller, bool callAwake)
        {
            _controllers.Add(controller);
            if (callAwake) controller.Awake();
        }

        public void Remove(BaseController controller, bool callOnDestroy)
        {
            _controllers.Remove(controller);
            if (callOnDestroy) controller.OnDestroy();
        }

        public void Update()
        {
            foreach (var controller in _controllers.ToArray()) controller.Update();
        }

        public void FixedUpdate()
        {
            foreach (var controller in _controllers.ToArray())
                if (controller is IFixedUpdatable fixedUpdatable) fixedUpdatable.FixedUpdate();
        }

        /// <summary>
        /// Calls every listed controller's OnDestroy; the list keeps them.
        /// </summary>
        public void OnDestroy()
        {
            foreach (var controller in _controllers.ToArray()) controller.OnDestroy();
        }
    }
}
