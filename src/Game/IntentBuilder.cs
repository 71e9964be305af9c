/*
 * Turns the local player's Unity Input System state into an Intent for one simulation tick. Init
 * subscribes handlers for the button-style actions. Those handlers only raise latch flags, except
 * the two camera actions, which rotate the camera directly. CollectInput reads the continuous axes
 * and uses the camera and the player's active buddy to turn movement and aim into world-space
 * directions. It packs these with the flags into an Intent stamped with world._tick, then clears
 * the flags. Init must run before CollectInput, and UnregisterEvents removes the handlers Init
 * added.
 */
using Elbevo.Core.ECS.Entities;
using Elbevo.Core.ECS.Extensions;
using Elbevo.Core.ECS.Types;
using Elbevo.Game.Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace Elbevo.Game
{
    public class IntentBuilder
    {
        private PlayerInput _input;
        private int _localPlayerId;
        
        /// <summary>
        /// Latches set by the performed callbacks and cleared in CollectInput, so a press between
        /// two collections shows up in exactly one Intent even if it lasted less than a tick.
        /// </summary>
        private bool _switchBuddyPerformed;
        private bool _carryPerformed;
        private bool _destroyPerformed;
        private bool _actionPerformed;
        private bool _switchTaskPerformed;

        public void Init(PlayerInput input, int localPlayerId)
        {
            _input = input;
            _localPlayerId = localPlayerId;
            // The null-conditional only guards the map lookup; the indexer lookups below still
            // need every named action to exist.
            _input.actions.FindActionMap("Player")?.Enable();
            _input.actions["Destroy"].performed += DestroyPerformed;
            _input.actions["Carry"].performed += CarryPerformed;
            _input.actions["SwitchBuddy"].performed += SwitchBuddyPerformed;
            _input.actions["Action"].performed += ActionPerformed;
            _input.actions["SwitchTask"].performed += SwitchTaskPerformed;
            _input.actions["RotateCamRight"].performed += RotateCamRight;
            _input.actions["RotateCamLeft"].performed += RotateCamLeft;
        }

        public void UnregisterEvents()
        {
            // Unity's overloaded bool check makes this a no-op if Init never ran or the
            // PlayerInput component was destroyed.
            if (!_input) return;
            _input.actions["Destroy"].performed -= DestroyPerformed;
            _input.actions["Carry"].performed -= CarryPerformed;
            _input.actions["SwitchBuddy"].performed -= SwitchBuddyPerformed;
            _input.actions["Action"].performed -= ActionPerformed;
            _input.actions["SwitchTask"].performed -= SwitchTaskPerformed;
            _input.actions["RotateCamRight"].performed -= RotateCamRight;
            _input.actions["RotateCamLeft"].performed -= RotateCamLeft;
        }

        public Intent CollectInput(World world, Camera cam)
        {
            var rawMove = _input.actions["Move"].ReadValue<UnityEngine.Vector2>();
            world.GetBaseById((byte) _localPlayerId, out var baseState);

            Vector2 look = Vector2.Zero;
            bool isOnVehicle = false;
            // -1 means no active buddy; look then stays zero and movement is handled as on foot.
            if (baseState._activeBuddyIndex != -1)
            {
                var activeBuddy = baseState._buddyIds[baseState._activeBuddyIndex];
                world.GetBuddyById(activeBuddy, out var buddyState);
                
                look = GetLook(world, buddyState, cam);
                isOnVehicle = buddyState._vehicleId != 0;
            }

            // Dead zone: any stick vector shorter than 1e-6 is snapped to exactly zero.
            if (rawMove.sqrMagnitude < 0.000000000001f) rawMove = UnityEngine.Vector2.zero;
            
            Vector2 move;
            // On a vehicle the raw stick axes pass through unrotated. On foot the stick is rotated
            // by the camera's yaw only, so camera pitch doesn't shorten movement. Example: yaw 90°
            // and stick (0,1) give worldDir (1,0,0), so move is (1,0).
            if (isOnVehicle)
                move = new Vector2(rawMove.x, rawMove.y);
            else
            {
                var yaw = Quaternion.Euler(0f, cam.transform.eulerAngles.y, 0f);
                UnityEngine.Vector3 worldDir = yaw * new UnityEngine.Vector3(rawMove.x, 0, rawMove.y);
                move = new Vector2(worldDir.x, worldDir.z);
            }
            
            // Held actions are sampled on every call instead of latched, and count as pressed
            // above half travel.
            bool attack = _input.actions["Attack"].ReadValue<float>() > 0.5f;
            bool jump = _input.actions["Jump"].ReadValue<float>() > 0.5f;
            Vector2 vehicleRot = new Vector2(_input.actions["RotateVehicleTop"].ReadValue<float>(),
                _input.actions["AimVehicleTop"].ReadValue<float>());
             
            var intent = new Intent(world._tick, move, look, vehicleRot, jump, 
                _carryPerformed, attack, _switchBuddyPerformed, _destroyPerformed, 
                _actionPerformed, _switchTaskPerformed);
            
            // Clearing after building the Intent consumes the latches; presses that arrive later
            // are kept for the next call.
            _switchBuddyPerformed = false;
            _carryPerformed = false;
            _destroyPerformed = false;
            _actionPerformed = false;
            _switchTaskPerformed = false;

            return intent;
        }

        /// <summary>
        /// Keyboard and mouse aim at the point under the cursor, as a normalized XZ direction from
        /// the buddy; other control schemes pass the Look stick through. The cursor ray is first
        /// hit against the y=0 plane. Outside the map bounds that plane point is used; inside them
        /// the heightmap is ray-marched for the real surface. If neither hits, zero is returned.
        /// </summary>
        private Vector2 GetLook(World world, BuddyState buddy, Camera cam)
        {
            if (_input.currentControlScheme == "Keyboard&Mouse")
            {
                UnityEngine.Vector2 mousePos = Mouse.current.position.ReadValue();
                var ray = cam.ScreenPointToRay(mousePos);

                var plane = new Plane(UnityEngine.Vector3.up, UnityEngine.Vector3.zero);
                if (plane.Raycast(ray, out float distance))
                {
                    var worldPos = ray.GetPoint(distance);
                    
                    // Upper limits are width-1 and height-1, the same bounds RaycastHeightmap uses
                    // to skip sample points.
                    if (worldPos.x < 0 || worldPos.x >= world._width - 1 ||
                        worldPos.z < 0 || worldPos.z >= world._height - 1)
                    {
                        UnityEngine.Vector3 dir = worldPos - buddy._position.FromVec3();
                        return new Vector2(dir.x, dir.z).Normalized();
                    }

                    var hitWorldPos = RaycastHeightmap(ray, world);
                    if (hitWorldPos.HasValue)
                    {
                        Vector3 dir = hitWorldPos.Value - buddy._position;
                        return new Vector2(dir.X, dir.Z).Normalized();
                    }
                }
                return Vector2.Zero;
            }
            var lookDir = _input.actions["Look"].ReadValue<UnityEngine.Vector2>();
            return lookDir.ToVec2();
        }
        
        private void DestroyPerformed(InputAction.CallbackContext context)
        {
            _destroyPerformed = true;
        }

        private void CarryPerformed(InputAction.CallbackContext context)
        {
            _carryPerformed = true;
        }

        private void SwitchBuddyPerformed(InputAction.CallbackContext context)
        {
            _switchBuddyPerformed = true;
        }
        
        private void ActionPerformed(InputAction.CallbackContext context)
        {
            _actionPerformed = true;
        }
        
        private void SwitchTaskPerformed(InputAction.CallbackContext context)
        {
            _switchTaskPerformed = true;
        }

        private void RotateCamRight(InputAction.CallbackContext context)
        {
            CameraManager.Instance.RotateRight();
        }
        
        private void RotateCamLeft(InputAction.CallbackContext context)
        {
            CameraManager.Instance.RotateLeft();
        }

        /// <summary>
        /// Marches along the ray in 0.5-unit steps, up to 30 units from its origin. It returns the
        /// first in-map sample at or below the terrain, with y snapped to the terrain height, or
        /// null if none is found in range. Samples outside the map are skipped instead of ending
        /// the march, and a hit is only located to within one step.
        /// </summary>
        private Vector3? RaycastHeightmap(Ray ray, World world)
        {
            float maxDistance = 30f;
            float step = 0.5f;
            
            for (float dist = 0; dist < maxDistance; dist += step)
            {
                var point = ray.origin + ray.direction * dist;

                if (point.x < 0 || point.x >= world._width - 1 ||
                    point.z < 0 || point.z >= world._height - 1)
                {
                    continue;
                }
                var terrainHeight = world.GetMapHeight(point.x, point.z);
                
                if (point.y <= terrainHeight)
                {
                    return new Vector3(point.x, terrainHeight, point.z);
                }
            }
            return null;
        }
    }
}
