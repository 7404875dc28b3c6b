using Architecture.InjectionContainer;
using Architecture.MVC.Controller;
using UnityEngine;

namespace Architecture.Client
{
    /// <summary>
    /// A scene's root: on Start it makes the ControllerList and its controller, then passes the
    /// engine's steps on to the list.
    /// </summary>
    public abstract class RootView : MonoBehaviour
    {
        protected BaseController _controller;
        private ControllerList _controllerList;

        public abstract object CreateController(ControllerList controllerList);

        private void Start()
        {
            _controllerList = new ControllerList();
            CreateController(_controllerList);
        }

        private void Update()
        {
            _controllerList.Update();
        }

        private void FixedUpdate()
        {
            _controllerList.FixedUpdate();
        }

        private void OnDestroy()
        {
            _controllerList?.OnDestroy();
        }
    }
}
