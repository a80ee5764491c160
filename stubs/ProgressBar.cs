// Stand-in for the Progress Bar store asset: a radial bar whose value runs from 0 to 100.
using System;
using UnityEngine;

namespace ProgressBar
{
    public class ProgressRadialBehaviour : MonoBehaviour
    {
        private float value;

        public float Value
        {
            get { return value; }
            set { this.value = Math.Clamp(value, 0, 100); }
        }

        public void IncrementValue(float increment)
        {
            Value += increment;
        }
    }
}
