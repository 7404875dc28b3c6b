/*
 * Flies a projectile straight along the forward it had on Awake, at a constant _velocity set on
 * its Rigidbody each physics step, and destroys it after _timeToDestroyOnMiss seconds, three by
 * default.
 */
using Architecture.MVC.View;
using UnityEngine;

namespace Gameplay
{
    public class ProjectileView : BaseView
    {
        [SerializeField] private float _timeToDestroyOnMiss = 3f;

        private Vector3 _direction;
        
        [SerializeField] private bool _directionDown;

        [SerializeField] protected Rigidbody _rb;
        
        [SerializeField] private float _velocity;

        void Awake()
        {
            _direction = transform.forward;
            Destroy(gameObject, _timeToDestroyOnMiss);
        }

        void FixedUpdate()
        {
            if(_rb == null) return;
            _rb.velocity = _direction * _velocity;
        }
    }
}
