/*
 * Passes the engine's trigger enter and exit messages for this object on to whatever listeners
 * other code has added. It also exposes the animator set on the object, so callers can set its
 * float parameters by id.
 */
using System;
using UnityEngine;

namespace Architecture.MVC.View
{
    /// <summary>
    /// A view that hands the engine's trigger messages on to its listeners and holds its animator.
    /// </summary>
    public class BaseView : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        public Animator Animator => _animator;

        private event Action<Collider> OnTriggerEntered;
        private event Action<Collider> OnTriggerExited;

        public void SetAnimatorFloat(int id, float value)
        {
            _animator.SetFloat(id, value);
        }

        /// <summary>
        /// Unity calls this by name when another collider enters this object's trigger; with no
        /// listener the event is null and nothing happens.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            OnTriggerEntered?.Invoke(other);
        }

        private void OnTriggerExit(Collider other)
        {
            OnTriggerExited?.Invoke(other);
        }

        public void AddOnTriggerEnterListener(Action<Collider> action)
        {
            OnTriggerEntered += action;
        }

        public void RemoveOnTriggerEnterListener(Action<Collider> action)
        {
            OnTriggerEntered -= action;
        }

        public void AddOnTriggerExitListener(Action<Collider> action)
        {
            OnTriggerExited += action;
        }

        public void RemoveOnTriggerExitListener(Action<Collider> action)
        {
            OnTriggerExited -= action;
        }
    }
}
