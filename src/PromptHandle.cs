/*
 * Gives each handle a unique id from a shared static counter; Invalidate sets the id to -1, and
 * IsValid treats that id, or a null handle, as invalid.
 */
using UnityEngine;

public class PromptHandle
{
    private int m_id;
    private static int m_counter = 0;
    public const int InvalidPromptID = -1;

    private PromptHandle()
    {
        this.m_id = m_counter++;
    }
    internal static PromptHandle Acquire() =>
        new PromptHandle();

    internal void Invalidate()
    {
        this.m_id = -1;
    }

    internal static bool IsValid(PromptHandle promptHandle)
    {
        bool flag = false;
        if (promptHandle != null)
        {
            flag = promptHandle.m_id != -1;
        }
        return flag;
    }
}
