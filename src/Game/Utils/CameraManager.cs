/*
 * Points a far and a near Cinemachine camera at one buddy's visual object and turns the far camera
 * in 45-degree yaw steps. SetObservingBuddy looks up a buddy id in the object pool, aims both
 * cameras at it and enables exactly one of them. A null id clears both targets and falls back to
 * the far camera. Update eases the far camera toward a 45-degree pitch at the current yaw, and
 * Awake publishes one instance through Instance.
 */
using Elbevo.Game.Gameplay.Buddy;
using Unity.Cinemachine;
using UnityEngine;

namespace Elbevo.Game.Utils
{
    public class CameraManager : MonoBehaviour
    {
        [SerializeField] 
        private CinemachineCamera farCam;

        [SerializeField] 
        private CinemachineCamera nearCam;

        /// <summary>
        /// Target yaw in degrees; it keeps growing or shrinking with each rotate call and is not
        /// wrapped to a range.
        /// </summary>
        private float _cameraAngle = 0;
        private byte? _currentId = null;
        private bool _isClose = false;
        
        public static CameraManager Instance { get; set; }
        
        private void Update()
        {
            // The blend factor deltaTime * 5 covers a share of the remaining angle each frame, so
            // each turn slows down as it nears the target.
            farCam.transform.rotation = Quaternion.Slerp(farCam.transform.rotation, Quaternion.Euler(45, _cameraAngle, 0),
                Time.deltaTime * 5);
        }
        
        public void RotateRight()
        {
            // Rotation requests are ignored while the near camera is in use.
            if(!_isClose)
                _cameraAngle += 45;
        }
        
        public void RotateLeft()
        {
            if(!_isClose)
                _cameraAngle -= 45;
        }

        private void Awake()
        {
            // A second instance destroys its own GameObject, so the first one keeps Instance.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }

        public void SetObservingBuddy(byte? id, bool isClose = false)
        {
            // Repeating the same id and closeness returns early and leaves both cameras untouched.
            if(id == _currentId && _isClose == isClose)
                return;
            
            if (!id.HasValue)
            {
                farCam.Target = new CameraTarget()
                {
                    TrackingTarget = null
                };
                nearCam.Target = new CameraTarget()
                {
                    TrackingTarget = null
                };
                
                _currentId = null;
                _isClose = false;
                
                farCam.enabled = true;
                nearCam.enabled = false;
                
                return;
            }

            // An id with no active buddy in the pool leaves the targets and the stored state
            // unchanged.
            if (!ObjectPool.Instance.BuddyPool.TryGetById(id.Value, out var buddy))
                return;
            
            farCam.Target = new CameraTarget()
            {
                TrackingTarget = buddy.VisualObject.transform
            };
            nearCam.Target = new CameraTarget()
            {
                TrackingTarget = buddy.VisualObject.transform
            };
            
            farCam.enabled = !isClose;
            nearCam.enabled = isClose;
            
            _currentId = id;
            _isClose = isClose;
        }
        
        /// <summary>
        /// Unlike SetObservingBuddy(null), this clears the targets but leaves both cameras' enabled
        /// flags as they were.
        /// </summary>
        public void ClearObservingObject()
        {
            _currentId = null;
            _isClose = false;
            farCam.Target = new CameraTarget()
            {
                TrackingTarget = null
            };
            nearCam.Target = new CameraTarget()
            {
                TrackingTarget = null
            };
        }
    }
}
