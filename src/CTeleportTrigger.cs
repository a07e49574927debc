/*
 * Moves a rigidbody from this trigger's cell to the cell holding the cell teleporter's target
 * location once the body's centre is inside the trigger's collider, and redirects its velocity.
 * Init must supply the cell before any stay event, since OnTriggerStay dereferences m_Cell.
 * Projectiles read and write velocity through Left, Speed and Heading instead of the rigidbody
 * velocity. Bodies with CDontGoThroughStuff have collisions switched off during the move, their
 * owner's cell reassigned, and their last position reset afterwards.
 */
using UnityEngine;

public class CTeleportTrigger : CTrigger
{
    internal CLevel.m m_Cell = null;

    internal void Init(CLevel.m Cell)
    {
        this.m_Cell = Cell;
    }

    private void Start()
    {
        gameObject.layer = CTrigger.A;
    }

    private void OnTriggerStay(Collider Other)
    {
        Rigidbody body = Other.GetComponent<Rigidbody>();
        // Overlap alone is not enough: the body's position must lie inside the collider's bounds.
        if (body == null || !GetComponent<Collider>().bounds.Contains(body.position))
        {
            return;
        }
        CDontGoThroughStuff stuff = Other.GetComponent<CDontGoThroughStuff>();
        CProjectile projectile = Other.GetComponent<CProjectile>();
        CLocation target = this.m_Cell.GetTeleporter().A;
        if (target == null)
        {
            return;
        }
        CLevel.m targetCell = CTrigger.ckp.GetCell(target);
        if (targetCell != null)
        {
            Vector3 localPos = body.position - this.m_Cell.bdm.bau.transform.position;
            float height = localPos.y;
            localPos.y = 0f;
            Vector3 cellOffset = targetCell.bdm.bau.transform.position - this.m_Cell.bdm.bau.transform.position;
            Vector3 velocity = (projectile != null) ? projectile.Left : body.velocity;
            float speed = velocity.magnitude;
            // For a same-cell target, the teleport goes ahead only when the body moves toward the
            // anchor and is within max(0.1, 2×speed) of it. At speed 3, that means within 6 units.
            if (targetCell == this.m_Cell)
            {
                if (Vector3.Dot(localPos, velocity) >= -0.001f || localPos.magnitude > Mathf.Max(0.1f, speed * 2f))
                {
                    return;
                }
            }
            if (stuff != null)
            {
                CGuiItem.SetColliding(body, false, false);
                stuff.m_Owner.SetCell(targetCell, target);
            }
            // For b.v.c, the position shifts by the cell offset and the horizontal velocity is
            // reversed.
            if (target.bek == b.v.c)
            {
                body.position += cellOffset;
                CGuiItem.SetColliding(body, true, false);
                velocity.x = -velocity.x;
                velocity.z = -velocity.z;
            }
            else if (target.bek != b.v.C)
            {
                b.v fromDir;
                // The dominant horizontal axis of the offset picks the entry side. For example,
                // localPos (2, 0, -0.5) gives 1 and (0.2, 0, -3) gives 2.
                if (Mathf.Abs(localPos.x) > Mathf.Abs(localPos.z))
                {
                    fromDir = (b.v)((localPos.x > 0f) ? 1 : 3);
                }
                else
                {
                    fromDir = (b.v)((localPos.z > 0f) ? 0 : 2);
                }
                b.v toDir;
                // For D and d, the entry side turns by +1 or -1; any other value is used as the
                // exit side directly.
                if (target.bek == b.v.D)
                {
                    toDir = CLevel.Turn(fromDir, 1);
                }
                else if (target.bek == b.v.d)
                {
                    toDir = CLevel.Turn(fromDir, -1);
                }
                else
                {
                    toDir = target.bek;
                }
                Vector3 dir = CLevel.GetDir(toDir);
                Quaternion rotation = CLevel.GetRotation((b.v)(toDir - fromDir));
                // The horizontal offset is rotated by toDir − fromDir and scaled by 0.8. The
                // height removed earlier is then added back.
                Vector3 newPos = targetCell.bdm.bau.transform.position + rotation * localPos * 0.8f;
                newPos.y += height;
                body.position = newPos;
                // The body's orientation is rotated by the opposite difference.
                body.rotation = CLevel.GetRotation((b.v)(fromDir - toDir)) * body.rotation;
                // The new direction keeps the old vertical fraction, and its horizontal part is
                // scaled by the old horizontal fraction before being multiplied back by speed. A
                // zero speed yields a zero velocity.
                if (speed > 0f)
                {
                    velocity /= speed;
                    dir.y = velocity.y;
                    velocity.y = 0f;
                    float horizontalSpeed = velocity.magnitude;
                    dir.x *= horizontalSpeed;
                    dir.z *= horizontalSpeed;
                }
                velocity = dir * speed;
            }
            else
            {
                body.position += cellOffset;
            }
            if (stuff != null)
            {
                // This re-enables the collisions that were switched off before SetCell.
                CGuiItem.SetColliding(body, true, false);
            }
            if (projectile != null)
            {
                projectile.Speed = speed;
                projectile.Left = velocity;
                // Heading receives the unit direction, and the transform is synced to the moved
                // body at once.
                if (speed > 0f)
                {
                    velocity /= speed;
                }
                projectile.Heading = velocity;
                body.transform.position = body.position;
                body.transform.rotation = body.rotation;
            }
            else
            {
                body.velocity = velocity;
            }
            if (stuff != null)
            {
                stuff.m_LastPosition = body.position;
            }
        }
    }
}
