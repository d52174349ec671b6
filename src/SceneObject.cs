/*
 * Moves objects by tag on each physics step. A thrown knife keeps speeding upward until it lands,
 * while an enemy's vertical speed swings to ±15, decays to zero, and then reverses direction.
 */
using UnityEngine;

public class SceneObject : MonoBehaviour
{
    public bool IsThrown = false;
    /// <summary>
    /// Direction of the last swing: 0 before the first swing, then 1 or -1.
    /// </summary>
    public int PreviousYmove = 0;
    public bool IsLanded = false; // Воткнулся в цель
    public bool IsDead = false;
    public Vector3 Speed = new Vector3();

    private void FixedUpdate()
    {
        switch (tag)
        {
           case "Knife":
                if (Speed.y > 0 && !IsLanded)
                {
                    // Adds 450 units/s² upward. At a 0.02 s step, Speed.y grows by 9 per step, so
                    // a knife moves only once its Speed.y is positive.
                    Speed.y += 30 * 15 * Time.fixedDeltaTime;
                    transform.Translate(Speed * Time.fixedDeltaTime);
                }
                break;
            case "Enemy":
                if (IsDead)
                    return;

                if (Speed.y == 0)
                {
                    if (PreviousYmove == 1)
                    {
                        Speed.y = -15;
                        PreviousYmove = -1;
                    }
                    else if (PreviousYmove == -1)
                    {
                        Speed.y = 15;
                        PreviousYmove = 1;
                    }
                    else
                    {
                        // With ints, Random.Range excludes max, so excluding 0 leaves -1 or 1.
                        int moveY = Utility.RandomRangeExcept(-1, 2, 0);
                        Speed.y = 15 * moveY;
                        PreviousYmove = moveY;
                    }
                }

                if (Speed.y < 0)
                {
                    // Decays at 50 per second, so a speed of 15 reaches zero after 0.3 s and the
                    // next swing reverses.
                    Speed.y += 50 * Time.fixedDeltaTime;
                    if (Speed.y > 0)
                        Speed.y = 0;
                }
                else if (Speed.y > 0)
                {
                    Speed.y -= 50 * Time.fixedDeltaTime;
                    if (Speed.y < 0)
                        Speed.y = 0;
                }
                break;
        }
    }
}
