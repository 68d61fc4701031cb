/*
 * Drives two particle systems on a model child, scaling their start size with the model's world
 * scale and switching them together with particlesEnabled. Init finds the model by name when none
 * is assigned and caches both particle systems. It returns false while the model cannot be found,
 * and Start and Update do nothing until it succeeds. Start mutes the emitters with zero speed and
 * a near-zero size, and every later frame restores speed and size.
 */
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class SantaSurface : MonoBehaviour
    {
        public GameObject santaModelGameObject;
        Renderer santaModelRenderer;
        ParticleSystem leftParticleSystem;
        ParticleSystem rightParticleSystem;
        /// <summary>
        /// Read every frame; both particle objects follow it together.
        /// </summary>
        public bool particlesEnabled = true;

        void Start()
        {
            if (Init())
            {
                var l = leftParticleSystem.main;
                var r = rightParticleSystem.main;
                l.startSpeed = 0f;
                r.startSpeed = 0f;
                // Particles emitted before the first Update are practically invisible.
                l.startSize = 0.0000000001f;
                r.startSize = 0.0000000001f;
            }
        }

        bool Init()
        {
            // The search runs only while either system is uncached; once both are set, later calls
            // return true without searching.
            if (leftParticleSystem == null || rightParticleSystem == null)
            {
                if (santaModelGameObject == null)
                {
                    // Searches the whole hierarchy below this object for the child by name.
                    var santa = transform.FindChildRecursively("tw_santa_mid");
                    if (santa == null) return false;
                    santaModelGameObject = santa.gameObject;
                }
                // The two systems must be direct children of the model with exactly these names.
                leftParticleSystem = santaModelGameObject.transform.Find("Particle System Left").GetComponent<ParticleSystem>();
                rightParticleSystem = santaModelGameObject.transform.Find("Particle System Right").GetComponent<ParticleSystem>();
                santaModelRenderer = santaModelGameObject.GetComponent<Renderer>();
            }
            return true;
        }

        void Update()
        {
            if (Init())
            {
                var l = leftParticleSystem.main;
                var r = rightParticleSystem.main;
                l.startSpeed = 0.02f;
                r.startSpeed = 0.02f;
                // Size follows the model's world x scale; for example, a lossy scale of 2 gives a
                // start size of 0.2.
                l.startSize = santaModelGameObject.transform.lossyScale.x * 0.1f;
                r.startSize = santaModelGameObject.transform.lossyScale.x * 0.1f;
                UpdateParticlesEnabling();
            }
        }

        void UpdateParticlesEnabling()
        {
            if (particlesEnabled)
            {
                // If either object is off, both are switched on, which keeps them in step without
                // redundant SetActive calls.
                if (!leftParticleSystem.gameObject.activeSelf || !rightParticleSystem.gameObject.activeSelf)
                {
                    leftParticleSystem.gameObject.SetActive(true);
                    rightParticleSystem.gameObject.SetActive(true);
                }
            }
            else
            {
                if (leftParticleSystem.gameObject.activeSelf || rightParticleSystem.gameObject.activeSelf)
                {
                    leftParticleSystem.gameObject.SetActive(false);
                    rightParticleSystem.gameObject.SetActive(false);
                }
            }
        }
    }
}
