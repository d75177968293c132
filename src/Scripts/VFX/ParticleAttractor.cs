using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using Jalbelio.Base;

/// <summary>
/// After its delay, each particle is eased from where it was at that moment to the nearest point on
/// the target box's bounds.
/// </summary>
public class ParticleAttractor : MHMonoBehaviour
{
	public float delay = 0;
	public BoxCollider target;

	public Ease ease;
	
	ParticleSystem part;
	ParticleSystem.Particle[] particles;
	Dictionary<uint, Vector3> toPositions;
	Dictionary<uint, Vector3> fromPosition;
	Dictionary<uint, float> timers;

	uint particleUUID;

	// Tween
	private Tweener tweener;

	private Vector3 tweenerValue;

	void Start()
	{
		base.Start ();
		part = GetComponent<ParticleSystem>();

		// One paused tweener acts as a shared easing calculator: ChangeValues and Goto set
		// tweenerValue for each particle in turn.
		tweener = DOTween.To(()=>{
			return tweenerValue;
		},(x)=>{ tweenerValue = x;}, Vector3.zero, 1).Pause();

		tweener.SetEase (ease);

		ClearMemory ();
	}

	protected void ClearMemory(){
		toPositions = new Dictionary<uint, Vector3>(part.maxParticles*2);
		fromPosition = new Dictionary<uint, Vector3> (part.maxParticles*2);
		timers = new Dictionary<uint, float>(part.maxParticles*2); 
	}

	void Update()
	{
		if (target == null) {
			return;		
		}
		particles = new ParticleSystem.Particle[part.particleCount];

		// get the particles which are written to the buffer
		part.GetParticles(particles);

		// if there are no particles, return
		if (particles == null || particles.Length == 0) {
			// we should also use this time to clear our dictionary..
			if (toPositions.Count > 0) {
				ClearMemory();
			}
			return;
		}

		// otherwise loop through all the particles
		for(int i=0;i< particles.Length;i++)
		{
			// if we are still waiting for the delay period
			if(particles[i].lifetime > particles[i].startLifetime - delay) {
				// Lifetime counts down. With startLifetime 3 and delay 1, particles younger than
				// one second are left alone.
				continue;
			}

			// figure out the id for this specific particle
			particleUUID = particles[i].randomSeed;
			// if we don't have a base location for the destination, we need to create one now.
			// this code is only reached if we are past the waiting period of the particle
			if (!toPositions.ContainsKey (particleUUID)) {
				// randomSeed is the key, so particles that share a seed share one path.
				timers[particleUUID] = 0;
				fromPosition[particleUUID] = particles[i].position;
				toPositions[particleUUID] = target.ClosestPointOnBounds(fromPosition[particleUUID]);
			}

			// advance this particle's timer, then move the tween to it
			timers [particleUUID] += Time.deltaTime;

			// The duration is the life left after the delay, so a particle reaches the target as
			// it expires. This uses the system's startLifetime, not the particle's own.
			tweener.ChangeValues(fromPosition[particleUUID], toPositions[particleUUID], part.startLifetime - delay);
			tweener.Goto(timers[particleUUID]);

			// update this particle position to the new location.
			particles[i].position = tweenerValue;
			
			// now we can check if we should get rid of this particle
			if (particles[i].lifetime <= 0) {
				Debug.Log ("FOund a particle that will soon be killed!! Sherlock be aware!");
				// Entries for particles that vanish without reaching this point stay until
				// ClearMemory runs on an empty system.
				toPositions.Remove(particleUUID);
				fromPosition.Remove(particleUUID);
				timers.Remove(particleUUID);
			}

		}
		
		// set the particles
		part.SetParticles(particles, particles.Length);
	
	}

	void OnDestroy(){
		if (tweener != null) {
			tweener.Kill ();
			tweener = null;
		}
	}
}
