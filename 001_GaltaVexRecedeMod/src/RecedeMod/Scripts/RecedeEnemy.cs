/*
 * Records the enemy's spawn position and rotation, and notes its starting animator state. Each
 * physics step copies NormalizedExistanceTime into the linked visibility component.
 */
using UnityEngine;

namespace RecedeMod;

public class RecedeEnemy : MonoBehaviour
{
	public EnemyAI ai = null;
	public RecedeVisibilty visibility = null;
	public string SpawnAnimationName = "";
	public float NormalizedExistanceTime;
	private Vector3 initalPosition;
	private Quaternion initalRotation;
	public void Start()
	{
		initalPosition = transform.position;
		initalRotation = transform.rotation;

		if (ai.creatureAnimator != null)
		{
			var state = ai.creatureAnimator.GetCurrentAnimatorStateInfo(0);
			// Stores the state's short name hash as decimal text rather than its readable name.
			SpawnAnimationName = state.IsName("") ? "" : state.shortNameHash.ToString();
		}
	}

    public void FixedUpdate()
    {
		visibility.NormalizedExistanceTime = NormalizedExistanceTime;
    }
}
