/*
 * Redraws Random.Range(min, max) until the result differs from except, so the range must hold
 * another value.
 */
using UnityEngine;

public class Utility : MonoBehaviour
{
    public static int RandomRangeExcept(int min, int max, int except)
    {
        int result = 0;

        while (true)
        {
            result = Random.Range(min, max);

            if (result != except)
                break;
        }

        return result;
    }
}
