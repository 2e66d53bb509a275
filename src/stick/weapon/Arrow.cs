/*
 * Pooled projectile that flies a ballistic arc toward a target and applies damage on its first
 * trigger contact. startFly asks arrowManager for a launch angle at maxSpeed. It then fixes the
 * initial velocity, horizontal heading and base rotation, and Update recomputes position and pitch
 * each frame from originPos and elapsed time. The first trigger contact, or falling below y -100,
 * starts endFly. endFly hits any CouldAttack on the collider, waits, hides the renderers and hands
 * the arrow back to ArrowManager's queue. isFly gates motion, and isUsed lets each flight end
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using stick.ai;
using stick.role;
using stick.dao;

namespace stick.weapon
{
    public class Arrow : MonoBehaviour
    {
        [HideInInspector]
        public ArrowManager arrowManager;
        public float Damage;
        /// <summary>
        /// The flown arc matches ArrowManager's angle tables only while both use the same gravity
        /// value.
        /// </summary>
        public const float gravity = 9.8f;
        public readonly float maxDistance;
        public float maxSpeed = 30;
        Vector3 v0, currSpeed;
        float timer;
        Vector3 originPos;
        Vector3 euler;
        bool isFly;
        UnityEngine.MeshRenderer meshRenderer;
        TrailRenderer trailRenderer;

        bool isUsed;
        public int SourceSerializationId { get; set; }
        public List<Debuff> debuffs { get; set; }

        public Arrow()
        {
            // Uses maxSpeed's initializer value 30, giving 30 * 0.705 * (0.14387755 * 30) ≈ 91.3;
            // assigning maxSpeed later leaves this unchanged.
            maxDistance = maxSpeed * 0.705f * (0.14387755f * maxSpeed);
        }

        void Awake()
        {
            isFly = false;
            meshRenderer = GetComponent<MeshRenderer>();
            trailRenderer = GetComponent<TrailRenderer>();
            // Renderers stay hidden until the first Update of a flight; endFly hides them again
            // before pooling.
            meshRenderer.enabled = false;
            trailRenderer.enabled = false;
        }

        public void startFly(Vector3 a_AimPos, Vector3 a_Dir, float a_Speed)
        {
            Vector3 direction = a_AimPos - transform.position;
            // Passing the target's velocity as a_Dir * a_Speed lets getTheta lead a moving target;
            // the result is in radians.
            float theta = arrowManager.getTheta(transform.position, a_AimPos, maxSpeed, a_Dir * a_Speed);
            v0.x = maxSpeed * Mathf.Cos(theta);
            v0.y = maxSpeed * Mathf.Sin(theta);
            // Signs the horizontal speed by target side. Update moves by |v0.x| along norm, so the
            // sign only flips the pitch angle. Example: theta π/4 gives 21.21 on each axis, and a
            // target at smaller x makes v0.x -21.21.
            v0.x = v0.x * (direction.x > 0 ? 1 : -1);
            currSpeed.x = v0.x;
            currSpeed.y = v0.y;
            timer = 0;
            originPos = transform.position;

            Vector3 normX = direction.x > 0 ? Vector3.right : Vector3.left;
            Vector3 norm = a_AimPos - transform.position;
            // The y component is dropped and the vector normalized, so the arrow travels toward
            // the target's x and z while height comes only from the arc.
            norm.y = 0.0f;
            norm = norm.normalized;
            this.norm = norm;
            // A dot product below cos(1 rad) ≈ 0.54 means the heading is more than about 57° off
            // the ±x axis; then a fixed 180° turn about z replaces the yaw.
            if (Vector3.Dot(normX, norm) < Mathf.Cos(1.0f))
            {
                zQuaternion = Quaternion.AngleAxis(180.0f, Vector3.forward);
            }
            else
            {
                float cos = Vector3.Dot(normX, norm);
                float th = Mathf.Acos(cos);
                if (norm.z > 0)
                {
                    th = -th;
                }

                if (norm.x > 0)
                {
                    th += Mathf.PI;
                }
                else
                {
                    th = -th;
                }
                // Example: norm (1,0,0) gives th 0, shifted by π, so a 180° yaw; norm (-1,0,0)
                // gives th 0 and a 0° yaw.
                zQuaternion = Quaternion.AngleAxis(th * 180.0f / Mathf.PI, Vector3.up);
            }
            // Base tilt of 90° about x follows the yaw; Update puts the per-frame pitch about z in
            // front of this.
            zQuaternion *= Quaternion.AngleAxis(90.0f, Vector3.right);
            isFly = true;
            isUsed = false;
            // Clearing the trail keeps a reused arrow from drawing a streak from where its
            // previous flight ended.
            trailRenderer.Clear();
        }

        public void startFly(IMovement aim)
        {
            // Reads the target's position, MoveDir and speed so its motion can be led.
            startFly(aim.transform.position, aim.MoveDir, aim.speed);
        }

        /// <summary>
        /// Coroutine that takes a null collider for a flight that ended without a target. It waits
        /// 0.5 s after a hit or 0.8 s otherwise, then hides the arrow and queues it for reuse.
        /// </summary>
        public IEnumerator endFly(Collider other)
        {
            isFly = false;
            CouldAttack beAttack = null;
            if (other != null)
            {
                beAttack = other.GetComponent<CouldAttack>();
            }
            if (null != beAttack)
            {
                beAttack.beAttack(Damage, SourceSerializationId, debuffs);
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                yield return new WaitForSeconds(0.8f);
            }
            meshRenderer.enabled = false;
            trailRenderer.enabled = false;
            arrowManager.collectionArrow(this);
        }

        void Update()
        {
            if (!isFly) return;
            // endFly clears isFly before its first wait, so falling below -100 starts only one
            // coroutine.
            if (transform.position.y < -100.0f)
            {
                StartCoroutine(endFly(null));
            }
            meshRenderer.enabled = true;
            trailRenderer.enabled = true;
            timer += Time.deltaTime;
            currSpeed.y = v0.y - gravity * timer;
            // Example: v0.y 21.21 after 1 s gives 11.41 vertical speed, and with v0.x 21.21 a
            // pitch of about 28°.
            float theta = Mathf.Atan(currSpeed.y / currSpeed.x) * 180.0f / Mathf.PI;
            transform.rotation = Quaternion.AngleAxis(theta, Vector3.forward) * zQuaternion;

            offset = norm * Mathf.Abs(v0.x) * timer;
            offset.y = v0.y * timer - 0.5f * gravity * timer * timer;
            // Position is rebuilt from originPos and the total time, not summed per frame. At t =
            // 1 with v0 21.21 on both axes, the arrow is 21.21 along norm and 21.21 - 4.9 = 16.31
            // up.
            transform.position = originPos + offset;
        }

        private Quaternion zQuaternion;
        private Vector3 offset;
        private Vector3 norm;
        void OnTriggerEnter(Collider other)
        {
            // Only the first contact in a flight ends it; startFly resets isUsed for the next
            // flight.
            if (!isUsed)
            {
                isUsed = true;
                StartCoroutine(endFly(other));
            }
        }

        void OnTriggerStay(Collider other)
        {
            // Same one-shot guard, so an overlap reported only through Stay also ends the flight.
            if (!isUsed)
            {
                isUsed = true;
                StartCoroutine(endFly(other));
            }
        }
    }
}
