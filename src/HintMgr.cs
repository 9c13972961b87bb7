/*
 * Process-wide hint counter that starts at 3. Each change raises the matching event with the new
 * total, and DecreaseHint subtracts the given count as it is.
 */
using UnityEngine.Events;

public static class HintMgr
{
    public static int hintCount = 3;
    public static UnityEvent<int> onHintIncrease = new UnityEvent<int>();
    public static UnityEvent<int> onHintDecrease = new UnityEvent<int>();

    public static void IncreaseHint()
    {
        hintCount++;
        onHintIncrease.Invoke(hintCount);
    }

    public static void DecreaseHint(int count)
    {
        hintCount -= count;
        onHintDecrease.Invoke(hintCount);
    }
}
