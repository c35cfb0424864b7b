using UnityEngine;

public class BlockBehavior : MonoBehaviour
{
	public void CreateCube(BlockType blockType)
	{
	}
}
