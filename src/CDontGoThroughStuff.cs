/*
 * Moves a physics-driven item back when it would pass through geometry, turns it toward its travel
 * direction, keeps its map cell in step with its position and plays impact sounds. Awake caches
 * the Rigidbody and a radius from the child collider. Init must then store the owner and its cell
 * heights, which FixedUpdate hands back to m_Map.GetNewCell. Each physics step compares the
 * current position with m_LastPosition; a downward move longer than the radius is raycast and, on
 * a hit, the body is pulled back to just short of the hit point. The sound throttle lives in
 * static fields shared by every instance.
 */
using UnityEngine;

public class CDontGoThroughStuff : MonoBehaviour
{
    /// <summary>
    /// Squared speed (1.75) above which the item turns toward its motion; comparing against
    /// velocity.sqrMagnitude avoids a square root.
    /// </summary>
    const float kRotationSqrmaginute = 1.75f * 1.75f;
    const float kDeltaToAdvance = 0.1f;
    /// <summary>
    /// Largest share of the remaining turn applied per physics step.
    /// </summary>
    const float kRotationLerpFactor = 0.035f;
    /// <summary>
    /// Shared by all instances and used by Init and FixedUpdate, so it must be assigned before
    /// either runs.
    /// </summary>
    static internal CMap m_Map;
    float radius;
    /// <summary>
    /// Smallest half-extent of the child collider's world bounds, so the sphere fits inside the
    /// shape on every axis.
    /// </summary>
    float realRadius;
    /// <summary>
    /// Squared full radius: a move is raycast only when its squared length exceeds this, i.e. the
    /// body moved farther than its radius in one step.
    /// </summary>
    float sqrRadius;
    /// <summary>
    /// Computed by m_Map.UpdateCurrentHeights from the owner's cell and position and passed back to
    /// m_Map.GetNewCell every step.
    /// </summary>
    float currentHeight;
    float deltaHeight;
    public Vector3 m_LastPosition;
    Rigidbody m_Rigidbody;
    internal CItem m_Owner;
    // float<=>double
    const float kSoundWait = 0.2f;
    /// <summary>
    /// Time of the last impact sound in CGame.ale units; static, so the wait applies across all
    /// items.
    /// </summary>
    static double last = 0;
    /// <summary>
    /// Gain of the last impact sound played; a louder impact may still play inside the wait window.
    /// </summary>
    static float maxDelta = 0;

    /// <summary>
    /// FixedUpdate reads m_Owner whenever the body is awake and not kinematic, so Init is needed
    /// before the body moves.
    /// </summary>
    internal void Init(CItem Owner)
    {
        m_Owner = Owner;

        // Compute cells heights.
        UpdateCurrentHeights();
    }

    internal void UpdateCurrentHeights()
    {
        m_Map.UpdateCurrentHeights(m_Owner.Cell, m_Owner.m_Pos, out currentHeight, out deltaHeight);
    }

    void Awake()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Starts advance tracking at the spawn position so the first step does not see a jump from
        // the origin.
        m_LastPosition = m_Rigidbody.position;

