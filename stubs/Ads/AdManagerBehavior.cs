// Stand-in for the ad manager script: no ads are shown here.
using UnityEngine;

public class AdManagerBehavior : MonoBehaviour
{
}
