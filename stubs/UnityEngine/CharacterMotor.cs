// Stand-in for CharacterMotor, the Standard Assets script that moves the player; only its control switch.
using UnityEngine;

public class CharacterMotor : MonoBehaviour
{
	public bool canControl = true;
}
