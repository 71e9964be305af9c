/*
 * Pooled vehicle view that places itself at each VehicleState position and turns the hull and
 * turret from the state's angles. Init sets only the position, so orientation waits for the first
 * SetState.
 */
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Events;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Gameplay.Buddy;
using Elbevo.Game.Utils;
using UnityEngine;

namespace Elbevo.Game.Gameplay
{
    public class VehicleScript : MonoBehaviour, IPoolObject<VehicleState>
    {
        [SerializeField] private TankScript visualObject;

        public TankScript VisualObject => visualObject;

        public void Reset()
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            gameObject.SetActive(false);
        }

        public void Init(VehicleState vehicleState)
        {
            transform.position = vehicleState._position.FromVec3();
        }

        public void SetState(VehicleState vehicleState)
        {
            transform.position = vehicleState._position.FromVec3();
            // _rotationBottom is in degrees; sine and cosine give a flat forward vector, e.g. 90
            // gives (1, 0, 0), facing +X.
            var rotation = vehicleState._rotationBottom * Mathf.Deg2Rad;
            var forward = new Vector3(Mathf.Sin(rotation), 0, Mathf.Cos(rotation));
            transform.forward = forward;
            // Only the X component of _rotationTop is used, and it is passed on as the turret's
            // local yaw in degrees.
            visualObject.SetTopRotation(vehicleState._rotationTop.X);
        }
    }
}
