/*
 * Holds the inspector-set charging interval and inflate sound that ChargeBaseController reads.
 */
using Architecture.MVC.View;
using UnityEngine;

namespace Gameplay
{
    public class ChargeBaseView : BaseView
    {
        [SerializeField] private float _minChargingTime;
        [SerializeField] private AudioSource _inflateSound;
        public float MinChargingTime => _minChargingTime;

        public AudioSource InflateSound => _inflateSound;
    }
}
