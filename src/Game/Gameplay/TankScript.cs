/*
 * Exposes a vehicle's visual parts: the position smoother, the turret top and the point buddies
 * attach to. SetTopRotation turns the top about its local Y axis, in degrees.
 */
using Elbevo.Game.Utils;
using UnityEngine;

namespace Elbevo.Game.Gameplay
{
    public class TankScript : MonoBehaviour
    {
        [SerializeField] private PositionSmoother visualObject;
        [SerializeField] private GameObject top;
        [SerializeField] private GameObject buddyAttachPoint;
        
        public PositionSmoother VisualObject => visualObject;
        public GameObject Top => top;
        public GameObject BuddyAttachPoint => buddyAttachPoint;
        
        public void SetTopRotation(float rotation)
        {
            top.transform.localRotation = Quaternion.Euler(0, rotation, 0);
        }
    }
}