        Collider childCollider = GetComponentInChildren<Collider>();
        realRadius = Mathf.Min(Mathf.Min(childCollider.bounds.extents.x, childCollider.bounds.extents.y), childCollider.bounds.extents.z);
        radius = realRadius * 0.9f; // smaller sphere to avoid impact on neighbor cells
        sqrRadius = realRadius * realRadius;
    }

    void FixedUpdate()
    {
        // Sleeping or kinematic bodies skip everything, and m_LastPosition is left as it was.
        if (!m_Rigidbody.IsSleeping() && !m_Rigidbody.isKinematic)
        {
            Vector3 advance = m_Rigidbody.position - m_LastPosition;
            float sqrAdvanceMagnitude = advance.sqrMagnitude;

            // Example: speed 2.1 gives 4.41 / 3.0625 - 1 ≈ 0.44, so the body turns 0.035 * 0.44 ≈
            // 1.5% toward its travel; from about 2.47 the factor caps at 0.035.
            if (m_Rigidbody.velocity.sqrMagnitude > kRotationSqrmaginute)
            {
                Vector3 DirToUse = advance;

                // The cast to CWeaponDesc relies on type Z.B; weapons with m_Throwback face
                // opposite to their motion.
                if ((m_Owner.m_Desc.m_Type == CItemDesc.Z.B) && ((CWeaponDesc)m_Owner.m_Desc).m_Throwback)
                    DirToUse = -DirToUse;

                // Blend factor grows with how far the threshold is exceeded, capped at 1; a
                // speed exactly at the threshold gives 0 and no turn.
                m_Rigidbody.rotation = Quaternion.Lerp(m_Rigidbody.rotation, Quaternion.LookRotation(DirToUse), kRotationLerpFactor * Mathf.Min(1.0f, (m_Rigidbody.velocity.sqrMagnitude / kRotationSqrmaginute - 1)));
            }

            // Only moves with a downward component are checked.
            if (advance.y < 0 && sqrAdvanceMagnitude > sqrRadius)
            {
                float advanceMagnitude = Mathf.Sqrt( sqrAdvanceMagnitude );

                RaycastHit hitInfo;
                // Casts from the previous position along the move for 95% of its length, ignoring
                // the item and trigger layers.
                if (Physics.Raycast(m_LastPosition, advance / advanceMagnitude, out hitInfo, advanceMagnitude * 0.95f, ~(CItem.k_LayerMask | CTrigger.k_LayerMask )))
                {
                    var velo = m_Rigidbody.velocity;
                    CollideSound(velo.sqrMagnitude, hitInfo.point);

                    // Puts the body one shrunk radius back from the hit along the travel direction
                    // and keeps a quarter of its velocity.
                    m_Rigidbody.position = hitInfo.point - (advance / advanceMagnitude) * radius;
                    m_Rigidbody.velocity *= 0.25f;
                }
            }

            // Stored before the cell check, which may move the body and store it again.
            m_LastPosition = m_Rigidbody.position;

            // If client, there is no need to trigger traps ;)
            if (m_Owner.Cell == null || CGame.Get().m_IsClient)
                return;

            // Check cells.
            CLevel.m newCell = m_Map.GetNewCell(m_Owner.Cell, m_Owner.m_Pos, m_Rigidbody.position, currentHeight, deltaHeight);
            // A null result leaves the owner's cell unchanged.
            if (newCell != null)
            {
                if (newCell != m_Owner.Cell)
                {
                    m_Owner.SetCell(newCell, m_Owner.m_Pos);                    
                }
                else
                {
                    // Same cell: the body is pulled a quarter of the way toward the m_Map.GetPos
                    // point raised by newCell.bdt, the level's relative height and half its
                    // relative ceiling height, then stopped.
                    Vector3 newPos = m_Map.GetPos(m_Owner.m_Pos);
                    var searchLevel = m_Map.GetLevel(m_Owner.m_Pos.bej);                    
                    newPos.y += newCell.bdt + searchLevel.GetRelativeHeight(newCell, global::b.W.E);
                    newPos.y += searchLevel.GetRelativeCeilingHeight(newCell, global::b.W.E) * 0.5f;

                    // Setting m_LastPosition too stops this correction from counting as advance
                    // next step.
                    m_LastPosition = m_Rigidbody.position = Vector3.Lerp(m_Rigidbody.position, newPos, 0.25f);
                    m_Rigidbody.velocity = Vector3.zero;
                }
            }
        }
    }

    void OnCollisionEnter(Collision Col)
    {
        // Collisions without contact points play no sound.
        if (Col.contacts.Length > 0)
            CollideSound(Col.relativeVelocity.sqrMagnitude, Col.contacts[0].point);
    }

    /// <summary>
    /// Speeds at or below 0.25 are silent. Weight 0.1, 1 and 10 give log 0, 0.5 and 1, so LogFactor
    /// is 0.5, 1.25 and 2; lighter items clamp at 0. Example: weight 1 at speed 4.25 gives 1.25 * 4
    /// / 5 = 1.0.
    /// </summary>
    void CollideSound(float SquarredSpeed, Vector3 ContactPoint)
    {
        if (SquarredSpeed > CMath.Squarred(0.25f))
        {
            const float kMinLogFactor = 0.5f;
            const float kMaxLogFactor = 2.0f;

            // Try to have a more important volume for heavier items.
            float log = Mathf.Max(0.0f, (Mathf.Log(m_Owner.m_Desc.m_Weight, 10.0f) + 1) * 0.5f);
            float LogFactor = Mathf.Lerp(kMinLogFactor, kMaxLogFactor, log);
            float NewGain = Mathf.Min(1.0f, LogFactor * (Mathf.Sqrt(SquarredSpeed) - 0.25f) / 5.0f);

            // Plays if kSoundWait has passed since any item's last sound or if this gain beats the
            // last one; both statics are then overwritten.
            if (CGame.Get().ale > (last + kSoundWait) || NewGain > maxDelta)
            {
                CSoundEngine.Play(m_Owner.m_Desc.m_ImpactSoundBank, "Collide", ContactPoint, null, "Item", NewGain);

                last = CGame.Get().ale;
                maxDelta = NewGain;
            }
        }
    }
}
