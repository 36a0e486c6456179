/*
 * Moves the CharacterController each frame from the input axes, relative to facing, with a
 * constant downward pull.
 */
using UnityEngine;

public class Movement : MonoBehaviour {

	CharacterController	_charController;
	public float	speed = 6.0f;
	public float	gravity = -10f;

	void Start ()
	{
		_charController = GetComponent<CharacterController> ();
	}
	
	void Update ()
	{
		float x = Input.GetAxis ("Horizontal") * speed;
		float z = Input.GetAxis ("Vertical") * speed;

		Vector3 move = new Vector3(x, 0, z);
		// Clamping before gravity is added stops diagonals being faster: input (6, 6) has length
		// 8.49 and is cut to 6.
		move = Vector3.ClampMagnitude(move, speed);
		move.y = gravity;
		move *= Time.deltaTime;
		move = transform.TransformDirection(move);

		_charController.Move (move);
	}
}
